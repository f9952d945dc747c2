/*
 * Immutable record of one SMART drive attribute, with nullable current, worst and threshold
 * numbers, the raw value kept as text, and a critical flag.
 */
namespace MiviRix.Core.Models;

public sealed record SmartAttribute
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public double? Current { get; init; }
    public double? Worst { get; init; }
    public double? Threshold { get; init; }
    public string RawValue { get; init; } = "";
    public bool IsCritical { get; init; }
}
