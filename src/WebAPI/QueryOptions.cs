using System.Collections.Generic;

namespace Act.Outlook.WebAPI
{
    /// <summary>
    /// The OData query options of a collection request. Only the options that are set are sent.
    /// </summary>
    public class QueryOptions
    {
        /// <summary>
        /// One field, optionally followed by desc; sent as $orderby.
        /// </summary>
        public string OrderBy { get; set; }

        /// <summary>
        /// The page size; sent as $top.
        /// </summary>
        public int? Top { get; set; }

        /// <summary>
        /// The number of items to pass over; sent as $skip.
        /// </summary>
        public int? Skip { get; set; }

        /// <summary>
        /// OData $filter text (see OData).
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Returns the query string, starting with '?', or an empty string when no option is set.
        /// </summary>
        internal string ToQueryString()
        {
            var parts = new List<string>();
            Add(parts, "$filter", Filter);
            Add(parts, "$orderby", OrderBy);
            Add(parts, "$top", Top?.ToString());
            Add(parts, "$skip", Skip?.ToString());
            return parts.Count == 0 ? string.Empty : "?" + string.Join("&", parts);
        }

        private static void Add(List<string> parts, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                parts.Add(name + "=" + System.Uri.EscapeDataString(value));
            }
        }
    }
}
