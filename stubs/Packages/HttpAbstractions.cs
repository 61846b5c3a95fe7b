// Stand-in for Thinktecture.Net.Http.Abstractions, which is not served here: the members src/ calls,
// done through System.Net.Http.HttpClient.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Thinktecture.Net.Http
{
    /// <summary>
    /// Unlike the Thinktecture package, this stub declares only the members used here, and its
    /// response adapter below returns itself as Content rather than a separate content wrapper.
    /// </summary>
    public interface IHttpClient : IDisposable
    {
        HttpRequestHeaders DefaultRequestHeaders { get; }

        Task<IHttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken);
        Task<IHttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken);
    }

    public interface IHttpResponseMessage : IDisposable
    {
        IHttpContent Content { get; }

        IHttpResponseMessage EnsureSuccessStatusCode();
    }

    public interface IHttpContent
    {
        Task<string> ReadAsStringAsync();
    }

    public class HttpClientAdapter : IHttpClient
    {
        private readonly HttpClient _client = new HttpClient();

        public HttpRequestHeaders DefaultRequestHeaders => _client.DefaultRequestHeaders;

        public async Task<IHttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken)
        {
            return new HttpResponseMessageAdapter(await _client.GetAsync(requestUri, cancellationToken));
        }

        public async Task<IHttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            return new HttpResponseMessageAdapter(await _client.PostAsync(requestUri, content, cancellationToken));
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }

    public class HttpResponseMessageAdapter : IHttpResponseMessage, IHttpContent
    {
        private readonly HttpResponseMessage _response;

        public HttpResponseMessageAdapter(HttpResponseMessage response)
        {
            _response = response;
        }

        public IHttpContent Content => this;

        public IHttpResponseMessage EnsureSuccessStatusCode()
        {
            _response.EnsureSuccessStatusCode();
            return this;
        }

        public Task<string> ReadAsStringAsync()
        {
            return _response.Content.ReadAsStringAsync();
        }

        public void Dispose()
        {
            _response.Dispose();
        }
    }
}
