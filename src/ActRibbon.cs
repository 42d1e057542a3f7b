/*
 * Drives the Act! tab on the Outlook Explorer ribbon. Each button handler reads the current
 * selection of the first Explorer window, turns the selected mails into MailItemData, and calls
 * the contact, activity or preference services resolved from ServiceContainer. Results are
 * reported to the user through the notification service. The log and notification services are
 * resolved in ActRibbon_Load, so that event must run before any click handler. The Enabled
 * property switches the action buttons on or off as a group and checks, on each set, whether the
 * initial preference setup has been done. Most service calls block on Task.Result on the calling
 * thread, while Create Contact and Change Preferences open their WPF dialogs through a Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Repository;
using Act.Outlook.WebAPI.Contracts;
using ActOutlookAddIn.Services;
using ActOutlookAddIn.Dialogs;
using ActOutlookAddIn.Properties;
using static ActOutlookAddIn.HistoryRecordingOptions;
using static ActOutlookAddIn.OutlookApplication;

namespace ActOutlookAddIn
{
    public partial class ActRibbon
    {
        /// <summary>
        /// Resolved in ActRibbon_Load and null until then; every click handler writes to it, so a
        /// click before Load would fail on the first log call.
        /// </summary>
        private ILogSupport _log;
        /// <summary>
        /// Also resolved in ActRibbon_Load. Background tasks use it only from inside
        /// Dispatcher.BeginInvoke, so notifications are raised on the dialog's dispatcher thread.
        /// </summary>
        private INotificationService _notifications;

        /// <summary>
        /// The base class needs the ribbon factory from Globals before InitializeComponent runs,
        /// because the designer code creates every tab, group and button through this.Factory.
        /// </summary>
        public ActRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            // Builds the tab, groups and buttons. All the action buttons start disabled, except
            // Learn More and Address Book, until the Enabled property is set.
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the ribbon UI loads. It resolves the shared services and replaces the
        /// designer's literal labels and screen tips with values from Resources.
        /// </summary>
        private void ActRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            // Services come from the process-wide ServiceContainer rather than the constructor, so
            // they are read at load time, after the container has been filled.
            _log = ServiceContainer.Current.Get<ILogSupport>();
            _notifications = ServiceContainer.Current.Get<INotificationService>();

            _log.BeginMethod("ActRibbon_Load");

            // Only the labels and tips are overwritten here; images, sizes, enabled state and
            // click wiring stay as the designer set them.
            this.CreateActivity.Label = Resources.ActRibbon_CreateActivity;

            this.ActTab.Label = Resources.ActRibbon_act;                                    // "Act!" tab

            this.Contacts.Label = Resources.ActRibbon_Create;                               // "Create" ribbon group
            this.CreateContact.Label = Resources.ActRibbon_CreateContact;                   // "Create Contact" button
            this.CreateContact.ScreenTip = Resources.ActRibbon_CreateContact_Tip;

            this.Activities.Label = Resources.ActRibbon_Activities;                         // "Attach" ribbon group
            this.AttachToContacts.Label = Resources.ActRibbon_AttachContacts;
            this.AttachToContacts.ScreenTip = Resources.ActRibbon_AttachContactsTip;

            this.QuickAttachToContacts.Label = Resources.ActRibbon_QuickAttach;             // "Quick Attach"
            this.QuickAttachToContacts.ScreenTip = Resources.ActRibbon_QuickAttachTip;
            this.Preferences.Label = Resources.ActRibbon_Preferences;                       // "Settings" ribbon group
            this.SynchronizeNow.Label = Resources.ActRibbon_SyncNow;
            this.ChangePreferences.Label = Resources.ActRibbon_ChangePreferences;

            this.grpInfo.Label = Resources.ActRibbon_grpInfo;
            this.btnLearnMore.Label = Resources.ActRibbon_btnLearnMore;
            // The Address Book button reuses the address book dialog's title string as its label.
            this.btnAddressBook.Label = Resources.ActAddressBook_Title;

            _log.EndMethod("ActRibbon_Load");
        }

        /// <summary>
        /// Returns a drop-down item made by the ribbon factory with only its label set. Ribbon
        /// items have to come from Factory rather than being constructed directly.
        /// </summary>
        private RibbonDropDownItem CreateRibbonItem(string label)
        {
            var ribbonItem = Factory.CreateRibbonDropDownItem();
            ribbonItem.Label = label;
            return ribbonItem;
        }

        /// <summary>
        /// Reading gives true only when all seven listed buttons are enabled; Synchronize Now and
        /// Learn More are not part of the check. Setting assigns the same value to those seven
        /// buttons through one chained assignment.
        /// </summary>
        public bool Enabled
        {
            get { return this.CreateContact.Enabled 
                    && this.QuickAttachToContacts.Enabled 
                    && this.AttachToContacts.Enabled 
                    && this.CreateActivity.Enabled 
                    && this.ScheduleActivity.Enabled
                    && this.btnAddressBook.Enabled
                    && this.ChangePreferences.Enabled; }
            // Every set, true or false, ends by calling CheckIfPreferencesAreInitialized. Setting
            // this property can therefore show a message box when the API client is connected and
            // preferences have never been set up.
            set
                {
                // Schedule Activity gets enabled here too, but it stays hidden because the
                // designer leaves its Visible flag false.
                this.CreateContact.Enabled =
                    this.QuickAttachToContacts.Enabled =
                    this.AttachToContacts.Enabled =
                    this.CreateActivity.Enabled =
                    this.ScheduleActivity.Enabled =
                    this.btnAddressBook.Enabled =
                    this.ChangePreferences.Enabled = value;
                // Runs after the buttons change state, so the setup prompt appears over a ribbon
                // that is already enabled.
                CheckIfPreferencesAreInitialized();
            }
        }


        /// <summary>
        /// Disables the button for the span of the StartSync call so a second click cannot start
        /// another sync through it. It is re-enabled on both the success path and the exception
        /// path.
        /// </summary>
        private void SynchronizeNow_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                _log.BeginMethod("SynchronizeNow_Click");
                this.SynchronizeNow.Enabled = false;
                // A new helper is built on each click, configured for the Windows provider type,
                // and asked for an Outlook sync.
                AddinISPAHelper ispaHelper = new AddinISPAHelper(AddinISPAHelper.ServiceProviderType.Windows);
                ispaHelper.StartSync(AddinISPAHelper.SyncRequestType.Outlook);
                this.SynchronizeNow.Enabled = true;
                _log.EndMethod("SynchronizeNow_Click");
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "SynchronizeNow_Click");
                this.SynchronizeNow.Enabled = true;
            }
        }

        /// <summary>
        /// Opens the New Contact dialog pre-filled with the sender of the single selected mail. The
        /// contact is saved from a background task once the dialog is confirmed.
        /// </summary>
        private void CreateContact_Click(object sender, RibbonControlEventArgs e)
        {
            _log.BeginMethod("CreateContact_Click");

            dynamic mailItem;
            // Outlook selections are 1-based, so index 1 is the first selected item. The handler
            // stops quietly when that item is not a mail.
            if ((mailItem = ExplorerWindows[0].Selection[1] as Outlook.MailItem) == null) return;
            // With more than one item selected nothing happens, even though the first item is a
            // mail.
            if (ExplorerWindows[0].Selection.Count > 1) return; // Create Contact for first only

            // The sender's address and display name, taken from this wrapper, seed the dialog
            // fields.
            var mid = new MailItemData((Outlook.MailItem)mailItem); // Pulls in the related Outlook object model data for this Outlook.MailItem.
            var contactService = ServiceContainer.Current.Get<IContactService>();

            try
            {
                // The dialog is created on the calling thread, so its Dispatcher belongs to that
                // thread. Showing it, and later raising notifications, are marshalled back to that
                // dispatcher.
                var newContact = new Dialogs.NewContact()
                {
                    NewContact_EmailAddress = mid.Originator.EmailAddress,
                    NewContact_ContactName = mid.Originator.DisplayName,
                    Height = 580
                };
                // The dialog is shown and the contact saved inside a task, so this click handler
                // returns before the user has answered the dialog.
                Task.Run(async () =>
                {
                    // Captured by the dispatched lambda. It is read only after the awaited
                    // BeginInvoke has completed, which means after ShowDialog has returned.
                    var dialogResult = false;
                    var dispatcher = newContact.Dispatcher;
                    await dispatcher.BeginInvoke((Action)(() =>
                    {
                        // A null dialog result, such as the window being closed, counts as cancel.
                        dialogResult = newContact.ShowDialog(doInterop: true) ?? false;
                    })); // This dispatcher call is how we are able to get our Wpf Dialog window to be modal over the Winforms GUI.

                    if (dialogResult)
                    {
                        var theContact = newContact.TheContact;
                        // The service returns the new contact's id; a null id is treated as a
                        // failed create.
                        theContact.Id = await contactService.AddContact(theContact);

                        _log.LogDebug($"CreateContact_Click * AddContact(<{theContact.FullName}/{theContact.EmailAddress}>)");

                        if (theContact.Id != null)
                        {
                            _log.LogDebug($"CreateContact_Click * contact id: {theContact.Id}");

                            await dispatcher.BeginInvoke((Action)(() =>
                            {
                                // The success message is the resource prefix followed directly by
                                // the contact's full name.
                                _notifications.ShowNotification("Create Contact", $"{Resources.ActRibbon_ContactCreated}{theContact.FullName}");
                            }));
                        }
                        else
                        {
                            await dispatcher.BeginInvoke((Action)(() =>
                            {
                                _notifications.ShowNotification("Create Contact", Resources.ActRibbon_FailContact);
                            }));
                        }
                    }
                }).ContinueWith(t =>
                {
                    // An exception inside the task is logged here and reported as a failure.
                    _log.LogError(t.Exception.GetBaseException(), "CreateContact_Click");
                    // Runs only when the task faulted, so a failure in AddContact or in the dialog
                    // shows the same failure notification as a null id.
                    newContact.Dispatcher.BeginInvoke((Action)(() => _notifications.ShowNotification("Create Contact", Resources.ActRibbon_FailContact)));
                }, TaskContinuationOptions.OnlyOnFaulted);
                // This logs when the background task is started, not when it finishes.
                _log.LogDebug("<<CreateContact_Click");
            }
            catch (Exception ex)
            {
                // Catches only errors raised before the task starts, such as building MailItemData
                // or the dialog. Failures inside the task go through the continuation above.
                _log.LogError(ex, "CreateContact_Click");
            }
        }

        /// <summary>
        /// Lets the user pick Act! contacts in the address book dialog, then records one history
        /// entry per selected mail against all the picked contacts.
        /// </summary>
        private void AttachToContacts_Click(object sender, RibbonControlEventArgs e)
        {
            _log.LogDebug($">>AttachToContacts_Click: Id {e.Control.Id} / Tag {e.Control.Tag}");

            // An empty selection does nothing at all, not even a notification.
            if(ExplorerWindows[0].Selection.Count == 0)
            {
                // Nothing selected: nothing to attach.
            }
            else
            {
                // The quick-attach history type also controls this manual attach; None stops the
                // handler with a notification before any dialog opens.
                var qaHistoryType = HistoryRecordingOptions.QAHistoryType;
                if(qaHistoryType == HistoryEmailRecordingOption.None)
                {
                    _log.LogDebug(">>AttachToContacts_Click * HistoryEmailRecordingOption.None");
                    _notifications.ShowNotification(Resources.CreateHistory, Resources.ActRibbon_NoHistCreated);
                }
                else
                {
                    try
                    {
                        _log.LogDebug($"AttachToContacts_Click * ExplorerWindows[0].CurrentFolder.Name {ExplorerWindows[0].CurrentFolder.Name} ExplorerWindows[0].Selection.Count {ExplorerWindows[0].Selection.Count}");

                        // Only the first selected item is tested before the dialog opens; non-mail
                        // items later in the selection are skipped inside the loop.
                        if (!(ExplorerWindows[0].Selection[1] is Outlook.MailItem))
                        {
                            _log.LogDebug($"AttachToContacts_Click * Selection is not a MailItem");
                            return;
                        }

                        // A new view model is built on each click, with no inline response, so it
                        // starts without any preselected contacts.
                        var apiClient = ServiceContainer.Current.Get<Act.Outlook.WebAPI.Repository.IApiClient>();

                        // Create the view model based on the selections
                        var model = new ActAddressBookViewModel(apiClient, _log);
                        // ShowDialog blocks this handler until the address book closes, and
                        // model.Selected is read only after that.
                        var displayWindow = new ActAddressBook(model);
                        // Display the control and wait for response

                        displayWindow.ShowDialog();

                        // Cancel, or closing with nothing chosen, ends the handler without any
                        // history or notification.
                        if (model.Selected == null || model.Selected.Count == 0 || displayWindow._Cancelled) return;

                        // Convert the selected contacts to EmbeddedContact
                        var contacts = model.Selected.Select(contact => new EmbeddedContact { DisplayName = contact.FullName, Id = contact.Id }).ToList();

                        // Holds only the non-null ids returned, so the count in the message is the
                        // number of successful histories, not the number of mails.
                        var historyIds = new List<string>();

                        // Every selected item is visited, but only mails produce a history, each
                        // against the same contact list.
                        foreach(var s in ExplorerWindows[0].Selection)
                        {
                            if (!(s is Outlook.MailItem)) continue;

                            // manualAttach marks the data as coming from this explicit attach.
                            var mailItemData = new MailItemData((Outlook.MailItem)s) { manualAttach = true };  // could be expensive, but encapsulates Outlook code.
                            var activityService = ServiceContainer.Current.Get<IActivityService>();
                            // Blocks on each call in turn, so a selection of N mails makes N
                            // sequential service calls on this thread.
                            var historyId = activityService.AddContactHistory(contacts, mailItemData, qaHistoryType, HistoryRecordingOptions.QAHistoryIsPrivate).Result;

                            if (historyId != null)
                            {
                                historyIds.Add(historyId);
                                _log.LogDebug($"AttachToContacts_Click * historyId: {historyId}");
                            }
                        }

                        // Create Confirmation Dialog
                        StringBuilder messageBuilder = new StringBuilder();

                        // Add the # of emails processed to message
                        messageBuilder.AppendLine(historyIds.Count.ToString() + " " + Resources.ActRibbon_HistoryCreated);

                        // Add the names of the top ten contacts to message
                        foreach (var d in contacts.Take(10).Select(contact => contact.DisplayName))
                        {
                            // At most ten names are listed. For example, with 12 contacts picked
                            // the message shows 10 names followed by "...<2 more>...".
                            messageBuilder.AppendLine(d);
                        }

                        // Note how many more contacts were selected.
                        if (10 < model.Selected.Count)
                            messageBuilder.AppendLine($"...<{model.Selected.Count - 10} more>...");

                        // The message's first line is the count of histories created, followed by
                        // the contact names.
                        _notifications.ShowNotification(Resources.CreateHistory, messageBuilder.ToString());
                    }
                    catch (System.Exception ex)
                    {
                        // Any failure stops the loop where it happened; histories already created
                        // stay, and no summary is shown.
                        _log.LogError(ex, "AttachToContacts_Click");
                    }
                }
            }
        }
        /// <summary>
        /// Cuts s to its first 15 characters, trims any trailing spaces and appends "...". s must
        /// be non-null, since its Length is read.
        /// </summary>
        string TruncateString(string s)
        {
            int truncateToLength = 15; // chars
            // Example: "Monthly report summary" keeps "Monthly report " (15 chars), the trailing
            // space is trimmed, and the result is "Monthly report...". A string of 15 chars or
            // fewer comes back unchanged.
            return (truncateToLength < s.Length ? $"{s.Substring(0, truncateToLength).TrimEnd()}..." : s);
        }

        // For showing the first 10 to not make a giant label in the screentip
        List<string> TruncateList(List<string> l)
        {
            // Example: 13 entries give the first 10 plus "<3 more>". With 10 or fewer, remaining
            // is zero or negative but is never added.
            var defSize = 10;
            var thereIsMore = defSize < l.Count;
            var remaining = l.Count - defSize;

            // Take/ToList makes a new list, so the caller's list is left as it was.
            l = l.Take(defSize).ToList();

            if (thereIsMore)
            {
                l.Add($"<{remaining} more>");
            }
            return l;
        }

        /// <summary>
        /// Attaches each selected mail to contacts matched by email address, creating missing
        /// contacts when that option is on. It collects a status per mail and ends with one summary
        /// notification.
        /// </summary>
        private void QuickAttachToContacts_Click(object sender, RibbonControlEventArgs e)
        {
            var contactService = ServiceContainer.Current.Get<IContactService>();
            try
            {
                _log.LogDebug($">>QuickAttachToContacts_Click * Id {e.Control.Id} / Tag {e.Control.Tag}");
                // When history recording is set to None, the handler notifies and stops before it
                // reads the selection.
                if(HistoryRecordingOptions.QAHistoryType == HistoryEmailRecordingOption.None)
                {
                    _log.LogDebug("QuickAttachToContacts_Click * HistoryEmailRecordingOption.None");
                    _notifications.ShowNotification(Resources.CreateHistory, Resources.ActRibbon_NoHistCreated);
                    return;
                }
                _log.LogDebug($"QuickAttachToContacts_Click * ExplorerWindows[0].CurrentFolder.Name {ExplorerWindows[0].CurrentFolder.Name} ExplorerWindows[0].Selection.Count {ExplorerWindows[0].Selection.Count}");

                var selection = ExplorerWindows[0].Selection;

                var selectionCount = selection.Count;

                // One CreateAction per mail that got past the recipient filtering; the summary
                // message is built from this list.
                var actions = new List<CreateAction>();

                // Fetched once and passed to every address lookup in the loop.
                var emailFields = contactService.EmailFields().Result;

                // Selection is 1-based, so the loop runs from 1 to Count inclusive.
                for (var x = 1; x <= selectionCount; ++x)
                {
                    dynamic mailItem = selection[x];
                    if (!(mailItem is Outlook.MailItem))
                    {
                        _log.LogDebug($"QuickAttachToContacts_Click * Selection is not a MailItem");
                        continue;
                    }
                    var mid = new MailItemData(mailItem as Outlook.MailItem);
                    // Create the id
                    var id = $"{TruncateString(mid.Originator.DisplayName)} ({TruncateString(mid.Subject)})";

                    List<RecipientInfo> records = new List<RecipientInfo>();

                    // Chooses which addresses of the mail to look up, based on the quick-attach
                    // contacts option. Any other option value leaves records empty, and the mail
                    // is then skipped.
                    switch (HistoryRecordingOptions.QAContactsToBeAttached)
                    {
                        case HistoryContactsOption.From:
                            if (HistoryRecordingOptions.QAExcludeMyRecordForContacts)
                            {
                                // With From chosen and your own record excluded, a mail from the
                                // Sent folder returns from the whole handler. Mails processed
                                // earlier in the loop keep their histories but get no summary
                                // notification.
                                if (mid.MailItemRootFolder == MailItemRootFolder.Sent)
                                {
                                    _log.LogDebug($"QuickAttachToContacts_Click * No history created because Sender is excluded");
                                    _notifications.ShowNotification("Attach to Contact", Resources.ActRibbon_SenderExcluded);
                                    return;
                                }
                            }
                            records.Add(mid.Originator);
                            break;
                        case HistoryContactsOption.To:
                            // To and CC use the mail data's lists directly rather than copies.
                            records = mid.To;
                            break;
                        case HistoryContactsOption.CC:
                            records = mid.CC;
                            break;
                        case HistoryContactsOption.All:
                            // All combines the mail's full recipient list with the sender. The Add
                            // call appends to the list that mid.All returned.
                            records = mid.All;
                            records.Add(mid.Originator);
                            break;
                    }

                    // Removes every entry equal to the current Outlook user, so your own address
                    // never yields a contact when exclusion is on.
                    if (HistoryRecordingOptions.QAExcludeMyRecordForContacts)
                    {
                        _log.LogDebug($"OutlookApplication_ItemSend: Removing {GetCurrentOutlookUserEmail().EmailAddress}");
                        // GetCurrentOutlookUserEmail is called again for each record tested.
                        records.RemoveAll(ri => ri.Equals(GetCurrentOutlookUserEmail()));
                    }

                    // A mail with no one left to attach to is skipped, and the loop goes on to the
                    // next mail.
                    if (records.Count == 0) continue; // nothing to add

                    // Gathers contacts from every record of this mail. One history is then made
                    // for the whole set, not one per record.
                    List<Contact> contacts = new List<Contact>();
                    // Got list of records, now get contacts for them
                    foreach (var record in records)
                    {
                        // pass in the email fields that must be matched on, and get back matching contacts
                        dynamic contactList = contactService.GetContactFromEmail(record.EmailAddress, emailFields).Result;

                        // record has no matches, so create it
                        if (HistoryRecordingOptions.QACreateMissingContacts)
                        {
                            // Only when the option is on and the lookup found nothing is a contact
                            // created, using the record's address and display name. The new
                            // contact stands in for the lookup result.
                            if (contactList == null || contactList.Count == 0)
                            {
                                contactList = new List<Contact>();
                                var newContact = new Contact { EmailAddress = record.EmailAddress, FullName = record.DisplayName };
                                newContact.Id = contactService.AddContact(newContact).Result;
                                contactList.Add(newContact);
                            }
                        }

                        // Without the create option, a record with no match adds nothing and the
                        // loop moves to the next record.
                        if (contactList != null && contactList.Count > 0)
                        {
                            contacts.AddRange(contactList);
                        }
                    }

                    // The status chosen here puts the mail in one of three sections: history
                    // created, history not created (null id), or no matching contacts.
                    if (contacts.Count > 0)
                    {
                        _log.LogDebug("QuickAttachToContacts_Click * AddHistory");
                        var activityService = ServiceContainer.Current.Get<IActivityService>();
                        var historyId = activityService.AddHistory(contacts, mid, HistoryRecordingOptions.QAHistoryType, HistoryRecordingOptions.QAHistoryIsPrivate).Result;

                        if (historyId != null)
                        {
                            _log.LogDebug($"QuickAttachToContacts_Click * historyId: {historyId}");
                            actions.Add(new CreateAction { Status = CreateStatus.Create, Contacts = contacts, SubjectLine = id });
                        }
                        else
                        {
                            actions.Add(new CreateAction { Status = CreateStatus.NotCreated, Contacts = contacts, SubjectLine = id });
                        }
                    }
                    else
                    {
                        actions.Add(new CreateAction { Status = CreateStatus.NoMatches, SubjectLine = id });
                    }
                }

                // Create Confirmation Dialog
                StringBuilder messageBuilder = new StringBuilder();

                // Each section has a resource header followed by the mail labels, indented with a
                // tab. Sections with no entries are left out.
                List<CreateAction> success = actions.Where(a => a.Status == CreateStatus.Create).ToList();

                if (success.Count > 0)
                {
                    _log.LogDebug($"History Created : {String.Join(Environment.NewLine, success.Select(c => c.SubjectLine).ToList())} ");

                    messageBuilder.AppendLine(Resources.ActRibbon_HistoryCreated + Environment.NewLine);

                    foreach (var success_item in success)
                    {
                        messageBuilder.AppendLine("\t" + success_item.SubjectLine);
                    }
                }

                // Create Confirmation Dialog
                List<CreateAction> noHistoryCreated = actions.Where(a => a.Status == CreateStatus.NotCreated).ToList();

                if (noHistoryCreated.Count > 0)
                {
                    _log.LogDebug($"No History Created : {String.Join(Environment.NewLine, noHistoryCreated.Select(c => c.SubjectLine).ToList())} ");

                    messageBuilder.AppendLine(Resources.ActRibbon_NoHistoryShort + Environment.NewLine);

                    foreach (var failed_item in noHistoryCreated)
                    {
                        messageBuilder.AppendLine("\t" + failed_item.SubjectLine);
                    }
                }

                // Create Confirmation Dialog
                List<CreateAction> noContacts = actions.Where(a => a.Status == CreateStatus.NoMatches).ToList();
                if(noContacts.Count > 0)
                {
                    _log.LogDebug($"No Matches: {String.Join(Environment.NewLine, noContacts.Select(c => c.SubjectLine).ToList())} ");

                    messageBuilder.AppendLine(Resources.ActRibbon_NoContactsMatched + Environment.NewLine);

                    foreach (var failed_item in noContacts)
                    {
                        messageBuilder.AppendLine("\t" + failed_item.SubjectLine);
                    }
                }

                // Shown even when actions is empty; the message is then an empty string.
                _notifications.ShowNotification("Attach to Contacts", messageBuilder.ToString());

                _log.LogDebug("<<QuickAttachToContacts_Click");
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "QuickAttachToContacts_Click");
            }
        }

        /// <summary>
        /// Treats a stored setup date of DateTime.MaxValue as meaning initial setup was never done.
        /// When the API client is connected, it prompts once and then stores the current time as
        /// the setup date.
        /// </summary>
        private void CheckIfPreferencesAreInitialized()
        {
            try
            {
                var apiClient = ServiceContainer.Current.Get<IApiClient>();
                // Without a connection nothing is checked, so the prompt waits until a later
                // Enabled set finds the client connected.
                if (apiClient.Connected)
                {
                    if (HistoryRecordingOptions.InitialPrefSetupDate == DateTime.MaxValue)
                    {
                        // A modal message box, so the write below starts only after the user
                        // presses OK.
                        System.Windows.Forms.MessageBox.Show(Resources.MsgSetupPrefs, Resources.MsgTitle, System.Windows.Forms.MessageBoxButtons.OK);

                        // Not awaited: the preference write runs in the background, and an
                        // exception inside it is not caught by the surrounding try.
                        Task.Run(async () =>
                        {
                            // The value is DateTime.Now formatted with the current culture and
                            // then upper-cased.
                            var changedPreferences = new List<KeyValuePair<string, string>>()
                            {
                           new KeyValuePair<string, string>(HistoryRecordingOptions.AAINITIALSETUPDATE, DateTime.Now.ToString().ToUpper())
                            };
                            await ServiceContainer.Current.Get<IPreferenceService>().SetPreferences(changedPreferences);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "CheckIfPreferencesAreInitialized");
            }
        }

        /// <summary>
        /// Opens the Create Activity dialog seeded from a single selected mail, or empty when there
        /// isn't one, and saves the activity the user confirms.
        /// </summary>
        private void CreateActivity_Click(object sender, RibbonControlEventArgs e)
        {
            _log.BeginMethod("CreateActivity_Click");

            var activityService = ServiceContainer.Current.Get<IActivityService>();

            Outlook.MailItem mailItem = null;
            MailItemData md = null;
            try
            {
                _log.LogDebug($"CreateActivity_Click * outlookExplorerSelection.Count {ExplorerWindows[0].Selection.Count}");

                var outlookExplorerCurrentFolderName = ExplorerWindows[0].CurrentFolder.Name;
                _log.LogDebug($"CreateActivity_Click * outlookExplorerCurrentFolderName {outlookExplorerCurrentFolderName}");

                // Mail data is used only when exactly one item is selected and that item is a
                // mail; otherwise the dialog opens with no subject, details or mail addresses.
                var oneEmailSelected = ExplorerWindows[0].Selection.Count == 1;
                _log.LogDebug($"CreateActivity_Click * The selection count is {ExplorerWindows[0].Selection.Count}");

                mailItem = (oneEmailSelected) ? ExplorerWindows[0].Selection[1] as Outlook.MailItem : null;

                var emailAddresses = new List<string>();
                if (mailItem != null)
                {
                    md = new MailItemData(mailItem);
                    // Inbox mails look up the sender, and Sent mails look up every recipient.
                    // Mails in any other root folder add no addresses.
                    switch (md.MailItemRootFolder)
                    {
                        case MailItemRootFolder.Inbox:
                            emailAddresses.Add(md.Originator.EmailAddress);
                            break;
                        case MailItemRootFolder.Sent:
                            foreach (var recipient in md.All)
                            {
                                emailAddresses.Add(recipient.EmailAddress);
                            }
                            break;
                    }
                }
                // Ensure there are always two emails considered. Sender/Recipient.
                var currentUser = GetCurrentOutlookUserEmail();
                // Adds the current user unless already present, so the lookup always has the
                // user's address. Example: an Inbox mail from a sender gives [sender, current
                // user].
                if (!emailAddresses.Contains(currentUser.EmailAddress)) emailAddresses.Add(currentUser.EmailAddress);
                var contactService = ServiceContainer.Current.Get<IContactService>();
                var emailFields = contactService.EmailFields().Result;
                // The matched contacts are handed to the dialog as the activity's candidate
                // contacts.
                var pairs = contactService.GetContactsFromEmail(emailAddresses, emailFields).Result;

                _log.LogDebug($"CreateActivity_Click * Creating an Activity");
                var details = string.Empty;
                var subject = string.Empty;
                if (md != null)
                {
                    details = md.PlainTextBody;
                    subject = md.Subject;
                }

                // The activity types come from the service and fill the dialog's type choices.
                var dialog = new Dialogs.CreateActivity(activityService.ActivityTypes, subject, details, pairs);

                // Only an explicit true counts as confirm; a null or false result ends the handler
                // without saving.
                var res = dialog.ShowDialog(doInterop: true);

                if (res.HasValue && res.Value)
                {
                    _log.LogDebug($"CreateActivity_Click * Activity is to be created");

                    // create an ActivityOccurrence object
                    var newActivity = new ActivityOccurrence
                    {
                        ActivityTypeId = dialog.ChosenActivityType?.Id,
                        ActivityTypeName = dialog.ChosenActivityType?.Name,
                        Contacts = dialog.ActivityFamily,
                        Details = dialog.Details,
                        EndTime = dialog.EndDateTime,
                        IsAlarmed = dialog.AlarmMinutes != 0,
                        IsAlarmCleared = false,
                        IsCleared = false,
                        IsPrivate = dialog.Private,
                        IsTimeless = dialog.allDayCheck.IsChecked,
                        LeadMinutes = dialog.AlarmMinutes,
                        Location = dialog.Location,
                        StartTime = dialog.StartDateTime,
                        Subject = dialog.Regarding,
                        ActivityPriorityName = "Medium"
                    };

                    // A null id gives no notification and no error message.
                    var activityID = activityService.AddActivityOccurrence(newActivity).Result;
                    if (activityID != null)
                    {
                        _notifications.ShowNotification("Create Activity", Resources.ActivityCreated);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "CreateActivity_Click");
            }
            finally
            {
                // Runs on every path, including errors, and releases the runtime's reference to
                // the COM mail item taken from the selection.
                if (mailItem != null) Marshal.ReleaseComObject(mailItem);
            }
        }


        /// <summary>
        /// Logs the control's id and tag and does nothing else; the button is hidden in the
        /// designer.
        /// </summary>
        private void ScheduleActivity_Click(object sender, RibbonControlEventArgs e)
        {
            _log.LogDebug($"Id {e.Control.Id}, Tag {e.Control.Tag}");
        }

        /// <summary>
        /// async void, so the ribbon does not wait for it; any exception not caught below would go
        /// unobserved by the caller.
        /// </summary>
        private async void ChangePreferences_Click(object sender, RibbonControlEventArgs e)
        {
            _log.LogDebug($">>ChangePreferences_Click * Id {e.Control.Id} / Tag {e.Control.Tag}");

            // Created on the click thread; ShowDialog is then invoked through this dialog's own
            // Dispatcher.
            var chgPreferences = new Dialogs.Preferences();
            _log.LogDebug($"ChangePreferences_Click * Dialog created");

            try
            {
                var dialogResult = false;

                _log.LogDebug($"ChangePreferences_Click * -> BeginInvoke");
                await chgPreferences.Dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        _log.LogDebug($"ChangePreferences_Click * BeginInvoke * ShowDialog");
                        // An exception from ShowDialog is logged here, and dialogResult stays
                        // false, so nothing is saved.
                        dialogResult = chgPreferences.ShowDialog(doInterop: true) ?? false;
                    }
                    catch (Exception  ex)
                    {
                        _log.LogDebug($"ChangePreferences_Click * BeginInvoke * !!! Exception {ex.Message}");
                    }
                })); // This dispatcher call is how we are able to get our Wpf Dialog window to be modal over the Winforms GUI.
                _log.LogDebug($"ChangePreferences_Click * <- BeginInvoke");

                if (dialogResult)
                {
                    _log.LogDebug($"ChangePreferences_Click * changes {String.Join(", ", chgPreferences.ChangedPreferences.Select(p => p.Key))}");
                    var changeSummaryMessages = new List<string>();
                    if (chgPreferences.ChangedPreferences.Any())
                    {
                        var preferenceService = ServiceContainer.Current.Get<IPreferenceService>();
                        // The summary maps category names to the preferences in each category.
                        // Only the EDITED, ADDED and FAILED keys are read.
                        var changeSummary = await preferenceService.SetPreferences(chgPreferences.ChangedPreferences);

                        
                        if (changeSummary.TryGetValue("EDITED", out var changeCategory))
                        {
                            // Names are joined with newline-tab so they line up under the label.
                            // Example: two edited keys A and B give "Edited:\tA\n\tB", and an
                            // empty category gives "NONE".
                            string names = changeCategory.Any() ? string.Join("\n\t", changeCategory.Select(kv => kv.Key)) : "NONE";
                            changeSummaryMessages.Add($"Edited:\t{names}");
                        }
                        if (changeSummary.TryGetValue("ADDED", out changeCategory))
                        {
                            string names = changeCategory.Any() ? string.Join("\n\t", changeCategory.Select(kv => kv.Key)) : "NONE";
                            changeSummaryMessages.Add($"Added:\t{names}");
                        }
                        if (changeSummary.TryGetValue("FAILED", out changeCategory))
                        {
                            string names = changeCategory.Any() ? string.Join("\n\t", changeCategory.Select(kv => kv.Key)) : "NONE";
                            changeSummaryMessages.Add($"Failed:\t{names}");
                        }

                        // Recording options are reloaded whenever any category came back. "Saved" is
                        // shown only when nothing failed; otherwise the summary lines are shown.
                        if(changeSummaryMessages.Any())
                        {
                            var prefService = ServiceContainer.Current.Get<IPreferenceService>();
                            // Reloads the recording options from the saved preferences so later
                            // quick-attach clicks use the new values.
                            prefService.SetRecordingOptions();
                            await chgPreferences.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                // The notification is raised through the dialog's dispatcher, the
                                // same thread the dialog ran on.
                                this._notifications.ShowNotification("Save Preferences", changeSummary.ContainsKey("FAILED") ? string.Join(Environment.NewLine, changeSummaryMessages) : Resources.ActRibbon_PrefsSaved);
                            }));
                        }
                    }
                    else
                    {
                        _log.LogDebug($"ChangePreferences_Click * Preferences NOT changed");
                    }
                }
            }
            catch (Exception ex) 
            {
                // Errors from saving are only written to the debug log; the user sees no
                // notification.
                _log.LogDebug($"ChangePreferences_Click * !!! Exception {ex.Message}");
            }
            _log.LogDebug("<<ChangePreferences_Click");
        }

        private void btnLearnMore_Click(object sender, RibbonControlEventArgs e)
        {
            // Hands the resource string to the shell through Process.Start, so the system decides
            // what opens it.
            System.Diagnostics.Process.Start(Resources.ActRibbon_LearnMoreURL);
        }

        /// <summary>
        /// Opens the address book. When a reply is being written inline in the reading pane, that
        /// reply is passed to the view model.
        /// </summary>
        private void btnAddressBook_Click(object sender, RibbonControlEventArgs e)
        {
            var explorer = ActiveExplorer;
            // The cast gives null when there is no inline response or it is not a mail.
            var inlineResponse = explorer.ActiveInlineResponse as Outlook.MailItem;
            var container = ServiceContainer.Current;
            var apiClient = container.Get<Act.Outlook.WebAPI.Repository.IApiClient>();
            var log = container.Get<Act.Outlook.WebAPI.ILogSupport>();

            // Create the view model based on the inline response, if any
            var model = new ActAddressBookViewModel(apiClient, log, inlineResponse);
            // With no inline response the selector controls are hidden, leaving the address book
            // for browsing only.
            if (inlineResponse == null) model.HideSelectors();
            // Display the control and wait for response

            var displayWindow = new ActAddressBook(model);
            // Modal; nothing is read back from the model after it closes.
            displayWindow.ShowDialog();
        }
    }
}
