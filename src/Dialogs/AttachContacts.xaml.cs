/*
 * Runs a modal WPF dialog where the user picks contacts and gathers them into a selected list. At
 * source initialization it loads companies and groups from services and selects the first filter
 * option, which raises CmbFilterOptions_SelectionChanged. Choosing Companies or Groups fills the
 * second combo, and that combo's selection change loads the chosen entity's contacts into Contacts
 * through ReloadChooseFromListBox. Search text narrows the choose-from list through ContactFilter
 * on its default collection view. The add and remove buttons copy picked items into
 * SelectedContacts or take them out, and OK or Cancel sets DialogResult, which closes the window.
 */
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using ActOutlookAddIn.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;

namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// Interaction logic for AttachContacts.xaml
    /// </summary>
    public partial class AttachContacts : Window
    {
        const string LOG_SOURCE = "AttachContacts";
        private ILogSupport _log;

        /// <summary>
        /// Makes the current process's main window the native owner of this dialog, then shows it
        /// modally. The result is the base ShowDialog value, which is true after OK and false after
        /// Cancel.
        /// </summary>
        public bool? ShowDialog(bool doInterop)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this) { Owner = Process.GetCurrentProcess().MainWindowHandle };
            return base.ShowDialog();
        }

        /// <summary>
        /// The order of these entries must match the switch cases in both selection handlers: index
        /// 0 is All, 1 is Companies and 2 is Groups.
        /// </summary>
        private List<string> filterOptions { get; set; } = new List<string>() { Properties.Resources.Preferences_All, Properties.Resources.Companies, Properties.Resources.Groups };
        /// <summary>
        /// Holds the contacts the user has picked, at most one per Id (MoveToSelected enforces
        /// this). Because it is a BindingList, its adds and removes raise list-change notifications
        /// to anything bound to it.
        /// </summary>
        public BindingList<Contact> SelectedContacts { get; set; } = new BindingList<Contact>();
        /// <summary>
        /// Filled in Window_SourceInitialized, as is contactViewGroups. Its index positions line up
        /// with the entries of cmbContactView, because ReloadComboListBox adds the items in list
        /// order.
        /// </summary>
        internal List<Company> contactViewCompanies = new List<Company>();
        internal List<Group> contactViewGroups = new List<Group>();

        /// <summary>
        /// ReloadChooseFromListBox clears and refills this list in place, so the instance itself is
        /// never replaced.
        /// </summary>
        public List<Contact> Contacts { get; set; } = new List<Contact>();
        internal List<Contact> contactViewContacts = new List<Contact>();
        internal List<Contact> seededContacts = new List<Contact>();

        public AttachContacts()            
        {
            _log = ServiceContainer.Current.Get<ILogSupport>();
            _log.LogDebug(">>AttachContacts");

            InitializeComponent();
            LocalizeStrings();
            _log.LogDebug("<<AttachContacts");
        }

        /// <summary>
        /// Populate all localize text here
        /// </summary>
        private void LocalizeStrings()
        {
            PageHeader.Content = Properties.Resources.AttachContacts_PageHeader;
            grpFilter.Header = Properties.Resources.AttachContacts_Filter;
            lblLookFor.Content = Properties.Resources.AttachContacts_lblLookFor;
            btnNewContact.Content = Properties.Resources.AttachContacts_btnNewContact;
            lblChooseFromContacts.Content = Properties.Resources.AttachContacts_lblChooseFromContacts;
            lblSelectedContacts.Content = Properties.Resources.AttachContacts_lblSelectedContacts;
            chkPrivate.Content = Properties.Resources.AttachContacts_chkPrivate;
            btnCancel.Content = Properties.Resources.AttachContacts_btnCancel;
            btnOK.Content = Properties.Resources.AttachContacts_btnOk;
        }

        /// <summary>
        /// Serves as the predicate of the collection view. When the search box is empty, every item
        /// passes. Otherwise an item passes only if it is a Contact whose FullName contains the
        /// text, ignoring case; for example, "ann" matches "Joanne Smith". Items that are not a
        /// Contact, or have a null FullName, are hidden while text is entered.
        /// </summary>
        private bool ContactFilter(object item)
        {
            bool matched = false;            
            // Get the search text
            string lookfor = txtLookFor.Text;
            if (String.IsNullOrEmpty(lookfor))
            {
                return true;
            }                       
            Contact contact = item as Contact;
            if (contact?.FullName != null)
            {
                matched = contact.FullName.IndexOf(lookfor, StringComparison.OrdinalIgnoreCase) != -1;
            }
            return matched;
        }
        /// <summary>
        /// Case 1 and case 2 call ReloadComboListBox, which sets SelectedIndex to 0. That raises
        /// CmbContactView_SelectionChanged, so the first company's or group's contacts are loaded
        /// before this handler goes on to set the filter.
        /// </summary>
        private void CmbFilterOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _log.LogDebug("CmbFilterOptions_SelectionChanged");
            ComboBox comboBox = (ComboBox)sender;
            int selectedIndex = comboBox.SelectedIndex;
            switch (selectedIndex)
            {
                case 0:
                    // Mimc.ContactView.all
                    cmbContactView.IsEnabled = false;
                    ReloadChooseFromListBox(contactViewContacts);
                    break;
                case 1:
                    // Mimc.ContactView.Companies
                    cmbContactView.IsEnabled = true;
                    ReloadComboListBox(cmbContactView, contactViewCompanies);
                    break;
                case 2:
                    // Mimc.ContactView.Groups
                    cmbContactView.IsEnabled = true;
                    ReloadComboListBox(cmbContactView, contactViewGroups);
                    break;
                default:
                    break;
            }
            // Attaches the filter to the view of whichever collection is currently bound. This
            // step is skipped when nothing is bound yet.
            if(lstChooseFrom.ItemsSource != null)
            {
                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(lstChooseFrom.ItemsSource);
                view.Filter = ContactFilter;
            }
            // Clearing the search text raises txtLookFor_TextChanged, which refreshes the view.
            // With empty text, ContactFilter lets every contact through.
            txtLookFor.Text = string.Empty;
        }
        private void CmbFilterOptions_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            _log.LogDebug(string.Format("CmbFilterOptions_DropDownOpened: {0}", comboBox.IsDropDownOpen));
        }
        private void CmbFilterOptions_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            _log.LogDebug(string.Format("CmbFilterOptions_DropDownClosed: {0}", comboBox.IsDropDownOpen));
        }


        private void CmbContactView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            _log.LogDebug(">>CmbContactView_SelectionChanged");
            // Items.Clear in ReloadComboListBox raises this event with index -1. Returning here
            // keeps -1 from being used as an index into contactViewCompanies or contactViewGroups.
            if (cmbContactView.SelectedIndex == -1) return; //  Data is being loaded


            switch (cmbFilterOptions.SelectedIndex)
            {
                case 1: // Company
                    {
                        if (contactViewCompanies.Any())
                        {
                            // The combo index works as a list index because the combo was filled
                            // from this same list in order. For example, picking the third company
                            // reads contactViewCompanies[2].
                            string companyId = contactViewCompanies[cmbContactView.SelectedIndex].Id;
                            // Loads the company's contacts through the contact service and
                            // materializes them with ToList before the list is reloaded.
                            List<Contact> items = ServiceContainer.Current.Get<IContactService>().LoadSelectedCompanyContacts(companyId).ToList();
                            ReloadChooseFromListBox(items);
                        }
                    }
                    break;
                case 2: // Group
                    {
                        if (contactViewGroups.Any())
                        {
                            // The group lookup works the same way as the company branch, using the
                            // position in contactViewGroups.
                            string groupId = contactViewGroups[cmbContactView.SelectedIndex].Id;
                            List<Contact> items = ServiceContainer.Current.Get<IContactService>().LoadSelectedGroupContacts(groupId).ToList();
                            ReloadChooseFromListBox(items);
                        }
                    }
                    break;
            }
            if(lstChooseFrom.ItemsSource != null)
            {
                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(lstChooseFrom.ItemsSource);
                view.Filter = ContactFilter;
            }
            txtLookFor.Text = string.Empty;
            _log.LogDebug("<<CmbContactView_SelectionChanged");
        }
        private void CmbContactView_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            _log.LogDebug(string.Format("CmbContactView_DropDownOpened: {0}", comboBox.IsDropDownOpen));
        }
        private void CmbContactView_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            _log.LogDebug(string.Format("CmbContactView_DropDownClosed: {0}", comboBox.IsDropDownOpen));
        }
        private void LstChooseFrom_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _log.LogDebug("LstChooseFrom_MouseDoubleClick");
        }        
        private void BtnAddContact_Click(object sender, RoutedEventArgs e)
        {
            _log.LogDebug(">>BtnAddContact_Click");
            MoveToSelected();
            _log.LogDebug("<<BtnAddContact_Click");
        }
        private void BtnRemoveContact_Click(object sender, RoutedEventArgs e)
        {
            _log.LogDebug(">>BtnRemoveContact_Click");
            MoveFromSelected();
            _log.LogDebug("<<BtnRemoveContact_Click");
        }

        /// <summary>
        /// SelectAll selects every item currently in the choose-from list, so MoveToSelected then
        /// adds all of them, skipping any Id already chosen.
        /// </summary>
        private void BtnAddAllContacts_Click(object sender, RoutedEventArgs e)
        {
            _log.LogDebug(">>BtnAddAllContacts_Click");
            lstChooseFrom.SelectAll();
            MoveToSelected();
            _log.LogDebug("<<BtnAddAllContacts_Click");

        }

        private void BtnRemoveAllContacts_Click(object sender, RoutedEventArgs e)
        {
            _log.LogDebug(">>BtnRemoveAllContacts_Click");
            // Selects every chosen contact so that MoveFromSelected removes them all.
            lstSelected.SelectAll();
            MoveFromSelected();
            _log.LogDebug("<<BtnRemoveAllContacts_Click");
        }
        private void LstSelected_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _log.LogDebug("LstSelected_MouseDoubleClick");
        }

        private void ChkPrivate_Checked(object sender, RoutedEventArgs e)
        {
            _log.LogDebug("ChkPrivate_Checked");
        }

        private void ChkPrivate_Unchecked(object sender, RoutedEventArgs e)
        {
            _log.LogDebug("ChkPrivate_Unchecked");
        }
        private void BtnNewContact_Click(object sender, RoutedEventArgs e)
        {
        }
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            _log.LogDebug("BtnOK_Click");
            // On a modal window, setting DialogResult closes it and becomes the value returned by
            // ShowDialog.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _log.LogDebug("BtnCancel_Click");
            DialogResult = false;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            _log.LogDebug("Window_Activated");
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            _log.LogDebug("Window_Deactivated");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _log.LogDebug(">>Window_Loaded");
            _log.LogDebug("<<Window_Loaded");
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            _log.LogDebug("Window_Unloaded");
        }

        /// <summary>
        /// Initialized fires before SourceInitialized, so the filter combo already holds its three
        /// entries when Window_SourceInitialized selects index 0.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            _log.LogDebug(">>Window_Initialized");

            // Fil up the Combo with filter options
            filterOptions.ForEach(s => cmbFilterOptions.Items.Add(s));
            _log.LogDebug("<<Window_Initialized");
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            _log.LogDebug(">>Window_SourceInitialized");
            // Companies and groups must be loaded before SelectedIndex is set, because that
            // assignment raises CmbFilterOptions_SelectionChanged, which reads these lists.
            contactViewCompanies = ServiceContainer.Current.Get<ICompanyService>().Companies;
            contactViewGroups = ServiceContainer.Current.Get<IGroupService>().Groups;
            cmbFilterOptions.SelectedIndex = 0;
            _log.LogDebug("<<Window_SourceInitialized");
        }
        /// <summary>
        /// Scans the choose-from items in order and returns the first one whose Id equals the given
        /// contact's Id. A null argument, or no match, gives null.
        /// </summary>
        private Contact FindContact(Contact contact)
        {
            Contact foundContact = null;
            if (contact == null) return null;
            foreach (Contact item in lstChooseFrom.Items)
            {
                if (item.Id != contact.Id)
                {
                    continue;
                }
                foundContact = item;
                break;
            }
            return foundContact;
        }
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            _log.LogDebug(">>Window_ContentRendered");
            _log.LogDebug("<<Window_ContentRendered");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _log.LogDebug("Window_Closing");
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _log.LogDebug("Window_Closed");
        }
        /// <summary>
        /// Clears the selector, adds the items in enumeration order, then selects the first entry.
        /// Clearing raises a selection change with index -1 before the new selection is made.
        /// </summary>
        private void ReloadComboListBox(Selector list, System.Collections.IEnumerable items, string noValuesValue = "")
        {
            list.Items.Clear();
            foreach (var item in items) list.Items.Add(item);
            list.SelectedIndex = 0;
        }
        /// <summary>
        /// Replaces the contents of Contacts in place with the given items, then selects the first
        /// row of the choose-from list.
        /// </summary>
        private void ReloadChooseFromListBox(List<Contact> items, string noValuesValue = "")
        {
            Contacts.Clear();
            foreach (var item in items) Contacts.Add(item);            
            lstChooseFrom.SelectedIndex = 0;
        }

        /// <summary>
        /// Handles move contacts to selected list
        /// </summary>
        private void MoveToSelected()
        {
            // With nothing selected there is nothing to add.
            if (lstChooseFrom.SelectedItems.Count == 0) return;            
            // Contacts are added in the order they were selected, each only once. The source list
            // is left unchanged.
            foreach(Contact contact in lstChooseFrom.SelectedItems)
            {
                // Duplicates are detected by Id rather than by reference. So the same contact,
                // loaded again as a new object through another company or group, is still added
                // only once.
                if (!SelectedContacts.Any(c => c.Id == contact.Id)) SelectedContacts.Add(contact);
            }
        }

        /// <summary>
        /// Handles removing contacts from Selected list
        /// </summary>
        private void MoveFromSelected()
        {
            Contact contact;
            // Each pass removes the first selected item. If Remove reports that the item was not
            // in SelectedContacts, the selection would not shrink, so the loop stops instead of
            // repeating forever.
            while (lstSelected.SelectedItems.Count > 0)
            {
                contact = (Contact)lstSelected.SelectedItems[0];
                // Remove the contact from lstSelected.ItemSource
                if (!SelectedContacts.Remove(contact)) break;
            }
        }

        private void txtLookFor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh re-runs ContactFilter over every item using the text now in the box.
            var items = CollectionViewSource.GetDefaultView(lstChooseFrom.ItemsSource);            
            items.Refresh();            
        }

        public delegate void AddChosenContact(string fullname, string contactId);
    }
}
