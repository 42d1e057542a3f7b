using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// The HTTP plumbing the Web API clients share: one HttpClient for the process, the headers of
    /// every request, JSON in and out, and every answer returned as an ApiResponse with its status
    /// code. Only a call that gets no answer, or an answer that is not JSON, throws (WebApiException).
    /// </summary>
    public abstract class WebApiClientBase
    {
        #region MEMBER VARIABLES

        // One HttpClient for every client and request, so that connections are reused.
        private static readonly HttpClient _httpClient = new HttpClient();

        // Requests carry camelCase names and leave out what is not set; answers are read by
        // Json.NET's defaults, which match names without regard to case.
        private static readonly JsonSerializerSettings _requestSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        protected readonly ActWebApiConfiguration _configuration;
        protected readonly ILogSupport _log;

        #endregion MEMBER VARIABLES

        #region CONSTRUCTOR

        protected WebApiClientBase(ActWebApiConfiguration configuration, ILogSupport logSupport)
        {
            _configuration = configuration;
            _log = logSupport;
        }

        #endregion CONSTRUCTOR

        /// <summary>
        /// A request for the route under the Web API's base URL, carrying Act-Database-Name.
        /// </summary>
        protected HttpRequestMessage CreateRequest(HttpMethod method, string route)
        {
            var request = new HttpRequestMessage(method, _configuration.WebApiUrl.TrimEnd('/') + route);
            request.Headers.Add("Act-Database-Name", _configuration.Database);
            return request;
        }

        /// <summary>
        /// Sends an /api request with the session's bearer token. A body that is an HttpContent is
        /// sent as it is, any other body as JSON.
        /// </summary>
        protected Task<ApiResponse<T>> SendAsync<T>(HttpMethod method, string route, object body = null, CancellationToken cancellationToken = default(CancellationToken), [CallerMemberName] string caller = "")
        {
            var request = CreateRequest(method, route);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _configuration.BearerToken);
            if (body != null)
            {
                request.Content = body as HttpContent ?? new StringContent(JsonConvert.SerializeObject(body, _requestSettings), Encoding.UTF8, "application/json");
            }
            return SendRequestAsync<T>(request, cancellationToken, caller);
        }

        /// <summary>
        /// Sends the request (and disposes it, with its content) and reads the body of a success
        /// into Result; any other status comes back with Result default(T).
        /// </summary>
        protected async Task<ApiResponse<T>> SendRequestAsync<T>(HttpRequestMessage request, CancellationToken cancellationToken = default(CancellationToken), [CallerMemberName] string caller = "")
        {
            _log.BeginMethod(caller);
            using (request)
            {
                _log.LogDebug($"{caller} @ {request.Method} {request.RequestUri}");

                HttpResponseMessage response;
                try
                {
                    // ConfigureAwait(false) throughout, since callers also block on .Result.
                    response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }
                catch (HttpRequestException ex)
                {
                    throw new WebApiException((HttpStatusCode)0, $"{request.Method} {request.RequestUri} got no answer: {ex.GetBaseException().Message}", ex);
                }

                using (response)
                {
                    _log.LogDebug($"{caller} @ StatusCode {(int)response.StatusCode} {response.StatusCode}");

                    T result = default(T);
                    if (response.IsSuccessStatusCode && response.Content != null)
                    {
                        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (!string.IsNullOrWhiteSpace(body))
                        {
                            result = ReadBody<T>(response, body);
                        }
                    }

                    _log.EndMethod(caller);
                    return new ApiResponse<T>(response, result);
                }
            }
        }

        private static T ReadBody<T>(HttpResponseMessage response, string body)
        {
            // The sign-in token comes as plain text.
            if (typeof(T) == typeof(string) && response.Content.Headers.ContentType?.MediaType != "application/json")
            {
                return (T)(object)body;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch (JsonException ex)
            {
                throw new WebApiException(response.StatusCode, $"{response.RequestMessage?.RequestUri} answered a body that is not JSON: {ex.Message}", ex);
            }
        }
    }
}
