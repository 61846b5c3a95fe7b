/*
 * Adds discovery status flags to the authentication client contract.
 */
namespace Evvovik.Security
{
    public interface IDiscoveredAuthenticationClient : IAuthenticationClient
    {
        bool Running { get; }
        bool Registered { get; }
    }
}
