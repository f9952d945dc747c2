/*
 * Holds the display state for one physical disk and refreshes it from a StorageTelemetry snapshot.
 * Each call to Update overwrites the bound properties, turning missing readings into "—", an empty
 * string or 0 so the bindings always have something to show. Key comes from the constructor and
 * Update never changes it.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>Un disco físico con su salud, temperatura y capacidad.</summary>
public sealed partial class DiskViewModel(string key) : ObservableObject
{
    public string Key { get; } = key;

    [ObservableProperty] private string _model = "";
    [ObservableProperty] private string _subtitle = "";
    [ObservableProperty] private string _letters = "";
    [ObservableProperty] private DriveHealth _health;
    [ObservableProperty] private string _healthPercentText = "";
    [ObservableProperty] private double _healthPercent;
    [ObservableProperty] private string _healthReason = "";
    [ObservableProperty] private double? _temperature;
    [ObservableProperty] private string _temperatureText = "—";
    [ObservableProperty] private string _capacityText = "—";
    [ObservableProperty] private string _serial = "";
    [ObservableProperty] private string _firmware = "";
    [ObservableProperty] private string _interfaceText = "";
    [ObservableProperty] private string _powerOnHoursText = "—";
    [ObservableProperty] private string _powerCyclesText = "—";
    [ObservableProperty] private string _dataReadText = "—";
    [ObservableProperty] private string _dataWrittenText = "—";
    [ObservableProperty] private string _usedSpaceText = "—";
    [ObservableProperty] private double _usedSpace;
    [ObservableProperty] private string _readRateText = "—";
    [ObservableProperty] private string _writeRateText = "—";
    [ObservableProperty] private IReadOnlyList<SmartAttribute> _smartAttributes = [];
    [ObservableProperty] private bool _hasSmart;
    [ObservableProperty] private string _rotationText = "—";
    [ObservableProperty] private string _transferText = "—";
    [ObservableProperty] private string _featuresText = "—";

    public void Update(StorageTelemetry d)
    {
        Model = d.Model;
        // Joins interface, media type and formatted capacity, dropping any part that is empty or
        // equals "—". For example, "NVMe", "SSD" and an empty capacity give "NVMe  ·  SSD".
        Subtitle = string.Join("  ·  ", new[] { d.Interface, d.MediaType, Fmt.Gb(d.CapacityGb) }
            .Where(s => s.Length > 0 && s != "—"));
        Letters = string.Join(" ", d.DriveLetters);

        Health = d.Health;
        // With no health reading, the numeric value falls to 0 but the text stays empty, so a
        // gauge reads zero without showing a number.
        HealthPercent = d.HealthPercent ?? 0;
        HealthPercentText = d.HealthPercent is null ? "" : Fmt.Pct(d.HealthPercent);
        HealthReason = d.HealthReason;

        Temperature = d.Temperature;
        TemperatureText = Fmt.Temp(d.Temperature);

        CapacityText = Fmt.Gb(d.CapacityGb);
        Serial = d.Serial;
        Firmware = d.Firmware;
        InterfaceText = string.Join(" ", new[] { d.Interface, d.MediaType }.Where(s => s.Length > 0));

        // Shows the hours plus a day count from h / 24, formatted with no decimals.
        PowerOnHoursText = d.PowerOnHours is { } h ? $"{Fmt.Hours(h)}  ({h / 24:0} días)" : "—";
        PowerCyclesText = Fmt.Number(d.PowerCycles, "N0");
        DataReadText = d.DataReadGb is { } dr ? Fmt.Gb(dr) : "—";
        DataWrittenText = d.DataWrittenGb is { } dw ? Fmt.Gb(dw) : "—";
        UsedSpace = d.UsedSpacePercent ?? 0;
        UsedSpaceText = Fmt.Pct(d.UsedSpacePercent);
        ReadRateText = d.ReadRateMbs is { } r ? $"{r:0.0} MB/s" : "—";
        WriteRateText = d.WriteRateMbs is { } w ? $"{w:0.0} MB/s" : "—";

        // The list is reassigned only when its elements differ by SequenceEqual, so an unchanged
        // list raises no change notification and bound lists are not rebuilt on every refresh.
        if (!SmartAttributes.SequenceEqual(d.SmartAttributes))
            SmartAttributes = d.SmartAttributes;
        HasSmart = d.SmartAttributes.Count > 0;

        // Without an RPM reading, SSDs get a dedicated marker instead of the plain "—".
        RotationText = d.RotationRpm is { } rpm ? $"{rpm} RPM" : (d.MediaType == "SSD" ? "---- (SSD)" : "—");
        TransferText = d.TransferMode.Length > 0 ? d.TransferMode : (d.Interface == "NVMe" ? "PCIe NVMe" : "—");
        var features = new List<string>();
        if (d.SmartAttributes.Count > 0) features.Add("S.M.A.R.T.");
        // Comparing with true means both null and false leave TRIM out of the list.
        if (d.TrimSupported == true) features.Add("TRIM");
        FeaturesText = features.Count > 0 ? string.Join(", ", features) : "—";
    }
}
