/*
 * Defines an immutable record holding one timestamped reading of hardware metrics.
 */
using System;

namespace MiviRix.App.ViewModels
{
    /// <summary>
    /// The CPU and GPU values are nullable, so they can be absent, while Ram always holds a value.
    /// </summary>
    public sealed record HistorySample(DateTimeOffset T, double? CpuLoad, double? CpuTemp, double? GpuLoad, double? GpuTemp, double Ram);
}
