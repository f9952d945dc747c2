/*
 * Wraps a BackupJob for display in a list. Each property read builds its text from the job: source
 * folder names, destination, schedule and the last-run summary, translated through Tr. Refresh
 * reloads the result through BackupManager and then signals that every property changed, because
 * the computed properties raise no notifications of their own. IsRunning, Progress and Tracker
 * hold the live progress state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Localization;
using MiviRix.Core.Maintenance;

namespace MiviRix.App.ViewModels;

/// <summary>Un trabajo de copia de seguridad, listo para la lista: con su estado y el avance.</summary>
public sealed partial class BackupJobItem : ObservableObject
{
    public BackupJobItem(BackupJob job)
    {
        Job = job;
        Progress = "";
        Tracker = new ProgressTracker();
    }

    public BackupJob Job { get; }

    public string Name => Job.Name;
    /// <summary>
    /// The trailing backslash is trimmed so "C:\Datos\" shows as "Datos". A drive root such as
    /// "C:\" gives an empty name, so the full path is shown instead.
    /// </summary>
    public string Sources => string.Join(" · ", Job.Sources.Select(s => Path.GetFileName(s.TrimEnd('\\')) is { Length: > 0 } n ? n : s));
    public string Destination => BackupManager.TargetRoot(Job);

    public string ScheduleText => Job.Schedule switch
    {
        BackupSchedule.Daily => Tr.F("Cada día a las {0}", Job.Time),
        BackupSchedule.Weekly => Tr.F("Cada semana ({0}) a las {1}", Tr.T(DayName(Job.Day)), Job.Time),
        BackupSchedule.AtLogon => Tr.T("Al iniciar sesión en Windows"),
        _ => Tr.T("Manual (cuando pulses Copiar ahora)"),
    };

    public string LastText => Job.LastRun is { } when
        ? Tr.F("Última copia: {0:dd/MM/yyyy HH:mm}", when) + " · " + Tr.T(BackupManager.Describe(Job.LastCode).Item2)
        : Tr.T("Todavía no se ha hecho ninguna copia.");

    public bool LastOk => BackupManager.Describe(Job.LastCode).Item1;
    /// <summary>
    /// A job counts as old if it has never run, if its last run is more than seven days ago, or if
    /// its last result was not OK.
    /// </summary>
    public bool IsOld => Job.LastRun is null || Job.LastRun < DateTimeOffset.Now.AddDays(-7) || !LastOk;
    public bool SameDisk => BackupManager.SameDiskAsSources(Job);

    public ProgressTracker Tracker { get; }

    public void Refresh()
    {
        BackupManager.RefreshResult(Job);
        // An empty property name tells bindings that every property changed.
        OnPropertyChanged(string.Empty); // se mira todo de nuevo
    }

    /// <summary>
    /// These Spanish names are used as keys for Tr.T in ScheduleText. Sunday falls to the default
    /// arm.
    /// </summary>
    internal static string DayName(DayOfWeek d) => d switch
    {
        DayOfWeek.Monday => "lunes", DayOfWeek.Tuesday => "martes", DayOfWeek.Wednesday => "miercoles",
        DayOfWeek.Thursday => "jueves", DayOfWeek.Friday => "viernes", DayOfWeek.Saturday => "sabado", _ => "domingo",
    };

    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private string _progress;
}
