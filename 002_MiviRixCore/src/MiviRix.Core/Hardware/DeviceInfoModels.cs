/*
 * Immutable records forming a three-level tree of device details: a category holds nodes, and each
 * node holds section-tagged properties. String and list members default to empty rather than null.
 */
using System.Collections.Generic;

namespace MiviRix.Core.Hardware;

public sealed record DeviceProperty(string Section, string Label, string Value);

public sealed record DeviceNode
{
    public string Name { get; init; } = "";
    public string Subtitle { get; init; } = "";
    public IReadOnlyList<DeviceProperty> Properties { get; init; } = System.Array.Empty<DeviceProperty>();
}

public sealed record DeviceCategory
{
    public string Key { get; init; } = "";
    public string Name { get; init; } = "";
    public IReadOnlyList<DeviceNode> Nodes { get; init; } = System.Array.Empty<DeviceNode>();
}
