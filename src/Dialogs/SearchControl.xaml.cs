/*
 * Search control whose button text comes from resources, where pressing Return runs the search
 * button's command just as clicking it would.
 */
namespace ActOutlookAddIn.Dialogs
{
	/// <summary>
	/// Interaction logic for SearchControl.xaml
	/// </summary>
	public partial class SearchControl
	{
		public SearchControl()
		{
			InitializeComponent();
			this.SearchButton.Content = Properties.Resources.SearchControl_SearchButton_Text;
		}

		private void UIElement_OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				var command = this.SearchButton.Command;
				// CanExecute is checked first, so Return does nothing while the command is
				// disabled.
				if (command.CanExecute(this.SearchButton))
				{
					command.Execute(this.SearchButton);
				}
			}
		}
	}
}
