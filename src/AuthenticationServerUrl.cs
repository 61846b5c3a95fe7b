/*
 * An immutable pair of a server address and its discovery document address, as built by
 * AuthenticationClient.
 */
using System;

namespace Evvovik.Security
{
    public class AuthenticationServerUrl
    {
        public Uri ServerUrl { get; }
        public Uri OpenIdConfigurationUrl { get; }

        public AuthenticationServerUrl(Uri serverUrl, Uri openIdConfigurationUrl)
        {
            ServerUrl = serverUrl;
            OpenIdConfigurationUrl = openIdConfigurationUrl;
        }
    }
}
