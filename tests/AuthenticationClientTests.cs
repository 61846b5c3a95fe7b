/*
 * Checks that AuthenticationClient, given a URL list whose first entry has no server behind it,
 * still signs in and reads the OpenID configuration at the server that answers. xUnit builds a new
 * instance for each test, so each test gets its own in-process token service with user alice and
 * password secret set through configuration, and disposes of it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Net.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Evvovik.Security.Tests
{
    public class AuthenticationClientTests : IDisposable
    {
        /// <summary>
        /// Nothing is expected to listen here; it comes first in the list so the client has to get
        /// past a server that does not answer.
        /// </summary>
        private static readonly Uri _deadUrl = new Uri("http://127.0.0.1:1/");

        private readonly WebApplicationFactory<Program> _tokenService =
            new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("Users:alice", "secret"));
        private readonly AuthenticationClient _client;

        public AuthenticationClientTests()
        {
            // UseKestrel(0) takes a free port and must come before StartServer; BaseAddress then
            // carries that port.
            _tokenService.UseKestrel(0);
            _tokenService.StartServer();
            _client = new AuthenticationClient(new HttpClientFactory(), new List<Uri> { _deadUrl, _tokenService.ClientOptions.BaseAddress }, "Test");
        }

        public void Dispose()
        {
            _tokenService.Dispose();
        }

        [Fact]
        public async Task AuthenticatesAtTheServerThatAnswers()
        {
            AuthTokenData token = await _client.Authenticate("alice", "secret");
            Assert.Equal(("Bearer", 3600), (token.TokenType, token.ExpiresIn));
            Assert.NotEmpty(token.AccessToken);

            // The token service answers a wrong password with 400 invalid_grant, and the test
            // expects this to come out as HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => _client.Authenticate("alice", "wrong"));
        }

        [Fact]
        public async Task ReadsTheOpenIdConfigurationFromTheServerThatAnswers()
        {
            string configuration = await _client.GetOpenIdConfiguration(CancellationToken.None);
            Assert.Contains($"\"token_endpoint\":\"{_tokenService.ClientOptions.BaseAddress}ids/connect/token\"", configuration);

            var deadClient = new AuthenticationClient(new HttpClientFactory(), new List<Uri> { _deadUrl }, "Dead");
            // With only the unreachable URL, the client gives null instead of throwing.
            Assert.Null(await deadClient.GetOpenIdConfiguration(CancellationToken.None));
        }
    }
}
