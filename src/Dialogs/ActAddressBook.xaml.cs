using System.Linq;
using System.Windows;
using Act.Outlook.WebAPI.Contracts;
using R = ActOutlookAddIn.Properties.Resources;

namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// Interaction logic for ActAddressBook.xaml: the address book window over an
    /// ActAddressBookViewModel, which is its DataContext.
    /// </summary>
    public partial class ActAddressBook : Window
    {
        /// <summary>
        /// True once the user cancelled; the caller then ignores the model's selection.
        /// </summary>
        internal bool _Cancelled;

        private readonly ActAddressBookViewModel _viewModel;

        public ActAddressBook(ActAddressBookViewModel viewModel)
        {
            InitializeComponent();
            Localize();
            _viewModel = viewModel;
            _viewModel.GetSelectedItemsCallback = () => ContactList.SelectedItems.Cast<Contact>().ToList();
            _viewModel.CloseRequestCallback = Close;
            _viewModel.CancelRequestCallback = () =>
            {
                _Cancelled = true;
                Close();
            };
            DataContext = _viewModel;
        }

        private void Localize()
        {
            Title = R.ActAddressBook_Title;
            SearchLabel.Text = R.ActAddressBook_SearchLabel_Text;
            SearchByName.Content = R.ActAddressBook_SearchByName_Content;
            SearchByEmail.Content = R.ActAddressBook_SearchByEmail_Content;
            SearchByCompany.Content = R.ActAddressBook_SearchByCompany_Content;
            SearchByGroup.Content = R.ActAddressBook_SearchByGroup_Content;
            ContactColumn.Header = R.ActAddressBook_ContactColumn_Header;
            EmailColumn.Header = R.ActAddressBook_EmailColumn_Header;
            CompanyColumn.Header = R.ActAddressBook_CompanyColumn_Header;
            OkButton.Content = R.ActAddressBook_OkButton_Content;
            CancelButton.Content = R.ActAddressBook_CancelButton_Content;
        }

        /// <summary>
        /// The first page is loaded once the window is up, so it opens at once.
        /// </summary>
        private async void ActAddressBook_OnLoaded(object sender, RoutedEventArgs e)
        {
            await _viewModel.Preload();
        }
    }
}
