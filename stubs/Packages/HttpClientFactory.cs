// Stand-in for the maker's Evvovik.Net.Http package: the client factory and the JSON read that src/ calls.
using System.Threading.Tasks;
using Newtonsoft.Json;
using Thinktecture.Net.Http;

namespace Evvovik.Net.Http
{
    public interface IHttpClientFactory
    {
        IHttpClient CreateClient();
    }

    public class HttpClientFactory : IHttpClientFactory
    {
        public IHttpClient CreateClient()
        {
            return new HttpClientAdapter();
        }
    }

    public static class HttpContentExtensions
    {
        public static async Task<T> ReadAsJsonAsync<T>(this IHttpContent content)
        {
            return JsonConvert.DeserializeObject<T>(await content.ReadAsStringAsync());
        }
    }
}
