/*
 * Backs an address-book dialog that lists contacts from the Web API, either page by page through a
 * filtered, ordered query or as the members of one chosen group, and lets the user collect
 * addresses from them. In email-compose mode, chosen contacts are merged into semicolon-separated
 * To, CC and BCC strings that OK writes back to the Outlook mail item. In contact-picker mode,
 * they go into the Selected list, which OK adds to an appointment's recipients. The view reaches
 * it through the ICommand properties and change notifications, and must supply
 * GetSelectedItemsCallback for the grid selection plus the close and cancel callbacks. Search,
 * paging and group loading all replace the one shared Contacts list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ActOutlookAddIn.Annotations;
using ActOutlookAddIn.Services;
using ActOutlookAddIn.WPF;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Repository;
using ActOutlookAddIn.Properties;

namespace ActOutlookAddIn.Dialogs
{
    public class ActAddressBookViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// One-based page number used to build the query offset; group view sets it to 0, which
        /// makes CanMovePrevious false.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Rows requested per query and also the step of the offset, so page 3 skips 200 rows.
        /// </summary>
        private int _pageSize = 100;
        private readonly bool _canMoveNext = true;
        private readonly IApiClient _client;
        private readonly ILogSupport _logSupport;
        private string _searchValue;
        /// <summary>
        /// The Outlook item the dialog was opened for, if any; DoOk writes to it and then releases
        /// the COM reference.
        /// </summary>
        private object _item;

        /// <summary>
        /// Shared setup that both other constructors run first through this(); it captures the
        /// dispatcher of the constructing thread, which group loading later uses to change bound
        /// lists on that thread.
        /// </summary>
        public ActAddressBookViewModel()
        {
            IsSearchView = true;
            Groups = new BindingList<GroupItem>();
            ConfigureCommands();
            _UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        private string _toAddresses;
        private string _ccAddresses;
        private string _bccAddresses;
        private SearchBy _fieldSearchBy;
        private Act.Outlook.WebAPI.Contracts.Contact _selectedContact;

        private bool _isEmailCompose;
        private bool _isContactPicker;
        /// <summary>
        /// Set through Mode, which keeps IsContactPicker and IsEmailCompose in step with it.
        /// </summary>
        private ViewMode _mode;

        private bool CanAddToAddress(object context)
        {
            return true;
        }

        /// <summary>
        /// The three add commands differ only in which address string AddSelectedToEmail merges
        /// into.
        /// </summary>
        private void AddToAddress(object context)
        {
            AddSelectedToEmail(EmailTarget.To);
        }

        private bool CanAddCcAddress(object context)
        {
            return true;
        }

        private void AddCcAddress(object context)
        {
            AddSelectedToEmail(EmailTarget.CC);
        }

        private bool CanAddBccAddress(object context)
        {
            return true;
        }

        private void AddBccAddress(object context)
        {
            AddSelectedToEmail(EmailTarget.BCC);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool CanDoSearch(object context)
        {
            return true;
        }

        /// <summary>
        /// Entry point of the search command and of Preload; the reset means a new filter never
        /// starts on a page past the end of its results.
        /// </summary>
        public async Task ExecuteSearch(object context)
        {
            CurrentPage = 1; // reset every search request to first page
            await ExecuteSearchInternal();
        }

        /// <summary>
        /// This is so we can call the search internal after page 1 without changing the Current Page to 1 in the
        /// other methods
        /// </summary>
        /// <returns></returns>
        public async Task ExecuteSearchInternal()
        {
            // Example: page 3 with 100 rows gives Top 100 and Skip 200, so rows 201 to 300 in
            // full-name order.
            var options = new QueryOptions
            {
                OrderBy = "fullName",
                Top = _pageSize,
                // Odata requires zero offset for page 1
                Skip = (_currentPage - 1) * _pageSize
            };

            // Both branches keep only contacts that have an email address; a search value adds a
            // contains-match on the field picked by FieldSearchBy, with email address used for any
            // choice other than company or name.
            if (!string.IsNullOrEmpty(SearchValue))
            {
                string searchField;
                switch (FieldSearchBy)
                {
                    case SearchBy.Company:
                        searchField = "company";
                        break;
                    case SearchBy.Name:
                        searchField = "fullName";
                        break;
                    default:
                        searchField = "emailAddress";
                        break;
                }
                options.Filter = OData.And(
                    OData.Contains(searchField, SearchValue),
                    OData.NotEqual("emailAddress", null)).Render();
            }
            else
            {
                options.Filter = OData.NotEqual("emailAddress", null).Render();
            }

            CancellationToken token = new CancellationToken();

            try
            {
                var response = await _client.ContactsGetAsync(options, token);

                if (response != null)
                {
                    // Only an OK response replaces the list and page count; any other status, or a
                    // thrown error that goes to the log, leaves the previous contacts in place.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        PageCount = response.Pages;
                        Contacts.Clear();
                        foreach (var contact in response.Result)
                        {
                            Contacts.Add(contact);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex,"ExecuteSearchInternal");
            }

            // An empty result steps back one page and searches again; MovePrevious acts only above
            // page 1, so an empty first page simply stays empty.
            if (_currentPage > 0 && Contacts.Count == 0)
                MovePrevious(null);
        }

        /// <summary>
        /// Merges the grid selection into one of the three address strings without repeating an
        /// address already there, e.g. "a@x;b@x" plus selected b@x and c@x gives "a@x;b@x;c@x". The
        /// match is exact and case-sensitive. GetSelectedItemsCallback must be set before a command
        /// reaches this, since invoking a null delegate throws.
        /// </summary>
        private void AddSelectedToEmail(EmailTarget target)
        {
            var selected = GetSelectedItemsCallback.Invoke();
            if (selected == null || selected.Count == 0)
                return;

            string address = string.Empty;
            switch (target)
            {
                case EmailTarget.To:
                    address = ToAddresses;
                    break;
                case EmailTarget.BCC:
                    address = BccAddresses;
                    break;
                case EmailTarget.CC:
                    address = CcAddresses;
                    break;
            }

            // An empty or null string starts an empty list, rather than the single empty entry
            // that splitting "" would give.
            List<string> uniqueList = !string.IsNullOrEmpty(address) ? address.Split(';').ToList() : new List<string>();
            foreach (Act.Outlook.WebAPI.Contracts.Contact contact in selected)
                if (!uniqueList.Contains(contact.EmailAddress))
                    uniqueList.Add(contact.EmailAddress);

            switch (target)
            {
                case EmailTarget.To:
                    ToAddresses = string.Join(";", uniqueList);
                    break;
                case EmailTarget.BCC:
                    BccAddresses = string.Join(";", uniqueList);
                    break;
                case EmailTarget.CC:
                    CcAddresses = string.Join(";", uniqueList);
                    break;
            }
        }

        /// <summary>
        /// Filled by LoadGroups the first time group view is turned on.
        /// </summary>
        public BindingList<GroupItem> Groups { get; set; }

        private bool _isGroupView;
        private GroupItem _selectedGroup;
        private bool _groupsSearched;
        private System.Windows.Threading.Dispatcher _UIDispatcher;
        private bool _isSearchView;
        private int _pageCount;

        /// <summary>
        /// Turning this on the first time starts LoadGroups on a worker thread; _groupsSearched is
        /// set as soon as that load starts, so later toggles never load again.
        /// </summary>
        public bool IsGroupView
        {
            get { return _isGroupView; }
            set
            {
                if (_isGroupView == value)
                    return;

                _isGroupView = value;
                if (_isGroupView && !_groupsSearched)
                {
                    System.Threading.Tasks.Task.Run(LoadGroups);
                }

                // Group members are not paged, so page 0 here disables the previous-page command.
                if (IsGroupView)
                    _currentPage = 0;

                OnPropertyChanged(nameof(IsGroupView));
                // Asks WPF to re-run CanExecute on the commands so the paging buttons reflect the
                // new page.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool IsSearchView
        {
            get { return _isSearchView; }
            set
            {
                if (_isSearchView == value)
                    return;

                _isSearchView = value;
                OnPropertyChanged(nameof(IsSearchView));
            }
        }


        /// <summary>
        /// Reads the groups from the service container's group service and adds them to Groups
        /// through the captured dispatcher, because this runs on a worker thread and Groups is
        /// bound to the view; Invoke blocks until all adds finish.
        /// </summary>
        private async Task LoadGroups()
        {
            var groupService = ServiceContainer.Current.Get<IGroupService>();
            _groupsSearched = true;
            _UIDispatcher.Invoke(() =>
            {
                foreach (var c in groupService.Groups)
                {
                    Groups.Add(new GroupItem() { Name = c.Name, Id = c.Id });
                }
            });

        }

        /// <summary>
        /// A non-null group chosen while searching by group queues SetGroup on the dispatcher;
        /// clearing it to null, as FieldSearchBy does, loads nothing.
        /// </summary>
        public GroupItem SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                if (_selectedGroup == value)
                    return;

                _selectedGroup = value;
                if (_selectedGroup != null && FieldSearchBy == SearchBy.Group)
                {
                    _UIDispatcher.InvokeAsync(() => SetGroup(_selectedGroup.Id));
                }

                OnPropertyChanged(nameof(SelectedGroup));
            }
        }

        /// <summary>
        /// Replaces Contacts with every member of the group in one call, without paging or the
        /// email-address filter; a null or non-OK response leaves the list unchanged.
        /// </summary>
        private async Task SetGroup(string groupId)
        {
            
            IGroupsClient groups = ServiceContainer.Current.Get<IGroupsClient>();

            var response = await groups.ContactsGetAsync(groupId);
            
            if (response != null && response.StatusCode == HttpStatusCode.OK)
            {
                Contacts.Clear();
                foreach (var contact in response.Result)
                {
                    Contacts.Add(contact);
                }
            }
        }
        
        private ViewMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value) return;

                _mode = value;
                // Both flags are recomputed from the mode on every change.
                IsContactPicker = _mode == ViewMode.ContactPicker;
                IsEmailCompose = _mode == ViewMode.EmailCompose;

                OnPropertyChanged(nameof(Mode));
            }
        }

        public string SearchValue
        {
            get { return _searchValue; }
            set
            {
                if (value == _searchValue) return;

                _searchValue = value;
                OnPropertyChanged(nameof(SearchValue));
            }
        }

        /// <summary>
        /// Setting it re-queries commands so the remove button enables only while a contact is
        /// chosen.
        /// </summary>
        public Act.Outlook.WebAPI.Contracts.Contact SelectedContact
        {
            get { return _selectedContact; }
            set
            {
                if (_selectedContact == value)
                    return;
                _selectedContact = value;
                OnPropertyChanged(nameof(SelectedContact));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Both lists are created only by the constructors that take a client.
        /// </summary>
        public BindingList<Act.Outlook.WebAPI.Contracts.Contact> Contacts { get; set; }
        public BindingList<Act.Outlook.WebAPI.Contracts.Contact> Selected { get; set; }

        /// <summary>
        /// Moving into or out of group search clears the list, the search text and the chosen
        /// group, because page results and group members do not mix; a change between other fields
        /// keeps the current list.
        /// </summary>
        public SearchBy FieldSearchBy
        {
            get { return _fieldSearchBy; }
            set
            {
                if (_fieldSearchBy == value)
                    return;

                if (value == SearchBy.Group || _fieldSearchBy == SearchBy.Group)
                {
                    Contacts.Clear();
                    SearchValue = string.Empty;
                    SelectedGroup = null;
                }

                _fieldSearchBy = value;
                // Setting IsGroupView may start the one-time group load and sets the page to 0;
                // the search panel shows only outside group view.
                IsGroupView = _fieldSearchBy == SearchBy.Group;
                IsSearchView = !IsGroupView;
                OnPropertyChanged(nameof(FieldSearchBy));
            }
        }

        /// <summary>
        /// Semicolon-separated addresses, filled from the mail item's recipients on construction
        /// and written back to it by DoOk.
        /// </summary>
        public string ToAddresses
        {
            get { return _toAddresses; }
            set
            {
                if (_toAddresses == value)
                    return;
                _toAddresses = value;
                OnPropertyChanged(nameof(ToAddresses));
            }
        }

        public string CcAddresses
        {
            get { return _ccAddresses; }
            set
            {
                if (_ccAddresses == value)
                    return;
                _ccAddresses = value;
                OnPropertyChanged(nameof(CcAddresses));
            }
        }

        public string BccAddresses
        {
            get { return _bccAddresses; }
            set
            {
                if (_bccAddresses == value)
                    return;
                _bccAddresses = value;
                OnPropertyChanged(nameof(BccAddresses));
            }
        }

        #region Commands
        public ICommand DoSearch { get; set; }
        public ICommand AddSelectedToItems { get; set; }
        public ICommand AddSelectedCcItems { get; set; }
        public ICommand AddSelectedBccItems { get; set; }
        public ICommand ClearToCommand { get; set; }
        public ICommand ClearCcCommand { get; set; }
        public ICommand ClearBccCommand { get; set; }
        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand AddSelectedContactCommand { get; set; }
        public ICommand RemoveSelectedContactCommand { get; set; }
        public ICommand MovePreviousCommand { get; set; }
        public ICommand MoveNextCommand { get; set; }
        #endregion Commands


        /// <summary>
        /// Values at or above PageCount become PageCount, e.g. PageCount 5 and value 7 give 5, but
        /// never less than page 1. A value of 0 leaves the page unchanged. The change event is
        /// raised whenever the value differs, even if the page stays the same.
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // Example: before the first search PageCount is 0, so ExecuteSearch's 1 is not
                // below it and becomes Math.Max(0, 1), which is 1.
                if (value != _currentPage)
                {
                    if (value == 0)
                    {
                        value = 1;
                    }
                    else if (value < PageCount)
                        _currentPage = value;
                    else
                        _currentPage = Math.Max(PageCount, 1);

                    
                    OnPropertyChanged(nameof(CurrentPage));
                }
            }
        }
        
        /// <summary>
        /// Paging buttons change state only when InvalidateRequerySuggested runs, as it does after
        /// paging and view changes.
        /// </summary>
        private bool CanMovePrevious(object context)
        {
            return _currentPage > 0;
        }

        /// <summary>
        /// Changes the field directly, bypassing the CurrentPage clamp, and raises the change
        /// itself after the search finishes.
        /// </summary>
        private async void MovePrevious(object context)
        {
            if (_currentPage > 1)
            {
                _currentPage--; 
                await ExecuteSearchInternal();
                CommandManager.InvalidateRequerySuggested();
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        public bool CanMoveNext(object context)
        {
            return _canMoveNext;
        }

        /// <summary>
        /// Increments without an upper bound; if page 6 of 5 comes back empty,
        /// ExecuteSearchInternal steps back and searches page 5 again.
        /// </summary>
        public async void MoveNext(object context)
        {
            _currentPage++;
            await ExecuteSearchInternal();
            CommandManager.InvalidateRequerySuggested();
            OnPropertyChanged(nameof(CurrentPage));
        }

        public bool CanOk(object context)
        {
            return true;
        }

        /// <summary>
        /// A mail item has its To, CC and BCC replaced wholesale by the three strings, so addresses
        /// removed in the dialog leave the mail too; an appointment only gains recipients from
        /// Selected and never loses any.
        /// </summary>
        public void DoOk(object context)
        {
            if (_item != null)
            {
                if (_item is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    var email = _item as Microsoft.Office.Interop.Outlook.MailItem;
                    email.To = _toAddresses;
                    email.CC = _ccAddresses;
                    email.BCC = _bccAddresses;
                }
                else if (_item is Microsoft.Office.Interop.Outlook.AppointmentItem)
                {
                    if (Selected != null && Selected.Count > 0)
                    {
                        var appt = _item as Microsoft.Office.Interop.Outlook.AppointmentItem;
                        if (appt.Recipients.Count == 0)
                        {
                            foreach (var select in Selected)
                            {
                                appt.Recipients.Add(select.EmailAddress);
                            }
                        }
                        else
                        {
                            foreach (var select in Selected)
                            {
                                bool found = false;
                                // Outlook's Recipients collection is indexed from 1; each
                                // recipient reference is released after its comparison, whether or
                                // not it matched.
                                for (int n = 1; n <= appt.Recipients.Count; ++n)
                                {
                                    var recipient = appt.Recipients[n];
                                    // A recipient counts as present if either its address or its
                                    // display name equals the contact's email, ignoring case.
                                    if (string.Compare(recipient.Address,select.EmailAddress,
                                            StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(recipient.Name, select.EmailAddress,
                                            StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            found = true;
                                            System.Runtime.InteropServices.Marshal.ReleaseComObject(recipient);
                                            break;
                                        }
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(recipient);
                                }

                                if (!found)
                                {
                                    appt.Recipients.Add(select.EmailAddress);
                                }
                            }
                        }
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(appt);
                        _item = null; // released above, as appt
                    }
                }
            }
            // Reached for a mail item, for an appointment with nothing selected, or for any other
            // item type, so the item reference is released exactly once.
            if (_item != null)
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_item);

            // By now _item has been released and is not written again.
            CloseRequestCallback?.Invoke();
        }

        private string MergeAddresses(string selectedAddresses,string mailItemAddresses)
        {
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(selectedAddresses))
                list.AddRange(selectedAddresses.Split(';'));
            if (string.IsNullOrEmpty(mailItemAddresses))
                return string.Join(";",list);

            string[] mailItemAddress = mailItemAddresses.Split();
            foreach (var address in mailItemAddress)
                if (!list.Contains(address))
                    list.Add(address);

            return string.Join(";", list);
        }

        public bool CanCancel(object context)
        {
            return true;
        }

        public void DoCancel(object context)
        {
            CancelRequestCallback?.Invoke();
        }

        public Func<List<Act.Outlook.WebAPI.Contracts.Contact>> GetSelectedItemsCallback { get; set; }
        public Action CancelRequestCallback { get; set; }
        public Action CloseRequestCallback { get; set; }

        /// <summary>
        /// Each command pairs a CanExecute predicate with its action; DoSearch is the only
        /// asynchronous one.
        /// </summary>
        private void ConfigureCommands()
        {
            DoSearch = new CommandBaseAsync(CanDoSearch, ExecuteSearch);
            AddSelectedToItems = new CommandBase(CanAddToAddress, AddToAddress);
            AddSelectedCcItems = new CommandBase(CanAddCcAddress, AddCcAddress);
            AddSelectedBccItems = new CommandBase(CanAddBccAddress, AddBccAddress);
            ClearToCommand = new CommandBase((c) => { return true; }, (c) => ToAddresses = string.Empty);
            ClearCcCommand = new CommandBase((c) => { return true; }, (c) => CcAddresses = string.Empty);
            ClearBccCommand = new CommandBase((c) => { return true; }, (c) => BccAddresses = string.Empty);
            OKCommand = new CommandBase(CanOk, DoOk);
            CancelCommand = new CommandBase(CanCancel, DoCancel);
            AddSelectedContactCommand = new CommandBase(CanAddSelectedContact, DoAddSelectedContact);
            RemoveSelectedContactCommand = new CommandBase(CanRemoveContact, DoRemoveContact);
            MovePreviousCommand = new CommandBase(CanMovePrevious, MovePrevious);
            MoveNextCommand = new CommandBase(CanMoveNext, MoveNext);
        }

        /// <summary>
        /// Contact-picker mode with no Outlook item, so OK writes nothing and only closes.
        /// </summary>
        public ActAddressBookViewModel(IApiClient client, ILogSupport logSupport) : this()
        {
            _client = client;
            _logSupport = logSupport;
            Contacts = new BindingList<Act.Outlook.WebAPI.Contracts.Contact>();
            Selected = new BindingList<Act.Outlook.WebAPI.Contracts.Contact>();
            Mode = ViewMode.ContactPicker;
        }

        /// <summary>
        /// Starts as contact picker; only a mail item switches to email compose and pre-fills the
        /// address fields, while an appointment or any other item keeps picker mode and is used
        /// only by DoOk.
        /// </summary>
        public ActAddressBookViewModel(IApiClient client, ILogSupport logSupport, object item) : this()
        {
            _client = client;
            _logSupport = logSupport;
            Contacts = new BindingList<Act.Outlook.WebAPI.Contracts.Contact>();
            Selected = new BindingList<Act.Outlook.WebAPI.Contracts.Contact>();
            Mode = ViewMode.ContactPicker;
            if (item != null)
            {
                _item = item;
                if (_item is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    Mode = ViewMode.EmailCompose;
                    Microsoft.Office.Interop.Outlook.MailItem email = _item as Microsoft.Office.Interop.Outlook.MailItem;

                    List<string> toaddresses = new List<string>();
                    List<string> ccAddresses = new List<string>();
                    List<string> bccAddresses = new List<string>();

                    // Recipients are sorted into To, CC and BCC by their type and each list is
                    // joined with semicolons, so a mail with no CC gives an empty CcAddresses.
                    foreach (Microsoft.Office.Interop.Outlook.Recipient r in email.Recipients)
                    {
                        switch ((Microsoft.Office.Interop.Outlook.OlMailRecipientType)r.Type)
                        {
                            case Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo:
                                toaddresses.Add(r.Address);
                                break;
                            case Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC:
                                ccAddresses.Add(r.Address);
                                break;
                            case Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC:
                                bccAddresses.Add(r.Address);
                                break;
                        }

                    }
                    ToAddresses = string.Join(";", toaddresses);
                    CcAddresses = string.Join(";", ccAddresses);
                    BccAddresses = string.Join(";", bccAddresses);

                }
            }
        }

        public bool IsEmailCompose
        {
            get { return _isEmailCompose; }
            set
            {
                if (_isEmailCompose == value) return;

                _isEmailCompose = value;
                OnPropertyChanged(nameof(IsEmailCompose));
            }
        }

        public bool IsContactPicker
        {
            get { return _isContactPicker; }
            set
            {
                if (_isContactPicker == value) return;

                _isContactPicker = value;
                OnPropertyChanged(nameof(IsContactPicker));
            }
        }

        public bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Loads page 1 with no filter text so the dialog opens already showing contacts.
        /// </summary>
        public async Task Preload()
        {
            await ExecuteSearch(null);
        }

        public bool CanAddSelectedContact(object context)
        {
            return true;
        }

        /// <summary>
        /// Adds the grid selection to Selected, skipping contacts whose Id is already there;
        /// duplicates here are judged by Id, not by address as in the email fields.
        /// </summary>
        public void DoAddSelectedContact(object context)
        {
            var selected = GetSelectedItemsCallback.Invoke();
            if (selected != null &&  selected.Count > 0)
            {
                foreach (var contact in selected)
                {
                    var exists = Selected.FirstOrDefault(c => c.Id == contact.Id);
                    if (exists == null)
                        Selected.Add(contact);
                }
            }

        }

        public bool CanRemoveContact(object context)
        {
            return _selectedContact != null;
        }

        public void DoRemoveContact(object context)
        {
            if (_selectedContact != null)
            {
                Selected.Remove(_selectedContact);
            }
        }

        /// <summary>
        /// Total pages reported by the last successful search; CurrentPage clamps to it.
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                if (_pageCount == value) return;

                _pageCount = value;
                OnPropertyChanged(nameof(PageCount));
            }
        }

        /// <summary>
        /// Clears both panel flags without changing Mode.
        /// </summary>
        public void HideSelectors()
        {
            IsContactPicker = false;
            IsEmailCompose = false;
        }
    }
}
