/*
 * Fetches version information from the server's api/version endpoint and copies it into the shared
 * Config: the version as a double and the grace period, divided by 24, as a string. GetAppInfo
 * drives the work and reports any exception instead of rethrowing, so a failed fetch leaves Config
 * unchanged. FetchAppInfo returns null when no base URL is set or the server answers with a
 * failure status, and GetAppInfo then returns early. A fetched AppInfo is also stored in the cache
 * under the base URL.
 */
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure.Caching;
using Velledex.DeltaVMobile.Models;
using Newtonsoft.Json;
using Splat;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class AppInfoService : IEnableLogger
    {
        private readonly ICacheService _cacheService;
        private Config _config;

        public AppInfoService()
        {
            _config = Locator.Current.GetService<Config>();
            _cacheService = Locator.Current.GetService<ICacheService>();
        }


        /// <summary>
        /// Config is changed only after a non-null fetch; a version that fails to parse is logged,
        /// and the grace period is still processed.
        /// </summary>
        public async Task GetAppInfo()
        {
            try
            {
                var appInfo = await FetchAppInfo();

                if (appInfo is null)
                {
                    return;
                }

                // Parsed with en-US rules, so a dot is the decimal separator whatever the device
                // culture: "2.5" gives 2.5. NumberStyles.Any also accepts thousands separators, so
                // "1,5" parses as 15.
                if (double.TryParse(appInfo.CurrentVersion, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out var version))
                {
                    _config.Version = version;
                }
                else
                {
                    this.Log().Error("Unable to parse version number to double.");
                }
                
                // Integer division drops the remainder: 72 gives "3", 30 gives "1" and 23 gives
                // "0". A missing or non-numeric value clears the setting to an empty string.
                if (int.TryParse(appInfo.GracePeriodValidity, out var gracePeriod))
                {
                    _config.GracePeriodValidity = (gracePeriod / 24).ToString();
                }
                else
                {
                    _config.GracePeriodValidity = string.Empty;
                }
                
                // The factory only returns the AppInfo already fetched, so the cache stores this
                // result under the current base URL without making another request.
                _cacheService.PassThruCache<AppInfo>(_config.GetBaseUrl(), () => appInfo, 5);
            }
            catch (Exception ex)
            {
                ExceptionExtensions.Report<AppInfoService>(ex, "GetAppInfo", $"Api call for App Info to server failed.");
            }
        }

        private async Task<AppInfo> FetchAppInfo()
        {
            
            // A missing base URL skips the request entirely, because a relative api/version path
            // has nothing to resolve against.
            if (string.IsNullOrWhiteSpace(_config.GetBaseUrl()))
            {
                return null;
            }
            
            var httpClientService = Locator.Current.GetService<IHttpClientService>();
            var httpClient = httpClientService.GetPreconfiguredHttpClient();

            var requestUrl = httpClientService.GetAppendedUrl("api/version");

            // ResponseHeadersRead returns once the headers arrive, and the body is read afterwards
            // by ReadAsStringAsync; the using declaration disposes the response when the method
            // exits.
            using var response = await httpClient.GetAsync(requestUrl, HttpCompletionOption.ResponseHeadersRead);

            if (!response.IsSuccessStatusCode)
            {
                var msg = $"The call to the server was unsuccessful.  Request url: {requestUrl} Status Code: {response.StatusCode}";
                this.Log().Error(msg);
                return null;
            }

            return JsonConvert.DeserializeObject<AppInfo>(await response.Content.ReadAsStringAsync());
        }
    }
}
