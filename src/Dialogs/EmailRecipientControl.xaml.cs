/*
 * A user control with add and clear buttons for the To, CC and BCC fields; after its XAML loads,
 * it sets each button caption from the localized resource strings.
 */
using System.Windows;
using System.Windows.Controls;
using ActOutlookAddIn.Properties;

namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// Interaction logic for EmailRecipientControl.xaml
    /// </summary>
    public partial class EmailRecipientControl : UserControl
    {
        public EmailRecipientControl()
        {
            InitializeComponent();
            Localize();
        }

        /// <summary>
        /// All three clear buttons share one resource string, while each add button has its own;
        /// this must run after InitializeComponent creates the named buttons.
        /// </summary>
        private void Localize()
        {
            AddToButton.Content = ActOutlookAddIn.Properties.Resources.EmailRecipientControl_AddToButton_Content;
            AddCcButton.Content = ActOutlookAddIn.Properties.Resources.EmailRecipientControl_AddCcButton_Content;
            AddBccButton.Content = ActOutlookAddIn.Properties.Resources.EmailRecipientControl_AddBccButton_Content;
            ToClearButton.Content = ActOutlookAddIn.Properties.Resources.EmailRecipientControl_ClearButton_Content;
            CcClearButton.Content = ActOutlookAddIn.Properties.Resources.EmailRecipientControl_ClearButton_Content;
            BccClearButton.Content = ActOutlookAddIn.Properties.Resources.EmailRecipientControl_ClearButton_Content;
        }
    }
}
