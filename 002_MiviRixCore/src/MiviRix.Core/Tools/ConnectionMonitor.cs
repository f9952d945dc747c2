namespace MiviRix.Core.Tools;

using System.Net.NetworkInformation;
using System.Text;
using MiviRix.Core.Localization;

/// <summary>Un corte: desde que se cae la conexión hasta que vuelve (o hasta que se dejó la prueba).</summary>
public sealed record ConnectionOutage(DateTime Start, DateTime? End, bool RouterAlsoDown)
{
    /// <summary>Cuánto tiempo lleva/llevó. Si sigue cortado, cuenta hasta ahora.</summary>
    public TimeSpan Duration(DateTime now) => (End ?? now) - Start;
}

/// <summary>
/// LatencyMs is null when neither public target answered that round.
/// </summary>
public sealed record ConnectionSample(DateTime When, double? LatencyMs, bool RouterOk);

/// <summary>
/// Anota los cortes de Internet durante un rato. La prueba no se fía de lo que dice Windows:
/// manda un ping a un sitio público (y, si no responde, al otro) en cada comprobación y anota.
///
/// Un solo ping que falle no cuenta como corte (hay redes que dejan pasar mal un paquete suelto);
/// tiene que fallar al menos dos veces seguidas.
/// </summary>
public sealed class ConnectionMonitor : IDisposable
{
    /// <summary>
    /// The second host is pinged only if the first gives no reply.
    /// </summary>
    private static readonly string[] Targets = ["1.1.1.1", "8.8.8.8"];

    private readonly List<ConnectionOutage> _outages = [];
    private readonly List<ConnectionSample> _samples = [];
    private readonly object _lock = new();
    private CancellationTokenSource? _cts;
    private int _failStreak;

    public TimeSpan Interval { get; init; } = TimeSpan.FromSeconds(5);
    public string Gateway { get; private set; } = "";

    public DateTime? StartedAt { get; private set; }
    public bool IsRunning => _cts is not null;

    /// <summary>Avisa de cada comprobación (para ir pintando) y cuando se abre o se cierra un corte.</summary>
    public event Action? Updated;

    public int Checks { get; private set; }
    public int Failed { get; private set; }

    /// <summary>
    /// Returns copies made under the lock, so callers can enumerate while the loop keeps adding.
    /// </summary>
    public IReadOnlyList<ConnectionOutage> Outages
    { get { lock (_lock) return _outages.ToList(); } }

    public IReadOnlyList<ConnectionSample> Samples
    { get { lock (_lock) return _samples.ToList(); } }

    public void Start()
    {
        // Calling Start while running does nothing and keeps the current data.
        if (_cts is not null) return;
        lock (_lock) { _outages.Clear(); _samples.Clear(); }
        Checks = Failed = 0;
        _failStreak = 0;
        StartedAt = DateTime.Now;
        // The gateway is looked up once per run. An empty result makes routerOk always true, so
        // every outage is reported as the operator's.
        Gateway = FindGateway();
        _cts = new CancellationTokenSource();
        _ = LoopAsync(_cts.Token);
    }

    public void Stop()
    {
        // Only the delay observes the token, so a check already in progress still finishes and
        // records its sample.
        _cts?.Cancel();
        _cts = null;
        // An outage still open is closed at stop time, so it gets a finite duration.
        lock (_lock)
            if (_outages.Count > 0 && _outages[^1].End is null)
                _outages[^1] = _outages[^1] with { End = DateTime.Now };
        Updated?.Invoke();
    }

    private async Task LoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try { await CheckOnceAsync(); } catch { /* que la prueba siga aunque falle un ping */ }
            // Each round takes Interval plus ping time. That is up to 2 s per host, and 6 s when
            // both targets and the gateway time out.
            try { await Task.Delay(Interval, ct); } catch (OperationCanceledException) { break; }
        }
    }

    private async Task CheckOnceAsync()
    {
        double? best = null;
        foreach (var host in Targets)
        {
            var ms = await PingAsync(host);
            if (ms is not null) { best = ms; break; }
        }

        // Se mira además el router: si tampoco responde cuando falla internet, el corte es local
        // (cable, conector, wifi) y no de la operadora.
        bool routerOk = Gateway.Length == 0 || (await PingAsync(Gateway)) is not null;
        var now = DateTime.Now;

        lock (_lock)
        {
            Checks++;
            _samples.Add(new ConnectionSample(now, best, routerOk));
            // Only the latest 2000 samples are kept, about 2 h 46 min at 5 s. The latency figures
            // cover only those, while Checks and Failed count every round.
            if (_samples.Count > 2000) _samples.RemoveRange(0, _samples.Count - 2000);

            if (best is null)
            {
                Failed++;
                // With a 5 s interval, failures at 10:00:05 and 10:00:10 open an outage starting
                // 10:00:05. RouterAlsoDown comes from the second failure only.
                _failStreak++;
                // Se anota en el segundo fallo seguido, y se marca desde el primero.
                if (_failStreak == 2)
                    _outages.Add(new ConnectionOutage(now.Add(-Interval), null, !routerOk));
            }
            else
            {
                // A success after a single failure only resets the streak, since no outage was
                // opened. An outage ends at the first success.
                if (_failStreak >= 2 && _outages.Count > 0 && _outages[^1].End is null)
                    _outages[^1] = _outages[^1] with { End = now };
                _failStreak = 0;
            }
        }
        // Raised outside the lock, after every check.
        Updated?.Invoke();
    }

    /// <summary>Un ping con tope de tiempo. Null si no responde.</summary>
    public static async Task<double?> PingAsync(string host)
    {
        try
        {
            using var p = new Ping();
            var r = await p.SendPingAsync(host, 2000);
            return r.Status == IPStatus.Success ? r.RoundtripTime : null;
        }
        catch { return null; }
    }

    private static string FindGateway()
    {
        try
        {
            var gw = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().GatewayAddresses)
                .Select(g => g.Address)
                .FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !a.ToString().StartsWith("0."));
            return gw?.ToString() ?? "";
        }
        catch { return ""; }
    }

    /// <summary>El informe que se entrega al técnico: una línea por corte, con su hora y su duración.</summary>
    public string BuildReport()
    {
        var now = DateTime.Now;
        var c = Tr.Culture;
        var sb = new StringBuilder();
        sb.AppendLine(Tr.T("Registro de cortes de Internet - MiviRix"));
        sb.AppendLine(Tr.F("Equipo: {0}", Environment.MachineName));
        if (StartedAt is { } s) sb.AppendLine(Tr.F("Desde {0} hasta {1}", s.ToString("dd/MM/yyyy HH:mm:ss", c), now.ToString("dd/MM/yyyy HH:mm:ss", c)));
        // The interval is truncated to whole seconds here.
        sb.AppendLine(Tr.F("Comprobaciones: {0} (cada {1} s). Sin respuesta: {2}.", Checks, (int)Interval.TotalSeconds, Failed));

        var lats = Samples.Where(x => x.LatencyMs is not null).Select(x => x.LatencyMs!.Value).ToList();
        if (lats.Count > 0)
            sb.AppendLine(Tr.F("Latencia media: {0} ms, máxima: {1} ms.", Math.Round(lats.Average()), Math.Round(lats.Max())));

        sb.AppendLine();
        var outs = Outages;
        if (outs.Count == 0)
            sb.AppendLine(Tr.T("No ha habido cortes durante la prueba."));
        else
        {
            sb.AppendLine(Tr.F("Cortes detectados: {0}", outs.Count));
            foreach (var o in outs)
            {
                var d = o.Duration(now);
                sb.AppendLine($"  {o.Start.ToString("dd/MM/yyyy HH:mm:ss", c)}  →  {(o.End is { } e ? e.ToString("HH:mm:ss", c) : Tr.T("sigue cortado"))}   ({FormatDuration(d)})  {(o.RouterAlsoDown ? Tr.T("tampoco respondía el router (red de casa)") : Tr.T("el router respondía (fallo de la operadora)"))}");
            }
        }
        return sb.ToString();
    }

    public static string FormatDuration(TimeSpan d)
    {
        // 65 min 30 s prints as "1 h 5 min", with seconds dropped. Anything under one second
        // prints as "1 s".
        if (d.TotalHours >= 1) return $"{(int)d.TotalHours} h {d.Minutes} min";
        if (d.TotalMinutes >= 1) return $"{(int)d.TotalMinutes} min {d.Seconds} s";
        return $"{Math.Max(1, (int)d.TotalSeconds)} s";
    }

    public void Dispose() => Stop();
}
