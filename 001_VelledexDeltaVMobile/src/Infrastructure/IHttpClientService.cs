/*
 * Declares HTTP helpers: POST calls returning a bool or the raw response, response processing into
 * a typed model, GET calls yielding ApiData, two preconfigured clients and URL appending.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public interface IHttpClientService
    {
        Task<bool> PostApiCall<TPostModel>(string url, TPostModel model);
        Task<HttpResponseMessage> PostApiCall<TPostModel>(HttpClient client, string url, TPostModel model);
        Task<TResponseModel> ProcessApiResponse<TResponseModel>(HttpResponseMessage rawResponse, string requestUrl);
        Task<ApiData> GetApiCall(string requestUrl, bool autoReauth = true);
        HttpClient GetPreconfiguredHttpClient();
        HttpClient GetAzureSendKeyHttpClient();
        string GetAppendedUrl(string url);
    }
}
