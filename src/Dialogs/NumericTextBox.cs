/*
 * Text box that drops each typed input chunk that does not parse as an Int32, so "7" is kept but
 * "a" or a lone "-" is not.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActOutlookAddIn.Dialogs
{
    public class NumericTextBox : TextBox
    {
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            Int32 val;
            if (!Int32.TryParse(e.Text, out val))
                e.Handled = true;

            base.OnPreviewTextInput(e);
        }
    }
}
