/*
 * Represents one hardware device in the sensor view: fixed identity, an icon glyph chosen from its
 * hardware type, observable expand and visibility flags, and a collection of sensor rows that
 * callers fill.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MiviRix.App.ViewModels;

/// <summary>Un grupo de sensores (un dispositivo de hardware).</summary>
public sealed partial class SensorGroupViewModel : ObservableObject
{
    public SensorGroupViewModel(string id, string name, string hardwareType)
    {
        Id = id;
        Name = name;
        HardwareType = hardwareType;
    }

    public string Id { get; }
    public string Name { get; }
    public string HardwareType { get; }

    /// <summary>
    /// Matches on the exact type string. Any value not listed, including null, falls to the last
    /// arm.
    /// </summary>
    public string Glyph => HardwareType switch
    {
        "Cpu" => "\uE950",
        "GpuNvidia" or "GpuAmd" or "GpuIntel" => "\uE7F4",
        "Memory" => "\uE964",
        "Motherboard" or "SuperIO" or "EmbeddedController" => "\uE964",
        "Storage" => "\uEDA2",
        "Battery" => "\uE83F",
        "Cooler" => "\uE9CA",
        "Psu" => "\uE945",
        "Network" => "\uE839",
        _ => "\uE9D9"
    };

    /// <summary>
    /// Both flags start true, so a new group is shown and expanded until something changes them.
    /// </summary>
    [ObservableProperty] private bool _isExpanded = true;
    [ObservableProperty] private bool _isVisible = true;

    public ObservableCollection<SensorItemViewModel> Sensors { get; } = new();
}
