// Stand-in for the maker's Evvovik.Registration package and its registry server: ServiceConsumer reads
// the registered services from a JSON file, an object that maps each service name to its services.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Evvovik.Registration
{
    public interface IServiceConsumer
    {
        Task<RegisteredServices<RegisteredServiceDto>> ListServices(string serviceName, bool fetchHostName, CancellationToken cancellationToken);
        Task<RegisteredServices<RegisteredServiceBaseDto>> ListServicesBaseData(string serviceName, CancellationToken cancellationToken);
    }

    public class RegisteredServices<T>
    {
        public List<T> Services { get; set; }
    }

    public class RegisteredServiceAddressDto
    {
        public string ServerUrl { get; set; }
    }

    public class RegisteredServiceBaseDto
    {
        public string DisplayName { get; set; }
        public bool Running { get; set; }
        public bool Registered { get; set; }
        public List<RegisteredServiceAddressDto> Addresses { get; set; }
    }

    public class RegisteredServiceDto : RegisteredServiceBaseDto
    {
    }

    public class ServiceConsumer : IServiceConsumer
    {
        private readonly string _registryFile;

        public ServiceConsumer(string registryFile)
        {
            _registryFile = registryFile;
        }

        // A file holds no host names to fetch, so fetchHostName changes nothing here.
        public Task<RegisteredServices<RegisteredServiceDto>> ListServices(string serviceName, bool fetchHostName, CancellationToken cancellationToken)
        {
            return Read<RegisteredServiceDto>(serviceName, cancellationToken);
        }

        public Task<RegisteredServices<RegisteredServiceBaseDto>> ListServicesBaseData(string serviceName, CancellationToken cancellationToken)
        {
            return Read<RegisteredServiceBaseDto>(serviceName, cancellationToken);
        }

        private async Task<RegisteredServices<T>> Read<T>(string serviceName, CancellationToken cancellationToken)
        {
            var registry = JsonConvert.DeserializeObject<Dictionary<string, List<T>>>(await File.ReadAllTextAsync(_registryFile, cancellationToken));
            return new RegisteredServices<T> { Services = registry.TryGetValue(serviceName, out List<T> services) ? services : new List<T>() };
        }
    }
}
