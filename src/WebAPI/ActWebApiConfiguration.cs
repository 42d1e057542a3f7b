using System.Collections.Generic;
using ActOutlookAddIn.Services;

namespace Act.Outlook.WebAPI
{
    /// <summary>
    /// The Web API's address, the saved sign-in details and the token of the current session. The
    /// saved details are read once, when the configuration is built.
    /// </summary>
    public class ActWebApiConfiguration
    {
        /// <summary>
        /// Reads the saved sign-in details from the registry. A missing key gives a bundle with no
        /// members, and then every value is left empty.
        /// </summary>
        public ActWebApiConfiguration()
        {
            // The bundle is an ExpandoObject; read as a dictionary, a missing member is simply not
            // found instead of throwing a RuntimeBinderException.
            IDictionary<string, object> auth = Crypto.GetAuthBundle();

            WebApiUrl = ReadValue(auth, "WebAPIUrl");
            User = ReadValue(auth, "User");
            Password = ReadValue(auth, "Password");
            Database = ReadValue(auth, "Database");
        }

        /// <summary>
        /// The base URL of the Web API, e.g. http://localhost:5080.
        /// </summary>
        internal string WebApiUrl { get; }

        internal string User { get; }

        internal string Password { get; }

        /// <summary>
        /// Sent as Act-Database-Name with every request.
        /// </summary>
        internal string Database { get; }

        /// <summary>
        /// The token that sign-in returned; sent as the Bearer value of every /api request.
        /// </summary>
        public string BearerToken { get; set; }

        /// <summary>
        /// The history option (a HistoryEmailRecordingOption name) that applies when the user has
        /// stored none.
        /// </summary>
        public string ActDefaultRecordHistoryType
        {
            get { return "DateTimeSubject"; }
        }

        /// <summary>
        /// True when the Web API URL, the user and the database are saved. The password may be
        /// blank.
        /// </summary>
        public bool IsInitialized()
        {
            return !string.IsNullOrEmpty(WebApiUrl) && !string.IsNullOrEmpty(User) && !string.IsNullOrEmpty(Database);
        }

        private static string ReadValue(IDictionary<string, object> auth, string name)
        {
            object value;
            return auth.TryGetValue(name, out value) && value != null ? value.ToString() : string.Empty;
        }
    }
}
