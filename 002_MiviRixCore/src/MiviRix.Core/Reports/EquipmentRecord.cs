/*
 * Immutable records describing one piece of equipment: its identity, score, components, disks,
 * problem notes, and battery and software counts, which may be absent.
 */
using System;
using System.Collections.Generic;

namespace MiviRix.Core.Reports;

public sealed record EquipmentRecord
{
    /// <summary>
    /// Defaults to the local clock and offset when the record is created, unless an initializer
    /// sets it.
    /// </summary>
    public DateTimeOffset Date { get; init; } = DateTimeOffset.Now;
    public string ComputerName { get; init; } = "";
    public string EquipmentName { get; init; } = "";
    public string Serial { get; init; } = "";
    public string Customer { get; init; } = "";
    public int Score { get; init; }

    /// <summary>
    /// The lists start empty rather than null, but record equality compares these list references,
    /// not their contents.
    /// </summary>
    public List<RecordComponent> Components { get; init; } = new();
    public List<RecordDisk> Disks { get; init; } = new();

    public double? BatteryHealth { get; init; }
    public double? BatteryCycles { get; init; }

    public int? ProgramCount { get; init; }
    public int? StartupCount { get; init; }

    public List<string> Problems { get; init; } = new();
}

public sealed record RecordComponent(string Kind, string Brand, string Model);

public sealed record RecordDisk(
    string Model,
    string Serial,
    string Health,
    double? LifePercent,
    double? Hours,
    double? WrittenGb,
    double? UsedPercent);
