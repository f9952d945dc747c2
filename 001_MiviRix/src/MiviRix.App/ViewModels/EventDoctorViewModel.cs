/*
 * Scans the Windows event log over a chosen number of days and turns the findings into lists,
 * counts and status text for the page. Each scan runs EventDoctor.Analyze on a worker thread and
 * feeds its progress to Progress. The issues are then split into those that need attention
 * (Critical or Warning) and ignorable ones (Info or Ok). Visibility flags such as ShowNotRun and
 * ShowNoIssues are computed, so change hooks raise them by hand. Fix sends a case's action to the
 * repair centre, to an external source, or to another page through the injected delegates.
 * CheckStepViewModel holds the display state of one check step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core;
using MiviRix.Core.Events;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>El Doctor de eventos (Visor de eventos): lee el registro de Windows y explica los errores que repiten.</summary>
public sealed partial class EventDoctorViewModel : PageViewModel
{
    /// <summary>
    /// Resolves a page key to a page, or returns null when the key is unknown, in which case Fix
    /// simply does nothing.
    /// </summary>
    private readonly Func<string, PageViewModel?> _pageByKey;
    private readonly Action<PageViewModel> _navigate;
    private readonly RepairsViewModel _repairs;

    public EventDoctorViewModel(Func<string, PageViewModel?> pageByKey, Action<PageViewModel> navigate,
        RepairsViewModel repairs)
    {
        _pageByKey = pageByKey;
        _navigate = navigate;
        _repairs = repairs;
    }

    public override string Title => "Errores del equipo";
    public override string Glyph => "\uE7BA";
    public override string Group => "DIAGNÓSTICO";

    /// <summary>El análisis del último escaneo.</summary>
    public EventReport? LastReport { get; private set; }

    /// <summary>
    /// Both lists start empty rather than null, so the Count-based flags work before the first
    /// scan.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<EventIssueItem> _issues = Array.Empty<EventIssueItem>();
    [ObservableProperty] private IReadOnlyList<EventIssueItem> _harmless = Array.Empty<EventIssueItem>();
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _hasRun;
    [ObservableProperty] private string _status = "Pulsa Analizar para revisar los errores que ha registrado Windows.";
    [ObservableProperty] private int _criticalCount;
    [ObservableProperty] private int _warningCount;
    [ObservableProperty] private int _harmlessCount;
    [ObservableProperty] private int _days = 7;
    [ObservableProperty] private bool _showHarmless;

    /// <summary>Progreso del análisis.</summary>
    public ProgressTracker Progress { get; } = new();

    /// <summary>Hay casos ignorables para mostrar.</summary>
    public bool HasHarmless => Harmless.Count > 0;

    /// <summary>Sin analizar y sin análisis en curso.</summary>
    public bool ShowNotRun => !HasRun && !IsBusy;

    /// <summary>Se ha analizado y no hay avisos: el equipo está limpio.</summary>
    public bool ShowNoIssues => HasRun && !IsBusy && Issues.Count == 0;

    /// <summary>Refresca la tarjeta cuando cambia la lista.</summary>
    partial void OnIssuesChanged(IReadOnlyList<EventIssueItem> value) => OnPropertyChanged(nameof(ShowNoIssues));

    partial void OnHarmlessChanged(IReadOnlyList<EventIssueItem> value) => OnPropertyChanged(nameof(HasHarmless));

    /// <summary>
    /// ShowNotRun and ShowNoIssues are plain getters with no change events of their own, so they
    /// are raised here whenever one of their inputs changes.
    /// </summary>
    partial void OnIsBusyChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowNotRun));
        OnPropertyChanged(nameof(ShowNoIssues));
    }

    partial void OnHasRunChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowNotRun));
        OnPropertyChanged(nameof(ShowNoIssues));
    }

    /// <summary>Elige cuántos días mirar.</summary>
    [RelayCommand]
    private Task SetDays(string d)
    {
        // A parameter that is not a number falls back to 7 days, so "30" gives 30 and "x" gives 7.
        // A new scan then starts at once, but if one is already running, Days changes and no new
        // scan starts.
        Days = int.TryParse(d, out var n) ? n : 7;
        return AnalyzeAsync();
    }

    /// <summary>Lee el registro y señala los errores.</summary>
    [RelayCommand]
    private async Task AnalyzeAsync()
    {
        // IsBusy is set before the first await, so a second call made during a scan returns here
        // straight away.
        if (IsBusy) return;
        IsBusy = true;
        Status = "Leyendo el registro de eventos de Windows...";
        Progress.Start(Tr.T("Leyendo el registro de eventos de Windows..."), "5-20 s");

        try
        {
            // The progress callback runs on the worker thread, not the UI thread.
            var report = await Task.Run(() => EventDoctor.Analyze(Days,
                (pct, s) => Progress.Report(pct, s)));
            LastReport = report;

            if (!report.Available)
            {
                Status = "No se ha podido leer el registro de eventos de Windows.";
                Issues = Harmless = Array.Empty<EventIssueItem>();
                return;
            }

            var shaped = report.Issues.Select(i => new EventIssueItem(i)).ToList();
            Issues = shaped.Where(i => i.Severity is CheckSeverity.Critical or CheckSeverity.Warning).ToList();
            Harmless = shaped.Where(i => i.Severity is CheckSeverity.Info or CheckSeverity.Ok).ToList();

            // The counts are the report's own totals and are not derived from the lengths of the
            // two lists.
            CriticalCount = report.Critical;
            WarningCount = report.Warnings;
            HarmlessCount = report.Harmless;

            Status = Issues.Count == 0
                ? Tr.F("No hay errores importantes en los últimos {0} días.", Days)
                : Tr.F("Últimos {0} días: {1} problema(s) que conviene revisar.", Days, Issues.Count);
        }
        catch (Exception ex)
        {
            App.Log(ex);
            Status = Tr.F("No se ha podido hacer el análisis: {0}", ex.Message);
        }
        finally
        {
            // This block runs on every exit, including the early return for an unreadable log and
            // the exception path, so HasRun is true after any attempt.
            IsBusy = false;
            HasRun = true;
            Progress.Stop();
        }
    }

    /// <summary>Ejecuta el arreglo de un caso: una reparación, un conductor o abrir una página.</summary>
    [RelayCommand]
    private async Task Fix(FixAction? action)
    {
        // A command invoked without an action does nothing.
        if (action == null) return;
        try
        {
            switch (action.Kind)
            {
                case FixKind.Repair:
                    // El propio centro de reparación: confirma y muestra el resultado.
                    var item = _repairs.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Def.Id == action.Target);
                    if (item == null) return;
                    // The category that holds the item is selected before navigating, so the
                    // repairs page opens on it; the repair then runs only if CanRun allows it.
                    _repairs.SelectedCategory = _repairs.Categories.First(c => c.Items.Contains(item));
                    _navigate(_repairs);
                    if (item.CanRun()) await _repairs.ExecuteAsync(item);
                    break;
                case FixKind.Url:
                    Core.Repairs.DriverSources.Open(action.Target);
                    break;
                case FixKind.Page:
                    var page = _pageByKey(action.Target);
                    if (page != null) _navigate(page);
                    break;
            }
        }
        catch (Exception ex) { App.Log(ex); }
    }
}

/// <summary>Avance de uno de los controles del último análisis.</summary>
public sealed partial class CheckStepViewModel : ObservableObject
{
    public CheckStepViewModel(string key, string title, string detail, int minutes,
        string glyph = "", string color = "#22D3EE")
    {
        Key = key;
        Glyph = glyph;
        // Both brushes come from the same colour string, which defaults to "#22D3EE"; the soft one
        // passes an extra 46 to AppIcons.Tint.
        Accent = AppIcons.Tint(color);
        AccentSoft = AppIcons.Tint(color, 46);
        Title = title;
        Detail = detail;
        Minutes = minutes;
    }

    public string Key { get; }
    public string Glyph { get; }
    public Brush Accent { get; }
    public Brush AccentSoft { get; }
    public string Title { get; }
    public string Detail { get; }
    public int Minutes { get; }

    [ObservableProperty] private bool _isEnabled = true;
    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private bool _isDone;
    [ObservableProperty] private CheckSeverity _severity = CheckSeverity.Ok;
    [ObservableProperty] private string _result = "";

    /// <summary>Vuelve a dejar el control a la espera.</summary>
    public void Reset()
    {
        // Clears the run state and the result text but leaves IsEnabled as it was.
        IsRunning = false;
        IsDone = false;
        Severity = CheckSeverity.Ok;
        Result = "";
    }
}
