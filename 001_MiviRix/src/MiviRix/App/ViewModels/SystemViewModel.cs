using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Parte de "Sistema y software": Windows, salud de Office, programas, apagados, sueño, disco y al-inicio.
/// </summary>
public sealed partial class SystemViewModel : PageViewModel
{
    [ObservableProperty] private string _summary = "Analizando Windows y los programas instalados...";
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RefreshCommand))]
    private bool _isLoading;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SearchUpdatesCommand))]
    private bool _isSearchingUpdates;

    [ObservableProperty] private string _updatesStatus = "";

    private DateTime _loadedAt = DateTime.MinValue;

    public override string Title => "Sistema y software";
    public override string Glyph => "\uE7F8";
    public override string Group => "EQUIPO";

    public ObservableCollection<InfoSectionViewModel> Sections { get; } = new();
    /// <summary>Último informe, por si hay que exportar otra vez.</summary>
    public SystemReport? Latest { get; private set; }
    public OfficeStatus? Office { get; private set; }

    /// <summary>Avisa a la ventana de que conviene rehacer el informe unificado.</summary>
    public event Action? Updated;

    public override void OnSpecs(SystemSpecs specs)
    {
        // En segundo plano: no puede frenar la pestaña.
        _ = LoadAsync();
    }

    /// <summary>
    /// Only reloads after a successful load older than 15 minutes; while _loadedAt is still
    /// MinValue, snapshots never trigger a load, so the first one always comes from OnSpecs.
    /// </summary>
    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        // Los apagados y la salud de Office no cambian al instante; una vez cada quince minutos basta.
        if (!IsLoading && _loadedAt != default && DateTime.UtcNow - _loadedAt > TimeSpan.FromMinutes(15))
            _ = LoadAsync();
    }

    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private Task RefreshAsync() => LoadAsync();

    private bool CanRefresh() => !IsLoading;

    public async Task LoadAsync()
    {
        // OnSpecs, OnSnapshot and the refresh command all call this, so an overlapping call just
        // returns instead of running a second collection.
        if (IsLoading) return;
        IsLoading = true;
        try
        {
            // La consulta de Windows Update no se incluye: tarda y puede tocar la red, y hay un botón para eso.
            var reportTask = Task.Run(SoftwareInventory.Collect);
            // Both collections start before either is awaited, so they run in parallel.
            var officeTask = Task.Run(OfficeInventory.Collect);
            var report = await reportTask;
            // Conserva lo ya buscado: actualizar lo demás no vuelve a mirar Windows Update.
            if (Latest?.PendingUpdates is { } known)
                report = report with { PendingUpdates = known, PendingUpdateTitles = Latest.PendingUpdateTitles };
            Latest = report;
            Office = await officeTask;
            _loadedAt = DateTime.UtcNow;
            Apply();
        }
        catch (Exception ex)
        {
            App.Log(ex);
            Summary = "No se ha podido leer el estado del sistema: " + ex.Message;
        }
        finally { IsLoading = false; }
    }

    private void Apply()
    {
        if (Latest is null) return;
        // The Office section always goes first, ahead of the system sections.
        var all = new List<InfoSection> { InfoSections.Office(Office) };
        all.AddRange(InfoSections.System(Latest));
        InfoSectionViewModel.Sync(Sections, all);

        var e = Latest.Events;
        Summary = $"{Latest.Programs.Count} programas instalados · {Latest.StartupEnabled} al inicio · " +
                  $"{e.BlueScreens} pantallazos azules y {e.UnexpectedShutdowns} apagados inesperados en {e.Days} días · " +
                  $"{InfoSections.Size(Latest.CleanupTotalMb)} recuperables";
        // Raised on every Apply, including after an update search, so the window rebuilds the
        // unified report with the new counts.
        Updated?.Invoke();
    }

    [RelayCommand(CanExecute = nameof(CanSearchUpdates))]
    private async Task SearchUpdatesAsync()
    {
        // Nothing here blocks a second search; only CanSearchUpdates keeps the button disabled
        // while one is running.
        IsSearchingUpdates = true;
        UpdatesStatus = "Consultando Windows Update (puede tardar uno o dos minutos)...";
        try
        {
            // No cancellation token is passed, so the search can't be cancelled from here.
            var (count, titles, error) = await SoftwareInventory.SearchPendingUpdatesAsync(default);
            if (error is not null)
            {
                UpdatesStatus = "No se ha podido consultar Windows Update: " + error;
                return;
            }
            UpdatesStatus = count == 0 ? "El equipo esta al día." : $"{count} actualizacion(es) pendiente(s).";
            // With no report loaded yet, the result only reaches the status text; the next
            // LoadAsync has nothing to carry over.
            if (Latest is not null) { Latest = Latest with { PendingUpdates = count, PendingUpdateTitles = titles }; Apply(); }
        }
        finally { IsSearchingUpdates = false; }
    }

    private bool CanSearchUpdates() => !IsSearchingUpdates;

    [RelayCommand] private void OpenWindowsUpdate() => ReportSender.OpenUrl("ms-settings:windowsupdate");
    [RelayCommand] private void OpenStartupApps() => ReportSender.OpenUrl("ms-settings:startupapps");
    [RelayCommand] private void OpenApps() => ReportSender.OpenUrl("ms-settings:appsfeatures");
    [RelayCommand] private void OpenStorage() => ReportSender.OpenUrl("ms-settings:storagesense");
    [RelayCommand] private void OpenDeviceManager() => ReportSender.RunTool("mmc.exe", "devmgmt.msc");
    [RelayCommand] private void OpenEventViewer() => ReportSender.RunTool("eventvwr.exe", "");
    [RelayCommand] private void OpenRestore() => ReportSender.RunTool("SystemPropertiesProtection.exe", "");
    [RelayCommand] private void OpenOptimizeDrives() => ReportSender.RunTool("dfrgui.exe", "");
    /// <summary>Office 365 se activa con la cuenta del usuario: se abre su configuración.</summary>
    [RelayCommand] private void OpenOfficeAccount() => ReportSender.OpenUrl("ms-settings:yourinfo");
}
