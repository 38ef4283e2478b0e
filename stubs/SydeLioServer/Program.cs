// Stand-in for the vendor web API (accounts with OAuth2 tokens, shops, settings profiles, firmware releases,
// customer support, factory testing, and a licence server that always refuses) and for GraphHopper, served on
// 127.0.0.1 only from its own data folder (see Store.cs and GraphHopper.cs).
using System.Globalization;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using SydeLioServer;

const string V = "/en/api/v1/sydelio";
const int TokenSeconds = 36000;

var builder = WebApplication.CreateBuilder(args);
// only the port of --urls (or ASPNETCORE_URLS) is taken; the host is always the loopback address
var url = new Uri((builder.Configuration["urls"] ?? "http://127.0.0.1:5180").Split(';')[0].Replace('*', 'x').Replace('+', 'x'));
builder.WebHost.UseUrls($"http://127.0.0.1:{url.Port}");
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var store = new Store(builder.Configuration["data"] ?? Environment.GetEnvironmentVariable("SYDELIO_SERVER_DATA")
    ?? Path.Combine(AppContext.BaseDirectory, "data"), Path.Combine(AppContext.BaseDirectory, "seed"));

User Caller(HttpRequest r)
{
    var auth = r.Headers.Authorization.ToString();
    var t = auth.StartsWith("Bearer ") ? store.Tokens.Find(x => x.access_token == auth[7..]) : null;
    return t == null || t.expires < DateTime.UtcNow ? null : store.Users.Find(u => u.username == t.username);
}
// the licence bypass is never handed out, whatever a user record says
List<string> Permissions(User u) => u.permissions.Where(p => p != "sydelio_app.can_skip_activation").ToList();
bool Has(User u, string permission) => u != null && Permissions(u).Contains(permission);
IResult Detail(int status, string detail) => Results.Json(new { detail }, statusCode: status);
IResult Denied(User u) => u == null ? Detail(401, "Authentication credentials were not provided.") : Detail(403, "You do not have permission to perform this action.");
IResult Invalid(Dictionary<string, string[]> errors) => Results.Json(errors, statusCode: 400);
IResult OAuthError(string error, string error_description) => Results.Json(new { error, error_description }, statusCode: 400);
bool IsEmail(string s) => MailAddress.TryCreate(s, out var m) && m.Address == s;
object Issue(string username)
{
    var t = new Token
    {
        access_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant(),
        refresh_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant(),
        username = username, expires = DateTime.UtcNow.AddSeconds(TokenSeconds)
    };
    store.Tokens.Add(t);
    store.Save("tokens.json", store.Tokens);
    return new { t.access_token, expires_in = TokenSeconds, token_type = "Bearer", scope = "read write", t.refresh_token };
}
async Task<IFormCollection> Form(HttpRequest r) => r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;

// V1, V2: OAuth2 token endpoint, password and refresh_token grants
app.MapPost("/en/o/token/", async (HttpRequest r) =>
{
    var f = await Form(r);
    lock (store)
    {
        switch (f["grant_type"].ToString())
        {
            case "password":
                var u = store.Users.Find(x => x.username == f["username"].ToString());
                return u != null && u.CheckPassword(f["password"].ToString()) ? Results.Json(Issue(u.username)) : OAuthError("invalid_grant", "Invalid credentials given.");
            case "refresh_token":
                var t = store.Tokens.Find(x => x.refresh_token == f["refresh_token"].ToString());
                if (t == null) return OAuthError("invalid_grant", "Invalid refresh token.");
                store.Tokens.Remove(t);
                return Results.Json(Issue(t.username));
            default:
                return OAuthError("unsupported_grant_type", "Unsupported grant type.");
        }
    }
});

// V3: revocation answers 200 for any token (RFC 7009)
app.MapPost("/en/o/revoke_token/", async (HttpRequest r) =>
{
    var token = (await Form(r))["token"].ToString();
    lock (store)
    {
        if (store.Tokens.RemoveAll(t => t.access_token == token || t.refresh_token == token) > 0)
            store.Save("tokens.json", store.Tokens);
        return Results.Ok();
    }
});

// V4: the signed-in user
app.MapGet($"{V}/user/", (HttpRequest r) =>
{
    lock (store)
    {
        var u = Caller(r);
        return u == null ? Denied(u) : Results.Json(new[] { new { u.username, u.email, permissions = Permissions(u) } });
    }
});

// V5: registration
app.MapPost($"{V}/user/", (UserRegistration b) =>
{
    lock (store)
    {
        var e = new Dictionary<string, string[]>();
        if (b.username == null || !Regex.IsMatch(b.username, @"^[\w.@+-]{1,150}$"))
            e["username"] = ["Enter a valid username. This value may contain only letters, numbers, and @/./+/-/_ characters."];
        else if (store.Users.Exists(u => u.username == b.username))
            e["username"] = ["A user with that username already exists."];
        if (!IsEmail(b.email))
            e["email"] = ["Enter a valid email address."];
        else if (store.Users.Exists(u => string.Equals(u.email, b.email, StringComparison.OrdinalIgnoreCase)))
            e["email"] = ["A user with that email already exists."];
        var pw = new List<string>();
        if ((b.password ?? "").Length < 8) pw.Add("This password is too short. It must contain at least 8 characters.");
        if (b.password is { Length: > 0 } && b.password.All(char.IsDigit)) pw.Add("This password is entirely numeric.");
        if (pw.Count > 0) e["password"] = pw.ToArray();
        if (e.Count > 0) return Invalid(e);

        var salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        store.Users.Add(new User { username = b.username, email = b.email, salt = salt, hash = User.Hash(b.password, salt) });
        store.Save("users.json", store.Users);
        return Results.Json(new { b.username, b.email }, statusCode: 201);
    }
});

// V6: password reset requests are recorded (the answer does not tell whether the address is known)
app.MapPost("/en/api/v1/password-reset/", (JsonObject b) =>
{
    var email = b?["email"]?.ToString();
    if (!IsEmail(email)) return Invalid(new() { ["email"] = ["Enter a valid email address."] });
    lock (store)
    {
        var known = store.Users.Exists(u => string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));
        store.PasswordResets.Add(new JsonObject { ["email"] = email, ["known"] = known, ["date"] = DateTime.UtcNow });
        store.Save("password_resets.json", store.PasswordResets);
        return Results.Json(new { status = "OK" });
    }
});

// V7
app.MapGet($"{V}/shops/", () => { lock (store) return Results.Json(store.Shops); });

// V8, V9: the licence server of this stand-in never activates a device and mints no code
app.MapPost($"{V}/activations/", () => Detail(403, "Activations are not available on this server."));
app.MapPut($"{V}/activations/{{id}}/", () => Detail(404, "Not found."));

// V10: the shop's public profiles, a profile asked for by id or clone_uuid, and the caller's own profiles
app.MapGet($"{V}/settings-profiles/", (HttpRequest r, string shop, string id) =>
{
    lock (store)
    {
        var u = Caller(r);
        return Results.Json(store.Profiles.Where(p => !p.hidden && (p.shop == null || p.shop == shop)
            || !string.IsNullOrEmpty(id) && (p.id.ToString() == id || p.clone_uuid == id)
            || u != null && p.user == u.username));
    }
});

// V11: a new profile belongs to its author and is listed to others only by its id or clone_uuid
app.MapPost($"{V}/settings-profiles/", (HttpRequest r, Profile b) =>
{
    lock (store)
    {
        var u = Caller(r);
        if (!Has(u, "sydelio_api.add_settingsprofile")) return Denied(u);
        if (string.IsNullOrWhiteSpace(b.name)) return Invalid(new() { ["name"] = ["This field is required."] });
        var bytesId = store.Profiles.SelectMany(p => p.settings_bytes).Select(s => s.id).DefaultIfEmpty().Max();
        var profile = new Profile
        {
            id = store.Profiles.Select(p => p.id).DefaultIfEmpty().Max() + 1, clone_uuid = Guid.NewGuid().ToString(),
            user = u.username, version = b.version == 0 ? (ushort)10000 : b.version, name = b.name, description = b.description,
            bike_model = b.bike_model, motor_model = b.motor_model, controller_model = b.controller_model,
            battery_nominal_voltage = b.battery_nominal_voltage, hidden = true,
            settings_bytes = b.settings_bytes.Select(s => new SettingBytes { id = ++bytesId, name = s.name, value = s.value }).ToList()
        };
        store.Profiles.Add(profile);
        store.Save("profiles.json", store.Profiles);
        return Results.Json(profile, statusCode: 201);
    }
});

// V12: new values for stored setting bytes, found by id
app.MapPut($"{V}/setting-bytes/", (HttpRequest r, List<SettingBytes> b) =>
{
    lock (store)
    {
        var u = Caller(r);
        if (!Has(u, "sydelio_api.change_settingbytes")) return Denied(u);
        var all = store.Profiles.SelectMany(p => p.settings_bytes).ToDictionary(s => s.id);
        var missing = b.Where(s => !all.ContainsKey(s.id)).Select(s => $"Setting bytes {s.id} do not exist.").ToArray();
        if (missing.Length > 0) return Invalid(new() { ["id"] = missing });
        foreach (var s in b)
        {
            all[s.id].name = s.name ?? all[s.id].name;
            all[s.id].value = s.value;
        }
        store.Save("profiles.json", store.Profiles);
        return Results.Json(b.Select(s => all[s.id]));
    }
});

// V13
app.MapGet("/media/filer/{**path}", (string path) =>
{
    var file = store.MediaFile(path);
    return file == null ? Detail(404, "Not found.") : Results.File(file, "application/octet-stream", Path.GetFileName(file));
});

// V14: the shop's public releases and a release asked for by id, newest first
app.MapPost($"{V}/firmware-release/", (FirmwareQuery b) =>
{
    lock (store)
        return Results.Json(store.Releases.Where(x => !x.hidden && (x.shop == null || x.shop == b.shop) || !string.IsNullOrEmpty(b.id) && x.id == b.id)
            .OrderByDescending(x => x.date));
});

// V15
app.MapPost($"{V}/increase-firmware-downloads/", (FirmwareQuery b) =>
{
    lock (store)
    {
        var release = store.Releases.Find(x => x.id == b.id);
        if (release == null) return Detail(404, "Not found.");
        if (b.type is not ("download" or "update_ok" or "update_fail")) return Invalid(new() { ["type"] = [$"\"{b.type}\" is not a valid choice."] });
        release.counts[b.type] = release.counts.GetValueOrDefault(b.type) + 1;
        store.Save("firmware.json", store.Releases);
        return Results.Json(new { release.id, release.counts });
    }
});

// V16: customer-support enquiries are stored as sent
app.MapPost($"{V}/enquiry/", (HttpRequest r, JsonObject b) =>
{
    lock (store)
    {
        var e = new Dictionary<string, string[]>();
        foreach (var key in new[] { "subject", "message" })
            if (string.IsNullOrWhiteSpace(b[key]?.ToString())) e[key] = ["This field is required."];
        if (!IsEmail(b["email"]?.ToString())) e["email"] = ["Enter a valid email address."];
        var shop = b["shop"]?.ToString();
        if (shop == null) e["shop"] = ["This field is required."];
        else if (!store.Shops.Exists(s => s.id.ToString() == shop)) e["shop"] = [$"Invalid pk \"{shop}\" - object does not exist."];
        if (e.Count > 0) return Invalid(e);

        b["id"] = store.Enquiries.Count + 1;
        b["user"] = Caller(r)?.username;
        b["date"] = DateTime.UtcNow;
        store.Enquiries.Add(b);
        store.Save("enquiries.json", store.Enquiries);
        return Results.Json(b, statusCode: 201);
    }
});

// V17
app.MapGet($"{V}/factory-testing-params/", (HttpRequest r) =>
{
    lock (store)
    {
        var u = Caller(r);
        return u == null ? Denied(u) : Results.Json(store.FactoryParams);
    }
});

// V18: the report is stored and checked against the thresholds; the answer lists each failed field
app.MapPost($"{V}/factory-devices/", (HttpRequest r, JsonObject b) =>
{
    lock (store)
    {
        var u = Caller(r);
        if (u == null) return Denied(u);
        double P(string key) => store.FactoryParams[key].GetValue<double>();
        double N(string key) => double.TryParse(b[key]?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN;
        var failed = new List<Dictionary<string, string>>();
        void Check(bool ok, string field, string info) { if (!ok) failed.Add(new() { [field] = info }); }

        var os = b["app_os"]?.ToString() == "iOS" ? "IOS" : "Android";
        Check(N("ble_avg_round_trip_time_ms") < P(os + "RTTThresholdMs"), "ble_avg_round_trip_time_ms",
            $"{N("ble_avg_round_trip_time_ms")} ms, must be below {P(os + "RTTThresholdMs")} ms");
        var models = (b["ble_connection_stats"] as JsonArray)?.Count ?? 0;
        Check(models >= P("BleStatsMinModelsCount") || N("ble_conn_time_s") >= P("BleConnectionTimeS"), "ble_connection_stats",
            $"{models} messages in {N("ble_conn_time_s")} s, needs {P("BleStatsMinModelsCount")} messages or {P("BleConnectionTimeS")} s");
        var name = b["device_name"]?.ToString() ?? "";
        var model = name.Contains("C1") || name == "DispUpdV3" ? "DM02" : name.Contains("S1") ? "SWT102" : "SW102";
        double min = P("MinimumAcceptableVoltageRatio" + model), max = P("MaximumAcceptableVoltageRatio" + model);
        Check(N("voltage_factor") >= min && N("voltage_factor") <= max, "voltage_factor", $"{b["voltage_factor"]}, must be {min} to {max}");
        if (model == "DM02")
        {
            Check(N("light_sensor_highest_mv") >= P("LightSensorHighestMvThreshold"), "light_sensor_highest_mv",
                $"{N("light_sensor_highest_mv")} mV, must be at least {P("LightSensorHighestMvThreshold")} mV");
            Check(N("light_sensor_lowest_mv") <= P("LightSensorLowestMvThreshold"), "light_sensor_lowest_mv",
                $"{N("light_sensor_lowest_mv")} mV, must be at most {P("LightSensorLowestMvThreshold")} mV");
        }

        store.FactoryDevices.Add(new JsonObject
        {
            ["date"] = DateTime.UtcNow, ["user"] = u.username, ["report"] = b, ["failed"] = JsonSerializer.SerializeToNode(failed)
        });
        store.Save("factory_devices.json", store.FactoryDevices);
        return Results.Json(failed);
    }
});

GraphHopper.Map(app, store);

app.Run();

record UserRegistration(string username, string email, string password);
record FirmwareQuery(string id, string shop, string type);
