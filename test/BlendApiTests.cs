/*
 * Integration tests that start the whole web app in memory and call its HTTP API. Each test runs
 * on a database file in a fresh temporary folder, since xUnit builds a new class instance per test
 * and Dispose removes the folder afterwards. Send builds every request and turns a roles string
 * into identity headers. Json also requires a success status before parsing the body. AddRecord
 * writes records and detail lines straight through the repositories, skipping the API, so tests
 * can set states, times and amounts the API would not accept as input.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalvotia.Ics.Blend.Enums;
using Zalvotia.Ics.Blend.Records;

namespace Zalvotia.Ics.Blend.Tests;

public class BlendApiTests : IDisposable
{
    /// <summary>
    /// Fixed so that tests can compare the closer id the server stores against the id sent in the
    /// header.
    /// </summary>
    private const string UserId = "3fa85f64-5717-4562-b3fc-2c963f66afa6";
    /// <summary>
    /// Created when the instance is built and deleted recursively in Dispose, so no database
    /// outlives its test.
    /// </summary>
    private readonly string _directory = Directory.CreateTempSubdirectory("blend-").FullName;
    private readonly WebApplicationFactory<Program> _factory;

    /// <summary>
    /// The first setting points the app at the temp database file. The second gives the viewer role
    /// exactly one permission, Blend.BlendRecord, which the viewer and 403 tests rely on.
    /// </summary>
    public BlendApiTests()
    {
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
            .UseSetting("ConnectionStrings:Default", $"Data Source={Path.Combine(_directory, "blend.db")}")
            .UseSetting("PermissionGrants:viewer:0", "Blend.BlendRecord"));
    }

    /// <summary>
    /// The factory is disposed first so the host is shut down before its database file is removed
    /// with the folder.
    /// </summary>
    public void Dispose()
    {
        _factory.Dispose();
        Directory.Delete(_directory, true);
    }

    /// <summary>
    /// Passing roles as null sends no identity headers at all, which gives the anonymous 401 cases.
    /// Otherwise alice is sent with the given roles, admin by default. A null body sends no
    /// content.
    /// </summary>
    private async Task<HttpResponseMessage> Send(HttpMethod method, string url, object? body = null, string? roles = "admin")
    {
        var request = new HttpRequestMessage(method, "api/app/" + url) { Content = body == null ? null : JsonContent.Create(body) };
        if (roles != null)
        {
            request.Headers.Add("X-User-Id", UserId);
            request.Headers.Add("X-User-Name", "alice");
            request.Headers.Add("X-User-Roles", roles);
        }
        // A new client comes from the factory on each call. The relative url is resolved against
        // its base address.
        return await _factory.CreateClient().SendAsync(request);
    }

    /// <summary>
    /// The response body is the assertion message, so a failing call shows the server's error text
    /// in the test output. Here roles cannot be null, so these calls are always authenticated.
    /// </summary>
    private async Task<JsonElement> Json(HttpMethod method, string url, object? body = null, string roles = "admin")
    {
        var response = await Send(method, url, body, roles);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    private Task<JsonElement> Get(string url, string roles = "admin") => Json(HttpMethod.Get, url, null, roles);

    /// <summary>
    /// valueZ and valueG are always 2 and 3. groupId is an object so that a JsonElement id taken
    /// from a group response can be passed through unchanged.
    /// </summary>
    private async Task<string> AddClient(string deviceNo, object? groupId = null, double valueC = 1) =>
        (await Json(HttpMethod.Post, "blend-client", new { name = "Mixer " + deviceNo, deviceNo, groupId, valueC, valueZ = 2, valueG = 3 }))
        .GetProperty("id").GetString()!;

    /// <summary>
    /// Each call uses its own DI scope, so the repositories get a fresh DbContext. RecordId on each
    /// detail is copied from the record after it is inserted. The state defaults to Wight, which
    /// the other tests treat as passing.
    /// </summary>
    private async Task<BlendRecord> AddRecord(string deviceNo, DateTime prodTime, BlendRecordState state = BlendRecordState.Wight,
        float prodMete = 1, string srcId = "S1", params BlendDetail[] details)
    {
        using var scope = _factory.Services.CreateScope();
        var record = await scope.ServiceProvider.GetRequiredService<IBlendRecordRepository>().InsertAsync(
            new BlendRecord { SrcId = srcId, DeviceNo = deviceNo, ProdTimE = prodTime, State = state, ProdMete = prodMete });
        foreach (var detail in details)
        {
            detail.RecordId = record.Id;
            await scope.ServiceProvider.GetRequiredService<IBlendDetailRepository>().InsertAsync(detail);
        }
        return record;
    }

    /// <summary>
    /// Single throws unless exactly one entry's date falls on today, so this also checks that a
    /// report has no duplicate days.
    /// </summary>
    private static JsonElement Today(JsonElement days, string dayName) =>
        days.EnumerateArray().Single(x => x.GetProperty(dayName).GetDateTime().Date == DateTime.Today);

    /// <summary>
    /// The PUT changes the bands from 2, 1 by default... wait, valueC from 2 and the fixed 2 and 3
    /// to 5, 6 and 7. The all-list must then show the new values. After the delete, a GET by id
    /// must give 404.
    /// </summary>
    [Fact]
    public async Task Clients_are_created_updated_listed_and_deleted()
    {
        var id = await AddClient("D1", valueC: 2);
        await Json(HttpMethod.Put, $"blend-client/{id}", new { name = "Mixer", deviceNo = "D1", valueC = 5, valueZ = 6, valueG = 7 });
        var client = (await Get("blend-client/all-list")).GetProperty("items").EnumerateArray().Single();
        Assert.Equal((5, 6, 7), (client.GetProperty("valueC").GetDouble(), client.GetProperty("valueZ").GetDouble(), client.GetProperty("valueG").GetDouble()));
        Assert.Equal(1, (await Get("blend-client?Sorting=Name desc")).GetProperty("totalCount").GetInt32());
        await Send(HttpMethod.Delete, $"blend-client/{id}");
        Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Get, $"blend-client/{id}")).StatusCode);
    }

    /// <summary>
    /// The filters match parts of a value: Code=2 finds G2 and Name=yard finds South yard. The
    /// second match also shows that the PUT renamed the group.
    /// </summary>
    [Fact]
    public async Task Client_groups_are_filtered_by_code_name_and_remark()
    {
        await Json(HttpMethod.Post, "blend-client-group", new { code = "G1", name = "North", remark = "old" });
        var id = (await Json(HttpMethod.Post, "blend-client-group", new { code = "G2", name = "South", remark = "new" })).GetProperty("id");
        await Json(HttpMethod.Put, $"blend-client-group/{id}", new { code = "G2", name = "South yard", remark = "new" });
        string[] Codes(JsonElement page) => page.GetProperty("items").EnumerateArray().Select(x => x.GetProperty("code").GetString()!).ToArray();
        Assert.Equal(["G2"], Codes(await Get("blend-client-group?Code=2")));
        Assert.Equal(["G2"], Codes(await Get("blend-client-group?Name=yard")));
        Assert.Equal(["G1"], Codes(await Get("blend-client-group?Remark=old")));
        Assert.Equal(2, Codes(await Get("blend-client-group/all-list")).Length);
    }

    /// <summary>
    /// With no plans, last answers with value 0 rather than an error. After the PUT moves the
    /// January plan to March, last must pick it by month over February, even though February was
    /// added first, and with the new group value 90.
    /// </summary>
    [Fact]
    public async Task Month_plans_keep_group_values_and_the_last_is_the_latest_month()
    {
        Assert.Equal(0, (await Get("blend-month-plan/last")).GetProperty("value").GetDouble());
        await Json(HttpMethod.Post, "blend-month-plan", new { monthly = "2026-02-01", value = 200, extraProperties = new Dictionary<string, double> { ["G1"] = 70 } });
        var id = (await Json(HttpMethod.Post, "blend-month-plan", new { monthly = "2026-01-01", value = 100 })).GetProperty("id");
        await Json(HttpMethod.Put, $"blend-month-plan/{id}", new { monthly = "2026-03-01", value = 300, extraProperties = new Dictionary<string, double> { ["G1"] = 90 } });
        var last = await Get("blend-month-plan/last");
        Assert.Equal(300, last.GetProperty("value").GetDouble());
        Assert.Equal(90, last.GetProperty("extraProperties").GetProperty("G1").GetDouble());
        Assert.Equal(2, (await Get("blend-month-plan")).GetProperty("totalCount").GetInt32());
    }

    /// <summary>
    /// Worked case: North is G1, and the latest plan, February, gives G1 500, so planValue is 500,
    /// not January's 10. North's output is D1's 10 + 5 = 15 for both month and year, and the record
    /// from two years back counts in neither. South has no plan value, so it gets 0, and its output
    /// is 3. D9 has no client, so its 100 appears in no row.
    /// </summary>
    [Fact]
    public async Task Plan_report_sums_output_through_each_clients_group()
    {
        var north = (await Json(HttpMethod.Post, "blend-client-group", new { code = "G1", name = "North" })).GetProperty("id");
        var south = (await Json(HttpMethod.Post, "blend-client-group", new { code = "G2", name = "South" })).GetProperty("id");
        await AddClient("D1", north);
        await AddClient("D2", south);
        await Json(HttpMethod.Post, "blend-month-plan", new { monthly = "2026-01-01", value = 100, extraProperties = new Dictionary<string, double> { ["G1"] = 10 } });
        await Json(HttpMethod.Post, "blend-month-plan", new { monthly = "2026-02-01", value = 900, extraProperties = new Dictionary<string, double> { ["G1"] = 500 } });
        await AddRecord("D1", DateTime.Today, prodMete: 10);
        await AddRecord("D1", DateTime.Today, prodMete: 5);
        await AddRecord("D1", DateTime.Today.AddYears(-2), prodMete: 7);
        await AddRecord("D2", DateTime.Today, prodMete: 3);
        await AddRecord("D9", DateTime.Today, prodMete: 100);
        var rows = (await Get("blend-month-plan/report-list")).GetProperty("items").EnumerateArray()
            .ToDictionary(x => x.GetProperty("groupName").GetString()!, x => (x.GetProperty("planValue").GetDouble(),
                x.GetProperty("monthlyValue").GetDouble(), x.GetProperty("yearlyValue").GetDouble()));
        Assert.Equal((500, 15, 15), rows["North"]);
        Assert.Equal((0, 3, 3), rows["South"]);
    }

    /// <summary>
    /// DeviceNo=D1 with OnlyAlert keeps only the Red record of D1. D2 has no client, so that
    /// record's clientName must come back as JSON null.
    /// </summary>
    [Fact]
    public async Task Records_are_listed_with_filters_and_client_names()
    {
        await AddClient("D1");
        var record = await AddRecord("D1", new DateTime(2026, 1, 10), BlendRecordState.Red);
        await AddRecord("D1", new DateTime(2026, 1, 11));
        var other = await AddRecord("D2", new DateTime(2026, 1, 12));
        var page = await Get("blend-record?DeviceNo=D1&OnlyAlert=true");
        var item = page.GetProperty("items").EnumerateArray().Single();
        Assert.Equal((record.Id, "Mixer D1"), (item.GetProperty("id").GetGuid(), item.GetProperty("clientName").GetString()));
        Assert.Equal("Mixer D1", (await Get($"blend-record/{record.Id}")).GetProperty("clientName").GetString());
        Assert.Equal(JsonValueKind.Null, (await Get($"blend-record/{other.Id}")).GetProperty("clientName").ValueKind);
    }

    /// <summary>
    /// With plan 90 and fact 100 the ratio is (100 - 90) / 100 × 100 = 10. Ratio1 takes the
    /// client's valueC of 1, and 10 lands in Red. The record then takes Red and is not qualified.
    /// This endpoint answers with the plain text OK, not JSON.
    /// </summary>
    [Fact]
    public async Task Recalculate_batch_takes_the_clients_bands_for_aggregates()
    {
        var clientId = await AddClient("D1");
        var record = await AddRecord("D1", DateTime.Today, details: new BlendDetail { Material = "Sand", MaterialType = "骨料", PlanAmnt = 90, FactAmnt = 100 });
        Assert.Equal("OK", await (await Send(HttpMethod.Post, $"blend-record/recalculate-batch?clientId={clientId}")).Content.ReadAsStringAsync());
        var detail = (await Get($"blend-detail/all-list?recordId={record.Id}"))[0];
        Assert.Equal((10, 1, (int)BlendRecordState.Red), (detail.GetProperty("ratio").GetDouble(), detail.GetProperty("ratio1").GetDouble(), detail.GetProperty("state").GetInt32()));
        var saved = await Get($"blend-record/{record.Id}");
        Assert.Equal(((int)BlendRecordState.Red, false), (saved.GetProperty("state").GetInt32(), saved.GetProperty("isQualified").GetBoolean()));
    }

    /// <summary>
    /// The closer's name and id come from the X-User headers sent by Send, not from the request
    /// body.
    /// </summary>
    [Fact]
    public async Task Closing_a_record_names_the_current_user()
    {
        var record = await AddRecord("D1", DateTime.Today, BlendRecordState.Red);
        await Json(HttpMethod.Post, $"blend-record/{record.Id}/close", new { isClosed = true, problemReason = "wet sand" });
        var saved = await Get($"blend-record/{record.Id}");
        Assert.True(saved.GetProperty("isClosed").GetBoolean());
        Assert.Equal(("alice", UserId, "wet sand"), (saved.GetProperty("closerName").GetString(), saved.GetProperty("closerId").GetString(), saved.GetProperty("problemReason").GetString()));
    }

    /// <summary>
    /// The report has one entry per day from one month before today to tomorrow, both ends
    /// included, hence the + 1. D9 has no client, so today counts 1 Wight as qualified and 1 Orange
    /// as not qualified, with a total of 2.
    /// </summary>
    [Fact]
    public async Task Count_report_counts_each_days_registered_records_by_state()
    {
        await AddClient("D1");
        await AddRecord("D1", DateTime.Today.AddHours(8));
        await AddRecord("D1", DateTime.Today.AddHours(9), BlendRecordState.Orange);
        await AddRecord("D9", DateTime.Today.AddHours(9));
        var days = await Get("blend-record/count-report-list");
        Assert.Equal((DateTime.Today.AddDays(1) - DateTime.Today.AddMonths(-1)).Days + 1, days.GetArrayLength());
        var today = Today(days, "day");
        Assert.Equal((1, 1, 2), (today.GetProperty("qualifiedCount").GetInt32(), today.GetProperty("unQualifiedCount").GetInt32(), today.GetProperty("count").GetInt32()));
    }

    /// <summary>
    /// 2.5 + 1.5 = 4 is exact in float, so an exact comparison holds. Yesterday's 9 belongs to
    /// another day's entry.
    /// </summary>
    [Fact]
    public async Task Production_report_sums_each_days_output()
    {
        await AddClient("D1");
        await AddRecord("D1", DateTime.Today.AddHours(8), prodMete: 2.5f);
        await AddRecord("D1", DateTime.Today.AddHours(9), prodMete: 1.5f);
        await AddRecord("D1", DateTime.Today.AddDays(-1), prodMete: 9);
        Assert.Equal(4, Today((await Get("blend-record/prod-mete-report-list")).GetProperty("items"), "time").GetProperty("value").GetDouble());
    }

    /// <summary>
    /// Only the lines of the given record come back, sorted by material. Water belongs to the other
    /// record.
    /// </summary>
    [Fact]
    public async Task Detail_lines_of_a_record_are_ordered_by_material()
    {
        var record = await AddRecord("D1", DateTime.Today, details: [new BlendDetail { Material = "Stone" }, new BlendDetail { Material = "Cement" }]);
        await AddRecord("D1", DateTime.Today, details: new BlendDetail { Material = "Water" });
        var lines = await Get($"blend-detail/all-list?recordId={record.Id}");
        Assert.Equal(["Cement", "Stone"], lines.EnumerateArray().Select(x => x.GetProperty("material").GetString()));
    }

    /// <summary>
    /// A close entry finds its record by srcId and deviceNo together, so the D2 record with the
    /// same srcId stays open. Posting the same closeType again returns the existing entry's id.
    /// closeType 2 adds a second entry, for 2 in all.
    /// </summary>
    [Fact]
    public async Task Close_entries_close_the_record_and_keep_one_per_close_type()
    {
        var record = await AddRecord("D1", DateTime.Today, srcId: "S7");
        var sameSrcId = await AddRecord("D2", DateTime.Today, srcId: "S7");
        var first = await Json(HttpMethod.Post, "blend-close", new { srcId = "S7", deviceNo = "D1", closeType = 1 });
        var repeat = await Json(HttpMethod.Post, "blend-close", new { srcId = "S7", deviceNo = "D1", closeType = 1 });
        await Json(HttpMethod.Post, "blend-close", new { srcId = "S7", deviceNo = "D1", closeType = 2 });
        Assert.Equal(record.Id, first.GetProperty("recordId").GetGuid());
        Assert.Equal(first.GetProperty("id").GetGuid(), repeat.GetProperty("id").GetGuid());
        Assert.Equal(2, (await Get($"blend-close/all-list?recordId={record.Id}")).GetArrayLength());
        Assert.True((await Get($"blend-record/{record.Id}")).GetProperty("isClosed").GetBoolean());
        Assert.False((await Get($"blend-record/{sameSrcId.Id}")).GetProperty("isClosed").GetBoolean());
    }

    /// <summary>
    /// Of the three records, only the open Yellow one counts: Wight is passing and the Red one is
    /// closed.
    /// </summary>
    [Fact]
    public async Task Message_number_counts_open_alerts()
    {
        await AddRecord("D1", DateTime.Today, BlendRecordState.Yellow);
        await AddRecord("D1", DateTime.Today);
        var closed = await AddRecord("D1", DateTime.Today, BlendRecordState.Red);
        await Json(HttpMethod.Post, $"blend-record/{closed.Id}/close", new { isClosed = true });
        Assert.Equal(1, (await Get("message-number"))[0].GetProperty("count").GetInt32());
    }

    /// <summary>
    /// The viewer holds only Blend.BlendRecord, so every query leaves out the Red record. That
    /// leaves 1 record, no alerts, a day count of 1 and an output of 1 rather than 6. The nobody
    /// role holds no grant and gets an empty array, not a zero count.
    /// </summary>
    [Fact]
    public async Task Without_view_alert_only_passing_records_are_seen()
    {
        await AddClient("D1");
        await AddRecord("D1", DateTime.Today, prodMete: 1);
        await AddRecord("D1", DateTime.Today, BlendRecordState.Red, prodMete: 5);
        Assert.Equal(1, (await Get("blend-record", "viewer")).GetProperty("totalCount").GetInt32());
        Assert.Equal(0, (await Get("blend-record?OnlyAlert=true", "viewer")).GetProperty("totalCount").GetInt32());
        Assert.Equal(1, Today(await Get("blend-record/count-report-list", "viewer"), "day").GetProperty("count").GetInt32());
        Assert.Equal(1, Today((await Get("blend-record/prod-mete-report-list", "viewer")).GetProperty("items"), "time").GetProperty("value").GetDouble());
        Assert.Equal(0, (await Get("message-number", "viewer"))[0].GetProperty("count").GetInt32());
        Assert.Equal(0, (await Get("message-number", "nobody")).GetArrayLength());
    }

    /// <summary>
    /// Each bound works without the other. A BeginDate on its own keeps only March, and an EndDate
    /// on its own keeps only January.
    /// </summary>
    [Fact]
    public async Task Begin_date_and_end_date_each_filter_alone()
    {
        await AddRecord("D1", new DateTime(2026, 1, 10));
        await AddRecord("D1", new DateTime(2026, 3, 10));
        DateTime Day(JsonElement page) => page.GetProperty("items").EnumerateArray().Single().GetProperty("prodTimE").GetDateTime();
        Assert.Equal(new DateTime(2026, 3, 10), Day(await Get("blend-record?BeginDate=2026-02-01")));
        Assert.Equal(new DateTime(2026, 1, 10), Day(await Get("blend-record?EndDate=2026-02-01")));
    }

    /// <summary>
    /// S1 is only known for D1, so closing S1 on D2 finds no record. That gives a 500 whose body
    /// names the srcId. An unknown client id for recalculation gives 404.
    /// </summary>
    [Fact]
    public async Task Unknown_records_and_clients_are_refused()
    {
        await AddRecord("D1", DateTime.Today, srcId: "S1");
        var close = await Send(HttpMethod.Post, "blend-close", new { srcId = "S1", deviceNo = "D2", closeType = 1 });
        Assert.Equal(HttpStatusCode.InternalServerError, close.StatusCode);
        Assert.Contains("SrcId=S1", await close.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, (await Send(HttpMethod.Post, $"blend-record/recalculate-batch?clientId={Guid.NewGuid()}")).StatusCode);
    }

    /// <summary>
    /// 401 means no identity headers were sent. 403 means the user is known but lacks the
    /// permission, and the error message names the one needed. The nobody role is refused even on
    /// the report and list endpoints.
    /// </summary>
    [Fact]
    public async Task Anonymous_calls_get_401_and_missing_grants_403()
    {
        var clientId = await AddClient("D1");
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Post, $"blend-record/recalculate-batch?clientId={clientId}", roles: null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Send(HttpMethod.Post, $"blend-record/recalculate-batch?clientId={clientId}", roles: "viewer")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "blend-client", roles: null)).StatusCode);
        var forbidden = await Send(HttpMethod.Get, "blend-client", roles: "viewer");
        Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
        Assert.Contains("Blend.BlendClient", (await forbidden.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("error").GetProperty("message").GetString());
        foreach (var url in new[] { "blend-client/all-list", "blend-month-plan/last", "blend-month-plan/report-list",
                     "blend-record/count-report-list", "blend-record/prod-mete-report-list" })
        {
            Assert.Equal(HttpStatusCode.Forbidden, (await Send(HttpMethod.Get, url, roles: "nobody")).StatusCode);
        }
    }
}
