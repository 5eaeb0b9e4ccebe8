/*
 * Exercises login, remarks with push notifications, dashboard summaries and password change
 * against the host that ApiFactory builds. One factory instance serves every test in the class, so
 * each test inserts rows under its own ids (login-, remark-, dash-, DS1, 9101 and so on) and
 * filters results down to those rows. Login and remarks go over HTTP through a client the factory
 * authorizes. Dashboard and password change resolve services from a scope of the factory's
 * container. Notification checks read a JSON-lines outbox file, counting its lines before the call
 * and looking only at lines written after it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using PQComplaintBL.Interfaces;
using PQComplaintBL.Services;

namespace PQComplaintAPI.Tests;

/// <summary>
/// Login, remarks with push notifications, the dashboard and the password change, on rows each
/// test inserts. Dashboard and password change have no endpoint, so they are called from the
/// program's own container.
/// </summary>
public class LoginRemarkDashboardTests : IClassFixture<ApiFactory>
{
    /// <summary>
    /// xUnit passes this one fixture to every test in the class, so data one test inserts can be
    /// seen by the others.
    /// </summary>
    private readonly ApiFactory _factory;

    public LoginRemarkDashboardTests(ApiFactory factory) => _factory = factory;

    /// <summary>
    /// Each call builds a fresh authorized client and posts the id and password as the JSON body.
    /// </summary>
    private async Task<HttpResponseMessage> LoginAsync(string id, string password) =>
        await (await _factory.CreateAuthorizedClientAsync()).PostAsJsonAsync("/api/v1/AuthToken/LoginAppUser", new { id, password });

    /// <summary>
    /// Stores the hash that AuthTokenService.ComputeHash makes from the user id and password, so
    /// that login can match the same pair. The name "Name of " plus the id is what the first test
    /// expects back.
    /// </summary>
    private Task InsertUserWithPasswordAsync(string userId, string roleId, string password) =>
        _factory.InsertUserAsync(userId, roleId, AuthTokenService.ComputeHash(userId, password), "Name of " + userId);

    [Fact]
    public async Task LoginAppUser_WithTheRightPassword_GivesThePermissionsGroupedUnderTheirParentAndTheUser()
    {
        // LOGIN-MENU has a null parent, and the role is granted only its two children, so the
        // response should list them under the parent's key.
        await _factory.ScalarAsync("INSERT INTO PERMISSION (PERMISSION_ID, PARENT_ID) VALUES ('LOGIN-MENU', NULL), ('LOGIN-VIEW', 'LOGIN-MENU'), ('LOGIN-EDIT', 'LOGIN-MENU')");
        await _factory.ScalarAsync("INSERT INTO ROLE_PERMISSION (PERMISSION_ID, ROLE_ID) VALUES ('LOGIN-VIEW', 'LOGIN-ROLE'), ('LOGIN-EDIT', 'LOGIN-ROLE')");
        await InsertUserWithPasswordAsync("login-user", "LOGIN-ROLE", "right-password");

        var body = await (await LoginAsync("login-user", "right-password")).Content.ReadFromJsonAsync<JsonElement>();

        Assert.True(body.GetProperty("isSuccessful").GetBoolean());
        Assert.Equal("200", body.GetProperty("responseCode").GetString());
        var grouped = body.GetProperty("permissions").GetProperty("LOGIN-MENU").EnumerateArray().Select(p => p.GetString());
        // Assert.Equal compares the arrays in order, so EDIT must come before VIEW even though
        // VIEW was granted first.
        Assert.Equal(new[] { "LOGIN-EDIT", "LOGIN-VIEW" }, grouped);
        Assert.Equal("Name of login-user", body.GetProperty("userName").GetString());
        // The email and domain group are not passed to InsertUserAsync, so these values come from
        // what that helper writes for the user.
        Assert.Equal("login-user@example.com", body.GetProperty("email").GetString());
        Assert.Equal("login-user", body.GetProperty("userId").GetString());
        Assert.Equal("LOGIN-ROLE", body.GetProperty("roleId").GetString());
        Assert.Equal("PQ-Staff", body.GetProperty("domainGroup").GetString());
    }

    [Fact]
    public async Task LoginAppUser_RefusesAWrongPasswordAndOneUnderFiveCharacters()
    {
        await InsertUserWithPasswordAsync("login-refused", "LOGIN-ROLE", "right-password");

        var wrong = await (await LoginAsync("login-refused", "wrong-password")).Content.ReadFromJsonAsync<JsonElement>();
        Assert.False(wrong.GetProperty("isSuccessful").GetBoolean());
        Assert.Equal("Invalid user credentials", wrong.GetProperty("responseMessage").GetString());

        // A four-character password gets an HTTP 500 rather than a JSON refusal, so only the
        // status code is checked.
        Assert.Equal(HttpStatusCode.InternalServerError, (await LoginAsync("login-refused", "abcd")).StatusCode);
    }

    [Fact]
    public async Task InsertRemark_StoresTheRemarkAndStatusAndNotifiesEachOfTheEmployeesDevices_ButNotForAnUnknownComplaint()
    {
        await _factory.InsertStatusAsync("RM2", "Remark test resolved");
        // Two tokens for one employee, so a single remark must produce two messages.
        await _factory.ScalarAsync("INSERT INTO DeviceTokens (employeeID, deviceToken) VALUES ('remark-employee', 'device-a'), ('remark-employee', 'device-b')");
        int id = await _factory.InsertComplaintAsync("remark-agent");
        // Counting the lines already there lets the checks below skip notifications written by
        // earlier tests or runs.
        int sentBefore = OutboxLines().Length;
        HttpClient client = await _factory.CreateAuthorizedClientAsync();

        var stored = await (await client.PostAsJsonAsync("/api/v1/ComplaintManagement/insert-remark",
            new { UserID = "remark-agent", employeeID = "remark-employee", ComplaintID = id, StatusCode = "RM2", Remarks = "Meter replaced" })).Content.ReadFromJsonAsync<JsonElement>();

        Assert.Equal("200", stored.GetProperty("responseCode").GetString());
        Assert.Equal("Meter replaced", await _factory.ScalarAsync("SELECT remarks FROM ComplaintRemarks WHERE complaintID = @id", ("@id", id)));
        Assert.Equal("RM2", await _factory.ScalarAsync("SELECT statusCode FROM Complaints WHERE complaintID = @id", ("@id", id)));
        // Both devices must get exactly one message titled with this complaint's id, returned as a
        // sorted list.
        Assert.Equal(new[] { "device-a", "device-b" }, OutboxTokens(sentBefore, "ComplaintID: " + id));

        // No status code is sent, and id 999998 is not inserted by any test here.
        var unknown = await (await client.PostAsJsonAsync("/api/v1/ComplaintManagement/insert-remark",
            new { UserID = "remark-agent", employeeID = "remark-employee", ComplaintID = 999998, Remarks = "Nothing here" })).Content.ReadFromJsonAsync<JsonElement>();
        Assert.NotEqual("200", unknown.GetProperty("responseCode").GetString());
        // The same skip applies, so no message titled with the unknown id may appear after the
        // call.
        Assert.Empty(OutboxTokens(sentBefore, "ComplaintID: 999998"));
    }

    /// <summary>What the FirebaseAdmin stand-in recorded in this process's working directory.</summary>
    private static string[] OutboxLines()
    {
        string outbox = Path.Combine(Directory.GetCurrentDirectory(), "fcm-outbox.jsonl");
        // A missing file counts as nothing sent, which gives a skip count of zero.
        return File.Exists(outbox) ? File.ReadAllLines(outbox) : Array.Empty<string>();
    }

    /// <summary>
    /// Each line is parsed as one message with title and token properties. Skip drops lines that
    /// existed before the action, and sorting makes the result independent of the order in which
    /// messages were sent.
    /// </summary>
    private static List<string> OutboxTokens(int skip, string title) =>
        OutboxLines().Skip(skip)
            .Select(line => JsonDocument.Parse(line).RootElement)
            .Where(message => message.GetProperty("title").GetString() == title)
            .Select(message => message.GetProperty("token").GetString())
            .OrderBy(token => token)
            .ToList();

    [Fact]
    public async Task Dashboard_ReturnsTheRowsEachProcedureComputesFromTheComplaints_And500ForAMalformedDate()
    {
        await _factory.InsertStatusAsync("DS1", "Dashboard open");
        await _factory.InsertStatusAsync("DS2", "Dashboard closed");
        // Two January 2001 complaints share category 2, status DS1, request type DASH-QUERY and
        // subcategory 9101. The third, in February, uses category 5, DS2, DASH-OTHER and 9102,
        // which gives the two-to-one splits asserted below.
        int first = await _factory.InsertComplaintAsync("dash-agent-1", 2, "DS1", "DASH-QUERY", 9101, new DateTime(2001, 1, 10));
        int second = await _factory.InsertComplaintAsync("dash-agent-1", 2, "DS1", "DASH-QUERY", 9101, new DateTime(2001, 1, 20));
        await _factory.InsertComplaintAsync("dash-agent-2", 5, "DS2", "DASH-OTHER", 9102, new DateTime(2001, 2, 5));
        // The first complaint gets rating 5 and the second gets 5 and 3, so rating 5 should count
        // two and rating 3 one.
        await _factory.ScalarAsync("INSERT INTO ComplaintFeedback (complaintID, rating, createdDate) VALUES (@a, 5, NOW()), (@b, 5, NOW()), (@b, 3, NOW())", ("@a", first), ("@b", second));

        // One service, and so one context and connection, serves every call.
        using var scope = _factory.Services.CreateScope();
        var dashboard = scope.ServiceProvider.GetRequiredService<IDashboardService>();

        var yearly = await dashboard.GetComplaintYearlySummaryAsync();
        Assert.Equal("200", yearly.responseCode);
        // Filtered to 2001: January holds two complaints and February one, giving "1:2" and "2:1".
        Assert.Equal(new[] { "1:2", "2:1" }, Counts(yearly.data.Where(r => Convert.ToInt32(r["year"]) == 2001), "month"));
        Assert.Equal(new[] { "DASH-OTHER:1", "DASH-QUERY:2" }, Counts((await dashboard.GetComplaintQuerySummaryAsync()).data.Where(r => r["requestType"].ToString().StartsWith("DASH-")), "requestType"));
        // Ratings 3 and 5 are this test's alone.
        Assert.Equal(new[] { "3:1", "5:2" }, Counts((await dashboard.GetComplaintICEFeedbackSummaryAsync()).data.Where(r => Convert.ToInt32(r["rating"]) is 3 or 5), "rating", "totalFeedback"));
        Assert.Equal(new[] { "dash-agent-1:2", "dash-agent-2:1" }, Counts((await dashboard.GetComplaintAgentPerformanceAsync()).data.Where(r => r["userID"].ToString().StartsWith("dash-")), "userID"));
        Assert.Equal(new[] { "9101:2", "9102:1" }, Counts((await dashboard.GetComplaintSummaryBySubcategoryAsync()).data.Where(r => Convert.ToInt32(r["subcategoryID"]) > 9100), "subcategoryID"));
        // A range that ends on January 31 keeps only the first two complaints, both with status
        // DS1.
        Assert.Equal(new[] { "DS1:2" }, Counts((await dashboard.GetComplaintDashboardReportAsync("2001-01-01", "2001-01-31", "status")).data, "statusCode"));
        // Extending the range to February 28 adds the third complaint: category 2 counts two and
        // category 5 counts one.
        Assert.Equal(new[] { "2:2", "5:1" }, Counts((await dashboard.GetComplaintDashboardReportAsync("2001-01-01", "2001-02-28", "category")).data, "categoryID"));

        // A date not in year-month-day form comes back as "500" in the response object rather than
        // as an exception.
        Assert.Equal("500", (await dashboard.GetComplaintDashboardReportAsync("01/01/2001", "2001-01-31", "status")).responseCode);
    }

    /// <summary>
    /// Each row becomes a "key:count" string. Convert.ToInt32 evens out whatever numeric type the
    /// procedure returns, and sorting removes any dependence on row order.
    /// </summary>
    private static string[] Counts(IEnumerable<Dictionary<string, object>> rows, string key, string count = "totalComplaints") =>
        rows.Select(r => $"{r[key]}:{Convert.ToInt32(r[count])}").OrderBy(s => s).ToArray();

    [Fact]
    public async Task ChangeUserPassword_LetsTheNewPasswordInAndTheOldOneNot_And404ForAnUnknownUser()
    {
        await InsertUserWithPasswordAsync("password-user", "LOGIN-ROLE", "old-password");

        using var scope = _factory.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<IUserService>();
        // ForgetPasswordRequest carries only the user id and the new password; no old password is
        // checked.
        var changed = await users.ChangeUserPasswordAsync(new ForgetPasswordRequest { UserId = "password-user", NewPassword = "new-password" });

        Assert.Equal("200", changed.responseCode);
        // Logging in through the real endpoint confirms the stored hash now matches the new
        // password, and the next line confirms the old one no longer does.
        Assert.True((await (await LoginAsync("password-user", "new-password")).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("isSuccessful").GetBoolean());
        Assert.False((await (await LoginAsync("password-user", "old-password")).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("isSuccessful").GetBoolean());
        // An unknown user id gives "404" in the response code.
        Assert.Equal("404", (await users.ChangeUserPasswordAsync(new ForgetPasswordRequest { UserId = "no-such-user", NewPassword = "new-password" })).responseCode);
    }
}
