using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>The Dispositivos page: a categorized tree of what the machine has, with each
/// device's full detail on the right. Built from the already-collected specs and the last
/// live snapshot.</summary>
/// <remarks>
/// The tree does NOT rebuild on every poll: it rebuilds when new specs arrive, on refresh,
/// and at most every 30 s while the page is active. Expansion state and selection are kept
/// across a rebuild.
/// </remarks>
public sealed partial class DevicesViewModel : PageViewModel
{
    public override string Title => "Dispositivos";
    public override string Glyph => "\uE7F8";
    public override string Group => "EQUIPO";

    public ObservableCollection<DeviceCategoryViewModel> Categories { get; } = new();

    [ObservableProperty] private DeviceNodeViewModel? _selected;
    [ObservableProperty] private bool _isLoading = true;

    private SystemSpecs? _specs;
    private HardwareSnapshot? _last;
    private bool _building;
    private DateTime _builtAt = DateTime.MinValue;

    public override void OnSpecs(SystemSpecs specs)
    {
        _specs = specs;
        _ = RebuildAsync();
    }

    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        _last = snapshot;
        // The tree's shape is stable across polls; rebuild at most every 30 s while the
        // page is shown.
        if (IsActive && DateTime.UtcNow - _builtAt > TimeSpan.FromSeconds(30)) _ = RebuildAsync();
    }

    private async Task RebuildAsync()
    {
        // Only one rebuild runs at a time. A request that arrives while one is in flight is
        // dropped, not queued. Nothing is built until specs exist.
        if (_specs is null || _building) return;
        _building = true;
        try
        {
            // Collected off the UI thread.
            var spec = _specs;
            var snap = _last;
            var collected = await Task.Run(() => DeviceInventory.Collect(spec, snap));
            // This is stamped after collection finishes, so the 30 s throttle in OnSnapshot counts
            // from the end of the last build.
            _builtAt = DateTime.UtcNow;

            // Keep the user's expansion state and selection across a rebuild (a device plugged
            // in), so the page does not snap back to closed on every refresh.
            var expanded = Categories.ToDictionary(c => c.Key, c => c.IsExpanded);
            var selectedKey = Selected?.Key;

            Categories.Clear();
            foreach (var cat in collected)
            {
                var vm = new DeviceCategoryViewModel(cat.Key, cat.Name)
                {
                    IsExpanded = expanded.GetValueOrDefault(cat.Key, true)
                };
                for (var i = 0; i < cat.Nodes.Count; i++)
                    vm.Nodes.Add(new DeviceNodeViewModel($"{cat.Key}/{i}/{cat.Nodes[i].Name}", cat.Key, cat.Nodes[i]));
                Categories.Add(vm);
            }

            // If the previous selection is gone, this falls back to the first node of the first
            // category. It is null when that category has no nodes.
            Selected = Categories.SelectMany(c => c.Nodes).FirstOrDefault(n => n.Key == selectedKey)
                    ?? Categories.FirstOrDefault()?.Nodes.FirstOrDefault();
            // Nodes are new objects whose flag starts false, so the restored selection must be
            // flagged again.
            if (Selected is not null) Selected.IsSelected = true;
            IsLoading = false;
        }
        catch (Exception ex) { App.Log(ex); }
        finally { _building = false; }
    }

    [RelayCommand]
    private void Select(DeviceNodeViewModel node)
    {
        // This clears the old flag first, so at most one node shows as selected.
        if (Selected is not null) Selected.IsSelected = false;
        Selected = node;
        node.IsSelected = true;
    }

    [RelayCommand]
    private void Refresh() => _ = RebuildAsync();
}

public sealed partial class DeviceCategoryViewModel : ObservableObject
{
    public DeviceCategoryViewModel(string key, string name) { Key = key; Name = name; }

    public string Key { get; }
    public string Name { get; }
    public string Glyph => Key switch
    {
        "cpu" => "\uE950", "board" => "\uE964", "memory" => "\uEEA1",
        "gpu" => "\uE7F4", "monitor" => "\uE7F8", "disk" => "\uEDA2",
        "audio" => "\uE767", "network" => "\uE839", "usb" => "\uECF0",
        "battery" => "\uE83F", _ => "\uE9D9",
    };
    public System.Collections.ObjectModel.ObservableCollection<DeviceNodeViewModel> Nodes { get; } = new();

    [ObservableProperty] private bool _isExpanded = true;
}

public sealed partial class DeviceNodeViewModel : ObservableObject
{
    public DeviceNodeViewModel(string key, string category, DeviceNode node)
    {
        Key = key; Category = category;
        Name = node.Name; Subtitle = node.Subtitle;
        Sections = node.Properties.GroupBy(p => p.Section)
            .Select(g => new DeviceSection(g.Key, g.ToList())).ToList();
    }

    public string Key { get; }
    public string Category { get; }
    public string Name { get; }
    public string Subtitle { get; }
    public System.Collections.Generic.IReadOnlyList<DeviceSection> Sections { get; }

    [ObservableProperty] private bool _isSelected;
}

public sealed record DeviceSection(string Title, System.Collections.Generic.IReadOnlyList<DeviceProperty> Properties);
