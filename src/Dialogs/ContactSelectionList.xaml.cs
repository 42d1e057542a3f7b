/*
 * A user control for the list of chosen contacts that, once its XAML is loaded, sets the captions
 * of its add and remove buttons from the localized resource strings.
 */
using System.Windows;
using System.Windows.Controls;
using Act.Outlook.WebAPI.Contracts;
using ActOutlookAddIn.Properties;

namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// Interaction logic for ContactSelectionList.xaml
    /// </summary>
    public partial class ContactSelectionList : UserControl
    {
        public ContactSelectionList()
        {
            InitializeComponent();
            Localize();
        }

        /// <summary>
        /// Runs after InitializeComponent, because the named buttons exist only once the XAML has
        /// loaded.
        /// </summary>
        private void Localize()
        {
            AddSelectedButton.Content = ActOutlookAddIn.Properties.Resources.ContactSelectionList_AddSelectedButton_Content;
            RemoveSelectedButton.Content = ActOutlookAddIn.Properties.Resources.ContactSelectionList_RemoveSelectedButton_Content;
        }

    }
}
