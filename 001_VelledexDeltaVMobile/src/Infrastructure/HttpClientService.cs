/*
 * Builds and caches HttpClient instances from the Splat locator, tied to Config.ApiBaseUrl. It
 * attaches the current bearer token and, in relay mode, a regenerated ServiceBusAuthorization
 * header. A GET goes through GetPreconfiguredHttpClient, has its path adjusted by GetAppendedUrl,
 * and then either retries once after re-authentication on a 401 or is deserialized by
 * ProcessApiResponse. POSTs and GETs report their exceptions and return false or null instead of
 * throwing. The cached main client is shared state, guarded by _lock.
 */
using Velledex.DeltaVMobile.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Splat;
using System.Reactive.Linq;
using ReactiveUI;
using System.Net;
using Velledex.DeltaVMobile.Utilities;
using System.Linq;
using IdentityModel.Client;

namespace Velledex.DeltaVMobile.Infrastructure
{
    [DefaultRegistration()]
    public class HttpClientService : IHttpClientService, IEnableLogger
    {
        private readonly Config _config;
        private readonly IDevice _device;
        private readonly IAuthService _authService;
        private HttpClient _azureHttpClient;
        private HttpClient _currentHttpClient;
        private const string URL_PREFIX = "api/";
        /// <summary>
        /// Guards the creation, replacement and header updates of _currentHttpClient.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Dependencies are resolved from Splat once, here, so they must be registered before this
        /// service is created.
        /// </summary>
        public HttpClientService()
        {
            _config = Locator.Current.GetService<Config>();
            _device = Locator.Current.GetService<IDevice>();
            _authService = Locator.Current.GetService<IAuthService>();
        }

        public HttpClient GetPreconfiguredHttpClient()
        {
            lock (_lock)
            {
                // The scheme is not compared (addresses are always https).
                if (_currentHttpClient != null && Uri.Compare(
                    _currentHttpClient.BaseAddress,
                    _config.ApiBaseUrl,
                    UriComponents.HostAndPort | UriComponents.Path | UriComponents.Query,
                    UriFormat.SafeUnescaped,
                    StringComparison.OrdinalIgnoreCase) != 0)
                {
                    _currentHttpClient.Dispose();
                    _currentHttpClient = null;
                }

                if (_currentHttpClient == null)
                {
                    // Relative request paths resolve against this base address.
                    _currentHttpClient = Locator.Current.GetService<HttpClient>();
                    _currentHttpClient.BaseAddress = _config.ApiBaseUrl;

                    RelayHelper.ResetExpiration(); // Reset the token expiration to be deterministic and account for any clock drift of the other machines.
                }

                // Get the latest token.
                _currentHttpClient.SetBearerToken(_config.AuthToken);

                // The relay token is regenerated only once RelayHelper reports it expired. The old
                // header is removed first because Add would otherwise append a second value.
                if (_config.IsARelayUrl && RelayHelper.IsSendKeyTokenExpired())
                {
                    _currentHttpClient.DefaultRequestHeaders.Remove(InfrastructureConstants.SERVICE_BUS_AUTHORIZATION_HEADER);
                    var token = RelayHelper.GenerateToken(_config.RelayCredentials.HcNamespaceConcat, _config.RelayCredentials.HcName, _config.RelayCredentials.KeyName, _config.RelayCredentials.Key);
                    _currentHttpClient.DefaultRequestHeaders.Add(InfrastructureConstants.SERVICE_BUS_AUTHORIZATION_HEADER, token);
                }

                return _currentHttpClient;
            }
        }

        public HttpClient GetAzureSendKeyHttpClient()
        {
            // Built once from RelayApiUrl; only the bearer token is refreshed on later calls.
            if (_azureHttpClient == null)
            {
                _azureHttpClient = Locator.Current.GetService<HttpClient>();
                _azureHttpClient.BaseAddress = new Uri(_config.RelayApiUrl);
            }

            _azureHttpClient.SetBearerToken(_config.AuthToken);
            return _azureHttpClient;
        }

        /// <summary>
        /// Returns false both when the post threw, giving a null response, and when the status is
        /// not 2xx.
        /// </summary>
        public async Task<bool> PostApiCall<TPostModel>(string url, TPostModel model)
        {
            var httpClient = GetPreconfiguredHttpClient();
            var responseMessage = await PostApiCall(httpClient, GetAppendedUrl(url), model);
            if (responseMessage == null)
            {
                return false;
            }

            return responseMessage.IsSuccessStatusCode;
        }

        public async Task<HttpResponseMessage> PostApiCall<TPostModel>(HttpClient client, string url, TPostModel model)
        {
            HttpResponseMessage result;
            try
            {
                /* 
                 * Android is failing when doing a POST just using PostAsJsonAsync so it has to be 
                 * explicitly set up using content
                 */

                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    var stringContent = new StringContent(
                        JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                    result = await client.PostAsync(url, stringContent);
                }
                else
                {
                    result = await client.PostAsJsonAsync(url, model);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported and turned into a null result, so callers must check for
                // null.
                ex.Report<HttpClientService>(nameof(PostApiCall), $"Post Call to url:{url} failed!");
                result = null;
            }

            return result;
        }

        /// <summary>
        /// On a 401 with autoReauth set, the request is retried once through ReauthorizeAndResend.
        /// Any exception, including the one that method throws, is reported, passed to
        /// Interactions.Errors, and results in null.
        /// </summary>
        public async Task<ApiData> GetApiCall(string requestUrl, bool autoReauth = true)
        {
            ApiData result = null;
            HttpClient client = GetPreconfiguredHttpClient();
            try
            { 
                // ResponseHeadersRead returns once the headers arrive, so the body is read later
                // in ProcessApiResponse. The using declaration keeps the response open until the
                // try block ends.
                using var rawResponse = await client.GetAsync(GetAppendedUrl(requestUrl), HttpCompletionOption.ResponseHeadersRead);
                if (autoReauth && rawResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    result = await ReauthorizeAndResend(requestUrl);
                }
                else
                {
                    result = await ProcessApiResponse<ApiData>(rawResponse, requestUrl).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                ex.Report<HttpClientService>(nameof(GetApiCall), $"Api call to url: {requestUrl} failed.");

                var action = await Interactions.Errors.Handle(ex);
                // Only NavigateToRoot triggers navigation; any other recovery option just lets the
                // method return null.
                if (action == ErrorRecoveryOption.NavigateToRoot)
                {
                    await Locator.Current.GetService<INavigationService<ReactiveObject>>().PopToRootAsync(true);
                }
            }

            return result;
        }

        public async Task<TResponseModel> ProcessApiResponse<TResponseModel>(HttpResponseMessage rawResponse, string requestUrl)
        {
            // Reading and deserializing run on the thread pool. A non-2xx status is logged with
            // its code and returns default; a 404 for ApiData, for example, yields null.
            return await Task.Run(async () =>
            {
                var result = default(TResponseModel);
                if (rawResponse.IsSuccessStatusCode)
                {
                    string apiResult = await (rawResponse.Content).ReadAsStringAsync().ConfigureAwait(false);

                    result = JsonConvert.DeserializeObject<TResponseModel>(apiResult);
                }
                else
                {
                    var message = $"The call to the server was unsuccessful. Request url: {requestUrl} Status Code: {rawResponse.StatusCode}";
                    this.Log().Error(message);
                }

                return result;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// In relay mode the length of "api/" is removed from the start when the url contains
        /// "api/", so "api/alarms" becomes "alarms". Direct mode returns the url unchanged.
        /// </summary>
        public string GetAppendedUrl(string url)
        {
            if (!_config.IsARelayUrl)
            {
                return url;
            }

            if (!url.Contains(URL_PREFIX))
            {
                return url;
            }

            return url.Remove(0, URL_PREFIX.Length);
        }

        /// <summary>
        /// Sends the stored device credentials to the auth service. When the result equals default,
        /// the request is resent with autoReauth false, so a second 401 is processed normally
        /// instead of looping. Otherwise it logs and throws UnauthorizedAccessException, which the
        /// catch in GetApiCall handles.
        /// </summary>
        private async Task<ApiData> ReauthorizeAndResend(string requestUrl)
        {
            var loginCreds = _device.GetCredentials();
            var authResult = await _authService.Request(loginCreds.Username, loginCreds.Password);

            if (authResult == default)
            {
                return await GetApiCall(requestUrl, autoReauth: false);
            }

            var message = "Unable to reauthenticate user. user: " + loginCreds.Username;
            this.Log().Error(message);
            throw new UnauthorizedAccessException(message);
        }
    }
}
