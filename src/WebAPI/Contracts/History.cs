using System;
using System.Collections.Generic;

namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A history record (e.g. a mail sent or received) of one or more contacts.
    /// </summary>
    public class History
    {
        public string Id { get; set; }

        public List<EmbeddedContact> Contacts { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        /// <summary>
        /// The number of the history type (e.g. 16 email sent).
        /// </summary>
        public int? HistoryTypeID { get; set; }

        public bool IsPrivate { get; set; }

        public string Regarding { get; set; }

        public string Details { get; set; }
    }
}
