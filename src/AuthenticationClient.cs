/*
 * Obtains an access token by the password grant from a set of redundant servers. The constructor
 * turns each base address into an ids/ server address plus the address of its discovery document.
 * Authenticate first calls GetTokenEndpoint, which queries every discovery address at once and
 * takes the first usable answer, then posts the credentials form to that endpoint.
 * GetOpenIdConfiguration runs the same race but returns the raw document text. Both races block a
 * pool thread until a linked cancellation source is cancelled, either by the pipeline's Finally or
 * by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Evvovik.Net.Http;
using Thinktecture.Net.Http;

namespace Evvovik.Security
{
    public class AuthenticationClient : IAuthenticationClient
    {
        private const string _CLIENT_AUTH_TOKEN = "<BASE64_CLIENT_CREDENTIALS>";

        #region Implement IAuthenticationClient

        private readonly IHttpClientFactory _clientFactory;

        public string DisplayName { get; }
        public IReadOnlyList<AuthenticationServerUrl> Urls { get; }

        /// <summary>
        /// Throws ArgumentNullException for any null argument. An empty serverUrls list gives no
        /// Urls, and GetTokenEndpoint then throws HttpRequestException.
        /// </summary>
        public AuthenticationClient(IHttpClientFactory clientFactory, List<Uri> serverUrls, string displayName)
        {
            if (clientFactory == null) throw new ArgumentNullException(nameof(clientFactory));
            if (serverUrls == null) throw new ArgumentNullException(nameof(serverUrls));
            if (displayName == null) throw new ArgumentNullException(nameof(displayName));

            _clientFactory = clientFactory;
            DisplayName = displayName;
            Urls = serverUrls.Select(url =>
            {
                Uri serverUrl = new Uri(url, "ids/");
                return new AuthenticationServerUrl(serverUrl, new Uri(serverUrl, ".well-known/openid-configuration"));
            }).ToList().AsReadOnly();
        }

        public async Task<AuthTokenData> Authenticate(string username, string password, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The endpoint is looked up again on every call, so each Authenticate repeats the
            // discovery race.
            string tokenEndpoint = await GetTokenEndpoint(cancellationToken);
            using (var client = _clientFactory.CreateClient())
            {
                // The client credentials go in a Basic header, and the user's credentials travel
                // in the form body.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", _CLIENT_AUTH_TOKEN);
                Dictionary<string, string> form = new Dictionary<string, string>
                {
                    {"grant_type","password" },
                    {"username", username },
                    {"password", password },
                    {"scope", "openid roles profile sironaconfiguration" },
                    {"response_type", "id_token token" }
                };

                using (IHttpResponseMessage response = await client.PostAsync(tokenEndpoint, new FormUrlEncodedContent(form), cancellationToken))
                {
                    // A non-success status throws here, so the body is parsed only for successful
                    // responses.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsJsonAsync<AuthTokenData>();
                }
            }
        }

        /// <summary>
        /// Deserialization target holding only the token endpoint; Newtonsoft ignores the
        /// document's other fields.
        /// </summary>
        class OpenIdConfiguration
        {
            [JsonProperty("token_endpoint")]
            public string TokenEndpoint { get; set; }
        }

        public Task<string> GetOpenIdConfiguration(CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() =>
            {
                // Cancelled by Finally when the pipeline ends, or through the link when the
                // caller's token is cancelled; the wait below returns on either.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    string configuration = null;
                    // ReSharper disable once AccessToDisposedClosure
                    Urls
                        .Select(url => Observable.FromAsync(async token =>
                            {
                                try
                                {
                                    using (var client = _clientFactory.CreateClient())
                                    using (var response = await client.GetAsync(url.OpenIdConfigurationUrl, cancellationToken))
                                    {
                                        response.EnsureSuccessStatusCode();
                                        return await response.Content.ReadAsStringAsync();
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any failure, such as an error status or a network error,
                                    // becomes null, so one bad server does not end the race.
                                    return null;
                                }
                            }))
                        .Merge()
                        .FirstOrDefaultAsync(config => config != null)
                        .Finally(() => cts.Cancel())
                        .Subscribe(config =>
                        {
                            // Receives the first non-null document, or null when every server
                            // failed or there were none.
                            configuration = config;
                        }, cancellationToken);

                    // Blocks the thread started by StartNew until Finally or the caller cancels,
                    // and only then reads configuration.
                    cts.Token.WaitHandle.WaitOne();
                    return configuration;
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Runs the same race as GetOpenIdConfiguration, but parses each body into
        /// OpenIdConfiguration, so a response that throws while being read counts as no answer.
        /// </summary>
        private Task<string> GetTokenEndpoint(CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() =>
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    string endpoint = null;
                    // ReSharper disable once AccessToDisposedClosure
                    Urls
                        .Select(url => Observable.FromAsync(async token =>
                            {
                                try
                                {
                                    using (var client = _clientFactory.CreateClient())
                                    using (var response = await client.GetAsync(url.OpenIdConfigurationUrl, cancellationToken))
                                    {
                                        response.EnsureSuccessStatusCode();
                                        return await response.Content.ReadAsJsonAsync<OpenIdConfiguration>();
                                    }
                                }
                                catch (Exception)
                                {
                                    return null;
                                }
                            }))
                        .Merge()
                        .FirstOrDefaultAsync(config => config != null)
                        .Finally(() => cts.Cancel())
                        .Subscribe(config =>
                        {
                            // This check covers the null that FirstOrDefaultAsync emits when no
                            // server answered.
                            if (config != null)
                            {
                                endpoint = config.TokenEndpoint;
                            }
                        }, cancellationToken);

                    cts.Token.WaitHandle.WaitOne();
                    // A null endpoint, whether no server answered or the document had no
                    // token_endpoint, becomes HttpRequestException.
                    return endpoint ?? throw new HttpRequestException("No authentication server answered.");
                }
            }, cancellationToken);
        }

        #endregion
    }
}
