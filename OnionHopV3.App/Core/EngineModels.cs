namespace OnionHopV3.Core.Models;

/// <summary>What the engine reports on each poll; rates in bytes per second, progress 0..1.</summary>
public sealed record EngineStatus(
    string State, double Progress, string Summary,
    bool BridgesUpdating, string BridgeStatus, bool SystemProxy, bool SystemProxySupported,
    double DownloadRate, double UploadRate, long BytesRead, long BytesWritten,
    int Circuits, int IdentityChanges, long UptimeSeconds,
    bool ComponentActive, double ComponentProgress, string ComponentStatus);

public sealed record ExitIp(string? Ip, string Location, string Details);

public sealed record EngineOption(string Id, string Name, string Description)
{
    public override string ToString() => Name;
}

public sealed record EngineSettings(string EngineMode, bool SmartConnect, string RoutingMode, string ExitLocation, string BridgeSource);

public sealed record EngineConfig(
    EngineSettings Selected, EngineOption[] EngineModes, EngineOption[] RoutingModes,
    EngineOption[] ExitLocations, EngineOption[] BridgeSources);

public sealed record RelayInfo(
    string Fingerprint, string Nickname, string Address, string Country, string CountryName,
    string[] Flags, long Bandwidth, long UptimeSeconds, string Platform);

public sealed record RelayList(RelayInfo[] Relays, long DiskUsageBytes, long FreeBytes);

public sealed record AppRoute(string Id, string Name, string Detail, string Route);
