/*
 * Lists, creates and schedules Windows restore points, and keeps two settings as "1"/"0" in
 * AppSettings. The list loads lazily, only once: the first snapshot that arrives while the page is
 * active starts it. Creating a point, the automatic start-up point and the weekly toggle each
 * reload the rows or re-read the scheduled flag afterwards. That keeps HasRestorePoints,
 * LastRestoreText and WeeklyScheduled matching what RestorePointManager reports.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Localization;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;

namespace MiviRix.App.ViewModels;

public sealed partial class RestoreViewModel : PageViewModel
{
    public RestoreViewModel() {}

    public override string Title => "Punto de restauración";
    public override string Glyph => "\uE81C";
    public override string Group => "MANTENIMIENTO";

    [ObservableProperty] private string _restoreName = "Antes de cambios";
    [ObservableProperty] private string _restoreStatus = "";
    [ObservableProperty] private bool _isCreatingRestore;
    [ObservableProperty] private bool _weeklyScheduled;
    /// <summary>
    /// A missing key falls back to "1", so both options start switched on.
    /// </summary>
    [ObservableProperty] private bool _autoRestore = AppSettings.Get("puntoauto", "1") == "1";
    [ObservableProperty] private bool _suggestRestore = AppSettings.Get("punto_sugerir", "1") == "1";

    partial void OnAutoRestoreChanged(bool value) => AppSettings.Set("puntoauto", value ? "1" : "0");
    partial void OnSuggestRestoreChanged(bool value) => AppSettings.Set("punto_sugerir", value ? "1" : "0");

    public ObservableCollection<RestorePointRow> RestorePoints { get; } = new();
    private bool _restoreLoaded;

    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        // The flag is set before the load is started, so later snapshots never start a second
        // load, even while the first is still running.
        if (!IsActive || _restoreLoaded) return;
        _restoreLoaded = true;
        _ = LoadRestoreAsync();
    }

    public bool IsElevated => ActionLog.IsElevated;
    public bool NotElevated => !ActionLog.IsElevated;
    public bool HasRestorePoints => RestorePoints.Count > 0;
    public string LastRestoreText
    {
        get
        {
            // The first row is treated as the latest, so this depends on the order
            // RestorePointManager.List returns.
            var last = RestorePoints.FirstOrDefault();
            return last is null ? Tr.T("No hay puntos de restauración (o hace falta abrir MiviRix como administrador para verlos).")
                : Tr.F("Último punto: {0}", last.DateText);
        }
    }

    private async Task LoadRestoreAsync()
    {
        // The listing runs on the thread pool. A null result counts as empty, and only the first 8
        // points become rows; a row is marked when its description starts with "MiviRix", ignoring
        // case.
        var points = await Task.Run(RestorePointManager.List);
        RestorePoints.Clear();
        foreach (var p in (points ?? []).Take(8))
            RestorePoints.Add(new RestorePointRow(p.Description, p.Created.ToString("dd/MM/yyyy HH:mm"),
                p.Description.StartsWith("MiviRix", StringComparison.OrdinalIgnoreCase)));
        // These properties are computed from RestorePoints and are not raised by collection
        // changes, so they are raised here by hand.
        OnPropertyChanged(nameof(HasRestorePoints));
        OnPropertyChanged(nameof(LastRestoreText));
        WeeklyScheduled = await RestorePointManager.IsWeeklyScheduledAsync();
    }

    public async Task AutoRestoreOnStartAsync()
    {
        if (!AutoRestore) return;
        try
        {
            var done = await RestorePointManager.AutoIfDueAsync(CancellationToken.None);
            if (done is not null)
            {
                RestoreStatus = Tr.T(done);
                // The list is reloaded only if the page has already loaded it; otherwise the first
                // active snapshot will load it anyway.
                if (_restoreLoaded) await LoadRestoreAsync();
            }
        }
        catch (Exception ex) { App.Log(ex); }
    }

    [RelayCommand]
    private async Task CreateRestoreAsync()
    {
        // This guards against re-entry while a creation is running, and the finally block always
        // clears the flag.
        if (IsCreatingRestore) return;
        IsCreatingRestore = true;
        RestoreStatus = Tr.T("Creando el punto de restauración (puede tardar 1-2 minutos)...");
        try
        {
            var (success, message) = await RestorePointManager.CreateAsync(RestoreName, CancellationToken.None);
            // A success message keeps its name part untranslated: "Punto de restauración creado:
            // Antes de cambios" becomes the translated label plus " Antes de cambios". Any other
            // message is translated whole.
            RestoreStatus = message.StartsWith("Punto de restauración creado: ")
                ? Tr.T("Punto de restauración creado:") + " " + message["Punto de restauración creado: ".Length..] : Tr.T(message);
            ActionLog.Note($"Punto de restauración: {message}");
            await LoadRestoreAsync();
        }
        catch (Exception ex) { App.Log(ex); RestoreStatus = ex.Message; }
        finally { IsCreatingRestore = false; }
    }

    [RelayCommand]
    private async Task ToggleWeeklyAsync()
    {
        if (WeeklyScheduled)
        {
            // The status only changes when removal succeeds.
            if (await RestorePointManager.UnscheduleWeeklyAsync())
                RestoreStatus = Tr.T("Tarea semanal quitada.");
        }
        else
        {
            var answer = System.Windows.MessageBox.Show(
                Tr.T("Se creará una tarea de Windows que hace un punto de restauración cada domingo a las 12:00, aunque MiviRix esté cerrado. Se puede quitar desde aquí cuando quieras. ¿Continuar?"),
                Tr.T("Punto de restauración semanal"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            // Declining returns before WeeklyScheduled is re-read, which is harmless because
            // nothing was changed.
            if (answer != System.Windows.MessageBoxResult.Yes) return;
            var (_, message) = await RestorePointManager.ScheduleWeeklyAsync();
            RestoreStatus = Tr.T(message);
            ActionLog.Note($"Punto de restauración semanal: {message}");
        }
        // The flag is re-read from the task scheduler instead of trusting either branch's result.
        WeeklyScheduled = await RestorePointManager.IsWeeklyScheduledAsync();
    }

    [RelayCommand]
    private void OpenSystemRestore() => ReportSender.RunTool("rstrui.exe", "");

    [RelayCommand]
    private void OpenSystemProtection() => ReportSender.RunTool("SystemPropertiesProtection.exe", "");
}
