using System.Net.Http.Json;
using OnionHopV3.Core.Models;

namespace OnionHopV3.Core.Services;

/// <summary>
/// Talks to the onion-routing engine over its local HTTP API. The engine's address comes from the
/// ONIONHOP_ENGINE_URL setting (e.g. http://127.0.0.1:9151/); without it every call fails.
/// </summary>
public sealed class EngineClient
{
    readonly HttpClient? _http;

    public EngineClient(string? baseAddress)
    {
        if (!string.IsNullOrWhiteSpace(baseAddress))
            _http = new HttpClient { BaseAddress = new Uri(baseAddress), Timeout = TimeSpan.FromSeconds(5) };
    }

    public static EngineClient FromEnvironment() => new(Environment.GetEnvironmentVariable("ONIONHOP_ENGINE_URL"));

    HttpClient Http => _http ?? throw new InvalidOperationException("ONIONHOP_ENGINE_URL is not set");

    public Task<EngineStatus> GetStatusAsync() => GetAsync<EngineStatus>("status");
    public Task<ExitIp> GetExitIpAsync() => GetAsync<ExitIp>("ip");
    public Task<EngineConfig> GetConfigAsync() => GetAsync<EngineConfig>("config");
    public Task<RelayList> GetRelaysAsync() => GetAsync<RelayList>("relays");
    public Task<AppRoute[]> GetAppsAsync() => GetAsync<AppRoute[]>("apps");

    public Task ConnectAsync() => SendAsync(HttpMethod.Post, "connect");
    public Task CancelAsync() => SendAsync(HttpMethod.Post, "cancel");
    public Task DisconnectAsync() => SendAsync(HttpMethod.Post, "disconnect");
    public Task NewIdentityAsync() => SendAsync(HttpMethod.Post, "identity");
    public Task UpdateBridgesAsync() => SendAsync(HttpMethod.Post, "bridges/update");
    public Task SetSystemProxyAsync(bool enabled) => SendAsync(HttpMethod.Put, "proxy", new { enabled });
    public Task SaveSettingsAsync(EngineSettings settings) => SendAsync(HttpMethod.Put, "config", settings);
    public Task PinRelaysAsync(IEnumerable<string> fingerprints) => SendAsync(HttpMethod.Put, "relays/pinned", fingerprints);
    public Task SetAppRouteAsync(string id, string route) => SendAsync(HttpMethod.Put, "apps/route", new { id, route });

    async Task<T> GetAsync<T>(string path)
    {
        using var response = await Http.GetAsync(path);
        await EnsureAsync(response);
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }

    async Task SendAsync(HttpMethod method, string path, object? body = null)
    {
        using var request = new HttpRequestMessage(method, path) { Content = body is null ? null : JsonContent.Create(body) };
        using var response = await Http.SendAsync(request);
        await EnsureAsync(response);
    }

    static async Task EnsureAsync(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(await response.Content.ReadAsStringAsync());
    }
}
