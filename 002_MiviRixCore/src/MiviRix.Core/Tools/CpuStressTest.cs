using System.Diagnostics;
using MiviRix.Core.Models;

namespace MiviRix.Core.Tools;

/// <summary>
/// Burns every CPU thread with FLOPs (sqrt chain + FNV-1a over integers), then
/// watches temperature, frequency and power through the latest hardware snapshot
/// until the requested duration elapses.
/// </summary>
/// <remarks>
/// Detecting thermal throttling compares the minimum frequency under load against
/// the average frequency under load. Both skip the first seconds of ramp-up. A test
/// stopped for heat always counts as throttling.
/// </remarks>
public sealed class CpuStressTest
{
    /// <summary>Temperature at which the test is aborted to avoid damage.</summary>
    public const double MaxSafeTemperature = 98;

    // Global sink so the JIT cannot optimize the burn loop away.
    private static double _sink;

    /// <summary>
    /// Runs the stress test. <paramref name="latestSnapshot"/> is polled every
    /// 500 ms; monitoring owns the sensor lifecycle.
    /// </summary>
    public async Task<StressTestResult> RunAsync(
        TimeSpan duration,
        Func<HardwareSnapshot?> latestSnapshot,
        IProgress<StressProgress>? progress = null,
        CancellationToken ct = default)
    {
        // One worker per logical processor, so ops, Threads and ScorePerThread all use this count.
        var threadCount = Environment.ProcessorCount;
        var startedAt = DateTimeOffset.Now;
        var startTemp = latestSnapshot()?.Cpu.PackageTemperature;

        var ops = new long[threadCount];
        // A linked source lets a heat abort stop the workers without cancelling the caller's
        // token, so ct alone later tells a user cancel apart from a heat stop.
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(ct);

        // LongRunning gives each burn loop its own thread instead of tying up thread-pool workers
        // for the whole test.
        var workers = Enumerable.Range(0, threadCount)
            .Select(i => Task.Factory.StartNew(
                () => Burn(i, ops, stop.Token),
                stop.Token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default))
            .ToArray();

        // Null when no snapshot existed at start; the Max helper then takes the first real
        // reading.
        double? maxTemp = startTemp;
        double? maxPower = null;
        double? troughMhz = null;
        var clockSamples = new List<double>();
        var sw = Stopwatch.StartNew();
        var abortedForHeat = false;

        try
        {
            while (sw.Elapsed < duration && !stop.IsCancellationRequested)
            {
                // Cancelling throws OperationCanceledException here, which the empty catch below
                // absorbs so the result is still built.
                await Task.Delay(500, stop.Token).ConfigureAwait(false);

                var snap = latestSnapshot();
                if (snap is not null)
                {
                    maxTemp = Max(maxTemp, snap.Cpu.PackageTemperature);
                    maxPower = Max(maxPower, snap.Cpu.PackagePower);

                    if (snap.Cpu.AverageClockMhz is { } mhz)
                    {
                        // Skip the first 3 s (ramp-up) when sampling the clock
                        // and tracking the floor.
                        if (sw.Elapsed > TimeSpan.FromSeconds(3)) clockSamples.Add(mhz);

                        if (sw.Elapsed > TimeSpan.FromSeconds(3))
                            troughMhz = troughMhz is null ? mhz : Math.Min(troughMhz.Value, mhz);
                    }

                    // The pattern is false for a null reading, so a missing sensor never aborts
                    // the test.
                    if (snap.Cpu.PackageTemperature is >= MaxSafeTemperature)
                    {
                        abortedForHeat = true;
                        break;
                    }
                }

                // Reads counters the workers are still writing; e.g. 8 threads at 40,000,000 ops
                // each after 2 s gives 320,000,000 / 2 / 1e6 = 160 Mops/s.
                var mops = ops.Sum() / sw.Elapsed.TotalSeconds / 1e6;
                progress?.Report(new StressProgress(
                    Math.Min(1, sw.Elapsed / duration),
                    sw.Elapsed,
                    mops));
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            // Cancel in finally so workers always stop, even when the loop throws; awaiting them
            // makes ops final before the score is taken.
            stop.Cancel();
            try { await Task.WhenAll(workers).ConfigureAwait(false); }
            catch (OperationCanceledException) { }
        }

        sw.Stop();
        // The 1 ms floor keeps an instant cancel from dividing by zero.
        var score = ops.Sum() / Math.Max(sw.Elapsed.TotalSeconds, 0.001) / 1e6;

        // Null when no clock was sampled after 3 s; throttling can then come only from a heat
        // abort.
        double? avgMhz = clockSamples.Count > 0 ? clockSamples.Average() : null;
        // Throttling: the test was stopped for heat, or the clock under load
        // dropped below 85 % of its average under load.
        var throttling = abortedForHeat
            || (avgMhz is not null
                && troughMhz is not null
                && troughMhz < avgMhz * 0.85);

        // Completed is false for both a caller cancel and a heat abort, but only a caller cancel
        // without heat gets the cancelled verdict.
        return new StressTestResult
        {
            StartedAt = startedAt,
            Duration = sw.Elapsed,
            Completed = !ct.IsCancellationRequested && !abortedForHeat,
            Threads = threadCount,
            Score = Math.Round(score, 1),
            ScorePerThread = Math.Round(score / threadCount, 2),
            StartTemperature = startTemp,
            MaxTemperature = maxTemp,
            MaxPower = maxPower,
            AverageClockMhz = avgMhz is null ? null : Math.Round(avgMhz.Value),
            MinClockUnderLoadMhz = troughMhz is null ? null : Math.Round(troughMhz.Value),
            ThermalThrottlingSuspected = throttling,
            Verdict = ct.IsCancellationRequested && !abortedForHeat ? "Prueba cancelada antes de terminar." : BuildVerdict(abortedForHeat, throttling, maxTemp)
        };
    }

    /// <summary>
    /// Order matters: a heat stop outranks throttling, and both outrank the temperature bands.
    /// </summary>
    private static string BuildVerdict(bool abortedForHeat, bool throttling, double? maxTemp)
    {
        if (abortedForHeat)
            return $"Prueba detenida: la CPU llego a {maxTemp:0} °C. Revisar refrigeración y pasta térmica.";
        if (throttling)
            return "La frecuencia cae bajo carga: posible estrangulamiento térmico o limite de energía.";
        if (maxTemp is null)
            return "Prueba completada. Sin lectura de temperatura (instala el driver de sensores para un diagnóstico completo).";
        return maxTemp switch
        {
            >= 90 => $"Estable, pero caliente ({maxTemp:0} °C). Conviene limpiar el equipo.",
            >= 80 => $"Estable. Temperatura alta pero dentro de lo normal bajo carga ({maxTemp:0} °C).",
            _     => $"Estable y con buena refrigeración ({maxTemp:0} °C máximo)."
        };
    }

    private static void Burn(int index, long[] ops, CancellationToken ct)
    {
        // Seed differs per thread so the compiler can't merge the loops.
        double x = 1.0001 + index;
        // XOR with the index gives each thread its own hash state.
        ulong hash = 1469598103934665603UL ^ (ulong)index;          // FNV-1a offset basis
        long local = 0;

        while (!ct.IsCancellationRequested)
        {
            // Batch the cancellation check outside the hot loop.
            for (var i = 0; i < 20_000; i++)
            {
                x = Math.Sqrt(x * 1.000001 + i) * 0.999999 + 1.0;   // SSE double work
                hash = (hash ^ (ulong)i) * 1099511628211UL;         // FNV-1a step (integer work)
            }
            local += 20_000;
            // Volatile.Write publishes the running count to the monitoring loop, which sees it in
            // steps of 20,000.
            Volatile.Write(ref ops[index], local);
        }

        // Storing into a static keeps x and hash live, so the loop has an observable result.
        _sink = x + hash;
    }

    /// <summary>
    /// Null means no reading: it is ignored, and the result is null only when both are null.
    /// </summary>
    private static double? Max(double? a, double? b) =>
        a is null ? b : b is null ? a : Math.Max(a.Value, b.Value);
}

/// <summary>Result of the CPU stress test.</summary>
public sealed record StressTestResult
{
    public DateTimeOffset StartedAt { get; init; }
    public TimeSpan Duration { get; init; }
    public int Threads { get; init; }
    public bool Completed { get; init; }
    public double Score { get; init; }
    public double ScorePerThread { get; init; }
    public double? MaxTemperature { get; init; }
    public double? StartTemperature { get; init; }
    public double? MaxPower { get; init; }
    public double? AverageClockMhz { get; init; }
    public double? MinClockUnderLoadMhz { get; init; }
    public bool ThermalThrottlingSuspected { get; init; }
    public string Verdict { get; init; } = "";
}

/// <summary>Stress test progress: fraction 0‥1, elapsed time and current score (Mops/s).</summary>
public sealed record StressProgress(double Fraction, TimeSpan Elapsed, double CurrentScore);
