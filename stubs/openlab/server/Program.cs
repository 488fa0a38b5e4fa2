// Stand-in for the OpenLab REST services that openlab2mcds's TApiService calls: the shared services (login, projects)
// on https://localhost (port 443) and the data analysis API on https://localhost:52088, with a self-signed certificate
// made at start. Both ports serve every route.
//
// It answers from a project data folder: the first command-line argument, else the environment variable OPENLAB_DATA,
// else stubs/openlab/data found above the program's folder or the current folder. The folder holds users.json
// ([{UserName, Password}]), projects.json ([{Id, Name}]) and one folder per project name whose Results folder holds
// sub-folders and results: folders named *.rslt (sequence) or *.sirslt (single sample), each with a result.json
// ({Result, Samples: [sample + CustomFields + Injections: [injection + ProcessingMethod, AcquisitionMethod,
// Chromatograms (+ Data, + MsAcquisitionDetails for MS), InstrumentTraces (+ Data), SpectraMatrices (+ SpectrumData,
// one per Spectra entry), MsScans [{Time (minutes), Mz, Intensity}]]]}). A result's Location is its folder's path.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

// Serves result data from a folder tree over HTTPS, reading users.json, projects.json and each
// result.json from disk on the requests that need them, so edits to the data show without a
// restart. Login stores a new ticket in an in-memory dictionary that the middleware checks, and
// that middleware turns missing keys, files or folders into 404 replies. List routes return deep
// copies with the heavy child arrays removed, and per-item routes serve those arrays. Spectra
// summed by extractspectrum live only in memory under location|injection|id, so the signal data
// route finds them only until the process ends.
var root = Path.GetFullPath(args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("OPENLAB_DATA") ?? FindDataRoot());
const string versionSuffix = "/v1";
var tickets = new ConcurrentDictionary<string, string>();
var extracted = new ConcurrentDictionary<string, JsonNode>();
var extractedCount = 0;

var builder = WebApplication.CreateBuilder();
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var certificate = MakeCertificate();
builder.WebHost.ConfigureKestrel(o =>
{
    o.ListenLocalhost(443, l => l.UseHttps(certificate));
    o.ListenLocalhost(52088, l => l.UseHttps(certificate));
});
var app = builder.Build();
app.Logger.LogInformation("OpenLab data folder: {Root}", root);

// Every call but login needs a ticket that login issued; a missing item in the data is a 404 ApiError.
app.Use(async (context, next) =>
{
    var auth = context.Request.Headers.Authorization.ToString();
    if (context.Request.Path != "/openlab/olss/v1.0/login" && !(auth.StartsWith("Bearer ") && tickets.ContainsKey(auth[7..])))
    {
        await Error(401, "A valid ticket is required.").ExecuteAsync(context);
        return;
    }
    try
    {
        await next(context);
    }
    catch (Exception e) when (e is KeyNotFoundException or FileNotFoundException or DirectoryNotFoundException)
    {
        await Error(404, e.Message).ExecuteAsync(context);
    }
});

app.MapPost("/openlab/olss/v1.0/login", async (HttpRequest request) =>
{
    var login = await request.ReadFromJsonAsync<JsonObject>();
    var user = ReadJson("users.json").AsArray().FirstOrDefault(u =>
        (string)u["UserName"] == (string)login?["username"] && (string)u["Password"] == (string)login?["password"]);
    if (user == null)
        return Error(401, "Invalid user name or password.");
    var ticket = Guid.NewGuid().ToString("N");
    tickets[ticket] = (string)user["UserName"];
    return Results.Json(ticket);
});

app.MapGet("/openlab/olss/v3.0/projects", () => Results.Json(new JsonObject { ["Projects"] = ReadJson("projects.json") }));

app.MapGet("/openlab/daapi/api/version", () => Results.Json(new JsonObject { ["1.0"] = versionSuffix }));

var da = app.MapGroup("/openlab/daapi/api" + versionSuffix + "/projects/{projectId:int}");

da.MapGet("/directories/results", (int projectId) =>
    Results.Json(new JsonObject { ["Path"] = Path.Combine(ProjectFolder(projectId), "Results"), ["Name"] = "Results" }));

da.MapGet("/directories/results/contents", (string path) =>
{
    var folders = Directory.Exists(path) ? Directory.GetDirectories(path).Order().ToList() : new List<string>();
    bool IsResult(string f) => f.EndsWith(".rslt") || f.EndsWith(".sirslt");
    return Results.Json(new JsonObject
    {
        ["Subfolders"] = new JsonArray(folders.Where(f => !IsResult(f)).Select(f => (JsonNode)new JsonObject { ["Path"] = f, ["Name"] = Path.GetFileName(f) }).ToArray()),
        ["Results"] = new JsonArray(folders.Where(IsResult).Select(f => (JsonNode)new JsonObject { ["Location"] = f, ["Name"] = Path.GetFileName(f) }).ToArray())
    });
});

da.MapGet("/results", (string location) => Envelope(Result(location)["Result"]));

da.MapGet("/samples", (string location) =>
    Envelope(List(Samples(location).Select(s => Without(s, "CustomFields", "Injections")))));

da.MapGet("/samples/{sampleId}/injections", (string sampleId, string location) =>
    Envelope(List(Sample(location, sampleId)["Injections"].AsArray().Select(i =>
        Without(i, "ProcessingMethod", "AcquisitionMethod", "Chromatograms", "InstrumentTraces", "SpectraMatrices", "MsScans")))));

da.MapGet("/samples/{sampleId}/instruments", (string sampleId, string location) => Envelope(Sample(location, sampleId)["Instrument"]));

da.MapGet("/samples/{sampleId}/customfields", (string sampleId, string location) => Envelope(Sample(location, sampleId)["CustomFields"]));

da.MapGet("/methods/linked", (string location, string injectionId) =>
    Envelope(Injection(location, injectionId)["ProcessingMethod"], $"No processing method is linked to injection {injectionId}."));

da.MapGet("/methods/acquisition", (string location, string injectionId) => Envelope(Injection(location, injectionId)["AcquisitionMethod"]));

da.MapGet("/injections/{injectionId}/chromatograms", (string injectionId, string location) =>
    Envelope(List(Injection(location, injectionId)["Chromatograms"].AsArray().Select(c => Without(c, "Data", "MsAcquisitionDetails")))));

da.MapGet("/injections/{injectionId}/instrumenttraces", (string injectionId, string location) =>
    Envelope(List(Injection(location, injectionId)["InstrumentTraces"].AsArray().Select(t => Without(t, "Data")))));

da.MapGet("/injections/{injectionId}/spectramatrices", (string injectionId, string location) =>
    Envelope(List(Injection(location, injectionId)["SpectraMatrices"].AsArray().Select(m => Without(m, "SpectrumData")))));

// Chromatogram and trace data, or the data of a spectrum that extractspectrum registered.
da.MapGet("/injections/{injectionId}/signals/{signalId}/data", (string injectionId, string signalId, string location) =>
{
    var injection = Injection(location, injectionId);
    var signal = Signal(injection, "Chromatograms", signalId) ?? Signal(injection, "InstrumentTraces", signalId);
    return Envelope(signal != null ? signal["Data"] : extracted.TryGetValue($"{location}|{injectionId}|{signalId}", out var data) ? data
        : throw new KeyNotFoundException($"Signal {signalId} not found."));
});

// The stored spectrum of the matrix whose time is nearest to the time asked for.
da.MapGet("/injections/{injectionId}/signals/{signalId}/spectrumdata", (string injectionId, string signalId, string location, string time, string timeUnit) =>
{
    var matrix = Signal(Injection(location, injectionId), "SpectraMatrices", signalId) ?? throw new KeyNotFoundException($"Spectra matrix {signalId} not found.");
    var spectra = matrix["Spectra"].AsArray();
    if (string.IsNullOrEmpty(time) || spectra.Count == 0)
        return Envelope(null, "No spectrum time given.");
    var minutes = Minutes(Number(time), timeUnit);
    var index = Enumerable.Range(0, spectra.Count).MinBy(i => Math.Abs(Minutes((double)spectra[i]["Time"], (string)spectra[i]["TimeUnit"]) - minutes));
    return Envelope(matrix["SpectrumData"][index]);
});

// Sums the stored MS scans of the time range into one spectrum and registers it under a new signal id.
da.MapPost("/injections/{injectionId}/signals/{signalId}/extractspectrum", (string injectionId, string signalId, string location, string minTime, string maxTime, string timeUnit) =>
{
    var injection = Injection(location, injectionId);
    var chromatogram = Signal(injection, "Chromatograms", signalId) ?? throw new KeyNotFoundException($"Chromatogram {signalId} not found.");
    double from = Minutes(Number(minTime), timeUnit) - 1e-6, to = Minutes(Number(maxTime), timeUnit) + 1e-6;
    var scans = (injection["MsScans"]?.AsArray() ?? new JsonArray()).Where(s => (double)s["Time"] >= from && (double)s["Time"] <= to).ToList();
    if (scans.Count == 0)
        return Envelope(null, $"No MS scan between {minTime} and {maxTime} {timeUnit}.");
    var sum = new SortedDictionary<double, double>();
    foreach (var scan in scans)
    {
        var mz = scan["Mz"].AsArray();
        var intensity = scan["Intensity"].AsArray();
        for (int i = 0; i < mz.Count; i++)
            sum[(double)mz[i]] = sum.GetValueOrDefault((double)mz[i]) + (double)intensity[i];
    }
    var id = "XS" + Interlocked.Increment(ref extractedCount);
    extracted[$"{location}|{injectionId}|{id}"] = new JsonObject
    {
        ["xUnit"] = "m/z", ["yLabel"] = "counts", ["xValues"] = List(sum.Keys.Select(x => JsonValue.Create(x))),
        ["yValues"] = List(sum.Values.Select(y => JsonValue.Create(y))), ["IsEquidistant"] = false, ["Origin"] = 0.0, ["Distance"] = 0.0
    };
    var time = scans.Average(s => (double)s["Time"]);
    return Envelope(new JsonObject
    {
        ["Id"] = id,
        ["Name"] = $"{chromatogram["Name"]} spectrum at {time.ToString(CultureInfo.InvariantCulture)} min",
        ["Description"] = $"Sum of {scans.Count} MS scan(s) from {minTime} to {maxTime} {timeUnit}",
        ["Detector"] = chromatogram["Detector"]?.DeepClone(),
        ["Time"] = IsSeconds(timeUnit) ? time * 60 : time,
        ["TimeUnit"] = timeUnit,
        ["MsAcquisitionDetails"] = chromatogram["MsAcquisitionDetails"]?.DeepClone()
    });
});

app.Run();

// The default data folder: stubs/openlab/data above the program's folder or the current folder.
static string FindDataRoot()
{
    foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "stubs", "openlab", "data", "projects.json")))
                return Path.Combine(dir.FullName, "stubs", "openlab", "data");
    throw new DirectoryNotFoundException("No OpenLab data folder: give it as argument or in OPENLAB_DATA.");
}

static X509Certificate2 MakeCertificate()
{
    using var rsa = RSA.Create(2048);
    var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName("localhost");
    names.AddIpAddress(IPAddress.Loopback);
    names.AddIpAddress(IPAddress.IPv6Loopback);
    request.CertificateExtensions.Add(names.Build());
    using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
}

static IResult Error(int status, string message) =>
    Results.Json(new JsonObject { ["Error"] = message, ["ErrorCode"] = status.ToString() }, statusCode: status);

// The 200 reply envelope; a null payload carries the reason in Error.Details.
static IResult Envelope(JsonNode payload, string reason = null) => Results.Json(new JsonObject
{
    ["Payload"] = payload?.DeepClone(),
    ["Id"] = Guid.NewGuid().ToString(),
    ["Status"] = payload == null ? "Failed" : "Succeeded",
    ["Error"] = payload == null ? new JsonObject { ["ErrorType"] = "NotFound", ["Details"] = reason } : null
});

static JsonArray List(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.Select(n => n?.DeepClone()).ToArray());

static JsonNode Without(JsonNode node, params string[] names)
{
    var copy = node.DeepClone().AsObject();
    foreach (var name in names)
        copy.Remove(name);
    return copy;
}

static bool IsSeconds(string unit) => unit?.ToLowerInvariant() is "s" or "sec" or "seconds";

static double Minutes(double value, string unit) => IsSeconds(unit) ? value / 60 : value;

static double Number(string value) => double.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture);

static JsonNode Signal(JsonNode injection, string kind, string id) =>
    injection[kind]?.AsArray().FirstOrDefault(s => (string)s["Id"] == id);

JsonNode ReadJson(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(root, name)));

string ProjectFolder(int id) =>
    Path.Combine(root, (string)ReadJson("projects.json").AsArray().FirstOrDefault(p => (int)p["Id"] == id)?["Name"]
        ?? throw new KeyNotFoundException($"Project {id} not found."));

JsonNode Result(string location) => JsonNode.Parse(File.ReadAllText(Path.Combine(location, "result.json")));

IEnumerable<JsonNode> Samples(string location) => Result(location)["Samples"].AsArray();

JsonNode Sample(string location, string id) =>
    Samples(location).FirstOrDefault(s => (string)s["Id"] == id) ?? throw new KeyNotFoundException($"Sample {id} not found.");

JsonNode Injection(string location, string id) =>
    Samples(location).SelectMany(s => s["Injections"].AsArray()).FirstOrDefault(i => (string)i["Id"] == id)
        ?? throw new KeyNotFoundException($"Injection {id} not found.");
