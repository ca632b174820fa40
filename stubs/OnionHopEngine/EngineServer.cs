// Stand-in for the onion-routing engine that OnionHopV3.App drives. The real engine is a host
// program that is not in this repo; this plain replacement serves a small JSON API over HTTP on
// the prefix it is given (127.0.0.1): it downloads a transport component and bootstraps with
// progress, connects, cancels and disconnects, reports an exit IP and traffic, changes identity,
// updates bridges, flips a system-proxy flag, lists relays by country and the apps it finds as
// .desktop files in a folder, each with a route. Settings, routes and pinned relays are kept in its
// data folder.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace OnionHopEngine;

public sealed class EngineServer : IDisposable
{
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    static readonly Dictionary<string, string> Countries = new()
    {
        ["de"] = "Germany", ["nl"] = "Netherlands", ["se"] = "Sweden", ["us"] = "United States", ["fr"] = "France"
    };
    static readonly string[] Routes = ["onion", "direct", "blocked"];

    readonly HttpListener _listener = new();
    readonly Timer _timer;
    readonly Lock _gate = new();
    readonly Random _rng = new();
    readonly string _appsDir, _dataDir;
    readonly List<Relay> _relays;
    readonly JsonObject _config;

    string _state = "Disconnected", _summary = "";
    double _progress, _download, _upload;
    long _read, _written;
    int _circuits, _identityChanges, _bridgeTicks;
    string _bridgeStatus = "";
    bool _proxy;
    Relay? _exit;
    DateTime _since;
    double _componentProgress = -1;

    EngineServer(string prefix, string appsDir, string dataDir, int tickMs)
    {
        _appsDir = appsDir;
        _dataDir = dataDir;
        Directory.CreateDirectory(dataDir);
        var path = Path.Combine(dataDir, "config.json");
        _config = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))!.AsObject() : new JsonObject
        {
            ["engineMode"] = "standard", ["smartConnect"] = true, ["routingMode"] = "all",
            ["exitLocation"] = "auto", ["bridgeSource"] = "none", ["appRoutes"] = new JsonObject()
        };
        _relays = MakeRelays();
        _listener.Prefixes.Add(prefix);
        _listener.Start();
        _ = Task.Run(ServeAsync);
        _timer = new Timer(_ => Tick(), null, tickMs, tickMs);
    }

    public static EngineServer Start(string prefix, string appsDir, string dataDir, int tickMs = 200) =>
        new(prefix, appsDir, dataDir, tickMs);

    public void Dispose()
    {
        _timer.Dispose();
        _listener.Close();
    }

    record Relay(string Fingerprint, string Nickname, string Address, string Country, string[] Flags,
        long Bandwidth, long UptimeSeconds, string Platform);

    List<Relay> MakeRelays()
    {
        string[] names = ["Alder", "Birch", "Cedar", "Dune", "Ember", "Fjord", "Grove", "Heath", "Isle", "Juniper", "Kestrel", "Larch", "Moss", "Nettle"];
        var countries = Countries.Keys.ToArray();
        return names.Select((n, i) =>
        {
            var flags = new List<string> { "Valid" };
            if (i % 7 != 6) flags.Add("Running");
            if (i % 2 == 0) flags.Add("Guard");
            if (i % 3 != 1) flags.Add("Exit");
            if (i % 4 != 3) flags.Add("Fast");
            if (i % 5 != 4) flags.Add("Stable");
            var hex = Convert.ToHexString(Guid.NewGuid().ToByteArray()) + Convert.ToHexString(BitConverter.GetBytes(_rng.NextInt64()))[..8];
            return new Relay(hex, n + "Relay", $"203.0.113.{10 + i * 7}:{(i % 2 == 0 ? 443 : 9001)}", countries[i % countries.Length],
                [.. flags], flags.Contains("Fast") ? _rng.Next(2_000_000, 40_000_000) : _rng.Next(50_000, 900_000),
                _rng.Next(3_600, 60 * 86_400), $"engine 1.{i % 3} on Linux");
        }).ToList();
    }

    void Save() => File.WriteAllText(Path.Combine(_dataDir, "config.json"), _config.ToJsonString(Json));

    string ComponentFile(string mode) => Path.Combine(_dataDir, "components", mode + ".bin");

    void Tick()
    {
        lock (_gate)
        {
            if (_bridgeTicks > 0 && --_bridgeTicks == 0)
                _bridgeStatus = $"{_rng.Next(3, 9)} bridges from {(string?)_config["bridgeSource"]}, updated {DateTime.Now:HH:mm:ss}";
            if (_state == "Downloading")
            {
                _componentProgress = Math.Min(1, _componentProgress + 0.1);
                if (_componentProgress >= 1)
                {
                    var file = ComponentFile((string)_config["engineMode"]!);
                    Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                    File.WriteAllBytes(file, new byte[256 * 1024]);
                    _componentProgress = -1;
                    _state = "Bootstrapping";
                }
            }
            else if (_state == "Bootstrapping")
            {
                _progress = Math.Min(1, _progress + 0.05);
                _summary = _progress switch
                {
                    < 0.25 => "Connecting to a relay",
                    < 0.6 => "Loading relay descriptors",
                    < 1 => "Building circuits",
                    _ => "Done"
                };
                if (_progress >= 1)
                {
                    _state = "Connected";
                    _since = DateTime.UtcNow;
                    _circuits = 3;
                    PickExit();
                }
            }
            else if (_state == "Connected")
            {
                _download = _rng.Next(20_000, 2_500_000);
                _upload = _rng.Next(5_000, 400_000);
                _read += (long)(_download * 0.2);
                _written += (long)(_upload * 0.2);
            }
        }
    }

    void PickExit()
    {
        var where = (string?)_config["exitLocation"];
        var exits = _relays.Where(r => r.Flags.Contains("Exit") && r.Flags.Contains("Running") && r != _exit).ToList();
        var local = exits.Where(r => r.Country == where).ToList();
        var pool = local.Count > 0 ? local : exits;
        _exit = pool[_rng.Next(pool.Count)];
    }

    async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            try
            {
                using var reader = new StreamReader(ctx.Request.InputStream);
                var body = await reader.ReadToEndAsync();
                int code;
                object? result;
                lock (_gate) (code, result) = Handle(ctx.Request.HttpMethod, ctx.Request.Url!.AbsolutePath.TrimEnd('/'), body);
                ctx.Response.StatusCode = code;
                var bytes = result is string text ? System.Text.Encoding.UTF8.GetBytes(text) : JsonSerializer.SerializeToUtf8Bytes(result, Json);
                ctx.Response.ContentType = result is string ? "text/plain" : "application/json";
                await ctx.Response.OutputStream.WriteAsync(bytes);
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                await ctx.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(ex.Message));
            }
            ctx.Response.Close();
        }
    }

    (int, object?) Handle(string method, string path, string body)
    {
        switch (method + " " + path)
        {
            case "GET /status":
                return (200, new
                {
                    state = _state, progress = _progress, summary = _summary,
                    bridgesUpdating = _bridgeTicks > 0, bridgeStatus = _bridgeStatus,
                    systemProxy = _proxy, systemProxySupported = true,
                    downloadRate = _download, uploadRate = _upload, bytesRead = _read, bytesWritten = _written,
                    circuits = _circuits, identityChanges = _identityChanges,
                    uptimeSeconds = _state == "Connected" ? (long)(DateTime.UtcNow - _since).TotalSeconds : 0,
                    componentActive = _componentProgress >= 0, componentProgress = Math.Max(0, _componentProgress),
                    componentStatus = _componentProgress >= 0 ? $"Transport for {(string?)_config["engineMode"]}: {_componentProgress:P0}" : ""
                });
            case "POST /connect":
                if (_state != "Disconnected") return (409, "Already " + _state.ToLowerInvariant());
                (_progress, _read, _written, _identityChanges) = (0, 0, 0, 0);
                _summary = "Starting";
                var mode = (string)_config["engineMode"]!;
                _state = mode == "standard" || File.Exists(ComponentFile(mode)) ? "Bootstrapping" : "Downloading";
                if (_state == "Downloading") _componentProgress = 0;
                return (204, null);
            case "POST /cancel":
                if (_state is not ("Bootstrapping" or "Downloading")) return (409, "Nothing to cancel");
                (_state, _progress, _componentProgress, _summary) = ("Disconnected", 0, -1, "");
                return (204, null);
            case "POST /disconnect":
                if (_state != "Connected") return (409, "Not connected");
                (_state, _progress, _exit, _proxy, _download, _upload, _circuits) = ("Disconnected", 0, null, false, 0, 0, 0);
                return (204, null);
            case "POST /identity":
                if (_state != "Connected") return (409, "Not connected");
                PickExit();
                _identityChanges++;
                _circuits++;
                return (204, null);
            case "GET /ip":
                return (200, _exit is null ? new { ip = (string?)null, location = "", details = "" } : new
                {
                    ip = (string?)_exit.Address.Split(':')[0], location = Countries[_exit.Country],
                    details = $"Exit {_exit.Nickname} · {_exit.Fingerprint[..8]}"
                });
            case "POST /bridges/update":
                if ((string?)_config["bridgeSource"] == "none") return (409, "No bridge source chosen");
                _bridgeTicks = 8;
                return (204, null);
            case "PUT /proxy":
                if (_state != "Connected") return (409, "Not connected");
                _proxy = JsonNode.Parse(body)!["enabled"]!.GetValue<bool>();
                return (204, null);
            case "GET /config":
                return (200, new JsonObject
                {
                    ["selected"] = _config.DeepClone(),
                    ["engineModes"] = Options(("standard", "Standard", "Built-in transport; nothing to download."),
                        ("obfuscated", "Obfuscated", "Disguises the traffic; fetches its transport the first time."),
                        ("lowband", "Low bandwidth", "Fewer, lighter circuits; fetches its transport the first time.")),
                    ["routingModes"] = Options(("all", "All traffic", ""), ("apps", "Selected apps only", ""), ("proxy", "Proxy only", "")),
                    ["exitLocations"] = Options([("auto", "Automatic", ""), .. Countries.Select(c => (c.Key, c.Value, ""))]),
                    ["bridgeSources"] = Options(("none", "No bridges", ""), ("builtin", "Built-in bridges", ""), ("fetched", "Fetched bridges", ""))
                });
            case "PUT /config":
                foreach (var (key, value) in JsonNode.Parse(body)!.AsObject())
                    if (key != "appRoutes" && _config.ContainsKey(key)) _config[key] = value?.DeepClone();
                Save();
                return (204, null);
            case "GET /relays":
                var cache = Path.Combine(_dataDir, "relays.json");
                File.WriteAllText(cache, JsonSerializer.Serialize(_relays, Json));
                var used = new DirectoryInfo(_dataDir).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                return (200, new
                {
                    relays = _relays.Select(r => new
                    {
                        r.Fingerprint, r.Nickname, r.Address, r.Country, CountryName = Countries[r.Country],
                        r.Flags, r.Bandwidth, r.UptimeSeconds, r.Platform
                    }),
                    diskUsageBytes = used, freeBytes = new DriveInfo(Path.GetFullPath(_dataDir)).AvailableFreeSpace
                });
            case "PUT /relays/pinned":
                _config["pinnedRelays"] = JsonSerializer.SerializeToNode(JsonSerializer.Deserialize<string[]>(body, Json) ?? []);
                Save();
                return (204, null);
            case "GET /apps":
                var routes = _config["appRoutes"]!.AsObject();
                var apps = Directory.Exists(_appsDir) ? Directory.GetFiles(_appsDir, "*.desktop") : [];
                return (200, apps.Order().Select(file =>
                {
                    var lines = File.ReadAllLines(file);
                    string Field(string name) => lines.FirstOrDefault(l => l.StartsWith(name + "="))?[(name.Length + 1)..] ?? "";
                    var id = Path.GetFileNameWithoutExtension(file);
                    return new { id, name = Field("Name") is { Length: > 0 } n ? n : id, detail = Field("Exec"), route = (string?)routes[id] ?? "onion" };
                }));
            case "PUT /apps/route":
                var pick = JsonNode.Parse(body)!;
                var route = (string?)pick["route"];
                if (!Routes.Contains(route)) return (400, $"Unknown route '{route}'");
                _config["appRoutes"]![(string)pick["id"]!] = route;
                Save();
                return (204, null);
            default:
                return (404, $"No {method} {path}");
        }
    }

    static JsonArray Options(params (string Id, string Name, string Description)[] items) =>
        new([.. items.Select(i => (JsonNode)new JsonObject { ["id"] = i.Id, ["name"] = i.Name, ["description"] = i.Description })]);
}
