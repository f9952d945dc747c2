/*
 * Immutable tree node that groups sensor readings under one piece of hardware. Children nests
 * further groups, and both lists default to empty rather than null.
 */
namespace MiviRix.Core.Models;

public sealed record SensorGroup
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public string HardwareType { get; init; } = "";
    public IReadOnlyList<SensorReading> Sensors { get; init; } = [];
    public IReadOnlyList<SensorGroup> Children { get; init; } = [];
}
