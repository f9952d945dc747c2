/*
 * Backs the network page by reading network status, running a speed test, scanning the local
 * network and launching a few system tools. A refresh starts when specs arrive and on each
 * snapshot, at most every 5 seconds while the page is active or every 2 minutes otherwise, and
 * never during a speed test. RefreshAsync collects status on a worker thread and keeps the last
 * measured pings and speed result. Apply splits the sections into two columns, derives the Wi-Fi
 * bar and summary, and raises Updated. The speed test streams samples into text, chart series and
 * a 0–100 progress, then re-applies Latest with its result.
 */
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Red y Wi-Fi: estado de la red, test de velocidad (ping, bajada y subida),
/// calidad de la señal Wi-Fi, dispositivos de la red local y
/// herramientas de red (abrir ajustes, vaciar caché DNS).
/// </summary>
public sealed partial class NetworkViewModel : PageViewModel
{
    public override string Title => "Red y Wi-Fi";
    public override string Glyph => "\uE701";

    public ObservableCollection<InfoSectionViewModel> LeftSections { get; } = new();
    public ObservableCollection<InfoSectionViewModel> RightSections { get; } = new();

    [ObservableProperty] private string _summary = "Leyendo la red...";

    [ObservableProperty] private double _wifiSignal;
    [ObservableProperty] private string _wifiSignalText = "";
    [ObservableProperty] private bool   _hasWifiSignal;

    [ObservableProperty] private string _toolStatus = "";

    /// <summary>
    /// Starts at MinValue so the first snapshot always passes the interval check.
    /// </summary>
    private DateTime _lastRead = DateTime.MinValue;
    /// <summary>
    /// Pings from the last read that measured them, reused by reads that skip pings.
    /// </summary>
    private IReadOnlyList<PingResult> _lastPings = Array.Empty<PingResult>();
    public NetworkStatus? Latest { get; private set; }
    public event Action<NetworkStatus>? Updated;

    // ---------- Test de velocidad ----------
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SpeedTestCommand))]
    private bool _isSpeedTesting;
    [ObservableProperty] private bool _hasSpeedResult;
    [ObservableProperty] private double _speedProgress;
    [ObservableProperty] private string _speedStatus = "Mide la latencia (ping), la velocidad de bajada y la de subida de tu conexión.";
    [ObservableProperty] private string _pingText = "—";
    [ObservableProperty] private string _downText = "—";
    [ObservableProperty] private string _upText = "—";
    [ObservableProperty] private string _jitterText = "";
    [ObservableProperty] private IReadOnlyList<double> _pingSeries = Array.Empty<double>();
    [ObservableProperty] private IReadOnlyList<double> _downSeries = Array.Empty<double>();
    [ObservableProperty] private IReadOnlyList<double> _upSeries = Array.Empty<double>();
    /// <summary>
    /// Initial chart ceilings; each new sample recomputes them.
    /// </summary>
    [ObservableProperty] private double _pingMax = 50;
    [ObservableProperty] private double _downMax = 100;
    [ObservableProperty] private double _upMax = 100;
    /// <summary>
    /// Exists only while a test runs, so CancelSpeedTest does nothing at other times.
    /// </summary>
    private CancellationTokenSource? _speedCts;

    // ---------- Qué hay conectado a la red ----------
    public ObservableCollection<LanDevice> LanDevices { get; } = new();
    [ObservableProperty] private double _lanProgress;
    [ObservableProperty] private string _lanStatus = "Busca todo lo conectado a tu red: router, impresoras, móviles, televisores, cámaras...";
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ScanLanCommand))]
    private bool _isScanningLan;

    /// <summary>
    /// Fire-and-forget; RefreshAsync logs its own exceptions.
    /// </summary>
    public override void OnSpecs(SystemSpecs specs) => _ = RefreshAsync(withPings: true);

    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        var interval = IsActive ? TimeSpan.FromSeconds(5) : TimeSpan.FromMinutes(2);
        // No leemos la red mientras está corriendo un test de velocidad.
        if (!IsSpeedTesting && DateTime.UtcNow - _lastRead > interval) _ = RefreshAsync(false);
    }

    public async Task RefreshAsync(bool withPings)
    {
        // A call that arrives while a read is in progress returns at once without reading, even if
        // it asked for pings.
        if (_reading) return;
        _reading = true;
        _lastRead = DateTime.UtcNow;
        try
        {
            var n = await Task.Run(() => NetworkInventory.Collect(withPings));
            // Los pings solo los mide la lectura con «withPings»:
            // entre una y otra conservamos los últimos medidos, para que test,
            // informe y el resto de la app tengan siempre latencia que mostrar.
            if (withPings) _lastPings = n.Pings;
            // Collect's result is overlaid with the cached pings and the last speed result, so a
            // read without pings still carries latency and test data.
            Apply(n with { Pings = _lastPings, SpeedTest = _lastSpeed });
        }
        catch (Exception ex) { App.Log(ex); }
        finally { _reading = false; }
    }

    private bool _reading;
    private SpeedTestResult? _lastSpeed;

    /// <summary>Pinta una lectura de la red: la antena Wi-Fi y las tarjetas a la izquierda; Bluetooth, el
    /// test de velocidad y la prueba de conexión a la derecha; la señal Wi-Fi y el resumen. Después avisa
    /// a quien la usa (Salud y el informe).</summary>
    private void Apply(NetworkStatus n)
    {
        Latest = n;
        var sections = InfoSections.Network(n);
        // Each non-Bluetooth adapter card plus one leading section goes left. With Ethernet, Wi-Fi
        // and Bluetooth adapters, cards is 3, so the first three sections go left and the rest go
        // right.
        int cards = 1 + n.Adapters.Count(a => a.Kind != "Bluetooth");
        InfoSectionViewModel.Sync(LeftSections, sections.Take(cards).ToList());
        InfoSectionViewModel.Sync(RightSections, sections.Skip(cards).ToList());

        var w = n.Wifi;
        // The bar shows only with both a connection and a percentage; otherwise the text is empty
        // and the value is 0.
        HasWifiSignal = w.Connected && w.SignalPercent is not null;
        WifiSignal = w.SignalPercent ?? 0;
        WifiSignalText = HasWifiSignal ? $"{w.SignalPercent}% · {w.Ssid}" : "";

        // Only connected non-Bluetooth adapters count as a connection for the summary.
        var up = n.Adapters.Where(a => a.Connected && a.Kind != "Bluetooth").ToList();
        var answered = n.Pings.Where(p => p.Received > 0).ToList();
        // Adapter kinds are mapped to labels and deduplicated, so two wired adapters plus Wi-Fi on
        // "Casa" read "Conectado por cable y Wi-Fi (Casa)". Pings without an answer are left out
        // of the average, and an answered ping with a null AverageMs counts as 0 ms.
        Summary = up.Count == 0
            ? "Sin conexión de red: revisa el cable o el Wi-Fi."
            : "Conectado por " + string.Join(" y ", up.Select(a => a.Kind == "Wi-Fi"
                  ? (w.Ssid.Length > 0 ? $"Wi-Fi ({w.Ssid})" : "Wi-Fi")
                  : "cable").Distinct())
              + (n.Pings.Count == 0 ? ""
                 : answered.Count == 0 ? " · Internet no responde"
                 : $" · Internet responde en {answered.Average(p => p.AverageMs ?? 0):0} ms");
        // Listeners receive the same record that was stored in Latest.
        Updated?.Invoke(n);
    }

    // ---------- Test de velocidad ----------
    [RelayCommand(CanExecute = nameof(CanSpeedTest))]
    private async Task SpeedTestAsync()
    {
        IsSpeedTesting = true;
        SpeedProgress = 0;
        PingText = DownText = UpText = "—";
        JitterText = "";
        var ping = new List<double>();
        var down = new List<double>();
        var up = new List<double>();
        PingSeries = DownSeries = UpSeries = Array.Empty<double>();
        _speedCts = new CancellationTokenSource();

        // Progreso del test: cada muestra en directo (progreso, cifras y gráfica).
        var progress = new Progress<SpeedSample>(p =>
        {
            // Progress is split into bands: ping 0–15, download 15–60, upload 60–100. A download
            // sample at fraction 0.5 gives 15 + 0.5 × 45 = 37.5.
            switch (p.Phase)
            {
                case SpeedPhase.Ping:
                    // A fresh array is assigned each time so the property holds a new reference
                    // and raises a change notification.
                    ping.Add(p.Value); PingSeries = ping.ToArray();
                    // The ceiling is 30% above the highest ping, with a floor of 20 ms. A 40 ms
                    // peak gives 52.
                    PingMax = Math.Max(20, ping.Max() * 1.3);
                    PingText = $"{p.Value:0} ms";
                    SpeedStatus = "Midiendo la latencia (ping)...";
                    SpeedProgress = p.Fraction * 15;
                    break;
                case SpeedPhase.Download:
                    down.Add(p.Value); DownSeries = down.ToArray();
                    // Same rule for throughput, with 20% headroom and a 10 Mbps floor. A 90 Mbps
                    // peak gives 108.
                    DownMax = Math.Max(10, down.Max() * 1.2);
                    DownText = $"{p.Value:0.0} Mbps";
                    SpeedStatus = "Midiendo la velocidad de bajada...";
                    SpeedProgress = 15 + p.Fraction * 45;
                    break;
                case SpeedPhase.Upload:
                    up.Add(p.Value); UpSeries = up.ToArray();
                    UpMax = Math.Max(10, up.Max() * 1.2);
                    UpText = $"{p.Value:0.0} Mbps";
                    SpeedStatus = "Midiendo la velocidad de subida...";
                    SpeedProgress = 60 + p.Fraction * 40;
                    break;
            }
        });

        try
        {
            // Los pings de la red se vuelven a medir en paralelo con el test.
            var pingTable = RefreshAsync(withPings: true);
            var result = await new SpeedTest().RunAsync(progress, _speedCts.Token);
            // Awaited after the test so Latest holds fresh pings before the result is merged in.
            await pingTable;
            // Kept so that later periodic reads, which rebuild the status from Collect, still
            // carry this result.
            _lastSpeed = result;

            HasSpeedResult = true;
            PingText = result.PingAvgMs is { } pa ? $"{pa:0} ms" : "—";
            DownText = result.DownloadMbps is { } d ? $"{d:0.0} Mbps" : "—";
            UpText = result.UploadMbps is { } u ? $"{u:0.0} Mbps" : "—";
            JitterText = result.JitterMs is { } j ? $"Jitter {j:0.0} ms · {result.LossPercent:0}% perdidos · {result.Server}" : "";
            // A non-empty Error replaces the verdict.
            SpeedStatus = result.Error.Length > 0 ? result.Error : Verdict(result);
            SpeedProgress = 100;

            // El informe y el resto de la app cogen el estado de Latest: actualizamos
            // el resultado del test ahora que ya está terminado, o se quedarían sin él.
            if (Latest is { } n) Apply(n with { SpeedTest = result });
        }
        catch (OperationCanceledException) { SpeedStatus = "Test cancelado."; }
        catch (Exception ex) { App.Log(ex); SpeedStatus = "No se ha podido completar el test: " + ex.Message; }
        finally
        {
            // Resetting the flag re-enables the command through its CanExecute notification and
            // lets snapshot refreshes resume.
            IsSpeedTesting = false;
            _speedCts.Dispose();
            _speedCts = null;
        }
    }

    private bool CanSpeedTest() => !IsSpeedTesting;

    [RelayCommand]
    private void CancelSpeedTest() => _speedCts?.Cancel();

    /// <summary>
    /// The verdict is picked by download bands: under 10, under 50, under 300, then anything above.
    /// For example, 45 Mbps falls in "aceptable".
    /// </summary>
    private static string Verdict(SpeedTestResult r)
    {
        var text = r.DownloadMbps switch
        {
            null => "Sin datos de velocidad.",
            < 10 => "Conexión lenta: prueba por cable y reinicia el router; si sigue igual, revisa la tarifa con el proveedor.",
            < 50 => "Conexión aceptable para navegar y videollamadas.",
            < 300 => "Buena conexión: suficiente para streaming 4K y varios equipos a la vez.",
            _ => "Conexión muy rápida (fibra).",
        };
        // A null ping compares as false, so no latency note is added.
        if (r.PingAvgMs > 80) text += " Latencia alta: puede notarse en juegos y videollamadas.";
        return text;
    }

    // ---------- Herramientas ----------
    [RelayCommand]
    private void OpenNetworkSettings() => ReportSender.OpenUrl("ms-settings:network-status");

    private bool CanScanLan() => !IsScanningLan;

    /// <summary>
    /// The command is disabled while a scan runs, through IsScanningLan.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanScanLan))]
    private async Task ScanLanAsync()
    {
        IsScanningLan = true;
        LanProgress = 0;
        LanStatus = "Buscando dispositivos en la red local...";
        try
        {
            // The scanner reports a fraction from 0 to 1, scaled here to a percentage.
            var progress = new Progress<double>(p => LanProgress = p * 100);
            // Task.Run unwraps the async lambda, so this awaits the whole scan. The scan cannot be
            // cancelled.
            var devices = await Task.Run(() => LanScanner.ScanAsync(progress, CancellationToken.None));

            // Each scan replaces the previous list entirely.
            LanDevices.Clear();
            foreach (var d in devices) LanDevices.Add(d);
            LanStatus = devices.Count == 0
                ? "No se ha encontrado ninguna red local (sin conexión o VPN)."
                : $"{devices.Count} dispositivo(s) en la red · {DateTime.Now:HH:mm}";
        }
        catch (Exception ex) { App.Log(ex); LanStatus = "No se ha podido escanear la red: " + ex.Message; }
        finally { IsScanningLan = false; }
    }

    [RelayCommand]
    private void OpenAdapters() => ReportSender.RunTool("control.exe", "ncpa.cpl");

    [RelayCommand]
    private async Task FlushDnsAsync()
    {
        try
        {
            // Only exit code 0 counts as success. Any other code is shown as is.
            var code = await ConsoleTool.RunAsync("ipconfig", "/flushdns", null, CancellationToken.None);
            ToolStatus = code == 0
                ? "Caché DNS vaciada: los nombres de las webs se vuelven a consultar."
                : $"ipconfig devolvió el código {code}.";
        }
        catch (Exception ex) { ToolStatus = "No se ha podido vaciar la caché DNS: " + ex.Message; }
    }
}
