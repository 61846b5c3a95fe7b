// The library's start: lists the token services in the registry file (first argument) and signs the
// user (second and third arguments) in at each running one.
using System;
using System.Net.Http;
using System.Threading;
using Evvovik.Net.Http;
using Evvovik.Registration;
using Evvovik.Security;

var clientFactory = new HttpClientFactory();
var discovery = new AuthenticationServiceDiscovery(new ServiceConsumer(args[0]), clientFactory);
foreach (IDiscoveredAuthenticationClient client in await discovery.GetClients())
{
    Console.WriteLine($"{client.DisplayName}: running {client.Running}, registered {client.Registered}");
    foreach (AuthenticationServerUrl url in client.Urls)
    {
        Console.WriteLine($"  {url.OpenIdConfigurationUrl}");
    }
    if (client.Running)
    {
        Console.WriteLine(await client.GetOpenIdConfiguration(CancellationToken.None));
        try
        {
            AuthTokenData token = await client.Authenticate(args[1], args[2]);
            Console.WriteLine($"token type: {token.TokenType}, expires in: {token.ExpiresIn}, access token: {token.AccessToken}");
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine($"sign-in failed: {e.Message}");
        }
    }
}
