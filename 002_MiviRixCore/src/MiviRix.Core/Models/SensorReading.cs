/*
 * Immutable single sensor reading whose current, minimum and maximum values stay null when unset.
 * Text fields default to empty strings.
 */
namespace MiviRix.Core.Models;

public sealed record SensorReading
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public string Type { get; init; } = "";
    public string Unit { get; init; } = "";
    public double? Value { get; init; }
    public double? Min { get; init; }
    public double? Max { get; init; }
}
