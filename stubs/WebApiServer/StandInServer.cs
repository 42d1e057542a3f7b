// Stand-in of the CRM's Web API server: sign-in, contacts, companies, groups, histories, attachments, activities, preferences, users and metadata, held in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApiServer
{
    /// <summary>
    /// An HttpListener on a loopback URL that answers the Web API calls of the add-in from data
    /// loaded out of a JSON database file. Every top-level array of the file is a collection
    /// (contacts, companies, groups, histories, attachments, activities, preferences, users,
    /// historyTypes, activityTypes, emailFields); databaseName names the database. A company or
    /// group lists its members' ids in contactIds. Requests are answered one at a time.
    /// </summary>
    public class StandInServer
    {
        #region MEMBER VARIABLES

        // POST answers with these statuses on these collections; other collections take no POST.
        private static readonly Dictionary<string, HttpStatusCode> PostStatus = new Dictionary<string, HttpStatusCode>(StringComparer.OrdinalIgnoreCase)
        {
            { "contacts", HttpStatusCode.Created },
            { "histories", HttpStatusCode.Created },
            { "activities", HttpStatusCode.Created },
            { "preferences", HttpStatusCode.OK }
        };

        private readonly HashSet<string> _tokens = new HashSet<string>();
        private HttpListener _listener;
        private Thread _thread;
        private volatile bool _stopping;

        #endregion MEMBER VARIABLES

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The database name that sign-in and every /api call must carry in Act-Database-Name.
        /// </summary>
        public string DatabaseName { get; private set; }

        /// <summary>
        /// The collections by name (any case), each a list of the stored JSON objects. Attachments
        /// hold historyId, fileName, size, contentType and the bytes as Base64 in data.
        /// </summary>
        public Dictionary<string, List<JObject>> Store { get; private set; }

        #endregion PUBLIC PROPERTIES

        #region CONSTRUCTOR

        /// <summary>
        /// Loads the database file. Dates stay text, so they are answered exactly as stored.
        /// </summary>
        public StandInServer(string databaseJsonPath)
        {
            JObject database;
            using (JsonTextReader reader = new JsonTextReader(File.OpenText(databaseJsonPath)) { DateParseHandling = DateParseHandling.None })
            {
                database = JObject.Load(reader);
            }
            DatabaseName = (string)database["databaseName"];
            // Every collection lives only in memory. POST, PATCH, PUT and DELETE change Store but
            // never write back to the database file, unlike the CRM's server, which keeps its
            // changes, so each new server starts again from the file's data.
            Store = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
            foreach (JProperty property in database.Properties().Where(p => p.Value.Type == JTokenType.Array))
            {
                Store[property.Name] = property.Value.Children<JObject>().ToList();
            }
        }

        #endregion CONSTRUCTOR

        #region PUBLIC METHODS

        /// <summary>
        /// A TCP port on the loopback address that is free now.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Starts answering on url, e.g. http://127.0.0.1:5080/. For a loopback url, 127.0.0.1 and
        /// localhost are both answered, since the listener matches the Host header of a request.
        /// </summary>
        public void Start(string url)
        {
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add(url);
            Uri uri = new Uri(url);
            if (uri.Host == "127.0.0.1" || uri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                string other = uri.Host == "127.0.0.1" ? "localhost" : "127.0.0.1";
                _listener.Prefixes.Add(new UriBuilder(uri) { Host = other }.Uri.ToString());
            }
            _listener.Start();
            _stopping = false;
            _thread = new Thread(Listen) { IsBackground = true, Name = "WebApiServer" };
            _thread.Start();
        }

        public void Stop()
        {
            _stopping = true;
            _listener.Close();
            _thread.Join();
        }

        #endregion PUBLIC METHODS

        #region REQUESTS

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Stop closed the listener; anything else is one failed request.
                    if (_stopping)
                    {
                        return;
                    }
                    continue;
                }

                try
                {
                    lock (Store)
                    {
                        Answer(context.Request, context.Response);
                    }
                }
                catch (Exception ex)
                {
                    HttpStatusCode status = ex is FormatException || ex is JsonException ? HttpStatusCode.BadRequest : HttpStatusCode.InternalServerError;
                    try
                    {
                        WriteText(context.Response, status, status == HttpStatusCode.BadRequest ? ex.Message : ex.ToString());
                    }
                    catch (Exception)
                    {
                        // The client has gone; nothing is left to answer.
                    }
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string rawUrl = request.RawUrl;
            int queryStart = rawUrl.IndexOf('?');
            string path = queryStart < 0 ? rawUrl : rawUrl.Substring(0, queryStart);
            Dictionary<string, string> query = ParseQuery(queryStart < 0 ? string.Empty : rawUrl.Substring(queryStart + 1));
            string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string method = request.HttpMethod.ToUpperInvariant();

            if (segments.Length == 1 && Is(segments[0], "authorize") && method == "POST")
            {
                Authorize(request, response);
                return;
            }
            if (segments.Length < 2 || !Is(segments[0], "api"))
            {
                WriteText(response, HttpStatusCode.NotFound, "Unknown route");
                return;
            }
            if (!IsAuthorized(request))
            {
                WriteText(response, HttpStatusCode.Unauthorized, "Unauthorized");
                return;
            }

            string collection = segments[1];
            if (segments.Length == 4 && Is(segments[1], "metadata") && Is(segments[2], "contacts") && Is(segments[3], "emailfields") && method == "GET")
            {
                WriteList(response, Collection("emailFields"), query);
            }
            else if (segments.Length == 2 && method == "GET" && Store.ContainsKey(collection))
            {
                IEnumerable<JObject> items = Store[collection];
                if (Is(collection, "users"))
                {
                    // Never the passwords.
                    items = items.Select(u => new JObject { ["id"] = u["id"], ["username"] = u["username"] });
                }
                WriteList(response, items, query);
            }
            else if (segments.Length == 2 && method == "POST" && PostStatus.ContainsKey(collection))
            {
                JObject item = ReadBody(request);
                item["id"] = Guid.NewGuid().ToString();
                Collection(collection).Add(item);
                WriteJson(response, PostStatus[collection], item);
            }
            else if (segments.Length == 3 && method == "PATCH" && Is(collection, "contacts"))
            {
                JObject stored = Find(collection, segments[2]);
                if (stored == null)
                {
                    WriteText(response, HttpStatusCode.NotFound, "No such contact");
                    return;
                }
                // Null values are not merged, so a client that writes every property of its
                // contract changes only the ones it set; the id stays.
                foreach (JProperty property in ReadBody(request).Properties())
                {
                    if (Is(property.Name, "id") || property.Value.Type == JTokenType.Null)
                    {
                        continue;
                    }
                    JProperty existing = stored.Properties().FirstOrDefault(p => Is(p.Name, property.Name));
                    if (existing != null)
                    {
                        existing.Value = property.Value;
                    }
                    else
                    {
                        stored.Add(property.Name, property.Value);
                    }
                }
                WriteJson(response, HttpStatusCode.OK, stored);
            }
            else if (segments.Length == 3 && method == "DELETE" && Is(collection, "contacts"))
            {
                JObject stored = Find(collection, segments[2]);
                if (stored == null)
                {
                    WriteText(response, HttpStatusCode.NotFound, "No such contact");
                    return;
                }
                Store[collection].Remove(stored);
                response.StatusCode = (int)HttpStatusCode.NoContent;
                response.Close();
            }
            else if (segments.Length == 3 && method == "PUT" && (Is(collection, "activities") || Is(collection, "preferences")))
            {
                List<JObject> items = Collection(collection);
                int index = items.FindIndex(i => IdOf(i) == segments[2]);
                if (index < 0)
                {
                    WriteText(response, HttpStatusCode.NotFound, "No such item");
                    return;
                }
                JObject item = ReadBody(request);
                item["id"] = IdOf(items[index]);
                items[index] = item;
                WriteJson(response, HttpStatusCode.OK, item);
            }
            else if (segments.Length == 4 && method == "GET" && (Is(collection, "companies") || Is(collection, "groups")) && Is(segments[3], "contacts"))
            {
                JObject owner = Find(collection, segments[2]);
                if (owner == null)
                {
                    WriteText(response, HttpStatusCode.NotFound, "No such " + collection);
                    return;
                }
                HashSet<string> members = new HashSet<string>((owner["contactIds"] as JArray ?? new JArray()).Select(t => (string)t));
                WriteList(response, Collection("contacts").Where(c => members.Contains(IdOf(c))), query);
            }
            else if (segments.Length == 4 && method == "POST" && Is(collection, "histories") && Is(segments[3], "attachments"))
            {
                if (Find(collection, segments[2]) == null)
                {
                    WriteText(response, HttpStatusCode.NotFound, "No such history");
                    return;
                }
                JObject attachment = ReadAttachment(request);
                attachment.AddFirst(new JProperty("historyId", segments[2]));
                attachment.AddFirst(new JProperty("id", Guid.NewGuid().ToString()));
                Collection("attachments").Add(attachment);
                WriteJson(response, HttpStatusCode.Created, new JObject { ["id"] = attachment["id"], ["fileName"] = attachment["fileName"], ["size"] = attachment["size"] });
            }
            else
            {
                WriteText(response, HttpStatusCode.NotFound, "Unknown route");
            }
        }

        /// <summary>
        /// Basic credentials and the database name must match a user of the file: the database
        /// name and user name without regard to case, the password exactly.
        /// </summary>
        private void Authorize(HttpListenerRequest request, HttpListenerResponse response)
        {
            string authorization = request.Headers["Authorization"] ?? string.Empty;
            string database = request.Headers["Act-Database-Name"];
            bool known = false;
            if (authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase) && Is(database, DatabaseName))
            {
                string credentials;
                try
                {
                    credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                }
                catch (FormatException)
                {
                    credentials = string.Empty;
                }
                int colon = credentials.IndexOf(':');
                if (colon >= 0)
                {
                    string user = credentials.Substring(0, colon);
                    string password = credentials.Substring(colon + 1);
                    known = Collection("users").Any(u => Is((string)u["username"], user) && (string)u["password"] == password);
                }
            }
            if (!known)
            {
                WriteText(response, HttpStatusCode.Unauthorized, "Unknown user, password or database");
                return;
            }
            string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            WriteText(response, HttpStatusCode.OK, token);
        }

        private bool IsAuthorized(HttpListenerRequest request)
        {
            string authorization = request.Headers["Authorization"] ?? string.Empty;
            return authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                && _tokens.Contains(authorization.Substring(7).Trim())
                && Is(request.Headers["Act-Database-Name"], DatabaseName);
        }

        #endregion REQUESTS

        #region MULTIPART

        /// <summary>
        /// Reads the one file part of a multipart/form-data body into {fileName, size, contentType, data}.
        /// </summary>
        private static JObject ReadAttachment(HttpListenerRequest request)
        {
            string contentType = request.ContentType ?? string.Empty;
            string boundary = contentType.Split(';').Select(p => p.Trim())
                .Where(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Substring(9).Trim('"')).FirstOrDefault();
            if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(boundary))
            {
                throw new FormatException("Expected multipart/form-data with a boundary");
            }
            byte[] body;
            using (MemoryStream buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            // Parts lie between "--boundary" delimiters; each has headers, a blank line, then its
            // bytes up to the CRLF before the next delimiter.
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int partStart = start + delimiter.Length;
                if (partStart + 2 <= body.Length && body[partStart] == '-' && body[partStart + 1] == '-')
                {
                    break;
                }
                int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
                int next = IndexOf(body, Encoding.ASCII.GetBytes("\r\n--" + boundary), partStart);
                if (headersEnd < 0 || next < 0 || headersEnd > next)
                {
                    break;
                }
                string headers = Encoding.UTF8.GetString(body, partStart, headersEnd - partStart);
                string fileName = HeaderParameter(headers, "filename");
                if (fileName != null)
                {
                    int dataStart = headersEnd + 4;
                    byte[] data = new byte[next - dataStart];
                    Array.Copy(body, dataStart, data, 0, data.Length);
                    string partType = headers.Split('\n').Select(l => l.Trim())
                        .Where(l => l.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
                        .Select(l => l.Substring(13).Trim()).FirstOrDefault();
                    return new JObject
                    {
                        ["fileName"] = fileName,
                        ["size"] = data.Length,
                        ["contentType"] = partType,
                        ["data"] = Convert.ToBase64String(data)
                    };
                }
                start = next + 2;
            }
            throw new FormatException("The multipart body holds no file part");
        }

        /// <summary>
        /// A parameter of the part's Content-Disposition: name*=utf-8''… (percent-encoded) before
        /// name="…" or name=….
        /// </summary>
        private static string HeaderParameter(string headers, string name)
        {
            string disposition = headers.Split('\n').Select(l => l.Trim())
                .FirstOrDefault(l => l.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase));
            if (disposition == null)
            {
                return null;
            }
            string[] parameters = disposition.Split(';').Select(p => p.Trim()).ToArray();
            string extended = parameters.FirstOrDefault(p => p.StartsWith(name + "*=", StringComparison.OrdinalIgnoreCase));
            if (extended != null)
            {
                string value = extended.Substring(name.Length + 2);
                int quote = value.IndexOf("''", StringComparison.Ordinal);
                return Uri.UnescapeDataString(quote >= 0 ? value.Substring(quote + 2) : value);
            }
            string plain = parameters.FirstOrDefault(p => p.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase));
            if (plain == null)
            {
                return null;
            }
            string text = plain.Substring(name.Length + 1);
            return text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion MULTIPART

        #region HELPERS

        private static bool Is(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string IdOf(JObject item)
        {
            return ODataQuery.FieldText(item, "id");
        }

        private List<JObject> Collection(string name)
        {
            List<JObject> items;
            if (!Store.TryGetValue(name, out items))
            {
                items = new List<JObject>();
                Store[name] = items;
            }
            return items;
        }

        private JObject Find(string collection, string id)
        {
            return Collection(collection).FirstOrDefault(i => IdOf(i) == id);
        }

        /// <summary>
        /// Query parameters, decoded, by name without regard to case.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string queryText)
        {
            Dictionary<string, string> query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in queryText.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                query[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return query;
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(request.InputStream, Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        private static void WriteList(HttpListenerResponse response, IEnumerable<JObject> items, IDictionary<string, string> query)
        {
            int pages;
            List<JObject> page = ODataQuery.Apply(items, query, out pages);
            response.AddHeader("X-Total-Pages", pages.ToString());
            WriteJson(response, HttpStatusCode.OK, new JArray(page));
        }

        private static void WriteJson(HttpListenerResponse response, HttpStatusCode status, JToken body)
        {
            Write(response, status, "application/json; charset=utf-8", body.ToString(Formatting.None));
        }

        private static void WriteText(HttpListenerResponse response, HttpStatusCode status, string text)
        {
            Write(response, status, "text/plain; charset=utf-8", text);
        }

        private static void Write(HttpListenerResponse response, HttpStatusCode status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = (int)status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        #endregion HELPERS
    }
}
