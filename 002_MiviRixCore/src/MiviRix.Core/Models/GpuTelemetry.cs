namespace MiviRix.Core.Models;

/// <summary>Snapshot de uma GPU: uso, clocks, temperatura e VRAM.</summary>
public sealed record GpuTelemetry
{
    public string Name { get; init; } = "";
    public string Vendor { get; init; } = "";

    /// <summary>Gráfica dedicada (no la integrada en el procesador).</summary>
    public bool IsDiscrete { get; init; }
    public double? CoreLoad { get; init; }
    public double? Temperature { get; init; }
    public double? HotSpotTemperature { get; init; }
    public double? CoreClockMhz { get; init; }
    public double? MemoryClockMhz { get; init; }
    public double? Power { get; init; }
    public double? FanRpm { get; init; }
    public double? MemoryUsedMb { get; init; }
    public double? MemoryTotalMb { get; init; }
}
