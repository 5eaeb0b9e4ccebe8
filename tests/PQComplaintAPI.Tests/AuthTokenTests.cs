/*
 * Checks the token flow end to end over HTTP. An encrypted code of the configured oAuthToken earns
 * a JWT, and the request is logged with the code masked; any other code is refused with a 500. The
 * authorization filter turns away requests with no token or with one signed by another key, but
 * admits an issued token. The Swagger document must list the versioned routes and the Bearer
 * scheme.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.Tokens;

namespace PQComplaintAPI.Tests;

public class AuthTokenTests : IClassFixture<ApiFactory>
{
    private const string StatusesRoute = "/api/v1/ComplaintManagement/GetComplaintStatuses";
    private readonly ApiFactory _factory;

    public AuthTokenTests(ApiFactory factory) => _factory = factory;

    [Fact]
    public async Task GenerateToken_IssuesATokenOnlyForACodeOfTheConfiguredOAuthToken()
    {
        HttpClient client = _factory.CreateClient();
        string code = ApiFactory.MakeTokenCode(_factory.Configuration["oAuthToken"]);
        // The log's current length marks where this test's entries begin, because the log files
        // keep growing across tests and runs.
        int logged = RequestLog().Length;

        var issued = await _factory.GenerateTokenAsync(client, code);
        var body = await issued.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(HttpStatusCode.OK, issued.StatusCode);
        Assert.Equal("200", body.GetProperty("responseCode").GetString());
        Assert.False(string.IsNullOrEmpty(body.GetProperty("data").GetProperty("token").GetString()));
        string log = RequestLog().Substring(logged);
        Assert.Contains("TokenCode=********", log);
        Assert.DoesNotContain(code, log);

        // A correctly encrypted code of another value decrypts but does not match oAuthToken, so
        // the refusal is a 500 with a fixed message, not a 401.
        var refused = await _factory.GenerateTokenAsync(client, ApiFactory.MakeTokenCode("some-other-client"));
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Equal("Token generated failed", (await refused.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("responseMessage").GetString());
    }

    /// <summary>The request log files as they stand, read while the program's logger holds them open.</summary>
    private static string RequestLog()
    {
        string folder = Path.Combine(Directory.GetCurrentDirectory(), "logs");
        // Files are joined in name order, which puts older days first for daily-rolled file names;
        // an absent folder reads as empty text.
        return !Directory.Exists(folder) ? "" : string.Concat(Directory.GetFiles(folder).OrderBy(f => f).Select(path =>
        {
            // FileShare.ReadWrite lets this read open a file that the program's file logger still
            // holds open for writing; without it the open fails with a sharing error.
            using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }));
    }

    [Fact]
    public async Task TokenAuthFilter_RefusesAMissingOrForgedTokenAndLetsGenerateTokensTokenThrough()
    {
        HttpClient client = _factory.CreateClient();
        var missing = await client.GetAsync(StatusesRoute);
        Assert.Equal(HttpStatusCode.Unauthorized, missing.StatusCode);
        Assert.Equal("401", (await missing.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("responseCode").GetString());

        // The forged token carries the same claim and lifetime as a real one and differs only in
        // key, so the 401 proves the signature check rather than a missing claim or expiry.
        var forgedKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("A_KEY_THAT_THE_PROGRAM_DOES_NOT_KNOW_OF_32_CHARS"));
        var handler = new JwtSecurityTokenHandler();
        string forged = handler.WriteToken(handler.CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, _factory.Configuration["oAuthToken"]) }),
            Expires = DateTime.UtcNow.AddHours(1),
            SigningCredentials = new SigningCredentials(forgedKey, SecurityAlgorithms.HmacSha256)
        }));
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", forged);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(StatusesRoute)).StatusCode);

        HttpClient authorized = await _factory.CreateAuthorizedClientAsync();
        var through = await authorized.GetAsync(StatusesRoute);
        Assert.Equal(HttpStatusCode.OK, through.StatusCode);
        Assert.Equal("200", (await through.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("responseCode").GetString());
    }

    [Fact]
    public async Task SwaggerJson_ListsTheV1RoutesAndTheBearerScheme()
    {
        var doc = await _factory.CreateClient().GetFromJsonAsync<JsonElement>("/swagger/v1/swagger.json");

        var paths = doc.GetProperty("paths");
        Assert.True(paths.TryGetProperty("/api/v1/AuthToken", out _));
        Assert.True(paths.TryGetProperty("/api/v1/AuthToken/LoginAppUser", out _));
        Assert.True(paths.TryGetProperty("/api/v1/ComplaintManagement/insert-remark", out _));
        // The Bearer scheme is declared as an apiKey, meaning a header the client fills in, so the
        // type is "apiKey" and not "http".
        Assert.Equal("apiKey", doc.GetProperty("components").GetProperty("securitySchemes").GetProperty("Bearer").GetProperty("type").GetString());
    }
}
