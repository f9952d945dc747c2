/*
 * Turns hardware snapshots into a health report, shown as a score, counts, a verdict and one group
 * per check category. OnSpecs and OnSnapshot store the latest inputs, and OnSnapshot throttles
 * calls to Evaluate. Evaluate passes those inputs, together with the current security status and
 * extras, to HealthEvaluator and copies the result into observable properties. Groups are updated
 * in place rather than rebuilt, and Recheck asks for a new security status through the injected
 * callback.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Health;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

public sealed partial class HealthViewModel : PageViewModel
{
    /// <summary>
    /// Callbacks supplied by the creator give the current security status, trigger a refresh of it,
    /// and provide the extra evaluator inputs; a null status is shown as still checking.
    /// </summary>
    private readonly Func<SecurityStatus?> _security;
    private readonly Action _refreshSecurity;
    private readonly Func<HealthExtras> _extras;
    private SystemSpecs _specs;
    private HardwareSnapshot? _last;

    [ObservableProperty]
    private int _criticalCount;

    [ObservableProperty]
    private int _warningCount;

    [ObservableProperty]
    private int _okCount;

    /// <summary>La última evaluación completa.</summary>
    [ObservableProperty]
    private HealthReport? _report;

    public HealthViewModel(Func<SecurityStatus?> security, Action refreshSecurity, Func<HealthExtras> extras)
    {
        _security = security;
        _refreshSecurity = refreshSecurity;
        _extras = extras;
    }

    public override string Title => "Salud y seguridad";
    public override string Glyph => "\uE95E"; // Health
    public override string Group => "DIAGNÓSTICO";

    public ObservableCollection<CheckGroupViewModel> Groups { get; } = [];

    [ObservableProperty]
    private int _score = 100;

    [ObservableProperty]
    private string _scoreText = "—";

    [ObservableProperty]
    private string _verdict = "Analizando el equipo...";

    [ObservableProperty]
    private string _lastCheckText = "";

    /// <summary>
    /// Starting at MinValue makes the first snapshot always trigger an evaluation.
    /// </summary>
    private DateTime _evaluatedAt = DateTime.MinValue;

    public override void OnSpecs(SystemSpecs specs) => _specs = specs;

    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        _last = snapshot;

        // El diagnóstico cambia despacio: más a menudo mientras está visible,
        // rara vez en segundo plano.
        if (DateTime.UtcNow - _evaluatedAt > TimeSpan.FromSeconds(IsActive ? 3 : 15))
        {
            // With the page active, a snapshot arriving 4 s after the last evaluation
            // re-evaluates; in the background the gap must exceed 15 s.
            Evaluate();
        }
    }

    public void Evaluate()
    {
        // Until a snapshot has arrived there is nothing to evaluate, so an early call does nothing
        // and leaves the timestamp unchanged.
        if (_last is null)
        {
            return;
        }

        _evaluatedAt = DateTime.UtcNow;
        var report = HealthEvaluator.Evaluate(_last, _specs, _security(), _extras());

        Report = report;
        Score = report.Score;
        ScoreText = report.Score.ToString();
        CriticalCount = report.Critical;
        WarningCount = report.Warnings;
        OkCount = report.Checks.Count(c => c.Severity == CheckSeverity.Ok);
        // Critical checks take precedence: one critical check plus any number of warnings still
        // reads as needing attention.
        Verdict = report.Critical switch
        {
            > 0 => "Requiere atención",
            _ when report.Warnings > 0 => "Hay aspectos a revisar",
            _ => "Equipo en buen estado",
        };

        var sec = _security();
        LastCheckText = sec is null
            ? "Comprobando seguridad y licencia..."
            : $"Seguridad comprobada a las {sec.CollectedAt:HH:mm}";

        // La colección se reutiliza: si no, la lista saltaba entera cada vez que
        // se reevaluaba.
        foreach (CheckCategory category in Enum.GetValues<CheckCategory>())
        {
            // Enum order fixes the group order when groups are first created. Groups are never
            // removed, so a category with no checks stays in place with HasChecks false.
            var checks = report.Checks.Where(c => c.Category == category).ToList();
            var group = Groups.FirstOrDefault(g => g.Category == category);
            if (group is null)
            {
                group = new CheckGroupViewModel(category);
                Groups.Add(group);
            }
            group.Update(checks);
        }
    }

    [RelayCommand]
    private void Recheck()
    {
        // The next Evaluate replaces this text with whatever the security callback returns at that
        // moment.
        LastCheckText = "Comprobando seguridad y licencia...";
        _refreshSecurity();
    }
}

/// <summary>Un grupo de comprobaciones del mismo tipo.</summary>
public sealed partial class CheckGroupViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _hasChecks;

    [ObservableProperty]
    private IReadOnlyList<HealthCheck> _checks = Array.Empty<HealthCheck>();

    public CheckGroupViewModel(CheckCategory category) => Category = category;

    public CheckCategory Category { get; }

    public string Title => Category switch
    {
        CheckCategory.Hardware => "HARDWARE",
        CheckCategory.Seguridad => "SEGURIDAD",
        CheckCategory.Red => "RED E INTERNET",
        _ => "SISTEMA, DRIVERS Y LICENCIAS",
    };

    public string Glyph => Category switch
    {
        CheckCategory.Hardware => "\uE950",
        CheckCategory.Seguridad => "\uEA18",
        CheckCategory.Red => "\uE701",
        _ => "\uE770",
    };

    public void Update(IReadOnlyList<HealthCheck> checks)
    {
        // SequenceEqual uses HealthCheck equality, so an unchanged list keeps the old instance and
        // raises no change notification.
        if (!Checks.SequenceEqual(checks))
        {
            Checks = checks;
        }
        HasChecks = checks.Count > 0;
    }
}

/// <summary>Una alerta visible en el panel principal.</summary>
public sealed class AlertItemViewModel
{
    public required string Id { get; init; }
    public required CheckSeverity Severity { get; init; }
    public required string Title { get; init; }
    public required string Detail { get; init; }

    public bool IsCritical => Severity == CheckSeverity.Critical;
}
