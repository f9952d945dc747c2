/*
 * Backs the drivers page. It scans the machine's devices on a background task and splits them into
 * a problem list and per-category groups with an overall severity. It also offers repairs
 * (rollback, fix one or all, PowerShell/DISM scripts) and several install routes (Windows Update,
 * manufacturer tools through winget, an offline driver-pack folder, pnputil folder install and
 * export). Two separate busy flags gate the work: IsBusy with Progress for scans and repairs, and
 * IsUpdating with UpdateProgress for installs. Repairs finish by calling ScanAsync directly.
 * Installs only clear _scanned, so the next OnSpecs or OnSnapshot while the page is active
 * rescans.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;
using Maintenance = MiviRix.Core.Maintenance;

namespace MiviRix.App.ViewModels;

public sealed partial class DriversViewModel : PageViewModel
{
    /// <summary>
    /// Only devices without a problem, grouped by category. It starts empty, so ShowSkeleton is
    /// true during the first scan.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<DriverGroup> _groups = Array.Empty<DriverGroup>();
    /// <summary>
    /// Deduplicated items whose HasProblem is set; FixAllAsync and HasProblems read this list.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<DriverItem> _problems = Array.Empty<DriverItem>();
    [ObservableProperty] private bool _isBusy;
    /// <summary>
    /// Placeholder text until the first scan replaces it with a translated result.
    /// </summary>
    [ObservableProperty] private string _status = "Analizando los dispositivos del equipo...";
    /// <summary>
    /// Stays Info until ScanAsync picks Critical, Warning or Ok.
    /// </summary>
    [ObservableProperty] private CheckSeverity _overall = CheckSeverity.Info;
    [ObservableProperty] private string _actionMessage = "";
    /// <summary>
    /// Null until OnSpecs runs, so every label derived from it uses null-safe access.
    /// </summary>
    [ObservableProperty] private DriverMachine? _machine;

    /// <summary>
    /// Kept so RefreshOemTools can inspect the CPU name and vendor.
    /// </summary>
    private SystemSpecs? _specs;
    /// <summary>
    /// Set at the start of ScanAsync so the automatic triggers scan only once. Install commands set
    /// it back to false so the next OnSpecs or OnSnapshot rescans.
    /// </summary>
    private bool _scanned;
    /// <summary>
    /// Replaced by each fix or script run; its token is handed to the background work.
    /// </summary>
    private CancellationTokenSource? _cts;

    public override string Title => "Drivers";
    public override string Glyph => "\uE7F8";
    public override string Group => "REPARACIÓN";
    /// <summary>
    /// Shows the placeholder only while a scan runs with nothing yet to display; later rescans keep
    /// the old groups visible. Being computed, it is raised by hand from OnGroupsChanged and
    /// OnIsBusyChanged.
    /// </summary>
    public bool ShowSkeleton => IsBusy && Groups.Count == 0;

    /// <summary>
    /// Read from ActionLog on every access; NeedsAdmin is the same value negated for bindings.
    /// </summary>
    public bool IsElevated => ActionLog.IsElevated;
    public bool NeedsAdmin => !ActionLog.IsElevated;
    public bool HasProblems => Problems.Count > 0;

    /// <summary>
    /// A laptop selects the first glyph; a desktop or a null Machine selects the second.
    /// </summary>
    public string MachineGlyph => Machine?.IsLaptop == true ? "\uE7F8" : "\uE977";
    public string ModelLabel => Machine?.IsLaptop == true ? Tr.T("Modelo del portátil")
        : Tr.T("Modelo de la placa base");
    /// <summary>
    /// With no machine the comparison is against a null int?, which is false, so the chipset button
    /// hides.
    /// </summary>
    public bool HasChipset => Machine?.ChipsetUrl.Length > 0;
    /// <summary>
    /// With no machine the name formats as an empty string instead of throwing.
    /// </summary>
    public string ChipsetText => Tr.F("Chipset {0}", Machine?.ChipsetName ?? "");
    public string SupportText => Tr.F("Drivers oficiales de {0}", Machine?.SupportName ?? "");

    /// <summary>
    /// These computed properties do not notify on their own, so they are raised here. The OEM tool
    /// list is rebuilt because it depends on Machine.Brand.
    /// </summary>
    partial void OnMachineChanged(DriverMachine? value)
    {
        OnPropertyChanged(nameof(MachineGlyph));
        OnPropertyChanged(nameof(ModelLabel));
        OnPropertyChanged(nameof(HasChipset));
        OnPropertyChanged(nameof(ChipsetText));
        OnPropertyChanged(nameof(SupportText));
        RefreshOemTools();
    }

    /// <summary>
    /// Keeps the skeleton binding in step when the groups are replaced.
    /// </summary>
    partial void OnGroupsChanged(IReadOnlyList<DriverGroup> value) => OnPropertyChanged(nameof(ShowSkeleton));

    /// <summary>
    /// HasProblems is computed from Problems, so it is re-raised whenever the list is swapped.
    /// </summary>
    partial void OnProblemsChanged(IReadOnlyList<DriverItem> value) => OnPropertyChanged(nameof(HasProblems));

    /// <summary>
    /// A finished scan must hide the skeleton even when Groups did not change.
    /// </summary>
    partial void OnIsBusyChanged(bool value) => OnPropertyChanged(nameof(ShowSkeleton));

    /// <summary>
    /// Stores the specs and detects the machine, which fires OnMachineChanged. It starts a
    /// fire-and-forget scan only if the page is active and has not been scanned yet.
    /// </summary>
    public override void OnSpecs(SystemSpecs specs)
    {
        _specs = specs;
        Machine = DriverCenter.DetectMachine(specs);
        if (IsActive && !_scanned) _ = ScanAsync();
    }

    /// <summary>
    /// The snapshot content is not used here; it only acts as another trigger for the first scan.
    /// It is also skipped while busy.
    /// </summary>
    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        if (IsActive && !_scanned && !IsBusy) _ = ScanAsync();
    }

    [RelayCommand]
    private async Task ScanAsync()
    {
        if (IsBusy) return;
        _scanned = true;
        IsBusy = true;
        Status = Tr.T("Analizando los dispositivos del equipo...");
        Progress.Start(Tr.T("Leyendo los dispositivos y sus drivers..."), "5-15 s");
        try
        {
            var devices = await Task.Run(DriverCenter.Scan);
            // Merges identical devices into one DriverItem with a count. For example, two healthy
            // devices with the same category and name become one item with count 2, while a third
            // one with a problem becomes its own item.
            var items = devices.GroupBy(d => (d.Category, d.Name, d.HasProblem))
                .Select(g => new DriverItem(g.First(), g.Count())).ToList();
            Problems = items.Where(i => i.HasProblem).ToList();
            // Groups are built only from healthy items, keyed by category. Each group takes its
            // glyph from its first item.
            Groups = items.Where(i => !i.HasProblem).GroupBy(i => i.Device.Category)
                .Select(g => new DriverGroup(g.Key, g.First().Glyph, g.ToList())).ToList();
            // Counts old drivers across all items, but the count only affects the outcome when
            // there are no problems.
            var old = items.Count(i => i.IsOld);
            // Problems outrank old drivers, which outrank a clean result. For example, 0 problems
            // and 3 old drivers gives Warning plus the "3 driver(s)" message.
            Overall = Problems.Count > 0 ? CheckSeverity.Critical
                : old > 0 ? CheckSeverity.Warning : CheckSeverity.Ok;
            Status = Problems.Count > 0
                ? Tr.F("{0} dispositivo(s) con problemas de driver.", Problems.Count)
                : old > 0 ? Tr.F("Todo funciona. {0} driver(s) tienen más de 4 años: conviene actualizarlos.", old)
                : Tr.T("Todos los dispositivos funcionan con su driver.");
        }
        catch (Exception ex) { App.Log(ex); Status = ex.Message; }
        finally { IsBusy = false; Progress.Stop(); }
    }

    /// <summary>Volver al driver que hacia el dispositivo antes de la ultima actualizacion.</summary>
    [RelayCommand]
    private async Task RollbackAsync(DriverItem? item)
    {
        // Ignored with no item or while another scan or repair holds IsBusy.
        if (item is null || IsBusy) return;
        // Checked before asking for confirmation; the message goes on the item's own result line.
        if (!ActionLog.IsElevated)
        {
            item.Result = Tr.T("Hay que abrir MiviRix como administrador.");
            return;
        }
        // Any answer other than Yes leaves the driver untouched.
        if (System.Windows.MessageBox.Show(
            Tr.F("Se volverá al driver que tenia {0} antes de la última actualización. " +
                "Útil si desde que se actualizo falla o va peor. ¿Continuar?", item.Device.Name),
            Tr.T("Volver al driver anterior"),
            System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            return;

        IsBusy = true;
        Progress.Start(Tr.F("Volviendo al driver anterior de {0}...", item.Device.Name), "");
        try
        {
            // The rollback is addressed by the device's InstanceId and runs off the UI thread.
            var r = await Task.Run(() => DriverRollback.Rollback(item.Device.InstanceId));
            item.Result = Tr.T(r.Message);
            ActionLog.Note("Drivers: volver al anterior · " + item.Device.Name + " · " + r.Message);
            // On success, IsBusy and Progress are released first; otherwise ScanAsync would return
            // immediately. The rescan builds new DriverItem objects, so the saved result is shown
            // through ActionMessage instead. On failure there is no rescan and the message stays
            // on the item.
            if (r.Ok)
            {
                var keep = item.Result;
                IsBusy = false;
                Progress.Stop();
                await ScanAsync();
                ActionMessage = item.Device.Name + ": " + keep;
            }
        }
        catch (Exception ex) { App.Log(ex); item.Result = ex.Message; }
        finally { IsBusy = false; Progress.Stop(); }
    }

    /// <summary>Corrige los drivers con fallo: primero reinicia el dispositivo y, si sigue
    /// dando error, vuelve a instalar su driver desde cero.</summary>
    [RelayCommand]
    private async Task FixAsync(DriverItem? item)
    {
        // Same guards as the rollback: an item is required, nothing may be busy, and elevation is
        // needed.
        if (item is null || IsBusy) return;
        if (!ActionLog.IsElevated)
        {
            item.Result = Tr.T("Para corregir drivers hay que abrir MiviRix como administrador.");
            return;
        }
        IsBusy = true;
        // Marks this row as being fixed so its own state can show separately from the page-wide
        // busy flag.
        item.IsFixing = true;
        _cts = new CancellationTokenSource();
        Progress.Start(Tr.F("Corrigiendo {0}...", item.Device.Name), "1-2 min");
        try
        {
            // The fix runs on the thread pool with a callback that forwards percentage and text to
            // Progress. The success flag is discarded; only the message is kept.
            var (_, message) = await Task.Run(() => DriverCenter.FixAsync(item.Device,
                (p, s) => Progress.Report(p, s), _cts.Token));
            item.Result = Tr.T(message);
        }
        catch (Exception ex) { App.Log(ex); item.Result = ex.Message; }
        finally { item.IsFixing = false; IsBusy = false; Progress.Stop(); }
        // Runs after the finally block has cleared IsBusy, so the rescan really executes, even
        // when the fix threw. The result is captured first because the rescan replaces this item.
        var keep = item.Result;
        await ScanAsync();
        ActionMessage = keep;
    }

    /// <summary>Corrige todos los drivers con problema del equipo: reinicia y, si sigue
    /// el fallo, reinstala cada dispositivo.</summary>
    [RelayCommand]
    private async Task FixAllAsync()
    {
        // Does nothing while busy or when there are no problems.
        if (IsBusy || Problems.Count == 0) return;
        if (!ActionLog.IsElevated)
        {
            ActionMessage = Tr.T("Para corregir drivers hay que abrir MiviRix como administrador.");
            return;
        }
        if (System.Windows.MessageBox.Show(
            Tr.F("Se intentaran corregir {0} dispositivos: reiniciarlos y, si sigue el fallo, reinstalarlos con su driver. La pantalla o la red pueden parpadear unos segundos. ¿Continuar?", Problems.Count),
            Tr.T("Corregir drivers"), System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            return;

        IsBusy = true;
        _cts = new CancellationTokenSource();
        // Copied so the loop works on a fixed list with a stable count.
        var list = Problems.ToList();
        Progress.Start(Tr.T("Corrigiendo drivers..."), "");
        var fixedCount = 0;
        try
        {
            for (var i = 0; i < list.Count; i++)
            {
                // Copies the loop index because a lambda capturing the for variable would see its
                // later values.
                var idx = i;
                // Devices are fixed one after another. Each callback reports the device's step
                // index and total so overall progress advances per device, and the label gains a
                // counter such as "(3/5)" for the third of five.
                var (ok, message) = await Task.Run(() => DriverCenter.FixAsync(list[idx].Device,
                    (p, s) => Progress.ReportStep(idx, list.Count,
                        $"{s} ({idx + 1}/{list.Count})", p / 100), _cts.Token));
                // Each device's own result is written back to its item in the copied list.
                list[i].Result = Tr.T(message);
                if (ok) fixedCount++;
            }
        }
        catch (Exception ex) { App.Log(ex); }
        finally { IsBusy = false; Progress.Stop(); }
        // IsBusy is already false here, so the rescan runs. An exception inside the loop stops it,
        // and fixedCount then covers only the devices handled before the failure.
        await ScanAsync();
        // For example, 3 fixed of 5 gives "Corregidos 3 de 5." followed by the hint about official
        // drivers, because 3 < 5.
        ActionMessage = Tr.F("Corregidos {0} de {1}.", fixedCount, list.Count)
            + (fixedCount < list.Count
                ? " " + Tr.T("Para los demas, instala el driver oficial con los botones de arriba.") : "");
    }

    [RelayCommand]
    private async Task ScanHardwareAsync()
    {
        // Awaits DriverCenter.ScanAllAsync, shows its translated text, then refreshes the lists.
        if (IsBusy) return;
        ActionMessage = Tr.T(await DriverCenter.ScanAllAsync());
        await ScanAsync();
    }

    [RelayCommand]
    private void OpenSupport()
    {
        // The model is copied before the site opens, so it is ready to paste. The URL opens only
        // when it is non-empty, and the tool hint is added only when a support tool is named.
        var m = Machine;
        if (m is null) return;
        CopyModel();
        if (m.SupportUrl.Length > 0) DriverSources.Open(m.SupportUrl);
        ActionMessage = Tr.F("Se ha abierto la web de {0}. El modelo \"{1}\" está copiado: " +
                "pégalo (Ctrl+V) en su buscador y entra en Drivers / Descargas.", m.SupportName, m.Model)
            + (m.SupportTool.Length > 0 ? " " + Tr.F("También tiene su programa oficial: {0}.", m.SupportTool) : "");
    }

    [RelayCommand]
    private void CopyModel()
    {
        var m = Machine;
        if (m is null) return;
        // Clipboard access can throw when another process holds it. That is swallowed, and the
        // confirmation appears only on success.
        try { System.Windows.Clipboard.SetText(m.Model); ActionMessage = Tr.F("Modelo copiado: {0}", m.Model); }
        catch { /* portapapeles ocupado */ }
    }

    /// <summary>
    /// Opens the optional-updates page of Windows Settings through its ms-settings URI.
    /// </summary>
    [RelayCommand]
    private void OpenWindowsUpdate() =>
        DriverSources.Open("ms-settings:windowsupdate-optionalupdates");

    [RelayCommand]
    private void OpenChipset()
    {
        // Opens only when a machine was detected with a non-empty chipset URL.
        var url = Machine?.ChipsetUrl;
        if (url is not null && url.Length > 0) DriverSources.Open(url);
    }

    [RelayCommand]
    private void OpenGpu()
    {
        // Opens every GPU source that DriverSources returns, one after another.
        foreach (var (_, url) in DriverSources.GpuSources())
            DriverSources.Open(url);
    }

    [RelayCommand]
    private void OpenDeviceManager() => ReportSender.RunTool("mmc.exe", "devmgmt.msc");

    [RelayCommand]
    private void OpenOfficial(DriverItem? item)
    {
        // Uses the per-device official URL when the scan supplied one.
        var url = item?.Device.OfficialUrl;
        if (url is not null && url.Length > 0) DriverSources.Open(url);
    }

    // ---- Scripts PowerShell ----
    public ProgressTracker Progress { get; } = new();
    /// <summary>
    /// Computed; it is raised from OnScriptOutputChanged.
    /// </summary>
    public bool HasScriptOutput => ScriptOutput.Length > 0;
    public IReadOnlyList<DriverScriptGroup> ScriptGroups => DriverScripts.Groups;
    /// <summary>
    /// Created once. Only their Code and IsVisible change afterwards, through RefreshScripts.
    /// </summary>
    public IReadOnlyList<DriverScriptItem> ScriptItems { get; } =
        DriverScripts.Scripts.Select(s => new DriverScriptItem(s)).ToList();
    /// <summary>
    /// Starts at the first group; each change regenerates the script text through
    /// OnSelectedGroupChanged.
    /// </summary>
    [ObservableProperty] private DriverScriptGroup _selectedGroup = DriverScripts.Groups[0];
    [ObservableProperty] private string _scriptOutput = "";
    [ObservableProperty] private string _scriptTitle = "";

    // ---- Instalar drivers: Windows Update / OEM / SDIO / carpeta ----
    public ProgressTracker UpdateProgress { get; } = new();
    /// <summary>
    /// A busy flag separate from IsBusy, so installs and repairs block only their own kind.
    /// </summary>
    [ObservableProperty] private bool _isUpdating;
    [ObservableProperty] private string _updateStatus = "";
    /// <summary>
    /// Turns true after the first Windows Update search, whether or not anything was found.
    /// </summary>
    [ObservableProperty] private bool _wuSearched;
    [ObservableProperty] private string _wuStatus = "Pulsa Buscar para ver los drivers que Windows Update tiene para este equipo.";
    public ObservableCollection<WuDriverItem> WuDrivers { get; } = new();
    public ObservableCollection<OemToolItem> OemTools { get; } = new();
    /// <summary>
    /// Restored from the "sdio" setting, defaulting to an SDIO folder under AppData.Folder.
    /// OnSdioFolderChanged writes changes back.
    /// </summary>
    [ObservableProperty] private string _sdioFolder = AppSettings.Get("sdio", System.IO.Path.Combine(AppData.Folder, "SDIO"));
    [ObservableProperty] private string _offlineStatus = "";
    /// <summary>
    /// The latest install-side token source; CancelUpdate cancels it.
    /// </summary>
    private CancellationTokenSource? _updCts;

    public bool HasWuDrivers => WuDrivers.Count > 0;
    /// <summary>
    /// Counts only selected drivers that are not yet installed, which matches what InstallWuAsync
    /// installs.
    /// </summary>
    public int WuSelectedCount => WuDrivers.Count(d => d.IsSelected && !d.IsOk);
    public string WuInstallText => Tr.F("Instalar ({0})", WuSelectedCount);
    public bool HasOemTools => OemTools.Count > 0;
    /// <summary>
    /// A non-empty brand gives a brand-specific title; otherwise a generic one is used.
    /// </summary>
    public string OemTitle => Machine?.Brand is { Length: > 0 } b
        ? Tr.F("Herramienta oficial de {0}", b) : Tr.T("Herramienta oficial del fabricante");
    /// <summary>
    /// Re-queries the folder on every read; NotifySdio re-raises it and the three properties built
    /// on it.
    /// </summary>
    public string? SdioExe => DriverUpdates.FindSdio(SdioFolder);
    public bool HasSdio => SdioExe is not null;
    public bool NoSdio => SdioExe is null;
    public string SdioState => HasSdio
        ? Tr.F("Listo en {0}", SdioFolder)
        : Tr.F("No descargado · versión {0}", DriverUpdates.SdioVersion);

    /// <summary>
    /// Fills in the script text for the initial group, since OnSelectedGroupChanged does not fire
    /// for the field initializer.
    /// </summary>
    public DriversViewModel() => RefreshScripts();

    // ---- Rutinas PowerShell / DISM ----

    private void RefreshScripts()
    {
        // Regenerates every script's code for the chosen group. Audio-only scripts are visible
        // only when the group key is "audio".
        foreach (var s in ScriptItems)
        {
            s.Code = DriverScripts.Text(s.Script, SelectedGroup);
            s.IsVisible = !s.Script.OnlyAudio || SelectedGroup.Key == "audio";
        }
    }

    partial void OnSelectedGroupChanged(DriverScriptGroup value) => RefreshScripts();

    partial void OnScriptOutputChanged(string value) => OnPropertyChanged(nameof(HasScriptOutput));

    [RelayCommand]
    private void SelectGroup(DriverScriptGroup g) { if (g is not null) SelectedGroup = g; }

    [RelayCommand]
    private void ToggleCode(DriverScriptItem? i) { if (i is not null) i.ShowCode = !i.ShowCode; }

    [RelayCommand]
    private void CopyScript(DriverScriptItem? i)
    {
        if (i is null) return;
        // Clipboard failures are swallowed, and the confirmation appears only on success.
        try { System.Windows.Clipboard.SetText(i.Code); ActionMessage = Tr.T("Script copiado: puedes pegarlo en PowerShell (como administrador)."); }
        catch { /* portapapeles ocupado */ }
    }

    [RelayCommand]
    private async Task RunScriptAsync(DriverScriptItem? i)
    {
        // Shares IsBusy with the scans and fixes, so one script at a time runs and never during a
        // scan.
        if (i is null || IsBusy) return;
        var s = i.Script;
        var title = Tr.T(s.Name) + " · " + Tr.T(SelectedGroup.Name);
        // Scripts that need admin show the explanation in the output pane instead of running.
        if (s.NeedsAdmin && !ActionLog.IsElevated)
        {
            ScriptTitle = title;
            ScriptOutput = Tr.T("Este script necesita permisos: cierra MiviRix y abrelo con clic " +
                              "derecho > Ejecutar como administrador.");
            return;
        }
        // Asks for confirmation only when the script defines a warning text.
        if (s.Confirm.Length > 0 && System.Windows.MessageBox.Show(Tr.T(s.Confirm), title,
            System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning)
                != System.Windows.MessageBoxResult.Yes)
            return;

        IsBusy = true;
        ScriptTitle = title;
        ScriptOutput = "";
        _cts = new CancellationTokenSource();
        // Scripts marked Seguro get the shorter time estimate; every other risk level gets the
        // longer one.
        Progress.Start(Tr.F("Ejecutando: {0}", title),
            s.Risk == RepairRisk.Seguro ? "5-20 s" : "20 s - 1 min");
        try
        {
            // Each output line streams into the progress detail, and the full text lands in
            // ScriptOutput at the end.
            var (_, text) = await Task.Run(() => DriverScripts.RunAsync(s, SelectedGroup,
                line => Progress.ReportDetail(line), _cts.Token));
            ScriptOutput = text;
        }
        catch (Exception ex) { App.Log(ex); ScriptOutput = ex.Message; }
        finally { IsBusy = false; Progress.Stop(); }

        // Keys starting with "list" and the three named keys skip the rescan. Every other script
        // is followed by ScanAsync, which runs because the finally block already cleared IsBusy.
        if (!s.Key.StartsWith("list", StringComparison.Ordinal) && s.Key is not ("example" or "errors" or "packages"))
            await ScanAsync();
    }

    // ---- Instalar drivers: Windows Update / OEM / SDIO / carpeta ----

    private void NotifyWu()
    {
        // These three values derive from WuDrivers and its selections, so they are raised
        // together.
        OnPropertyChanged(nameof(HasWuDrivers));
        OnPropertyChanged(nameof(WuSelectedCount));
        OnPropertyChanged(nameof(WuInstallText));
    }

    /// <summary>
    /// Creates a restore point before an install and notes its result. The result is only logged,
    /// and callers continue either way.
    /// </summary>
    private async Task SafetyPointAsync()
    {
        UpdateProgress.Report(null, Tr.T("Creando punto de restauración antes de instalar..."));
        var (_, text) = await Maintenance.RestorePointManager.CreateAsync("Antes de instalar drivers");
        ActionLog.Note("Drivers: punto de restauración · " + text);
    }

    [RelayCommand]
    private async Task SearchWuAsync()
    {
        // Uses IsUpdating, so it cannot overlap another install-side command.
        if (IsUpdating) return;
        IsUpdating = true;
        UpdateProgress.Start(Tr.T("Preguntando a Windows Update por drivers para este equipo..."), "30 s - 2 min");
        WuStatus = Tr.T("Buscando drivers en Windows Update...");
        try
        {
            var found = await Task.Run(DriverUpdates.SearchWindowsUpdate);
            // Results from an earlier search are dropped before the new ones are added.
            WuDrivers.Clear();
            foreach (var d in found)
            {
                var item = new WuDriverItem(d);
                // Each item reports selection changes so the count and the install button text
                // stay current.
                item.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(WuDriverItem.IsSelected)) NotifyWu(); };
                WuDrivers.Add(item);
            }
            WuSearched = true;
            WuStatus = found.Count == 0
                ? Tr.T("Windows Update no tiene drivers nuevos para este equipo: esta al día.")
                : Tr.F("{0} driver(s) nuevos disponibles en Windows Update.", found.Count);
        }
        catch (Exception ex) { App.Log(ex); WuStatus = Tr.F("No se ha podido consultar Windows Update: {0}", ex.Message); }
        finally { IsUpdating = false; UpdateProgress.Stop(); NotifyWu(); }
    }

    /// <summary>
    /// Takes only selected drivers not already installed. It does nothing when none qualify or an
    /// install is running.
    /// </summary>
    [RelayCommand]
    private async Task InstallWuAsync()
    {
        var sel = WuDrivers.Where(d => d.IsSelected && !d.IsOk).ToList();
        if (sel.Count == 0 || IsUpdating) return;
        if (!ActionLog.IsElevated)
        {
            WuStatus = Tr.T("Para instalar drivers hay que abrir MiviRix como administrador.");
            return;
        }
        if (System.Windows.MessageBox.Show(
            Tr.F("Se instalaran {0} driver(s) de Windows Update (firmados por Microsoft). " +
                "Antes se crea un punto de restauración por si algo falla. ¿Continuar?", sel.Count),
            Tr.T("Instalar drivers"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            return;

        IsUpdating = true;
        _updCts = new CancellationTokenSource();
        UpdateProgress.Start(Tr.T("Preparando la instalación de drivers..."), "");
        try
        {
            await SafetyPointAsync();
            // The set of update ids tells the installer which updates to apply.
            var ids = sel.Select(s => s.Driver.UpdateId).ToHashSet();
            // Captured because the progress callback runs on a worker thread and must marshal UI
            // updates.
            var disp = System.Windows.Application.Current.Dispatcher;
            var results = await Task.Run(() => DriverUpdates.InstallWindowsUpdate(ids,
                (i, n, title, phase) => disp.Invoke(() =>
                {
                    // The "descarga" phase is labelled as downloading at 0.1 of the step; any
                    // other phase is labelled as installing at 0.55. For example, i = 0 and n = 3
                    // gives "(1 de 3)".
                    var label = Tr.F(phase == "descarga" ? "Descargando {0} ({1} de {2})" : "Instalando {0} ({1} de {2})",
                        title, i + 1, n);
                    UpdateProgress.ReportStep(i, n, label, phase == "descarga" ? 0.1 : 0.55);
                    WuStatus = label;
                }), _updCts.Token));
            foreach (var r in results)
            {
                // Results are matched back to the selection by UpdateId; unmatched results are
                // skipped.
                var item = sel.FirstOrDefault(s => s.Driver.UpdateId == r.UpdateId);
                if (item is null) continue;
                item.Result = Tr.T(r.Message);
                item.IsOk = r.Ok;
                // Installed drivers are deselected so WuSelectedCount drops and they cannot be
                // installed again.
                if (r.Ok) item.IsSelected = false;
                ActionLog.Note("Drivers Windows Update: " + item.Title + " · " + r.Message);
            }
            var done = results.Count(r => r.Ok);
            // Reports successes against the number selected, adding a restart hint if any result
            // requires a reboot.
            WuStatus = Tr.F("{0} de {1} driver(s) instalados.", done, sel.Count)
                + (results.Any(r => r.RebootRequired) ? " " + Tr.T("Reinicia el equipo para terminar.") : "");
            // Drivers changed, so the next trigger while active rescans devices.
            _scanned = false;
        }
        catch (Exception ex) { App.Log(ex); WuStatus = ex.Message; }
        finally { IsUpdating = false; UpdateProgress.Stop(); NotifyWu(); }
    }

    /// <summary>
    /// Called from OnMachineChanged. It rebuilds the manufacturer tool list for the detected brand
    /// and CPU.
    /// </summary>
    private void RefreshOemTools()
    {
        OemTools.Clear();
        // True if either the CPU name or the vendor contains the text case-insensitively; missing
        // specs give false.
        var intel = _specs?.Cpu.Name.Contains("Intel", StringComparison.OrdinalIgnoreCase) == true
            || _specs?.Cpu.Vendor.Contains("Intel", StringComparison.OrdinalIgnoreCase) == true;
        // With no machine detected, an empty brand is passed.
        foreach (var t in DriverUpdates.ToolsFor(Machine?.Brand ?? "", intel))
        {
            var item = new OemToolItem(t);
            OemTools.Add(item);
            // Icono del programa desde Winget: para que las herramientas se vean cada una con
            // el icono de su app, igual que las suites del pack de apps de Mantenimiento.
            var domain = Maintenance.WingetManager.Pack.FirstOrDefault(p => p.Id == t.WingetId)?.Domain ?? "";
            // Each icon loads in the background and is assigned on the UI thread, so the list
            // shows first and icons arrive later.
            _ = Task.Run(async () =>
            {
                var icon = await AppIcons.GetAsync(domain);
                if (icon is not null)
                    System.Windows.Application.Current.Dispatcher.Invoke(() => item.Icon = icon);
            });
        }
        // Both depend on the rebuilt list or on Machine, so they are raised after the loop.
        OnPropertyChanged(nameof(HasOemTools));
        OnPropertyChanged(nameof(OemTitle));
    }

    [RelayCommand]
    private async Task InstallOemToolAsync(OemToolItem? item)
    {
        if (item is null || IsUpdating) return;
        // The tool is installed through the winget pack entry with the same id.
        var app = Maintenance.WingetManager.Pack.FirstOrDefault(p => p.Id == item.Tool.WingetId);
        // Without a pack entry or winget, it falls back to opening the entry's domain when one
        // exists. Otherwise nothing happens.
        if (app is null || !Maintenance.WingetManager.IsAvailable)
        {
            if (app?.Domain is { Length: > 0 } d) DriverSources.Open("https://" + d);
            return;
        }
        IsUpdating = true;
        UpdateProgress.Start(Tr.F("Instalando {0}...", item.Name), "");
        try
        {
            // Each winget line goes to the progress detail, and recognised phases move the
            // single-step bar. CancellationToken.None means CancelUpdate does not stop this
            // install.
            var result = await Task.Run(() => Maintenance.WingetManager.InstallAsync(app,
                line =>
                {
                    UpdateProgress.ReportDetail(line);
                    if (Maintenance.WingetManager.PhaseOf(line) is { } p)
                        UpdateProgress.ReportStep(0, 1, Tr.F("Instalando {0}...", item.Name), p);
                }, CancellationToken.None));
            item.Result = Tr.T(Maintenance.WingetManager.Describe(result));
            // Refreshes the installed path from the tool, so the open and silent-run commands can
            // use it.
            item.Path = item.Tool.Installed;
            ActionLog.Note("Drivers: instalar " + item.Name + " · " + Maintenance.WingetManager.Describe(result));
        }
        catch (Exception ex) { App.Log(ex); item.Result = ex.Message; }
        finally { IsUpdating = false; UpdateProgress.Stop(); }
    }

    /// <summary>Abre la herramienta oficial para que busque e instale los drivers.</summary>
    [RelayCommand]
    private void OpenOemTool(OemToolItem? item)
    {
        if (item is null) return;
        // For this brand a detection web page opens instead of a local program.
        if (item.Tool.Brand == "Intel")
        {
            DriverSources.Open("https://www.intel.com/content/www/us/en/support/detect.html");
            return;
        }
        // Dell: abre la ventana de Dell Command Update que está junto a su CLI.
        if (item.Tool.Brand == "Dell" && item.Path is { } dellPath)
        {
            // Looks for the desktop program beside the CLI path and falls back to the path itself
            // if it is absent.
            var ui = Path.Combine(Path.GetDirectoryName(dellPath)!, "DellCommandUpdate.exe");
            if (File.Exists(ui)) { ReportSender.OpenUrl(ui); return; }
        }
        // With no known path, nothing opens.
        if (item.Path is { } p) ReportSender.OpenUrl(p);
    }

    /// <summary>Lanza desde la propia app la busqueda silenciosa de la herramienta (Dell CLI).</summary>
    [RelayCommand]
    private async Task RunOemSilentAsync(OemToolItem? item)
    {
        // Requires an installed path, a tool flagged SilentCli, and no install already running.
        if (item?.Path is not { } cli || !item.SilentCli || IsUpdating) return;
        if (!ActionLog.IsElevated)
        {
            item.Result = Tr.T("Hay que abrir MiviRix como administrador.");
            return;
        }
        if (System.Windows.MessageBox.Show(
            Tr.F("{0} buscara e instalará en segundo plano los drivers oficiales de este equipo (sin BIOS). " +
                "Antes se crea un punto de restauración. ¿Continuar?", item.Name),
            Tr.T("Actualizar drivers"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            return;
        IsUpdating = true;
        _updCts = new CancellationTokenSource();
        UpdateProgress.Start(Tr.F("{0}: buscando drivers...", item.Name), "5-20 min");
        try
        {
            await SafetyPointAsync();
            UpdateProgress.Report(null, Tr.F("{0}: buscando e instalando drivers...", item.Name));
            // The runner is awaited directly. Its output lines are marshalled to the UI thread
            // because they may arrive from another thread.
            var (_, _, text) = await DriverUpdates.RunDellAsync(cli,
                line => System.Windows.Application.Current.Dispatcher.Invoke(() => UpdateProgress.ReportDetail(line)),
                _updCts.Token);
            item.Result = Tr.T(text);
            UpdateStatus = Tr.T(text);
            ActionLog.Note("Drivers: " + item.Name + " en silencio · " + text);
            _scanned = false; // el equipo ha cambiado: vuelve a revisar drivers
        }
        catch (OperationCanceledException) { item.Result = Tr.T("Cancelado."); }
        catch (Exception ex) { App.Log(ex); item.Result = ex.Message; }
        finally { IsUpdating = false; UpdateProgress.Stop(); }
    }

    [RelayCommand]
    private void CancelUpdate() => _updCts?.Cancel();

    private void NotifySdio()
    {
        OnPropertyChanged(nameof(SdioExe));
        OnPropertyChanged(nameof(HasSdio));
        OnPropertyChanged(nameof(NoSdio));
        OnPropertyChanged(nameof(SdioState));
    }

    /// <summary>
    /// Persists the new folder and re-raises every derived property, since the executable lookup
    /// depends on it.
    /// </summary>
    partial void OnSdioFolderChanged(string value)
    {
        AppSettings.Set("sdio", value);
        NotifySdio();
    }

    private static string? PickFolder(string title)
    {
        // Returns null when the dialog is cancelled, and callers stop there.
        var dlg = new Microsoft.Win32.OpenFolderDialog { Title = Tr.T(title) };
        return dlg.ShowDialog() == true ? dlg.FolderName : null;
    }

    [RelayCommand]
    private void ChooseSdioFolder()
    {
        var folder = PickFolder("Carpeta para SDIO (un USB o un disco del taller)");
        // Appends an SDIO subfolder; for example, choosing E:\ gives E:\SDIO.
        if (folder is not null) SdioFolder = Path.Combine(folder, "SDIO");
    }

    [RelayCommand]
    private async Task DownloadSdioAsync()
    {
        if (IsUpdating) return;
        IsUpdating = true;
        _updCts = new CancellationTokenSource();
        UpdateProgress.Start(Tr.T("Descargando Snappy Driver Installer Origin de su web oficial..."), "");
        try
        {
            // Progress arrives as a fraction and is shown as a truncated percentage; for example,
            // 0.427 gives 42%.
            await DriverUpdates.DownloadSdioAsync(SdioFolder,
                new Progress<double>(p => UpdateProgress.Report(p * 100, Tr.F("Descargando SDIO... {0}%", (int)(p * 100)))),
                _updCts.Token);
            OfflineStatus = Tr.T("SDIO descargado. Al abrirlo, la primera vez descarga los paquetes de drivers que elijas " +
                                 "(pueden ser muchos GB): después funciona sin internet.");
            ActionLog.Note($"Drivers: SDIO {DriverUpdates.SdioVersion} descargado en " + SdioFolder);
        }
        catch (OperationCanceledException) { OfflineStatus = Tr.T("Descarga cancelada."); }
        catch (Exception ex) { App.Log(ex); OfflineStatus = Tr.F("No se ha podido descargar SDIO: {0}", ex.Message); }
        finally { IsUpdating = false; UpdateProgress.Stop(); NotifySdio(); }
    }

    [RelayCommand]
    private void OpenSdio()
    {
        var exe = SdioExe;
        if (exe is null) return;
        try
        {
            // Shell execution with the executable's own folder as the working directory.
            Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true,
                                                      WorkingDirectory = Path.GetDirectoryName(exe)! });
            OfflineStatus = Tr.T("SDIO abierto: marca los drivers que quieras y pulsa Instalar. " +
                                 "Crea su propio punto de restauración antes de instalar.");
            ActionLog.Note("Drivers: SDIO abierto");
        }
        catch (Exception ex) { App.Log(ex); OfflineStatus = ex.Message; }
    }

    [RelayCommand]
    private void OpenSdioWeb() => DriverSources.Open("https://www.glenn.delahoy.com/snappy-driver-installer-origin/");

    [RelayCommand]
    private async Task InstallFromFolderAsync()
    {
        if (IsUpdating) return;
        if (!ActionLog.IsElevated)
        {
            OfflineStatus = Tr.T("Hay que abrir MiviRix como administrador.");
            return;
        }
        var folder = PickFolder("Carpeta o USB con drivers (.inf)");
        if (folder is null) return;
        // Searches recursively for at least one .inf file, skipping folders it cannot read, before
        // any restore point is made.
        if (!Directory.EnumerateFiles(folder, "*.inf",
                new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }).Any())
        {
            OfflineStatus = Tr.T("Esa carpeta no tiene drivers (.inf). Si son instaladores .exe, ejecutalos directamente.");
            return;
        }
        IsUpdating = true;
        _updCts = new CancellationTokenSource();
        UpdateProgress.Start(Tr.T("Instalando drivers desde la carpeta..."), "");
        try
        {
            await SafetyPointAsync();
            UpdateProgress.Report(null, Tr.T("Windows esta revisando los drivers de la carpeta..."));
            // pnputil adds every .inf under the folder, including subfolders, and installs the
            // matching ones. It has a 30-minute timeout and streams its output live to the
            // progress detail.
            var r = await CommandRunner.RunAsync(new CommandSpec("pnputil",
                ["/add-driver", Path.Combine(folder, "*.inf"), "/subdirs", "/install"],
                TimeSpan.FromMinutes(30)) { Live = true },
                line => System.Windows.Application.Current.Dispatcher.Invoke(() => UpdateProgress.ReportDetail(line)),
                _updCts.Token);
            // Keeps the last three non-empty trimmed output lines to show under the status.
            var tail = string.Join('\n', r.Output.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).TakeLast(3));
            // Exit codes 0 and 3010 count as success, and 3010 also adds the restart hint; any
            // other code reads as finished with warnings.
            OfflineStatus = (r.ExitCode is 0 or 3010
                    ? Tr.T("Drivers de la carpeta anadidos. Windows instala solo los que sirven para este equipo.")
                    : Tr.T("pnputil ha terminado con avisos."))
                + (r.ExitCode == 3010 ? " " + Tr.T("Reinicia el equipo para terminar.") : "")
                + "\n" + tail;
            ActionLog.Note($"Drivers: pnputil desde {folder} · código {r.ExitCode}");
            _scanned = false;
        }
        catch (Exception ex) { App.Log(ex); OfflineStatus = ex.Message; }
        finally { IsUpdating = false; UpdateProgress.Stop(); }
    }

    [RelayCommand]
    private async Task ExportDriversAsync()
    {
        if (IsUpdating) return;
        if (!ActionLog.IsElevated)
        {
            OfflineStatus = Tr.T("Hay que abrir MiviRix como administrador.");
            return;
        }
        var dest = PickFolder("Donde guardar la copia de los drivers");
        if (dest is null) return;
        // The folder name combines the machine name and today's date in yyyy-MM-dd. It is created
        // before the export starts.
        var folder = Path.Combine(dest, $"Drivers {Environment.MachineName} {DateTime.Now:yyyy-MM-dd}");
        Directory.CreateDirectory(folder);
        IsUpdating = true;
        UpdateProgress.Start(Tr.T("Copiando los drivers de este equipo..."), "1-5 min");
        try
        {
            // Exports all third-party drivers with a 20-minute timeout. No token is passed, so
            // CancelUpdate does not stop it.
            var r = await CommandRunner.RunAsync(new CommandSpec("pnputil",
                ["/export-driver", "*", folder], TimeSpan.FromMinutes(20)) { Live = true },
                line => System.Windows.Application.Current.Dispatcher.Invoke(() => UpdateProgress.ReportDetail(line)));
            // Only exit code 0 counts as success here.
            OfflineStatus = r.ExitCode == 0
                ? Tr.F("Copia de drivers guardada en {0}. Para reinstalarlos: Instalar drivers desde carpeta o USB.", folder)
                : Tr.T("pnputil ha terminado con avisos.");
            ActionLog.Note($"Drivers: copia en {folder} · código {r.ExitCode}");
        }
        catch (Exception ex) { App.Log(ex); OfflineStatus = ex.Message; }
        finally { IsUpdating = false; UpdateProgress.Stop(); }
    }
}
