/*
 * Declares the activity service contract. It has asynchronous calls that record a mail as history,
 * one for EmbeddedContact and one for Contact, each taking the mail data, a recording option and a
 * privacy flag. It also covers adding an activity occurrence, loading history and activity types,
 * and a synchronous CreateActivity for an untyped Outlook item.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Outlook = Microsoft.Office.Interop.Outlook;
using Act.Outlook.WebAPI.Contracts;

namespace ActOutlookAddIn.Services
{
    public interface IActivityService
    {
        Dictionary<string, HistoryType2> HistoryType2s { get; }
        List<ActivityType> ActivityTypes { get; }

        Task<string> AddContactHistory(IEnumerable<EmbeddedContact> contacts, OutlookApplication.MailItemData mailItemData,
                                        HistoryRecordingOptions.HistoryEmailRecordingOption historyEmailRecordingOption, bool isPrivate);

        Task<string> AddHistory(IEnumerable<Contact> contacts, OutlookApplication.MailItemData mailItemData,
                                HistoryRecordingOptions.HistoryEmailRecordingOption historyEmailRecordingOption, bool isPrivate);

        Task<string> AddActivityOccurrence(ActivityOccurrence activityOccurrence);

        Task<bool> LoadHistoryType2s();
        Task<bool> LoadActivityTypes();
        bool CreateActivity(Object outlookItem);
    }
}
