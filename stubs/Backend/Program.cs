// Stand-in for the app's backend server, which can't be had here. It answers the calls that
// Communications and LoginPage make, from data.json beside it. Tokens, and the records that one
// call adds and another lists (accesses, task types, password changes), live in memory.
// Start: dotnet run --project stubs/Backend --urls http://127.0.0.1:5080
using System.Text.Json.Nodes;

// Loads data.json once into a mutable JSON tree that every handler reads and some write, then
// serves the app's HTTP calls from it. A login at /token maps a fresh random token to the matching
// member, and each route in the /api group first passes a filter that turns the bearer token back
// into that member or answers 401. Most handlers then check that member's SitePermissions entry
// for the requested site before listing or recording anything.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!.AsObject();
var tokens = new Dictionary<string, JsonObject>();

IEnumerable<JsonObject> Items(string name) => data[name]!.AsArray().Select(n => n!.AsObject());
int Int(JsonNode? n) => int.Parse(n!.ToString());
string Str(JsonNode? n) => n?.ToString() ?? "";
JsonObject? Permission(JsonObject member, int siteId) =>
    member["SitePermissions"]!.AsArray().Select(p => p!.AsObject()).FirstOrDefault(p => Int(p["SiteId"]) == siteId);
bool Has(JsonObject? permission, string right) => permission?[right]?.GetValue<bool>() == true;
JsonObject? Site(int siteId) => Items("sites").FirstOrDefault(s => Int(s["siteId"]) == siteId);
JsonArray Clones(IEnumerable<JsonObject> items) => new(items.Select(i => (JsonNode)i.DeepClone()).ToArray());

// An access, granted or refused, that GET /api/accesses then lists, newest first.
IResult Access(JsonObject member, string gate, int siteId, string refusal)
{
    data["accesses"]!.AsArray().Insert(0, new JsonObject
    {
        ["MemberId"] = Str(member["MemberId"]), ["GateName"] = gate, ["SiteName"] = Str(Site(siteId)?["siteName"]),
        ["LocalCreatedAsStr"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm"), ["AccessAsYesNo"] = refusal == "" ? "Yes" : "No",
    });
    return Results.Json(new JsonObject { ["success"] = refusal == "", ["error_message"] = refusal });
}

app.MapPost("/token", async (HttpRequest request) =>
{
    var form = (await new StreamReader(request.Body).ReadToEndAsync()).Split('&')
        .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : ""));
    var member = Items("members").FirstOrDefault(m => Str(m["email"]).Equals(form.GetValueOrDefault("userName"), StringComparison.OrdinalIgnoreCase)
        && Str(m["businessId"]) == form.GetValueOrDefault("business_id") && Str(m["password"]) == form.GetValueOrDefault("password"));
    if (member == null)
        return Results.Json(new JsonObject { ["error_description"] = "The user name or password is incorrect." }, statusCode: 400);
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = member;
    return Results.Json(new JsonObject { ["access_token"] = token });
});

app.MapPost("/api/businesses", (JsonObject body) =>
{
    var ids = Items("members").Where(m => Str(m["email"]).Equals(Str(body["email"]), StringComparison.OrdinalIgnoreCase)).Select(m => Int(m["businessId"]));
    return Results.Json(new JsonObject { ["success"] = true, ["businesses"] = Clones(Items("businesses").Where(b => ids.Contains(Int(b["id"])))) });
});

app.MapPost("/api/forgotpassword", (JsonObject body) =>
{
    Console.WriteLine($"Password reset link sent to {body["email"]} for business {body["businessId"]}");
    return Results.Ok();
});

// Every other call needs a token that this stand-in issued.
var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
{
    var token = context.HttpContext.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
    if (!tokens.TryGetValue(token, out var member))
        return Results.Unauthorized();
    context.HttpContext.Items["member"] = member;
    return await next(context);
});
JsonObject Me(HttpContext context) => (JsonObject)context.Items["member"]!;

api.MapGet("/member", (HttpContext c) => Results.Json(new JsonObject
{
    ["MemberId"] = Str(Me(c)["MemberId"]), ["FirstName"] = Str(Me(c)["FirstName"]), ["Surname"] = Str(Me(c)["Surname"]),
    ["SitePermissions"] = Me(c)["SitePermissions"]!.DeepClone(),
}));

api.MapGet("/brand", (HttpContext c) =>
{
    var brand = data["branding"]![Str(Me(c)["businessId"])]!.DeepClone().AsObject();
    brand["success"] = true;
    return Results.Json(brand);
});

api.MapGet("/sites", (HttpContext c) => Results.Json(Clones(Items("sites").Where(s => Permission(Me(c), Int(s["siteId"])) != null))));

api.MapPost("/buttons", (HttpContext c, JsonObject body) =>
{
    int siteId = Int(body["siteId"]);
    if (!Has(Permission(Me(c), siteId), "hasAccess"))
        return Results.BadRequest();
    return Results.Json(Clones(Items("buttons").Where(b => Int(b["siteId"]) == siteId)));
});

api.MapPost("/button", (HttpContext c, JsonObject body) =>
{
    var button = Items("buttons").FirstOrDefault(b => Int(b["buttonId"]) == Int(body["buttonId"]));
    if (button == null)
        return Results.BadRequest();
    int siteId = Int(button["siteId"]);
    var refusal = !Has(Permission(Me(c), siteId), "hasAccess") ? "Access denied. You have no access to this site." : Str(button["fault"]);
    return Access(Me(c), Str(button["buttonName"]), siteId, refusal);
});

api.MapPost("/scan", (HttpContext c, JsonObject body) =>
{
    var tile = Items("qrcodes").FirstOrDefault(q => Str(q["qr"]) == Str(body["tileQr"]) && Str(q["QrType"]) == "Tile");
    if (tile == null)
        return Results.Json(new JsonObject { ["success"] = false, ["error_message"] = "Unknown code. Scan a gate tile." });
    int siteId = Int(tile["siteId"]);
    var refusal = Has(Permission(Me(c), siteId), "hasAccess") ? "" : "Access denied. You have no access to this site.";
    return Access(Me(c), Str(tile["Name"]), siteId, refusal);
});

api.MapGet("/accesses", (HttpContext c) => Results.Json(Clones(Items("accesses").Where(a => Str(a["MemberId"]) == Str(Me(c)["MemberId"])))));

api.MapPost("/reminders", (HttpContext c, JsonObject body) =>
{
    int siteId = Int(body["siteId"]);
    if (Permission(Me(c), siteId) == null)
        return Results.BadRequest();
    return Results.Json(Clones(Items("reminders").Where(r => Int(r["SiteId"]) == siteId)));
});

api.MapPost("/qrtype", (JsonObject body) =>
{
    var code = Items("qrcodes").FirstOrDefault(q => Str(q["qr"]) == Str(body["qr"]));
    if (code == null)
        return Results.Json(new JsonObject { ["Success"] = false, ["ErrorMessage"] = "This QR code is not recognised" });
    return Results.Json(new JsonObject { ["Id"] = Int(code["Id"]), ["QrId"] = Str(code["qr"]), ["QrType"] = Str(code["QrType"]), ["Name"] = Str(code["Name"]), ["Success"] = true });
});

api.MapPost("/refreshdevicekey", (HttpContext c, JsonObject body) =>
{
    if (!Items("qrcodes").Any(q => Str(q["qr"]) == Str(body["qr"]) && Str(q["QrType"]) == "Refresher"))
        return Results.BadRequest();
    Console.WriteLine($"Device key refreshed for {Me(c)["MemberId"]}");
    return Results.Ok();
});

api.MapPost("/tasks", (HttpContext c, JsonObject body) =>
{
    int siteId = Int(body["siteId"]);
    if (Permission(Me(c), siteId) == null)
        return Results.BadRequest();
    return Results.Json(Clones(Items("tasks").Where(t => Int(t["RecordEntry"]!["SiteId"]) == siteId)));
});

api.MapGet("/MyTasks", (HttpContext c) =>
    Results.Json(Clones(Items("tasks").Where(t => Str(t["RecordEntry"]!["EmployeeAssignedTo"]) == Str(Me(c)["MemberId"])))));

api.MapPost("/Account/ChangePassword", (HttpContext c, JsonObject body) =>
{
    string error = Str(body["OldPassword"]) != Str(Me(c)["password"]) ? "Incorrect password."
        : Str(body["NewPassword"]) != Str(body["ConfirmPassword"]) ? "The new password and confirmation password do not match." : "";
    if (error != "")
        return Results.Json(new JsonObject { ["ModelState"] = new JsonObject { [""] = new JsonArray(error) } }, statusCode: 400);
    Me(c)["password"] = Str(body["NewPassword"]);
    return Results.Ok();
});

JsonObject? Template(HttpContext c, JsonNode? id) =>
    Items("templates").FirstOrDefault(t => Int(t["Id"]) == Int(id) && Str(t["businessId"]) == Str(Me(c)["businessId"]));

api.MapGet("/tasktemplates", (HttpContext c) =>
    Results.Json(new JsonArray(Items("templates").Where(t => Str(t["businessId"]) == Str(Me(c)["businessId"]))
        .Select(t => (JsonNode)new JsonObject { ["Id"] = Int(t["Id"]), ["Name"] = Str(t["Name"]), ["Active"] = true }).ToArray())));

api.MapPost("/tasktemplateschedules", (HttpContext c, JsonObject body) =>
{
    var template = Template(c, body["taskTemplateId"]);
    return template == null ? Results.BadRequest() : Results.Json(template["schedules"]!.DeepClone());
});

api.MapPost("/tasktype", (HttpContext c, JsonObject body) =>
{
    int siteId = Int(body["siteId"]);
    var template = Template(c, body["taskTemplateId"]);
    string error = template == null ? "Unknown task template"
        : !Has(Permission(Me(c), siteId), "hasManageTasks") ? "You may not set up tasks on this site" : "";
    if (error != "")
        return Results.Json(new JsonObject { ["Message"] = error }, statusCode: 400);
    var types = data["tasktypes"]!.AsArray();
    types.Add(new JsonObject
    {
        ["Id"] = types.Max(t => Int(t!["Id"])) + 1, ["RecordSiteId"] = siteId, ["BusinessId"] = Int(Me(c)["businessId"]), ["Name"] = Str(body["name"]),
        ["RecordTypeId"] = Int(template!["Id"]), ["RequiresScan"] = Str(body["qr"]) != "", ["Active"] = true,
    });
    Console.WriteLine($"Task type {body["name"]} added to site {siteId} from template {template["Name"]}, schedules {body["scheduleIds"]!.ToJsonString()}, at {body["latitude"]},{body["longitude"]}");
    return Results.Ok();
});

api.MapPost("/tasktypes", (HttpContext c, JsonObject body) =>
    Results.Json(Clones(Items("tasktypes").Where(t => Int(t["RecordSiteId"]) == Int(body["siteId"])))));

api.MapGet("/building/{siteId:int}", (int siteId) => Results.Json(new JsonObject { ["States"] = data["building"]![siteId.ToString()]?.DeepClone() ?? new JsonArray() }));

app.Run();
