/*
 * Records Outlook mail as history and Outlook appointments as activities through the REST API
 * client, and caches the activity and history types that the server returns. AddHistory turns
 * contacts into embedded contacts and hands off to AddContactHistory, which picks a history type
 * and date from the mail's folder, posts the history and may upload the saved message file as an
 * attachment. CreateActivity reads an appointment, looks up an existing activity by its global
 * appointment ID, matches recipients to contacts, fills the activity from a dialog or straight
 * from the appointment, then adds or updates it and shows a notification. CreateActivity reads
 * ActivityTypes, so LoadActivityTypes has to run before it. Most methods catch and log exceptions,
 * and report failure through a null id or a false result instead of throwing.
 */
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Repository;
using ActOutlookAddIn.Dialogs;
using ActOutlookAddIn.Properties;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Attachment = Act.Outlook.WebAPI.Contracts.Attachment;
using Exception = System.Exception;

namespace ActOutlookAddIn.Services
{
    /// <summary>
    /// Manages activities, appointments and history
    /// </summary>
    public class ActivityService : IActivityService
    {
        #region CONSTANTS

        /// <summary>
        /// History type IDs written into History.HistoryTypeID; AddContactHistory picks one from
        /// the mail's root folder and the manual attach flag.
        /// </summary>
        private const int HISTORYTYPE2_EMAILAUTOATTACHED = 104;
        private const int HISTORYTYPE2_EMAILSENT = 16;
        private const int HISTORYTYPE2_EMAIL_ATTACHMENT = 102;

        #endregion CONSTANTS

        #region MEMBER VARIABLES

        private ILogSupport _logSupport;
        private IApiClient _apiClient = null;
        private IAttachmentsClient _attachmentsClient = null;

        /// <summary>
        /// Supplies the ALLOW_EMAIL_ATTACHMENTS preference, which is checked before a message file
        /// is uploaded.
        /// </summary>
        private IPreferenceService _preferenceService;

        #endregion MEMBER VARIABLES

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The externalID of History2s to internal HistoryType2
        /// </summary>
        public Dictionary<string, HistoryType2> HistoryType2s { get; private set; } = new Dictionary<string, HistoryType2>();

        /// <summary>
        /// Collection of all ActivityTypes available to the user
        /// </summary>
        public List<ActivityType> ActivityTypes { get; private set; } = new List<ActivityType>();

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="client">REST API Client </param>
        /// <param name="attachments">Client used to upload attachments</param>
        /// <param name="preferenceService">Service providing the preferences</param>
        /// <param name="logSupport">Logging support</param>
        public ActivityService(IApiClient client, IAttachmentsClient attachments, IPreferenceService preferenceService, ILogSupport logSupport)
        {
            // Dependencies are stored without null checks, so a null argument only shows up when a
            // method first uses it.
            _logSupport = logSupport;
            _apiClient = client;
            _attachmentsClient = attachments;
            _preferenceService = preferenceService;
        }

        #endregion CONSTRUCTOR

        #endregion PUBLIC PROPERTIES

        #region IActivityService Methods

        /// <summary>
        /// Create history for a collection of contacts
        /// </summary>
        /// <param name="contacts">Collection of contacts to add history for</param>
        /// <param name="mailItemData"> MailItemData</param>
        /// <returns></returns>
        public async Task<string> AddContactHistory(IEnumerable<EmbeddedContact> contacts, OutlookApplication.MailItemData mailItemData, HistoryRecordingOptions.HistoryEmailRecordingOption historyEmailRecordingOption, bool isPrivate)
        {
            // Stays null when there are no contacts or a step before the post fails; the None
            // option returns string.Empty instead, so callers can tell "not recorded by choice"
            // from "failed".
            string historyId = null;
            _logSupport.BeginMethod("AddContactHistory");
            try
            {
                _logSupport.LogDebug($"MailItemRootFolder {mailItemData.MailItemRootFolder.ToString()} historyEmailRecordingOption {historyEmailRecordingOption.ToString()} isPrivate {isPrivate}");
                // The current local time is the default for any folder other than Inbox or Sent.
                DateTimeOffset historyDateTime = new DateTimeOffset(DateTime.Now);
                // Mail from any other folder keeps this type, and manual attach forces it back to
                // this value below.
                int? historyTypeId = HISTORYTYPE2_EMAIL_ATTACHMENT; // We will use Email to ensure these are always available
                switch (mailItemData.MailItemRootFolder)
                {
                    case OutlookApplication.MailItemRootFolder.Inbox:
                        // HistoryType2, Email Received
                        historyTypeId = HISTORYTYPE2_EMAILAUTOATTACHED;
                        // ReceivedTime should always be filled in except when undelivered
                        historyDateTime = new DateTimeOffset(mailItemData.ReceivedTime);
                        break;

                    case OutlookApplication.MailItemRootFolder.Sent:
                        // HistoryType2, Email Sent
                        historyTypeId = HISTORYTYPE2_EMAILSENT;
                        // sentdate may be unitialized for emails where 'Send for review' option is selected
                        if (mailItemData.SentOn == DateTime.MinValue || mailItemData.SentOn.Year == 4501)
                        {
                            // DateTime.Now converts implicitly to a DateTimeOffset that carries
                            // the local offset.
                            historyDateTime = DateTime.Now;
                        }
                        else
                        {
                            historyDateTime = new DateTimeOffset(mailItemData.SentOn);
                        }
                        break;
                }
                // This overrides the folder-based type for any folder but keeps the date chosen
                // above; a manually attached Sent mail still uses its SentOn time.
                if (mailItemData.manualAttach)
                {
                    // This gets used by legacy apps to determine that a history was manually attached from somewhere other than the outlook plugin
                    historyTypeId = HISTORYTYPE2_EMAIL_ATTACHMENT;
                }

                _logSupport.LogDebug("build history");
                // Start and end are the same instant. Each contact is copied into a new
                // EmbeddedContact that carries only Id and DisplayName.
                History history = new History()
                {
                    Contacts = contacts.Select(ab => new EmbeddedContact() { Id = ab.Id, DisplayName = ab.DisplayName }).ToList(),
                    EndTime = historyDateTime,
                    HistoryTypeID = historyTypeId,
                    IsPrivate = isPrivate,
                    StartTime = historyDateTime
                };
                // The contact check runs before the option switch, so an empty contact list
                // returns null even when the option is None.
                if (!history.Contacts.Any())
                {
                    _logSupport.LogDebug("No History Contacts");
                    return historyId;
                }

                // DateTimeSubject and EmailAsAttachment store only the subject, and
                // DateTimeSubjectMessage also stores the HTML body as Details. None leaves before
                // anything is posted.
                switch (historyEmailRecordingOption)
                {
                    case HistoryRecordingOptions.HistoryEmailRecordingOption.DateTimeSubject:
                    case HistoryRecordingOptions.HistoryEmailRecordingOption.EmailAsAttachment:
                        history.Regarding = mailItemData.Subject;
                        break;

                    case HistoryRecordingOptions.HistoryEmailRecordingOption.DateTimeSubjectMessage:
                        history.Regarding = mailItemData.Subject;

                        history.Details = mailItemData.HTMLBody;

                        break;

                    case HistoryRecordingOptions.HistoryEmailRecordingOption.None:
                        return string.Empty;
                }

                _logSupport.LogDebug("HistoryPostAsync(history)");
                // ConfigureAwait(false) lets the rest of the method run without returning to the
                // captured context, such as Outlook's UI thread.
                ApiResponse<History> historyResponse = await _apiClient.HistoryPostAsync(history).ConfigureAwait(false);

                // If the response carries no Result, reading Id here throws and the catch below
                // leaves historyId null.
                _logSupport.LogDebug($"historyResponse.StatusCode {historyResponse.StatusCode} - Id {historyResponse.Result.Id}");

                // The id is set before the attachment upload, so a failed upload is logged below
                // but the caller still gets the id of the posted history.
                historyId = historyResponse.Result.Id;

                // Check whether we need to also save attachment
                // Attach
                if ((historyEmailRecordingOption == HistoryRecordingOptions.HistoryEmailRecordingOption.EmailAsAttachment) && HistoryRecordingOptions.AdminAllowEmailAttachments)
                {
                    _logSupport.LogDebug($"HistoryPostAsync({historyId}): EmailAsAttachment");
                    // Three conditions must all hold before upload: the chosen option, the admin
                    // flag, and this preference. The comparison ignores case, so "true" and "True"
                    // both pass, while any other value skips the upload.
                    if (_preferenceService.Preferences["ALLOW_EMAIL_ATTACHMENTS"].Value.ToString().ToUpper() == "TRUE")
                    {
                        _logSupport.LogDebug($"HistoryPostAsync({historyId}): ALLOW_EMAIL_ATTACHMENTS");
                        _logSupport.LogDebug($"HistoryPostAsync({mailItemData.MSGFileName})");
                        // Opens the saved message file for reading and uploads it under the new
                        // history id.
                        ApiResponse<Attachment> attachmentsResponse = await _attachmentsClient.HistoryPostAsync(historyId, new FileParameter(new System.IO.FileStream(mailItemData.MSGFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read), mailItemData.MSGFileName, "application/x-www-form-urlencoded")).ConfigureAwait(false);
                    }
                    else
                    {
                        _logSupport.LogDebug($"HistoryPostAsync({historyId}): ALLOW_EMAIL_ATTACHMENTS does not allow EmailAsAttachment");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the method returns whatever historyId had
                // been set.
                _logSupport.LogError(ex, "AddContactHistory");
            }
            _logSupport.EndMethod("AddContactHistory");
            return historyId;
        }

        /// <summary>
        /// Create history for a collection of contacts
        /// </summary>
        /// <param name="contacts">Collection of contacts to add history for</param>
        /// <returns></returns>
        public async Task<string> AddHistory(IEnumerable<Contact> contacts, OutlookApplication.MailItemData mailItemData, HistoryRecordingOptions.HistoryEmailRecordingOption historyEmailRecordingOption, bool isPrivate)
        {
            // A contact's FullName becomes the embedded DisplayName, then the shared history logic
            // runs.
            List<EmbeddedContact> embContacts = contacts.Select(ab => new EmbeddedContact() { Id = ab.Id, DisplayName = ab.FullName }).ToList();
            return await AddContactHistory(embContacts, mailItemData, historyEmailRecordingOption, isPrivate);
        }

        /// <summary>
        /// Inserts a new activity occurrence into the Database
        /// </summary>
        /// <param name="activityOccurrence"></param>
        /// <returns></returns>
        public async Task<string> AddActivityOccurrence(ActivityOccurrence activityOccurrence)
        {
            _logSupport.BeginMethod("AddActivityOccurrence");

            // Null is returned when the post fails or the response has no Result.
            string activityOccurrenceId = null;
            try
            {
                _logSupport.LogDebug(string.Format("{0} {1} {2} {3} {4}", activityOccurrence.ActivityTypeName, activityOccurrence.Location, activityOccurrence.Subject, activityOccurrence.StartTime, activityOccurrence.EndTime));

                _logSupport.LogDebug("ContactPostAsync(contact)");
                // The server assigns the id, and the method returns it as read from the response.
                ApiResponse<ActivityOccurrence> activityResponse = await _apiClient.ActivitiesPostAsync(activityOccurrence).ConfigureAwait(false);

                _logSupport.LogDebug($"activityResponse.StatusCode {activityResponse.StatusCode} - Id {activityResponse.Result.Id}");

                activityOccurrenceId = activityResponse.Result.Id;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, nameof(AddActivityOccurrence));
            }
            _logSupport.EndMethod("AddActivityOccurrence");

            return activityOccurrenceId;
        }

        /// <summary>
        /// Updates an existing activity occurrence in the Database
        /// </summary>
        /// <param name="activityOccurrence"></param>
        /// <returns></returns>
        public async Task<string> UpdateActivityOccurrence(ActivityOccurrence activityOccurrence)
        {
            _logSupport.BeginMethod("UpdateActivityOccurrence");

            string activityOccurrenceId = null;
            try
            {
                _logSupport.LogDebug(string.Format("{0} {1} {2} {3} {4}", activityOccurrence.ActivityTypeName, activityOccurrence.Location, activityOccurrence.Subject, activityOccurrence.StartTime, activityOccurrence.EndTime));

                _logSupport.LogDebug("ContactPostAsync(contact)");
                // The activity's own Id picks the record to overwrite; CreateActivity gets that Id
                // from the activity found by its global ID.
                ApiResponse<ActivityOccurrence> activityResponse = await _apiClient.ActivitiesPutAsync(activityOccurrence.Id, activityOccurrence).ConfigureAwait(false);

                _logSupport.LogDebug($"activityResponse.StatusCode {activityResponse.StatusCode} - Id {activityResponse.Result.Id}");

                // Null on failure, as in AddActivityOccurrence, so callers use a null check to
                // detect failure.
                activityOccurrenceId = activityResponse.Result.Id;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, nameof(UpdateActivityOccurrence));
            }
            _logSupport.EndMethod("UpdateActivityOccurrence");

            return activityOccurrenceId;
        }

        /// <summary>
        /// Creates or updates an activity from an Outlook appointment item.
        /// </summary>
        /// <param name="outlookItem">The Outlook item; only appointment items are handled.</param>
        public bool CreateActivity(object outlookItem)
        {
            _logSupport.BeginMethod("CreateActivity");
            var bodyContent = string.Empty;
            var subjectContent = string.Empty;
            var globalID = string.Empty;
            // Collects one email address per recipient, used below to match contacts.
            var emailAddressFromAttacher = new List<string>();
            DateTime startDateTime = DateTime.Now;

            AppointmentItem item = null;
            // Any item that is not an appointment returns true without further work.
            if (outlookItem is AppointmentItem)
            {
                item = outlookItem as AppointmentItem;
                globalID = item.GlobalAppointmentID;
                startDateTime = item.Start;

                if (item.Recipients.Count > 0)
                {
                    // Outlook's Recipients collection is indexed from 1, so the loop runs 1
                    // through Count.
                    for (int j = 1; j <= item.Recipients.Count; j++)
                    {
                        // Each recipient has its own try, so a recipient whose address cannot be
                        // read is logged and skipped while the rest are still collected.
                        try
                        {
                            AddressEntry entry = item.Recipients[j].AddressEntry;
                            // Only the first entry produced from an address entry contributes its
                            // email address.
                            emailAddressFromAttacher.Add(OutlookApplication.DeconstructAddressEntry(entry).First().EmailAddress);
                        }
                        catch (Exception ex)
                        {
                            _logSupport.LogError(ex, "CreateActivity");
                        }
                    }
                }

                subjectContent = item.Subject;
                bodyContent = item.Body;
            }
            else
            {
                // Every return path of this method yields true, so the result does not signal
                // whether an activity was saved.
                return true;
            }
            try
            {
                var choice = HistoryRecordingOptions.AppointmentEditCreateOptions;
                // With the None option, nothing is created; the return inside try still reaches
                // the finally below.
                if (choice == HistoryRecordingOptions.AppointmentEditCreateOption.None) return true;

                ActivityOccurrence actOccur = null;
                bool isUpdate = false;
                // A found activity is updated in place and keeps its server fields; otherwise a
                // new one starts with these defaults.
                actOccur = GetActivityByExternalId(globalID);
                if (actOccur != null)
                {
                    isUpdate = true;
                }
                else
                {
                    actOccur = new ActivityOccurrence()
                    {
                        ActivityPriorityName = "Medium",
                        IsAlarmCleared = false,
                        IsCleared = false
                    };
                }
                // Storing the appointment's global ID lets a later edit of the same appointment
                // find and update this activity.
                actOccur.ExternalId = globalID;

                IContactService contactService = ServiceContainer.Current.Get<IContactService>();
                // Both async calls are blocked on with .Result, so this runs synchronously on the
                // calling thread.
                List<Contact> addrMatches = contactService.GetContactsFromEmail(emailAddressFromAttacher, contactService.EmailFields().Result).Result;

                _logSupport.LogDebug($"{nameof(CreateActivity)}_Click * Creating an Activity");
                ActOutlookAddIn.Dialogs.CreateActivity activityDialog = new ActOutlookAddIn.Dialogs.CreateActivity(ActivityTypes, subjectContent, bodyContent, addrMatches, item);

                // Let the user customize the activity
                if (choice == HistoryRecordingOptions.AppointmentEditCreateOption.EditAndCreate)
                {
                    bool? result = activityDialog.ShowDialog(true);
                    if (result == true)
                    {
                        actOccur.ActivityTypeId = activityDialog.ChosenActivityType?.Id;
                        actOccur.ActivityTypeName = activityDialog.ChosenActivityType?.Name;
                        actOccur.Contacts = activityDialog.ActivityFamily;
                        actOccur.Details = activityDialog.Details;

                        actOccur.EndTime = activityDialog.EndDateTime;
                        // AlarmMinutes of 0 means no alarm; 15, for example, sets IsAlarmed true
                        // and LeadMinutes to 15.
                        actOccur.IsAlarmed = activityDialog.AlarmMinutes != 0;
                        actOccur.IsPrivate = activityDialog.Private;
                        actOccur.IsTimeless = activityDialog.allDayCheck.IsChecked;
                        actOccur.LeadMinutes = activityDialog.AlarmMinutes;
                        actOccur.Location = activityDialog.Location;
                        actOccur.StartTime = activityDialog.StartDateTime;
                        actOccur.Subject = activityDialog.Regarding;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // Without the dialog, at least one matched contact is required, or nothing is
                    // saved.
                    if (addrMatches.Count == 0)
                    {
                        _logSupport.LogDebug("No matching contacts to insert activity with");
                        return true;
                    }
                    actOccur.Subject = subjectContent;
                    actOccur.Details = bodyContent;
                    List<EmbeddedActivityContact> eac = new List<EmbeddedActivityContact>();
                    // unfortunately, we need unique items from addrMatches
                    foreach (Contact c in addrMatches)
                        eac.Add(new EmbeddedActivityContact() { Id = c.Id, DisplayName = c.FullName });
                    actOccur.Contacts = eac;
                    actOccur.StartTime = item.Start;
                    actOccur.Location = item.Location;

                    // The activity type comes from its position in ActivityTypes: index 2 for
                    // all-day events and index 1 for timed ones. The list's server order therefore
                    // matters, and a list that is too short throws, which is logged below.
                    if (item.AllDayEvent)
                    {
                        // All-day events do not set EndTime, so an updated activity keeps its old
                        // end and a new one leaves it unset.
                        actOccur.IsTimeless = true;
                        // Today type is always the 3 item in array.
                        var today = this.ActivityTypes[2];
                        actOccur.ActivityTypeId = today.Id;
                        actOccur.ActivityTypeName = today.Name;
                    }
                    else    // App Item Date/Time does not fall on a single day; auto set EndTime
                    {
                        actOccur.EndTime = item.End;
                        // meeting type is always the 2 item in array.
                        var meeting = this.ActivityTypes[1];
                        actOccur.ActivityTypeId = meeting.Id;
                        actOccur.ActivityTypeName = meeting.Name;
                    }
                }
                string responseMsg = string.Empty;
                // The choice between add and update follows the lookup result above.
                if (!isUpdate)
                {
                    responseMsg = AddActivityOccurrence(actOccur).Result;
                }
                else
                {
                    responseMsg = UpdateActivityOccurrence(actOccur).Result;
                }

                // A notification appears only when the add or update returned an id.
                if (responseMsg != null)
                {
                    INotificationService notificationService = ServiceContainer.Current.Get<INotificationService>();
                    if (isUpdate)
                    {
                        notificationService.ShowNotification(Resources.UpdateActivityCaption, Resources.ActivityUpdated);
                    }
                    else
                    {
                        notificationService.ShowNotification(Resources.CreateActivityCaption, Resources.ActivityCreated);
                    }
                }
            }
            catch (Exception e)
            {
                _logSupport.LogError(e, "CreateActivity");
            }
            finally
            {
                //Clean up the Outlook item
                System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookItem);
            }
            return true;
        }

        /// <summary>
        /// Blocks on the lookup and returns the first match when the status is OK. Any other status
        /// or an exception returns null, which CreateActivity treats as "create new".
        /// </summary>
        private ActivityOccurrence GetActivityByExternalId(string globalId)
        {
            try
            {
                ApiResponse<ActivityOccurrence[]> response = _apiClient.ActivityGetByGlobalIdAsync(globalId).Result;
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return response.Result[0];
                }
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, nameof(GetActivityByExternalId));
            }
            return null;
        }

        /// <summary>
        /// Loads the available history types
        /// </summary>
        public async Task<bool> LoadHistoryType2s()
        {
            bool success = false;

            _logSupport.BeginMethod("LoadHistoryType2s");
            try
            {
                ApiResponse<ICollection<HistoryType2>> response = await _apiClient.HistoryTypesGetAsync().ConfigureAwait(false);
                foreach (HistoryType2 type in response.Result)
                {
                    // Keys are upper-cased and trimmed, so "Email" and " EMAIL " both map to
                    // "EMAIL" and only the first is kept.
                    string key = type.Name.ToUpper().Trim();
                    // Cache first one we get.
                    if (!HistoryType2s.Keys.Contains(key))
                    {
                        HistoryType2s.Add(key, type);
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, nameof(LoadHistoryType2s));
            }
            _logSupport.EndMethod(nameof(LoadHistoryType2s));
            return success;
        }

        /// <summary>
        /// Loads the available activity types
        /// </summary>
        public async Task<bool> LoadActivityTypes()
        {
            bool success = false;

            _logSupport.BeginMethod("LoadActivityTypes");
            try
            {
                ApiResponse<ICollection<ActivityType>> response = await _apiClient.ActivityTypesGetAsync().ConfigureAwait(false);
                // The whole list is replaced on success; on failure the previous list stays in
                // place.
                ActivityTypes = response.Result.ToList();
                success = true;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, nameof(LoadActivityTypes));
            }
            _logSupport.EndMethod("LoadActivityTypes");
            return success;
        }
        #endregion IActivityService Methods
    }
}
