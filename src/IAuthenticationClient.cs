/*
 * Contract for obtaining tokens from a group of redundant servers and reading their raw discovery
 * document; AuthenticationClient implements it by racing the servers.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovik.Security
{
    public interface IAuthenticationClient
    {
        string DisplayName { get; }
        IReadOnlyList<AuthenticationServerUrl> Urls { get; }

        Task<AuthTokenData> Authenticate(string username, string password, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the OpenID Connect configuration
        /// </summary>
        Task<string> GetOpenIdConfiguration(CancellationToken cancellationToken);
    }
}
