/*
 * An authentication client that also carries the Running and Registered flags from discovery. They
 * are copied once in the constructor and do not follow later status changes.
 */
using System;
using System.Collections.Generic;
using Evvovik.Net.Http;

namespace Evvovik.Security
{
    public class DiscoveredAuthenticationClient : AuthenticationClient, IDiscoveredAuthenticationClient
    {
        public bool Running { get; }
        public bool Registered { get; }

        public DiscoveredAuthenticationClient(IHttpClientFactory clientFactory, List<Uri> serverUrls, string displayName, bool running, bool registered)
            : base (clientFactory, serverUrls, displayName)
        {
            Running = running;
            Registered = registered;
        }
    }
}
