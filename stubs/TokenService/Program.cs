// Stand-in for the OpenID Connect token service under ids/ (a sign-in service, not rebuilt): it serves the
// discovery document and the password grant. Its users come from the configuration: Users:NAME = password.
using System.Security.Cryptography;

WebApplication app = WebApplication.CreateBuilder(args).Build();

app.MapGet("/ids/.well-known/openid-configuration", (HttpRequest request) =>
{
    string issuer = $"{request.Scheme}://{request.Host}/ids";
    return Results.Json(new { issuer, token_endpoint = issuer + "/connect/token" });
});

app.MapPost("/ids/connect/token", async (HttpRequest request, IConfiguration configuration) =>
{
    if (!request.Headers.Authorization.ToString().StartsWith("Basic "))
    {
        return Results.Json(new { error = "invalid_client" }, statusCode: 401);
    }
    IFormCollection form = await request.ReadFormAsync();
    string password = configuration["Users:" + form["username"]];
    if (form["grant_type"] != "password" || password == null || password != form["password"])
    {
        return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
    }
    string accessToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    return Results.Json(new { access_token = accessToken, token_type = "Bearer", expires_in = 3600 });
});

app.Run();
