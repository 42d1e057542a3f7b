using System;
using System.Net;

namespace Act.Outlook.WebAPI.Exceptions
{
    /// <summary>
    /// Thrown when a Web API call gets no answer (StatusCode 0), or an answer whose body cannot be
    /// read as JSON (StatusCode that of the answer). Any other answer is returned, not thrown.
    /// </summary>
    public class WebApiException : Exception
    {
        public WebApiException(HttpStatusCode statusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
