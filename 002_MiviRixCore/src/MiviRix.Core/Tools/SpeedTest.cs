using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;

namespace MiviRix.Core.Tools;

/// <summary>Una muestra en tiempo real de la prueba (<c>progress</c>).</summary>
public sealed record SpeedSample(SpeedPhase Phase, double Value, double Fraction);

/// <summary>
/// Test de velocidad contra Cloudflare (<c>speed.cloudflare.com</c>): descarga de /__down y
/// subida a /__up con varios flujos en paralelo.
/// 
/// Medición en ventana deslizante: caudal = bytes del intervalo / tiempo del intervalo, así el
/// medidor refleja la velocidad actual y no la media de toda la prueba. El resultado se calcula
/// con el mismo algoritmo: tras 1 s de calentamiento se toma el total y se divide entre el tiempo.
/// Ping y jitter salen de muestras de ICMP (RTT medio y diferencia media entre consecutivos).
/// </summary>
public sealed class SpeedTest
{
    private const string DownUrl = "https://speed.cloudflare.com/__down?bytes=";
    private const string UpUrl = "https://speed.cloudflare.com/__up";
    private const int Streams = 4;

    public async Task<SpeedTestResult> RunAsync(IProgress<SpeedSample>? progress, CancellationToken ct)
    {
        // Ping runs before any HTTP traffic, so latency is measured on an unloaded link.
        var (min, avg, max, jitter, loss) = await PingAsync(progress, ct);

        // The connection limit of 8 leaves room above the 4 parallel streams.
        using var http = new HttpClient(new SocketsHttpHandler
        {
            MaxConnectionsPerServer = 8,
            AutomaticDecompression = DecompressionMethods.None, // el CPU de descompresión miente en la descarga
            PooledConnectionLifetime = TimeSpan.FromMinutes(1)
        })
        { Timeout = TimeSpan.FromSeconds(40) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("MiviRix/1.1");

        double? down = null;
        double? up = null;
        string error = "";
        try
        {
            // If the download fails, the upload is never attempted and both stay null.
            down = await DownloadAsync(http, progress, ct);
            up = await UploadAsync(http, progress, ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception exception)
        {
            error = exception is HttpRequestException
                ? "No se ha podido conectar con el servidor de pruebas."
                : exception.Message;
        }

        // Done is reported even when a phase failed.
        progress?.Report(new SpeedSample(SpeedPhase.Done, 0, 1));
        return new SpeedTestResult
        {
            PingMinMs = min, PingAvgMs = avg, PingMaxMs = max,
            JitterMs = jitter, LossPercent = loss,
            DownloadMbps = down, UploadMbps = up, Error = error
        };
    }

    /// <summary>20 pings espaciados; RTT medio = ping, diferencia entre consecutivos = jitter.</summary>
    private static async Task<(double? Min, double? Avg, double? Max, double? Jitter, double LossPercent)>
        PingAsync(IProgress<SpeedSample>? progress, CancellationToken ct)
    {
        var times = new List<double>();
        using var ping = new Ping();
        for (int index = 0; index < 20; index++)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var reply = await ping.SendPingAsync("1.1.1.1", 1500);
                if (reply.Status == IPStatus.Success)
                {
                    times.Add(reply.RoundtripTime);
                    progress?.Report(new SpeedSample(SpeedPhase.Ping, reply.RoundtripTime, (index + 1) / 20.0));
                }
            }
            catch (PingException)
            {
            }
            // With replies spaced 150 ms apart, 20 pings take at least about 3 s.
            await Task.Delay(150, ct);
        }

        if (times.Count == 0)
        {
            // No replies means every value is null and loss is 100 %.
            return (null, null, null, null, 100);
        }
        // For example, RTTs of 10, 14 and 12 ms give differences of 4 and 2, so jitter is 3 ms.
        double jitter = times.Count > 1
            ? times.Zip(times.Skip(1), (a, b) => Math.Abs(a - b)).Average()
            : 0;
        // For example, 17 replies out of 20 gives 15 % loss.
        return (times.Min(), times.Average(), times.Max(), jitter, 100.0 * (20 - times.Count) / 20);
    }

    /// <summary>
    /// Descarga desde varios flujos a la vez y mide bytes por segundo. Cancela las peticiones
    /// al terminar para no seguir descargando datos una vez tomada la medición.
    /// </summary>
    private static async Task<double?> DownloadAsync(HttpClient http, IProgress<SpeedSample>? progress,
        CancellationToken ct)
    {
        var duration = TimeSpan.FromSeconds(10);
        long total = 0;
        // A linked source lets Measure stop the workers without cancelling the caller's token.
        using var phase = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var clock = Stopwatch.StartNew();

        return await Measure(SpeedPhase.Download, () => Interlocked.Read(ref total), async () =>
        {
            var buffer = new byte[81920];
            while (!phase.IsCancellationRequested)
            {
                // Every worker loops over 25 MB requests until the phase is cancelled.
                using var response = await http.GetAsync(
                    DownUrl + (25 * 1000 * 1000).ToString(),
                    HttpCompletionOption.ResponseHeadersRead, phase.Token);
                response.EnsureSuccessStatusCode();
                await using var stream = await response.Content.ReadAsStreamAsync(phase.Token);
                int read;
                while ((read = await stream.ReadAsync(buffer, phase.Token)) > 0)
                {
                    // Four workers add to this counter while Measure reads it, so every access is
                    // interlocked.
                    Interlocked.Add(ref total, read);
                }
            }
        }, phase, clock, duration, progress);
    }

    /// <summary>
    /// Subida: se envían fragmentos desde un HttpContent con Content-Length anunciado (sin
    /// chunked). El recuento es de lo enviado, no de lo confirmado por el servidor.
    /// </summary>
    private static async Task<double?> UploadAsync(HttpClient http, IProgress<SpeedSample>? progress,
        CancellationToken ct)
    {
        var duration = TimeSpan.FromSeconds(8);
        long total = 0;
        using var phase = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var clock = Stopwatch.StartNew();
        var payload = new byte[65536];
        Random.Shared.NextBytes(payload);

        return await Measure(SpeedPhase.Upload, () => Interlocked.Read(ref total), async () =>
        {
            while (!phase.IsCancellationRequested)
            {
                // Each POST sends 8 MiB as 128 writes of 64 KiB.
                using var content = new CountingContent(payload, 8L * 1024 * 1024,
                    n => Interlocked.Add(ref total, n));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                using var response = await http.PostAsync(UpUrl, content, phase.Token);
            }
        }, phase, clock, duration, progress);
    }

    /// <summary>
    /// Bucle común de medición en ventanas deslizantes: cada 250 ms calcula el caudal del
    /// intervalo y, tras 1 s de calentamiento, el resultado promedio (bytes totales del tramo
    /// medido / tiempo medido). Devuelve la velocidad final en Mbps.
    /// </summary>
    private static async Task<double?> Measure(SpeedPhase phaseKind, Func<long> bytes, Func<Task> worker,
        CancellationTokenSource phase, Stopwatch clock, TimeSpan duration, IProgress<SpeedSample>? progress)
    {
        var workers = Enumerable.Range(0, Streams).Select(_ => Task.Run(worker)).ToArray();

        double lastTime = 0;
        long lastBytes = 0;
        double warmTime = 0;
        long warmBytes = 0;
        bool warmed = false;
        Exception? failure = null;

        while (clock.Elapsed < duration && !phase.IsCancellationRequested)
        {
            try { await Task.Delay(250, phase.Token); } catch (OperationCanceledException) { break; }
            // Measuring stops early only when all streams have faulted. A single dead stream just
            // lowers the total.
            if (workers.All(w => w.IsFaulted))
            {
                failure = workers[0].Exception?.InnerException;
                break;
            }
            double now = clock.Elapsed.TotalSeconds;
            long current = bytes();
            // For example, 3,000,000 bytes in 0.25 s gives 96 Mbps. The 0.05 s floor avoids
            // dividing by a near-zero interval.
            double mbps = (current - lastBytes) * 8.0 / 1e6 / Math.Max(0.05, now - lastTime);
            lastBytes = current;
            lastTime = now;
            // Bytes moved before the first tick at or after 1 s are left out of the final figure.
            if (!warmed && now >= 1)
            {
                warmed = true;
                warmBytes = current;
                warmTime = now;
            }
            progress?.Report(new SpeedSample(phaseKind, mbps, Math.Min(1.0, now / duration.TotalSeconds)));
        }

        // This is read before the method's own Cancel, so only external cancellation counts as
        // canceled.
        bool canceled = phase.IsCancellationRequested;
        phase.Cancel();
        // Workers end with cancellation errors after Cancel, and those errors are ignored here.
        try { await Task.WhenAll(workers); } catch { /* cancelado */ }
        if (canceled)
        {
            throw new OperationCanceledException(phase.Token);
        }

        // A failure is rethrown only if nothing at all was transferred. Partial data still yields
        // a speed.
        if (failure is not null && bytes() == 0)
        {
            throw failure;
        }

        // If the 1 s mark was never reached, warmTime and warmBytes are 0, and the whole run
        // counts.
        double elapsed = clock.Elapsed.TotalSeconds - warmTime;
        long moved = bytes() - warmBytes;
        // For example, 120,000,000 bytes over 9 s gives about 106.7 Mbps. Less than 0.5 s
        // measured, or no bytes, gives null.
        return elapsed > 0.5 && moved > 0 ? moved * 8.0 / 1e6 / elapsed : null;
    }

    /// <summary>Content que reparte el body en fragmentos contándolos al salir (≈ lo enviado).</summary>
    private sealed class CountingContent(byte[] chunk, long length, Action<int> onSent) : HttpContent
    {
        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context,
            CancellationToken ct)
        {
            long sent = 0;
            while (sent < length)
            {
                // The last write is trimmed when length is not a multiple of the chunk size.
                int count = (int)Math.Min(chunk.Length, length - sent);
                await stream.WriteAsync(chunk.AsMemory(0, count), ct);
                sent += count;
                onSent(count);
            }
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context)
            => SerializeToStreamAsync(stream, context, CancellationToken.None);

        /// <summary>
        /// The announced length makes the request non-chunked. It must equal exactly what
        /// SerializeToStreamAsync writes.
        /// </summary>
        protected override bool TryComputeLength(out long len)
        {
            len = length;
            return true;
        }
    }
}
