using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.App.Controls;
using MiviRix.Core.Hardware;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Tools;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Herramientas de técnico: todo localmente, sin subir nada ni generar servicio.
/// 1) Mapa de disco: qué ocupa el espacio, pulsable carpeta a carpeta.
/// 2) Contraseñas Wi-Fi: las redes que este equipo ya tenía guardadas.
/// </summary>
public sealed partial class ToolboxViewModel : PageViewModel, IDisposable
{
    private readonly Func<WindowsLicense> _license;
    private SystemSpecs? _specs;
    private BatteryTelemetry? _battery;

    // Cada herramienta es su propia pestaña; se va a la que interesa.
    [ObservableProperty] private bool _tabDisk = true;
    [ObservableProperty] private bool _tabWifi;
    [ObservableProperty] private bool _tabOutages;
    [ObservableProperty] private bool _tabSheet;
    [ObservableProperty] private bool _tabUsb;
    [ObservableProperty] private bool _tabCharger;

    partial void OnTabSheetChanged(bool value)
    {
        if (value) BuildSheet();
    }

    partial void OnTabUsbChanged(bool value)
    {
        if (value) RefreshUsb();
    }

    partial void OnTabChargerChanged(bool value)
    {
        if (value) UpdateCharger();
    }

    // --- Disco ---
    public ToolboxViewModel(Func<WindowsLicense> license)
    {
        _license = license;
        _monitor.Updated += () => System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(RefreshMonitor));
    }

    public override void OnSpecs(SystemSpecs specs)
    {
        _specs = specs;
        IsLaptop = specs.IsLaptop;
        if (TabSheet) BuildSheet();
    }

    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        _battery = snapshot.Battery;
        HasBattery = snapshot.Battery is not null;
        if (ChargerTesting) ChargerSample(snapshot.Battery);
        if (IsActive && TabCharger) UpdateCharger();
    }

    public override string Title => "Herramientas";
    public override string Glyph => "\uE90F";
    public override string Group => "MI EQUIPO";

    /// <summary>Unidades fijas con letra, que tienen sentido analizar.</summary>
    public IReadOnlyList<string> Drives { get; } = DriveInfo.GetDrives()
        .Where(d => { try { return d.IsReady && d.DriveType is DriveType.Fixed or DriveType.Removable; } catch { return false; } })
        .Select(d => d.RootDirectory.FullName)
        .ToList();

    [ObservableProperty]
    private string _selectedDrive = Path.GetPathRoot(Environment.SystemDirectory)!;

    [ObservableProperty] private bool _isScanning;
    [ObservableProperty] private string _diskStatus = "";
    [ObservableProperty] private bool _hasResult;
    [ObservableProperty] private IReadOnlyList<TreemapItem> _mapItems = [];
    [ObservableProperty] private string _currentFolder = "";
    [ObservableProperty] private string _currentFolderSize = "";
    [ObservableProperty] private bool _canGoUp;

    public ObservableCollection<BigFileRow> BigFiles { get; } = [];

    private FolderNode? _current;
    private CancellationTokenSource? _scanCts;

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task ScanDiskAsync()
    {
        if (IsScanning) { _scanCts?.Cancel(); return; }
        if (string.IsNullOrEmpty(SelectedDrive)) return;
        await ScanPathAsync(SelectedDrive);
    }

    /// <summary>Analiza una ruta y enseña el resultado.</summary>
    public async Task ScanPathAsync(string root)
    {
        IsScanning = true;
        _scanCts = new CancellationTokenSource();
        DiskStatus = Tr.T("Analizando... En un disco grande puede tardar un par de minutos.");
        var progress = new Progress<(long files, string folder)>(p =>
            DiskStatus = Tr.F("Analizando: {0} archivos · {1}", p.files.ToString("N0", Tr.Culture), p.folder));
        try
        {
            var result = await Task.Run(() => DiskUsage.Scan(root, progress, _scanCts.Token));
            BigFiles.Clear();
            foreach (var f in result.BigFiles.Take(15))
                BigFiles.Add(new BigFileRow(Path.GetFileName(f.Path), Path.GetDirectoryName(f.Path) ?? "",
                    DiskUsage.Size(f.Size), f.Path));
            HasResult = true;
            Show(result.Root);
            DiskStatus = Tr.F("{0} archivos analizados en {1} s.",
                              result.TotalFiles.ToString("N0", Tr.Culture), (int)result.Elapsed.TotalSeconds)
                       + (result.Skipped > 0 ? " " + Tr.F("{0} carpetas de Windows no se pueden leer (protegidas).", result.Skipped) : "");
        }
        catch (OperationCanceledException) { DiskStatus = Tr.T("Análisis cancelado."); }
        catch (Exception ex) { App.Log(ex); DiskStatus = ex.Message; }
        finally { IsScanning = false; }
    }

    private void Show(FolderNode node)
    {
        _current = node;
        CurrentFolder = node.Path;
        CurrentFolderSize = DiskUsage.Size(node.Size);
        CanGoUp = node.Parent is not null;

        // Lo que no cabe en el mapa se agrupa, para no esconder que el total no cuadra con lo visible.
        var tiles = node.Children.Take(40)
            .Select(c => new TreemapItem(c.Name, c.Size, DiskUsage.Size(c.Size), c)).ToList();
        if (node.FilesSize > 0)
            tiles.Add(new TreemapItem(Tr.T("(archivos sueltos)"), node.FilesSize, DiskUsage.Size(node.FilesSize), null));
        var rest = node.Children.Skip(40).Sum(c => c.Size);
        if (rest > 0)
            tiles.Add(new TreemapItem(Tr.T("(otras carpetas)"), rest, DiskUsage.Size(rest), null));

        MapItems = tiles.OrderByDescending(i => i.Size).ToList();
    }

    [RelayCommand]
    private void OpenTile(TreemapItem? item)
    {
        // Si la carpeta tiene subcarpetas, se entra en ella; si no, se abre en el Explorador para ver los archivos.
        if (item?.Tag is FolderNode f && f.Children.Count > 0) { Show(f); return; }
        if (item?.Tag is FolderNode leaf) ReportSender.OpenUrl(leaf.Path);
    }

    [RelayCommand]
    private void GoUp()
    {
        if (_current?.Parent is { } up) Show(up);
    }

    [RelayCommand]
    private void OpenCurrentFolder()
    {
        if (CurrentFolder.Length > 0) ReportSender.OpenUrl(CurrentFolder);
    }

    [RelayCommand]
    private void ShowFile(BigFileRow? f)
    {
        if (f is not null) ReportSender.ShowInFolder(f.Path);
    }

    [RelayCommand]
    private void OpenStorageSense() => ReportSender.OpenUrl("ms-settings:storagesense");

    // --- Wi-Fi ---

    [ObservableProperty] private bool _wifiBusy;
    [ObservableProperty] private string _wifiStatus = "";
    public ObservableCollection<WifiRow> WifiProfiles { get; } = [];

    /// <summary>
    /// Enseña las redes guardadas y sus contraseñas.
    /// </summary>
    [RelayCommand]
    private async Task LoadWifiAsync()
    {
        WifiBusy = true;
        WifiStatus = Tr.T("Leyendo las redes guardadas...");
        try
        {
            var (_, profiles, error) = await WifiPasswords.ReadAsync();
            WifiProfiles.Clear();
            foreach (var p in profiles) WifiProfiles.Add(new WifiRow(p));
            WifiStatus = error.Length > 0 ? Tr.T(error) : Tr.F("{0} redes guardadas en este equipo.", profiles.Count);
        }
        catch (Exception ex)
        {
            App.Log(ex);
            WifiStatus = ex.Message;
        }
        finally
        {
            WifiBusy = false;
        }
    }

    [RelayCommand]
    private void ToggleWifi(WifiRow? r) { if (r is not null) r.IsVisible = !r.IsVisible; }

    [RelayCommand]
    private void CopyWifi(WifiRow? r)
    {
        if (r is null || !r.HasPassword) return;
        try { System.Windows.Clipboard.SetText(r.Password); WifiStatus = Tr.F("Contraseña de «{0}» copiada.", r.Name); }
        catch { /* portapapeles ocupado */ }
    }

    // --- Cortes de Internet ---

    private readonly ConnectionMonitor _monitor = new();
    [ObservableProperty] private bool _monitorRunning;
    [ObservableProperty] private string _monitorStatus = "";
    [ObservableProperty] private string _monitorSummary = "";
    [ObservableProperty] private IReadOnlyList<double> _latencyHistory = [];
    [ObservableProperty] private double _latencyMax = 100;
    [ObservableProperty] private int _latencyCapacity = 30;
    public ObservableCollection<OutageRow> Outages { get; } = [];

    public bool HasMonitorData => MonitorSummary.Length > 0;
    public bool HasOutages => Outages.Count > 0;

    partial void OnMonitorSummaryChanged(string value) => OnPropertyChanged(nameof(HasMonitorData));

    [RelayCommand]
    private void ToggleMonitor()
    {
        if (_monitor.IsRunning) _monitor.Stop(); else _monitor.Start();
        MonitorRunning = _monitor.IsRunning;
        RefreshMonitor();
    }

    private void RefreshMonitor()
    {
        MonitorRunning = _monitor.IsRunning;
        var now = DateTime.Now;
        var samples = _monitor.Samples;
        LatencyHistory = samples.TakeLast(180).Select(s => s.LatencyMs ?? 0).ToList();
        LatencyMax = Math.Max(50, LatencyHistory.DefaultIfEmpty().Max() * 1.2);
        LatencyCapacity = Math.Clamp(LatencyHistory.Count, 30, 180);

        var outages = _monitor.Outages;
        Outages.Clear();
        foreach (var o in outages.AsEnumerable().Reverse())
            Outages.Add(new OutageRow(
                o.Start.ToString("dd/MM HH:mm:ss", Tr.Culture),
                ConnectionMonitor.FormatDuration(o.Duration(now)),
                Tr.T(o.RouterAlsoDown ? "Red de casa (el router tampoco respondía)"
                                      : "Operadora (el router sí respondía)"),
                o.End is null));
        OnPropertyChanged(nameof(HasOutages));

        if (_monitor.StartedAt is not { } since) { MonitorSummary = ""; return; }
        var good = samples.Where(s => s.LatencyMs is not null).Select(s => s.LatencyMs!.Value).ToList();
        MonitorSummary = Tr.F("Vigilando desde las {0} · {1} comprobaciones · {2} cortes",
            since.ToString("HH:mm", Tr.Culture), _monitor.Checks, outages.Count)
            + (good.Count > 0 ? " · " + Tr.F("latencia media {0} ms", Math.Round(good.Average())) : "");

        if (_monitor.IsRunning)
            MonitorStatus = samples.LastOrDefault() is not { LatencyMs: null }
                                ? Tr.T("Conexión correcta")
                                : Tr.T("Sin conexión ahora mismo");
        else
            MonitorStatus = Tr.T("Parado. Pulsa Guardar registro para tener la prueba.");
    }

    [RelayCommand]
    private void SaveMonitor()
    {
        try
        {
            var path = ReportSender.SaveText($"Cortes de Internet {DateTime.Now:yyyy-MM-dd HHmm}.txt", _monitor.BuildReport());
            MonitorStatus = Tr.F("Registro guardado: {0}", path);
            ReportSender.ShowInFolder(path);
        }
        catch (Exception ex) { App.Log(ex); MonitorStatus = ex.Message; }
    }

    // --- Ficha para garantía ---

    [ObservableProperty] private bool _isLaptop;
    [ObservableProperty] private bool _hasBattery;
    [ObservableProperty] private string _sheetStatus = "";
    public ObservableCollection<SheetRow> SheetRows { get; } = [];

    private void BuildSheet()
    {
        if (_specs is null) { SheetStatus = Tr.T("Leyendo los datos del equipo..."); return; }
        SheetRows.Clear();
        foreach (var (label, value) in WarrantySheet.Build(_specs, _license(), _battery))
            SheetRows.Add(new SheetRow(label, value));
        SheetStatus = "";
    }

    private string SheetText() => WarrantySheet.ToText(SheetRows.Select(r => (r.Label, r.Value)).ToList());

    [RelayCommand]
    private void CopySheet()
    {
        BuildSheet();
        try { System.Windows.Clipboard.SetText(SheetText()); SheetStatus = Tr.T("Ficha copiada: pégala en el correo o el chat del fabricante."); }
        catch { /* portapapeles ocupado */ }
    }

    [RelayCommand]
    private void SaveSheet()
    {
        BuildSheet();
        try
        {
            var path = ReportSender.SaveText($"Ficha garantía {Environment.MachineName} {DateTime.Now:yyyy-MM-dd}.txt", SheetText());
            SheetStatus = Tr.F("Ficha guardada: {0}", path);
            ReportSender.ShowInFolder(path);
        }
        catch (Exception ex) { App.Log(ex); SheetStatus = ex.Message; }
    }

    // --- USB ---

    public bool HasUsbResult => UsbResult.Length > 0;

    public ObservableCollection<UsbDriveInfo> UsbDrives { get; } = [];
    [ObservableProperty] private UsbDriveInfo? _selectedUsb;
    [ObservableProperty] private bool _usbBusy;
    [ObservableProperty] private double _usbProgress;
    [ObservableProperty] private string _usbStatus = "";
    [ObservableProperty] private string _usbResult = "";
    [ObservableProperty] private CheckSeverity _usbSeverity = CheckSeverity.Info;
    public bool HasUsb => UsbDrives.Count > 0;
    private CancellationTokenSource? _usbCts;

    partial void OnUsbResultChanged(string value) => OnPropertyChanged(nameof(HasUsbResult));

    [RelayCommand]
    private void RefreshUsb()
    {
        if (UsbBusy) return;

        var found = UsbTester.List();
        UsbDrives.Clear();
        foreach (var d in found) UsbDrives.Add(d);
        SelectedUsb = UsbDrives.FirstOrDefault();
        OnPropertyChanged(nameof(HasUsb));

        UsbStatus = HasUsb ? "" : Tr.T("Conecta un pendrive o disco USB y pulsa Actualizar.");
    }

    [RelayCommand]
    private async Task UsbSpeedAsync()
    {
        if (SelectedUsb is not { } drive || UsbBusy) return;
        UsbBusy = true;
        _usbCts = new CancellationTokenSource();
        UsbResult = "";
        UsbStatus = Tr.T("Midiendo la velocidad (escribe un archivo de prueba y lo borra)...");
        try
        {
            var r = await UsbTester.SpeedAsync(drive.Root, new Progress<double>(p => UsbProgress = p * 100), _usbCts.Token);
            // Un USB 2 o un pendrive lento siguen siendo un USB válido.
            UsbSeverity = r.WriteMBs < 5 ? CheckSeverity.Warning : CheckSeverity.Ok;
            UsbResult = Tr.F("Escritura: {0} MB/s · Lectura: {1} MB/s",
                              r.WriteMBs.ToString("0.#", Tr.Culture), r.ReadMBs.ToString("0.#", Tr.Culture));
            UsbStatus = r.ReadMBs > 60 ? Tr.T("Velocidad de USB 3. Si lo conectas a un puerto azul (USB 3) irá a esta velocidad.")
                                       : Tr.T("Velocidad de USB 2 o pendrive lento. Si el equipo tiene puertos azules (USB 3), prueba en uno de ellos.");
        }
        catch (OperationCanceledException) { UsbStatus = Tr.T("Prueba cancelada. Los archivos de prueba se han borrado."); }
        catch (Exception ex) { App.Log(ex); UsbStatus = Tr.T(ex.Message); }
        finally { UsbBusy = false; UsbProgress = 0; }
    }

    [RelayCommand]
    private async Task UsbCapacityAsync()
    {
        if (SelectedUsb is not { } drive || UsbBusy) return;
        // Avisar: llena el espacio libre y tarda.
        if (System.Windows.MessageBox.Show(
                Tr.F("Se llenará el espacio libre de {0} ({1}) con datos de prueba y se comprobará que se leen bien. Los archivos que ya hay en la unidad NO se tocan, y los de prueba se borran al terminar.", drive.Root, DiskUsage.Size(drive.FreeBytes))
                + "\n\n" + Tr.T("Puede tardar bastante (en un pendrive lento, más de una hora). ¿Empezar?"),
                Tr.T("Comprobar la capacidad real"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
            != System.Windows.MessageBoxResult.Yes) return;
        UsbBusy = true;
        _usbCts = new CancellationTokenSource();
        UsbResult = "";
        try
        {
            var r = await UsbTester.CapacityAsync(drive.Root,
                new Progress<(double, string)>(p => { UsbProgress = p.Item1 * 100; UsbStatus = Tr.F("{0}... {1} %", Tr.T(p.Item2), (int)(p.Item1 * 100)); }),
                _usbCts.Token);
            UsbSeverity = r.Genuine ? CheckSeverity.Ok : CheckSeverity.Critical;
            UsbResult = Tr.T(r.Genuine ? "Unidad auténtica" : "Capacidad falsa");
            UsbStatus = Tr.T(r.Message);
        }
        catch (OperationCanceledException) { UsbStatus = Tr.T("Prueba cancelada. Los archivos de prueba se han borrado."); }
        catch (Exception ex) { App.Log(ex); UsbStatus = Tr.T(ex.Message); }
        finally { UsbBusy = false; UsbProgress = 0; RefreshUsb(); }
    }

    [RelayCommand]
    private void CancelUsb() => _usbCts?.Cancel();

    public void Dispose()
    {
        _monitor.Dispose();
        _scanCts?.Cancel();
        _usbCts?.Cancel();
    }

    // --- Cargador y batería ---

    [ObservableProperty] private string _chargerState = "";
    [ObservableProperty] private string _chargerDetail = "";
    [ObservableProperty] private string _chargerVerdict = "";
    [ObservableProperty] private CheckSeverity _chargerSeverity = CheckSeverity.Info;
    [ObservableProperty] private bool _chargerTesting;
    [ObservableProperty] private double _chargerProgress;
    public bool HasChargerVerdict => ChargerVerdict.Length > 0;

    partial void OnChargerVerdictChanged(string value) => OnPropertyChanged(nameof(HasChargerVerdict));

    private void UpdateCharger()
    {
        if (_battery is not { } b) { ChargerState = Tr.T("Este equipo no tiene batería."); ChargerDetail = ""; return; }

        ChargerState = b.PowerOnline == true
            ? (b.Charging == true ? Tr.T("Enchufado y cargando") : Tr.T("Enchufado"))
            : Tr.T("Funcionando con batería");

        var d = new List<string>();
        if (b.ChargePercent is { } pct) d.Add(Tr.F("Carga {0} %", (int)pct));
        if (b.ChargeRateW is { } w) d.Add(w >= 0 ? Tr.F("entrando {0} W", w.ToString("0.#", Tr.Culture)) : Tr.F("gastando {0} W", (-w).ToString("0.#", Tr.Culture)));
        if (b.WearPercent is { } wear) d.Add(Tr.F("desgaste {0} %", wear.ToString("0", Tr.Culture)));
        ChargerDetail = string.Join(" · ", d);
    }

    [RelayCommand]
    private void TestCharger()
    {
        if (ChargerTesting) return;
        _chargerSamples.Clear();
        _chargerStart = DateTime.UtcNow;
        ChargerVerdict = Tr.T("Midiendo durante 30 segundos... No desenchufes el cargador.");
        ChargerSeverity = CheckSeverity.Info;
        ChargerTesting = true;
    }

    private DateTime _chargerStart;
    private readonly List<BatteryTelemetry> _chargerSamples = [];

    private void ChargerSample(BatteryTelemetry? b)
    {
        if (b is not null) _chargerSamples.Add(b);
        var elapsed = DateTime.UtcNow - _chargerStart;
        ChargerProgress = Math.Min(100, elapsed.TotalSeconds / 30 * 100);
        if (elapsed < TimeSpan.FromSeconds(30)) return;

        ChargerTesting = false;
        ChargerProgress = 0;
        var (severity, verdict) = ChargerCheck.Evaluate(_chargerSamples);
        ChargerSeverity = severity;
        ChargerVerdict = Tr.T(verdict);
    }
}
