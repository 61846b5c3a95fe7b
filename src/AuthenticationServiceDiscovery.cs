/*
 * Looks up security token service instances through the registration consumer and wraps each one
 * as a discovered authentication client. GetServices and GetServicesBaseData pass the fixed
 * service name straight through. GetClients builds on the base data, can keep only running
 * instances, and gives each instance one client over all of its addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Net.Http;
using Evvovik.Registration;

namespace Evvovik.Security
{
    public class AuthenticationServiceDiscovery
    {
        /// <summary>
        /// The registry name used by every query in this class.
        /// </summary>
        private const string _SECURITY_TOKEN_SERVICE_NAME = "SecurityTokenService";

        private readonly IServiceConsumer _serviceConsumer;
        private readonly IHttpClientFactory _clientFactory;

        public AuthenticationServiceDiscovery(IServiceConsumer serviceConsumer, IHttpClientFactory clientFactory)
        {
            if (serviceConsumer == null) throw new ArgumentNullException(nameof(serviceConsumer));
            if (clientFactory == null) throw new ArgumentNullException(nameof(clientFactory));

            _serviceConsumer = serviceConsumer;
            _clientFactory = clientFactory;
        }

        public async Task<RegisteredServices<RegisteredServiceDto>> GetServices(bool fetchHostName = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await _serviceConsumer.ListServices(_SECURITY_TOKEN_SERVICE_NAME, fetchHostName, cancellationToken);
        }

        public async Task<RegisteredServices<RegisteredServiceBaseDto>> GetServicesBaseData(CancellationToken cancellationToken = default(CancellationToken))
        {
            return await _serviceConsumer.ListServicesBaseData(_SECURITY_TOKEN_SERVICE_NAME, cancellationToken);
        }

        public async Task<List<IDiscoveredAuthenticationClient>> GetClients(bool runningOnly = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            RegisteredServices<RegisteredServiceBaseDto> services = await GetServicesBaseData(cancellationToken);
            // When runningOnly is false, every instance is kept whatever its Running flag. Each
            // address string must be an absolute URI, or the Uri constructor throws
            // UriFormatException.
            return services.Services
                .Where(s => !runningOnly || s.Running)
                .Select(s => new DiscoveredAuthenticationClient(_clientFactory, s.Addresses.Select(a => new Uri(a.ServerUrl)).ToList(), s.DisplayName, s.Running, s.Registered))
                .ToList<IDiscoveredAuthenticationClient>();
        }
    }
}
