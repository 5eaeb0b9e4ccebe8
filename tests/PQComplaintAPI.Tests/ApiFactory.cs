/*
 * Boots the real web application in memory for the integration tests and points its Firebase
 * credential path at a file inside the repository. It also offers helpers that obtain a bearer
 * token the way a client would and write rows straight into the database. Tests share one factory
 * through xUnit class fixtures, so rows inserted by one test stay visible to later ones. The
 * helpers read oAuthToken and the connection string from the program's own configuration, so tests
 * and application use the same values.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using PQComplaintAPI;

namespace PQComplaintAPI.Tests;

/// <summary>
/// The program as Program and Startup join it, against the MariaDB stand-in that the test
/// command starts, with helpers that insert the rows each test reads.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// Computed once, when the type is first used, by walking up from the test binaries until the
    /// solution file appears.
    /// </summary>
    public static readonly string RepoRoot = FindRepoRoot();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Using the repository root makes the Firebase setup find an existing credential file
        // whatever directory the tests run from.
        builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Firebase:CredentialPath"] = Path.Combine(RepoRoot, "stubs", "FirebaseAdmin", "service-account.json")
        }));
    }

    /// <summary>A token code as a client makes it: the plain text, encrypted as AuthTokenService.DecryptText reads it.</summary>
    public static string MakeTokenCode(string plain)
    {
        // MD5 of the UTF-8 bytes gives 16 bytes, a key length TripleDES accepts. ECB mode with the
        // default padding means the same plaintext always yields the same code.
        using var tripleDes = TripleDES.Create();
        tripleDes.Key = MD5.HashData(Encoding.UTF8.GetBytes("DECRYPTION_KEY_PLACEHOLDER"));
        tripleDes.Mode = CipherMode.ECB;
        byte[] plainBytes = Encoding.UTF8.GetBytes(plain);
        using ICryptoTransform encryptor = tripleDes.CreateEncryptor();
        // Base64 output can contain +, / and =, which is why GenerateTokenAsync escapes the code
        // before putting it in the query string.
        return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
    }

    public Task<HttpResponseMessage> GenerateTokenAsync(HttpClient client, string tokenCode) =>
        client.PostAsync("/api/v1/AuthToken?tokenCode=" + Uri.EscapeDataString(tokenCode), null);

    /// <summary>A client carrying the token that GenerateToken issues for the configured oAuthToken.</summary>
    public async Task<HttpClient> CreateAuthorizedClientAsync()
    {
        HttpClient client = CreateClient();
        // Posts the encrypted oAuthToken and reads data.token from the JSON body; if issuing
        // fails, GetProperty throws and the calling test fails here.
        var body = await (await GenerateTokenAsync(client, MakeTokenCode(Configuration["oAuthToken"]))).Content.ReadFromJsonAsync<JsonElement>();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", body.GetProperty("data").GetProperty("token").GetString());
        return client;
    }

    /// <summary>
    /// Resolved from the started host, so reading it builds the test server if that has not
    /// happened yet.
    /// </summary>
    public IConfiguration Configuration => (IConfiguration)Services.GetService(typeof(IConfiguration));

    /// <summary>Runs parameterized SQL on the stand-in database and returns the first value it selects.</summary>
    public async Task<object> ScalarAsync(string sql, params (string Name, object Value)[] parameters)
    {
        // Each call opens and disposes its own connection, separate from the connections the
        // program's DbContext uses.
        await using var connection = new MySqlConnection(Configuration.GetConnectionString("DefaultConnection"));
        await connection.OpenAsync();
        await using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            // null is mapped to DBNull.Value so the column receives SQL NULL, for example the
            // password when InsertUserAsync is called without one.
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }
        // A plain INSERT selects nothing, so the result is null; InsertComplaintAsync appends
        // SELECT LAST_INSERT_ID() to get a value back.
        return await command.ExecuteScalarAsync();
    }

    /// <summary>
    /// The user ID fills both USER_ID and EMPLOYEE_ID, and the e-mail is the ID followed by a fixed
    /// domain.
    /// </summary>
    public Task InsertUserAsync(string userId, string roleId, string password = null, string name = null) =>
        ScalarAsync("INSERT INTO `USER` (USER_ID, NAME, PASSWORD, EMAIL1, ROLE_ID, DOMAIN_GROUP, EMPLOYEE_ID) VALUES (@id, @name, @password, @email, @role, @domain, @id)",
            ("@id", userId), ("@name", name ?? userId), ("@password", password), ("@email", userId + "@example.com"), ("@role", roleId), ("@domain", "PQ-Staff"));

    public Task InsertStatusAsync(string statusCode, string status) =>
        ScalarAsync("INSERT INTO ComplaintStatus (statusCode, status, colorCode) VALUES (@code, @status, '#000000')", ("@code", statusCode), ("@status", status));

    /// <summary>
    /// The defaults give a request of type Complaint in category 1, subcategory 1, created now,
    /// with no status; a null statusCode is stored as NULL.
    /// </summary>
    public async Task<int> InsertComplaintAsync(string userId, int categoryId = 1, string statusCode = null, string requestType = "Complaint",
        int subcategoryId = 1, DateTime? createdDate = null, string appUserId = "app-user")
    {
        object id = await ScalarAsync(
            "INSERT INTO Complaints (requestType, categoryID, subcategoryID, accountNumber, callbackNumber, description, appUserID, userID, createdDate, statusCode) " +
            "VALUES (@type, @category, @subcategory, '0001234567', '03001234567', 'No supply', @appUser, @user, @created, @status); SELECT LAST_INSERT_ID()",
            ("@type", requestType), ("@category", categoryId), ("@subcategory", subcategoryId), ("@appUser", appUserId),
            ("@user", userId), ("@created", createdDate ?? DateTime.Now), ("@status", statusCode));
        // The provider chooses the numeric type it returns for LAST_INSERT_ID, so Convert is used
        // rather than a cast.
        return Convert.ToInt32(id);
    }

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // If no solution file exists anywhere up the tree, dir.Parent becomes null at the root and
        // the next Combine throws, which fails the whole fixture.
        while (!File.Exists(Path.Combine(dir.FullName, "PQComplaint.slnx")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }
}
