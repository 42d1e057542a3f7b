/*
 * Option enums for history recording, parsed by name or number from preference strings by this
 * class's readers; Invalid (-1) is a reader fallback, while a failed parse yields the zero member.
 */
namespace ActOutlookAddIn
{
    using Act.Outlook.WebAPI;

    using ActOutlookAddIn.Services;

    using System.Runtime.CompilerServices;

    public partial class HistoryRecordingOptions
    {
        public enum HistoryEmailRecordingOption
        {
            Invalid = -1,
            None = 0,
            DateTimeSubject = 1,
            DateTimeSubjectMessage = 2,
            EmailAsAttachment = 3
        }

        public enum HistoryContactsOption
        {
            Invalid = -1,
            From = 0,
            To = 1,
            CC = 2,
            All = 3
        }

        public enum AppointmentEditCreateOption
        {
            None = 0,
            AutoCreate = 1,
            EditAndCreate = 2
        }
    }
}
