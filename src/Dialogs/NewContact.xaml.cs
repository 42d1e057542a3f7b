/*
 * A WPF dialog that collects a new contact's details. The constructor loads localized label text,
 * and callers may prefill the email and name boxes through write-only properties. ShowDialog makes
 * the process's main window the owner before showing the dialog modally. Pressing OK copies every
 * text box and the private check box into a new Contact, readable afterwards through TheContact,
 * and closes the dialog with true. Cancel closes it with false and builds nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Diagnostics;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using ActOutlookAddIn.Services;
using R = ActOutlookAddIn.Properties.Resources;

namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// Interaction logic for NewContact.xaml
    /// </summary>
    public partial class NewContact : Window
    {
        /// <summary>
        /// Stays null until OK is pressed, so a caller that gets false from ShowDialog finds no
        /// contact here.
        /// </summary>
        internal Contact theContact = null;

        public NewContact()
        {
            InitializeComponent();
            InitializeStrings();
        }

        internal string NewContact_EmailAddress
        {
            set
            {
                txtEmail.Text = value;
            }
        }

        internal string NewContact_ContactName
        {
            set
            {
                txtContact.Text = value;
            }
        }

        public bool? ShowDialog(bool doInterop)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Makes the process's main window the owner so the dialog opens modally over it; a
            // zero handle, meaning the process has no main window, leaves it unowned.
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
            return this.ShowDialog();
        }

        private void InitializeStrings()
        {
            lblCompany.Content = R.CompanyLabel;
            lblContact.Content = R.ContactLabel;
            lblTitle.Content = R.TitleLabel;
            lblPhone.Content = R.PhoneLabel;
            lblAddress.Content = R.AddressLabel;
            lblAddress2.Content = R.Address2Label;
            lblCity.Content = R.CityLabel;
            lblState.Content = R.State_Label;
            lblZipCode.Content = R.ZipCodeLabel;
            lblCountry.Content = R.CountryLabel;
            lblMobile.Content = R.MobileLabel;
            lblFax.Content = R.FaxLabel;
            lblEmail.Content = R.EmailLabel;
            lblWebsite.Content = R.WebsiteLabel;
            cbPrivate.Content = R.PrivateCheck;

            // The OK button and the heading share one resource string.
            btnOK.Content = R.ActRibbon_CreateContact;
            btnCancel.Content = R.CancelButton;
            lblCreateContact.Content = R.ActRibbon_CreateContact;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Construct a Contact object for return to caller

            BuildTheContact();
            // Setting DialogResult closes the window and makes ShowDialog return true, so the
            // contact must be built before this line.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public Contact TheContact
        {
            get
            {
                return theContact;
            }
        }
        
        internal void BuildTheContact()
        {
            // Every field is copied as typed, empty strings included. Line3 is always empty, and
            // IsPrivate is null when the check box is indeterminate.
            theContact = new Contact()
            {
                FullName = txtContact.Text,
                Company = txtCompany.Text,
                JobTitle = txtTitle.Text,
                BusinessPhone = txtPhone.Text,
                BusinessExtension = txtExt.Text,
                MobilePhone = txtMobile.Text,
                FaxPhone = txtFax.Text,
                EmailAddress = txtEmail.Text,
                Website = txtWebSite.Text,
                BusinessAddress = new Address()
                {
                    Line1 = txtAddress1.Text,
                    Line2 = txtAddress2.Text,
                    Line3 = "",
                    City = txtCity.Text,
                    State = txtState.Text,
                    PostalCode = txtZipCode.Text,
                    Country = txtCountry.Text
                },
                IsPrivate = cbPrivate.IsChecked
            };
        }
    }
}
