/*
 * Defines the observable navigation model: sections own lists of items, and each item wraps a page
 * view model and points back to its section to reuse its accent brush. Computed flags like
 * HasSummaryBadge and HasBadge have no backing field, so the generated change hooks raise their
 * notifications by hand. Language options and palette entries are plain records.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

public sealed record LanguageOption(MiviRix.Core.Localization.AppLanguage Language, string Name)
{
    public override string ToString() => Name;
}

public sealed partial class NavSection : ObservableObject
{
    public NavSection(string key, string title, string accentHex)
    {
        Key = key;
        Title = title;
        // Both brushes are frozen, which makes them immutable and shareable across threads.
        // AccentSoft uses the same colour at 14% opacity. An invalid hex string throws here.
        Accent = Freeze(new SolidColorBrush((Color)ColorConverter.ConvertFromString(accentHex)!));
        AccentSoft = Freeze(new SolidColorBrush((Color)ColorConverter.ConvertFromString(accentHex)!) { Opacity = 0.14 });
        Items = [];
        _isExpanded = true;
        _isVisible = true;
        _summaryBadge = "";
    }

    public string Key { get; }

    public string Title { get; }

    public Brush Accent { get; }

    public Brush AccentSoft { get; }

    public List<NavItem> Items { get; }

    /// <summary>
    /// Only the section keyed "inicio" hides its header.
    /// </summary>
    public bool ShowHeader => Key != "inicio";

    /// <summary>
    /// The summary shows only while the section is collapsed, for example when it is not expanded
    /// and the badge is "3".
    /// </summary>
    public bool HasSummaryBadge => SummaryBadge.Length > 0 && !IsExpanded;

    private static Brush Freeze(Brush b) { b.Freeze(); return b; }

    [ObservableProperty]
    private bool _isExpanded;

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private string _summaryBadge;

    /// <summary>
    /// Both inputs of HasSummaryBadge notify it, so bindings refresh on either change.
    /// </summary>
    partial void OnIsExpandedChanged(bool value) => OnPropertyChanged(nameof(HasSummaryBadge));

    partial void OnSummaryBadgeChanged(string value) => OnPropertyChanged(nameof(HasSummaryBadge));
}

public sealed partial class NavItem : ObservableObject
{
    public NavItem(PageViewModel page, NavSection section, bool forClients)
    {
        Page = page;
        Section = section;
        ForClients = forClients;
        _badge = "";
        _badgeSeverity = CheckSeverity.Info;
        _isVisible = true;
    }

    public PageViewModel Page { get; }

    public NavSection Section { get; }

    public bool ForClients { get; }

    public Brush Accent => Section.Accent;

    public bool HasBadge => Badge.Length > 0;

    [ObservableProperty]
    private string _badge;

    /// <summary>
    /// Keeps HasBadge in step with Badge, since it is computed.
    /// </summary>
    partial void OnBadgeChanged(string value) => OnPropertyChanged(nameof(HasBadge));

    [ObservableProperty]
    private CheckSeverity _badgeSeverity;

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private bool _isPinned;
}

public sealed record PaletteItem(
    string Glyph,
    string Title,
    string Subtitle,
    string[] Words,
    Func<Task> Run,
    Brush? Accent = null);
