/*
 * Immutable snapshot of one battery's readings. Numeric and flag values are nullable so an unknown
 * reading stays null instead of zero, and text fields default to empty.
 */
namespace MiviRix.Core.Models;

public sealed record BatteryTelemetry
{
    public string Name { get; init; } = "";
    public double? ChargePercent { get; init; }
    public double? WearPercent { get; init; }
    public double? DesignCapacityMwh { get; init; }
    public double? FullChargeCapacityMwh { get; init; }
    public double? ChargeRateW { get; init; }
    public double? CycleCount { get; init; }
    public bool? PowerOnline { get; init; }
    public bool? Charging { get; init; }
    public int? EstimatedMinutes { get; init; }
    public string Chemistry { get; init; } = "";
    public string Manufacturer { get; init; } = "";
    public string Model { get; init; } = "";
    public string Serial { get; init; } = "";

    /// <summary>
    /// Health is the complement of wear, rounded to one decimal place. For example, a wear of 12.34
    /// gives 87.66, shown as 87.7. When wear is unknown, health is null.
    /// </summary>
    public double? HealthPercent =>
        WearPercent is { } w ? Math.Round(100 - w, 1) : null;
}
