using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// The answer to a Web API call: its status code, its body read as T, and the page count of a
    /// paged query.
    /// </summary>
    public class ApiResponse<T>
    {
        /// <summary>
        /// Takes the status code and the X-Total-Pages header of the response; the result is the
        /// body, already read.
        /// </summary>
        public ApiResponse(HttpResponseMessage response, T result)
        {
            StatusCode = response.StatusCode;
            Result = result;

            IEnumerable<string> values;
            int pages;
            Pages = HttpHelpers.ExtractHeaders(response).TryGetValue("X-Total-Pages", out values)
                    && int.TryParse(values.FirstOrDefault(), out pages) ? pages : 1;
        }

        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// The body; default(T) when the status is not a success or the body is empty.
        /// </summary>
        public T Result { get; }

        /// <summary>
        /// The number of pages of $top items (X-Total-Pages); 1 when the server sends none.
        /// </summary>
        public int Pages { get; }
    }
}
