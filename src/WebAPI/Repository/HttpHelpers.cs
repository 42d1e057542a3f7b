/*
 * Merges a response's own headers and its content headers into one dictionary for lookups by name.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Act.Outlook.WebAPI.Repository
{
    public static class HttpHelpers
    {
        /// <summary>
        /// Collects the response and content headers into one dictionary whose keys ignore case.
        /// </summary>
        public static Dictionary<string, IEnumerable<string>> ExtractHeaders(HttpResponseMessage response)
        {
            // Keys ignore case, so Content-Type and content-type are one entry.
            var headers = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var header in response.Headers)
            {
                headers[header.Key] = header.Value;
            }
            if (response.Content != null)
            {
                // Content headers come last and win over a response header of the same name.
                foreach (var header in response.Content.Headers)
                {
                    headers[header.Key] = header.Value;
                }
            }
            return headers;
        }
    }
}
