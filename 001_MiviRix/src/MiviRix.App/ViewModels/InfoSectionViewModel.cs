/*
 * Represents one inventory section whose rows can be filtered locally. Update stores the full row
 * list and reapplies the filter, and setting Filter also reapplies it. Sync matches a collection
 * of these view models against new sections by a key built from the title.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>Una sección de inventario, con filtro local de filas.</summary>
public sealed partial class InfoSectionViewModel : ObservableObject
{
    public InfoSectionViewModel(string key) => Key = key;

    public string Key { get; }

    [ObservableProperty] private string _title = "";
    [ObservableProperty] private string _subtitle = "";
    [ObservableProperty] private bool _isExpanded = true;
    [ObservableProperty] private bool _isCollapsible;
    [ObservableProperty] private CheckSeverity _severity;
    [ObservableProperty] private string _filter = "";

    private IReadOnlyList<InfoRow> _all = Array.Empty<InfoRow>();

    public ObservableCollection<InfoRow> Rows { get; } = new();

    public void Update(InfoSection s)
    {
        // An empty Title marks the first Update, because Title starts as "". If a section's title
        // is itself empty, later updates also count as the first one.
        bool firstTime = Title.Length == 0;
        Title = s.Title;
        Subtitle = s.Subtitle;
        Severity = s.Severity;
        IsCollapsible = s.Collapsed;
        // The section's collapsed default is applied only once. After that, whatever expand state
        // the user chose is kept.
        if (firstTime) IsExpanded = !s.Collapsed;
        _all = s.Rows;
        ApplyFilter();
    }

    partial void OnFilterChanged(string value) => ApplyFilter();

    private void ApplyFilter()
    {
        IReadOnlyList<InfoRow> list = Filter.Length == 0
            ? _all
            : _all.Where(r => r.Label.Contains(Filter, StringComparison.CurrentCultureIgnoreCase)
                           || r.Value.Contains(Filter, StringComparison.CurrentCultureIgnoreCase)).ToList();

        // When the filtered rows equal the current ones, Rows is left alone, so no
        // clear-and-refill notifications are raised.
        if (list.SequenceEqual(Rows)) return;

        Rows.Clear();
        foreach (var row in list) Rows.Add(row);
    }

    public static void Sync(ObservableCollection<InfoSectionViewModel> target, IReadOnlyList<InfoSection> sections)
    {
        CollectionSync.Sync(target, sections,
            s => s.Title + "|" + KeyHint(s),
            vm => vm.Key,
            s => new InfoSectionViewModel(s.Title + "|" + KeyHint(s)),
            (vm, s) => vm.Update(s));
    }

    /// <summary>
    /// Titles starting with "TARJETA" add their Subtitle to the key. This lets several sections
    /// with the same title, such as "TARJETA|A" and "TARJETA|B", stay separate.
    /// </summary>
    private static string KeyHint(InfoSection s)
        => s.Title.StartsWith("TARJETA") ? s.Subtitle : "";
}
