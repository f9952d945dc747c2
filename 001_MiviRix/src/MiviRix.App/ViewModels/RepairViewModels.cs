/*
 * Wraps the core repair models (driver scripts, Windows Update drivers, OEM tools and event-log
 * issues) as objects a WPF view can bind to. Read-only properties pass through to the wrapped
 * model or build localized display text from it with T and F. Observable fields hold per-row UI
 * state such as selection, visibility, shown code and run results. When an OEM tool's path
 * changes, the properties computed from it are announced as changed too.
 */
using System.Windows;
using MiviRix.Core.Events;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using static MiviRix.Core.Localization.Tr;

namespace MiviRix.App.ViewModels;

public sealed partial class DriverScriptItem : ObservableObject
{
    public DriverScript Script { get; }
    public string Name => Script.Name;
    public string Explanation => Script.Explanation;
    public string Effect => Script.Effect;
    public bool NeedsAdmin => Script.NeedsAdmin;
    /// <summary>
    /// Seguro and Moderado get their own labels; any other risk value shows the "Avanzado" text.
    /// </summary>
    public string RiskText => Script.Risk switch { RepairRisk.Seguro => T("Seguro"), RepairRisk.Moderado => T("Riesgo moderado"), _ => T("Avanzado") };
    public bool IsSafe => Script.Risk == RepairRisk.Seguro;
    [ObservableProperty] private string _code = "";
    [ObservableProperty] private bool _showCode;
    [ObservableProperty] private bool _isVisible = true;

    public DriverScriptItem(DriverScript script)
    {
        Script = script;
    }
}

public sealed partial class WuDriverItem : ObservableObject
{
    public WuDriver Driver { get; }
    public string Title => Driver.Title;
    /// <summary>
    /// Empty parts are dropped before joining, so a driver with no Date yields only "Manufacturer ·
    /// Class" with no trailing separator.
    /// </summary>
    public string Detail => string.Join(" · ",
        new[] { Driver.Manufacturer, Driver.DriverClass, Driver.Date?.ToString("dd/MM/yyyy") ?? "" }.Where(s => s.Length > 0));
    /// <summary>
    /// A size of zero or less shows nothing. A size of 1,048,576 bytes or more shows megabytes with
    /// one decimal, so 2,621,440 becomes "2.5 MB"; a smaller size shows whole kilobytes, so 3,072
    /// becomes "3 KB".
    /// </summary>
    public string SizeText => Driver.SizeBytes > 0
        ? (Driver.SizeBytes >= 1_048_576 ? $"{Driver.SizeBytes / 1_048_576.0:0.0} MB" : $"{Driver.SizeBytes / 1024.0:0} KB") : "";
    /// <summary>
    /// Every driver starts out selected.
    /// </summary>
    [ObservableProperty] private bool _isSelected = true;
    [ObservableProperty] private string _result = "";
    [ObservableProperty] private bool _isOk;

    public WuDriverItem(WuDriver d) { Driver = d; }
}

public sealed partial class OemToolItem : ObservableObject
{
    public OemTool Tool { get; }
    public string Name => Tool.Name;
    public string Explanation => Tool.Explanation;
    public bool SilentCli => Tool.SilentCli;
    [ObservableProperty] private string? _path;
    public bool IsInstalled => Path is not null;
    public bool NotInstalled => Path is null;
    public bool CanRunSilent => SilentCli && IsInstalled;
    public string StateText => IsInstalled ? T("Instalado") : T("No instalado");
    [ObservableProperty] private System.Windows.Media.ImageSource? _icon;
    [ObservableProperty] private string _result = "";

    public OemToolItem(OemTool tool)
    {
        Tool = tool;
        // Setting the backing field directly means OnPathChanged does not run here. A null
        // Installed value marks the tool as not installed.
        _path = tool.Installed;
    }

    /// <summary>
    /// IsInstalled, NotInstalled, CanRunSilent and StateText are computed from Path, so without
    /// these calls bindings to them would keep showing the old state.
    /// </summary>
    partial void OnPathChanged(string? value)
    {
        OnPropertyChanged(nameof(IsInstalled));
        OnPropertyChanged(nameof(NotInstalled));
        OnPropertyChanged(nameof(CanRunSilent));
        OnPropertyChanged(nameof(StateText));
    }
}

public sealed record EventIssueItem(EventIssue Issue)
{
    public CheckSeverity Severity => Issue.Severity;
    public string Title => Issue.Title;
    public string Category => Issue.Category;
    public string CountText => F("{0} veces · última: {1:dd/MM/yyyy HH:mm}", Issue.Count, Issue.Last);
    public string Explanation => Issue.Explanation;
    public string WhatToDo => Issue.WhatToDo;
    public IReadOnlyList<FixAction> Fixes => Issue.Fixes;
    public bool HasFixes => Issue.Fixes.Count > 0;
    /// <summary>
    /// Each example goes on its own line after the technical text; with no examples the technical
    /// text stands alone.
    /// </summary>
    public string Technical => Issue.Technical + (Issue.Examples.Count > 0 ? "\n" + string.Join("\n", Issue.Examples) : "");
}
