using System;
using System.Collections.Generic;

namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A scheduled activity (call, meeting, to-do ...) with its contacts.
    /// </summary>
    public class ActivityOccurrence
    {
        public string Id { get; set; }

        /// <summary>
        /// The Id of the ActivityType.
        /// </summary>
        public string ActivityTypeId { get; set; }

        public string ActivityTypeName { get; set; }

        public string ActivityPriorityName { get; set; }

        public List<EmbeddedActivityContact> Contacts { get; set; }

        public string Details { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public bool IsAlarmed { get; set; }

        public bool IsAlarmCleared { get; set; }

        public bool IsCleared { get; set; }

        public bool IsPrivate { get; set; }

        public bool? IsTimeless { get; set; }

        /// <summary>
        /// Minutes before the start at which the alarm rings.
        /// </summary>
        public int LeadMinutes { get; set; }

        public string Location { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// The id of the Outlook appointment the activity was made from (its GlobalAppointmentID).
        /// </summary>
        public string ExternalId { get; set; }
    }
}
