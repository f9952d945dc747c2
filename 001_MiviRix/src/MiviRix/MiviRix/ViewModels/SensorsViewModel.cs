/*
 * Mirrors the hardware sensor tree as a flat list of groups with items, and filters them. Each
 * snapshot flattens the tree depth-first into groups with breadcrumb paths and builds a key from
 * group ids and sensor counts. It rebuilds the view models only when that key changes, then pushes
 * readings into the items through _index by sensor id. ApplyFilter sets each item's and group's
 * visibility from the text filter, the type filter and HideEmpty.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

public sealed partial class SensorsViewModel : PageViewModel
{
    public SensorsViewModel() {}

    public override string Title => "Sensores";
    public override string Glyph => "\uE9D9";

    public ObservableCollection<SensorGroupViewModel> Groups { get; } = new();
    private readonly Dictionary<string, SensorItemViewModel> _index = new();
    private string _structureKey = "";

    [ObservableProperty] private string _filter = "";
    [ObservableProperty] private string _typeFilter = "";
    [ObservableProperty] private int _sensorCount;
    [ObservableProperty] private bool _hideEmpty = true;
    [ObservableProperty] private int _hiddenCount;

    partial void OnFilterChanged(string value) => ApplyFilter();
    partial void OnTypeFilterChanged(string value) => ApplyFilter();
    partial void OnHideEmptyChanged(bool value) => ApplyFilter();

    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        var flat = new List<(SensorGroup Group, string Path)>();
        Flatten(snapshot.SensorTree, "", flat);
        // A key such as "cpu:4|gpu:6" changes only when groups appear, vanish or change their
        // sensor count. Other changes keep the existing items.
        var key = string.Join("|", flat.Select(f => f.Group.Id + ":" + f.Group.Sensors.Count));
        if (key != _structureKey)
        {
            Rebuild(flat);
            _structureKey = key;
        }
        foreach (var (group, _) in flat)
            foreach (var sensor in group.Sensors)
                if (_index.TryGetValue(sensor.Id, out var item)) item.Update(sensor);
        // Readings can become null or non-null between snapshots, so hide-empty visibility is
        // recomputed. Without HideEmpty, visibility does not depend on values.
        if (HideEmpty) ApplyFilter();
    }

    private void Rebuild(List<(SensorGroup Group, string Path)> flat)
    {
        // Expansion state is kept by group id across rebuilds, and groups not seen before start
        // expanded.
        var expanded = Groups.ToDictionary(g => g.Id, g => g.IsExpanded);
        Groups.Clear();
        _index.Clear();
        foreach (var (group, path) in flat)
        {
            // Groups with no sensors get no view model, though they still count toward the
            // structure key.
            if (group.Sensors.Count == 0) continue;
            var vm = new SensorGroupViewModel(group.Id, path, group.HardwareType)
            {
                IsExpanded = expanded.GetValueOrDefault(group.Id, true)
            };
            foreach (var sensor in group.Sensors)
            {
                var item = new SensorItemViewModel(sensor.Id, sensor.Name, sensor.Type, sensor.Unit);
                vm.Sensors.Add(item);
                // If two sensors share an id, the index keeps the last one, and only that item
                // receives updates.
                _index[sensor.Id] = item;
            }
            Groups.Add(vm);
        }
        SensorCount = _index.Count;
        ApplyFilter();
    }

    /// <summary>Muestra los sensores que casan con el texto (nombre, tipo o dispositivo) y el tipo elegidos;
    /// con HideEmpty, oculta los que no dan lectura y los cuenta en HiddenCount.</summary>
    private void ApplyFilter()
    {
        // An empty or whitespace-only filter text matches everything, subject to the type filter.
        var text = Filter.Trim();
        int hidden = 0;
        foreach (var group in Groups)
        {
            // When the group name contains the text, every sensor in that group passes the text
            // test.
            bool groupMatches = text.Length > 0 && group.Name.Contains(text, StringComparison.OrdinalIgnoreCase);
            bool any = false;
            foreach (var s in group.Sensors)
            {
                // With text "temp" and no type filter, a sensor whose name or type label contains
                // "Temp" matches. A type filter must equal the sensor's Type exactly.
                bool matches = (text.Length == 0 || groupMatches
                                || s.Name.Contains(text, StringComparison.OrdinalIgnoreCase)
                                || s.TypeLabel.Contains(text, StringComparison.OrdinalIgnoreCase))
                               && (TypeFilter.Length == 0 || s.Type == TypeFilter);
                bool empty = HideEmpty && s.Value is null;
                // HiddenCount counts only sensors that would match but have no reading.
                if (matches && empty) hidden++;
                s.IsVisible = matches && !empty;
                any |= s.IsVisible;
            }
            // A group is shown only if at least one of its sensors is visible.
            group.IsVisible = any;
        }
        HiddenCount = hidden;
    }

    [RelayCommand]
    private void SetTypeFilter(string? type) => TypeFilter = type ?? "";

    [RelayCommand]
    private void ResetMinMax()
    {
        foreach (var item in _index.Values) item.ResetMinMax();
    }

    [RelayCommand]
    private void ExpandAll(string? expand)
    {
        // Any argument except "false", including null, expands all groups.
        var value = expand != "false";
        foreach (var g in Groups) g.IsExpanded = value;
    }

    private static void Flatten(IEnumerable<SensorGroup> groups, string parent,
        List<(SensorGroup, string)> output)
    {
        foreach (var group in groups)
        {
            // Paths join ancestor names with a "›" separator, e.g. "Board  ›  CPU". Recursion adds
            // each parent before its children.
            var path = parent.Length == 0 ? group.Name : parent + "  ›  " + group.Name;
            output.Add((group, path));
            Flatten(group.Children, path, output);
        }
    }
}
