/*
 * Calls each complaint endpoint with a freshly issued bearer token and checks the returned JSON
 * against rows the test wrote directly into the database. The fixture's database is shared and not
 * cleared during a run. Each test therefore uses its own status codes, user IDs and names, and
 * looks for those rows rather than counting every row. The response codes checked are "200" when
 * rows are found, "01" for a valid request with no rows, and "404" for an unknown user.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace PQComplaintAPI.Tests;

/// <summary>
/// The complaint endpoints through HTTP, with GenerateToken's token, against the MariaDB
/// stand-in, on rows each test inserts under names of its own.
/// </summary>
public class ComplaintEndpointTests : IClassFixture<ApiFactory>
{
    private const string Base = "/api/v1/ComplaintManagement/";
    private readonly ApiFactory _factory;

    public ComplaintEndpointTests(ApiFactory factory) => _factory = factory;

    /// <summary>
    /// Each call issues a new token through CreateAuthorizedClientAsync, so no request depends on a
    /// client built for an earlier one.
    /// </summary>
    private async Task<JsonElement> GetAsync(string route) =>
        await (await _factory.CreateAuthorizedClientAsync()).GetFromJsonAsync<JsonElement>(Base + route);

    /// <summary>
    /// ToString on a JsonElement gives the raw text of a number, so complaint IDs compare as
    /// strings, e.g. 42 becomes "42".
    /// </summary>
    private static List<string> Column(JsonElement rows, string column) =>
        rows.EnumerateArray().Select(row => row.GetProperty(column).ToString()).ToList();

    [Fact]
    public async Task GetComplaintStatuses_ListsTheStatusRows()
    {
        await _factory.InsertStatusAsync("ST1", "Status test open");

        var body = await GetAsync("GetComplaintStatuses");

        Assert.Equal("200", body.GetProperty("responseCode").GetString());
        // Single fails if ST1 appears twice, so this status code must belong to this test alone.
        var row = body.GetProperty("statuses").EnumerateArray().Single(r => r.GetProperty("statusCode").GetString() == "ST1");
        Assert.Equal("Status test open", row.GetProperty("status").GetString());
    }

    [Fact]
    public async Task GetComplaintDetail_ReturnsTheComplaintWithItsDocumentsRemarksAndFeedback_And01ForAnUnknownId()
    {
        await _factory.InsertStatusAsync("DT1", "Detail test status");
        int id = await _factory.InsertComplaintAsync("detail-user", statusCode: "DT1");
        await _factory.ScalarAsync("INSERT INTO Documents (complaintID, name, type, url) VALUES (@id, 'meter.jpg', 'image', 'https://files.example/meter.jpg')", ("@id", id));
        await _factory.ScalarAsync("INSERT INTO ComplaintRemarks (complaintID, userID, remarks, createdDate) VALUES (@id, 'detail-user', 'Visited site', NOW())", ("@id", id));
        await _factory.ScalarAsync("INSERT INTO ComplaintFeedback (complaintID, rating, comments, createdDate) VALUES (@id, 4, 'Quick fix', NOW())", ("@id", id));

        var body = await GetAsync("GetComplaintDetail?complaintId=" + id);

        Assert.Equal("200", body.GetProperty("responseCode").GetString());
        Assert.Equal(id, body.GetProperty("complaint").GetProperty("complaintID").GetInt32());
        Assert.Equal("Detail test status", body.GetProperty("complaint").GetProperty("status").GetString());
        Assert.Equal("meter.jpg", body.GetProperty("documents").EnumerateArray().Single().GetProperty("name").GetString());
        Assert.Equal("Visited site", body.GetProperty("remarks").EnumerateArray().Single().GetProperty("remarks").GetString());
        Assert.Equal(4, body.GetProperty("feedback").EnumerateArray().Single().GetProperty("rating").GetInt32());

        // 999999 is far above any ID these tests insert. The route answers "01" with complaint as
        // JSON null rather than a 404.
        var unknown = await GetAsync("GetComplaintDetail?complaintId=999999");
        Assert.Equal("01", unknown.GetProperty("responseCode").GetString());
        Assert.Equal(JsonValueKind.Null, unknown.GetProperty("complaint").ValueKind);
    }

    [Fact]
    public async Task UpdateComplaint_RecordsTheUpdateAndReassignsOnlyWhenAnAllocatedUserIsGiven()
    {
        int id = await _factory.InsertComplaintAsync("update-owner");
        HttpClient client = await _factory.CreateAuthorizedClientAsync();

        // Without allocatedUserId the update stamps modifiedDate but leaves userID as
        // update-owner; update-editor is only the acting user.
        var plain = await (await client.PostAsync(Base + $"UpdateComplaint?complaintId={id}&userId=update-editor", null)).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("200", plain.GetProperty("responseCode").GetString());
        Assert.Equal("update-owner", await _factory.ScalarAsync("SELECT userID FROM Complaints WHERE complaintID = @id", ("@id", id)));
        Assert.NotEqual(DBNull.Value, await _factory.ScalarAsync("SELECT modifiedDate FROM Complaints WHERE complaintID = @id", ("@id", id)));

        // Adding allocatedUserId moves the complaint's userID to that user.
        var reassigned = await (await client.PostAsync(Base + $"UpdateComplaint?complaintId={id}&userId=update-editor&allocatedUserId=update-new-owner", null)).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("200", reassigned.GetProperty("responseCode").GetString());
        Assert.Equal("update-new-owner", await _factory.ScalarAsync("SELECT userID FROM Complaints WHERE complaintID = @id", ("@id", id)));
    }

    [Fact]
    public async Task CategoryRoutes_ListTheUsersComplaintsOfTheirCategory_01ForAUserWithNone_And404ForAnUnknownUser()
    {
        await _factory.InsertUserAsync("category-user", "CATEGORY-ROLE");
        await _factory.InsertUserAsync("category-empty", "CATEGORY-ROLE");
        string[] routes = { "GetElectricityComplaint", "GetBillingComplaint", "GetNewConnectionComplaint", "GetNetMeteringComplaint", "GetSpeekUpComplaint", "GetSafetyHazardComplaint" };
        var ids = new List<int>();
        // Category IDs 1 to 6 pair with the routes in order, so routes[i] serves category i + 1,
        // e.g. GetBillingComplaint is category 2.
        for (int category = 1; category <= routes.Length; category++)
        {
            ids.Add(await _factory.InsertComplaintAsync("category-user", categoryId: category));
        }

        for (int i = 0; i < routes.Length; i++)
        {
            var body = await GetAsync(routes[i] + "?userId=category-user");
            Assert.Equal("200", body.GetProperty("responseCode").GetString());
            // category-user owns six complaints, so getting exactly one ID per route shows that
            // each route filters by category as well as by user.
            Assert.Equal(new[] { ids[i].ToString() }, Column(body.GetProperty("complaints"), "complaintID"));
            // category-empty exists as a user but owns nothing, which gives "01" instead of "404".
            Assert.Equal("01", (await GetAsync(routes[i] + "?userId=category-empty")).GetProperty("responseCode").GetString());
        }

        var unknown = await GetAsync("GetBillingComplaint?userId=no-such-user");
        Assert.Equal("404", unknown.GetProperty("responseCode").GetString());
        // Even for an unknown user the complaints array is present, only empty.
        Assert.Empty(unknown.GetProperty("complaints").EnumerateArray());
    }

    [Fact]
    public async Task GetAllIBCs_ListsTheIbcRows()
    {
        await _factory.ScalarAsync("INSERT INTO IBC (ibcName) VALUES ('IBC Test North')");

        var body = await GetAsync("GetAllIBCs");

        Assert.Equal("200", body.GetProperty("responseCode").GetString());
        // Contains is used rather than an exact list because the IBC table may already hold other
        // rows.
        Assert.Contains("IBC Test North", Column(body.GetProperty("data"), "ibcName"));
    }

    [Fact]
    public async Task GetAllWorkCode_ListsTheWorkCodeRows()
    {
        await _factory.ScalarAsync("INSERT INTO WorkCode (workCode, description) VALUES ('WC-TEST', 'Meter replaced')");

        var body = await GetAsync("GetAllWorkCode");

        Assert.Equal("200", body.GetProperty("responseCode").GetString());
        // As with IBC, other work codes may already exist, so only this test's row is looked for.
        Assert.Contains("WC-TEST", Column(body.GetProperty("data"), "workCode"));
    }

    [Fact]
    public async Task ReassignmentCandidates_HoldThePermissionAndLeaveOutTheComplaintsOwnUser_And01WhenNoneDo()
    {
        // Only REASSIGN-ROLE holds the permission, so the owner and reassign-other qualify while
        // reassign-without does not; the owner is then left out because the complaint is already
        // theirs.
        await _factory.ScalarAsync("INSERT INTO ROLE_PERMISSION (PERMISSION_ID, ROLE_ID) VALUES ('REASSIGN-PERM', 'REASSIGN-ROLE')");
        await _factory.InsertUserAsync("reassign-owner", "REASSIGN-ROLE");
        await _factory.InsertUserAsync("reassign-other", "REASSIGN-ROLE");
        await _factory.InsertUserAsync("reassign-without", "OTHER-ROLE");
        int id = await _factory.InsertComplaintAsync("reassign-owner");

        var body = await GetAsync($"GetUsersLis-LockedComplaint?complaintId={id}&permissionId=REASSIGN-PERM");

        Assert.Equal("200", body.GetProperty("responseCode").GetString());
        Assert.Equal(new[] { "reassign-other" }, Column(body.GetProperty("complaints"), "userID"));

        // A permission that no role holds leaves no candidates, which gives "01".
        var none = await GetAsync($"GetUsersLis-LockedComplaint?complaintId={id}&permissionId=REASSIGN-UNHELD");
        Assert.Equal("01", none.GetProperty("responseCode").GetString());
    }
}
