/*
 * Immutable records for one snapshot of network state, with adapters, Wi-Fi, Bluetooth, pings and
 * an optional speed test gathered under NetworkStatus, plus separate records for installed
 * programs and startup entries.
 */
namespace MiviRix.Core.Models;
public sealed record WifiInfo
{
    public bool HasAdapter { get; init; }
    public bool Connected { get; init; }
    public string AdapterName { get; init; } = "";
    public string Ssid { get; init; } = "";
    public string Bssid { get; init; } = "";
    public int? SignalPercent { get; init; }
    public string Band { get; init; } = "";
    public int? Channel { get; init; }
    public string RadioType { get; init; } = "";
    public double? ReceiveMbps { get; init; }
    public double? TransmitMbps { get; init; }
    public string Authentication { get; init; } = "";
    public string SupportedStandards { get; init; } = "";
    public string Generation { get; init; } = "";
}
public sealed record PingResult
{
    public string Label { get; init; } = "";
    public string Target { get; init; } = "";
    public int Sent { get; init; }
    public int Received { get; init; }
    public double? AverageMs { get; init; }
    /// <summary>
    /// Computed on each read from Sent and Received: 4 sent and 3 received gives 25, and with
    /// nothing sent it returns 0 instead of dividing by zero.
    /// </summary>
    public double LossPercent => Sent == 0 ? 0 : 100.0 * (Sent - Received) / Sent;
}
public sealed record NetworkStatus
{
    /// <summary>
    /// Defaults to local time at the record's creation unless an initializer sets it.
    /// </summary>
    public DateTimeOffset CollectedAt { get; init; } = DateTimeOffset.Now;
    public IReadOnlyList<NetworkAdapterInfo> Adapters { get; init; } = [];
    /// <summary>
    /// Defaults to an empty WifiInfo, so HasAdapter and Connected read false instead of Wifi being
    /// null.
    /// </summary>
    public WifiInfo Wifi { get; init; } = new();
    public IReadOnlyList<string> Bluetooth { get; init; } = [];
    public IReadOnlyList<PingResult> Pings { get; init; } = [];
    public MiviRix.Core.Tools.SpeedTestResult? SpeedTest { get; init; }
}
public sealed record InstalledProgram(string Name, string Version, string Publisher, string InstallDate, double? SizeMb);
public sealed record StartupItem(string Name, string Command, string Location, bool Enabled);
