/*
 * Reads hardware on one below-normal-priority background thread that opens a HardwareMonitor and
 * then, each cycle, stores a snapshot in Latest and raises SnapshotAvailable on that thread, or
 * ReadFailed on any exception. One ManualResetEventSlim paces the loop, and RefreshNow, Interval
 * changes, unpausing and Dispose wake it early. Nothing is read until Start.
 */
using System.Threading;
using MiviRix.Core.Models;

namespace MiviRix.Core.Hardware;

/// <summary>
/// One background thread that owns the hardware monitor and publishes snapshots.
/// </summary>
public sealed class TelemetryService : IDisposable
{
    private readonly Thread _thread;
    private readonly ManualResetEventSlim _wake = new(false);
    private volatile bool _running;
    private volatile bool _paused;
    private TimeSpan _interval;

    public event EventHandler<HardwareSnapshot>? SnapshotAvailable;
    public event EventHandler<Exception>? ReadFailed;

    public HardwareSnapshot? Latest { get; private set; }
    public TimeSpan LastReadDuration { get; private set; }

    public TelemetryService(TimeSpan? interval = null)
    {
        _interval = interval ?? TimeSpan.FromSeconds(1);
        _thread = new Thread(Loop)
        {
            IsBackground = true,
            Name = "MiviRix.Telemetry",
            Priority = ThreadPriority.BelowNormal,
        };
    }

    public TimeSpan Interval
    {
        get => _interval;
        set
        {
            // Clamped to at least 250 ms, so 100 ms becomes 250 ms; the Set wakes the loop so the
            // new value applies from the next wait.
            _interval = value < TimeSpan.FromMilliseconds(250) ? TimeSpan.FromMilliseconds(250) : value;
            _wake.Set();
        }
    }

    /// <summary>While paused the telemetry thread never touches the sensors.</summary>
    public bool Paused
    {
        get => _paused;
        set
        {
            _paused = value;
            if (!value) _wake.Set();
        }
    }

    public void Start()
    {
        if (_running) return;
        _running = true;
        _thread.Start();
    }

    public void RefreshNow() => _wake.Set();

    private void Loop()
    {
        using var monitor = new HardwareMonitor();
        try
        {
            monitor.Open();
        }
        catch (Exception ex)
        {
            // An Open failure is reported but does not end the thread; the loop still calls Read
            // each cycle.
            ReadFailed?.Invoke(this, ex);
        }

        while (_running)
        {
            if (!_paused)
            {
                var start = DateTime.UtcNow;
                try
                {
                    var snap = monitor.Read();
                    LastReadDuration = DateTime.UtcNow - start;
                    Latest = snap;
                    SnapshotAvailable?.Invoke(this, snap);
                }
                catch (Exception ex)
                {
                    ReadFailed?.Invoke(this, ex);
                }
            }

            // Wait returns early on Set, and the Reset after it makes each Set cause just one
            // early cycle. While paused, the loop still wakes every interval but skips the read.
            _wake.Wait(_interval);
            _wake.Reset();
        }
    }

    public void Dispose()
    {
        _running = false;
        _wake.Set();
        // The event is disposed only once the thread is gone (never started, or exited within 3
        // s), so a loop that is still running never waits on a disposed object.
        if (!_thread.IsAlive || _thread.Join(TimeSpan.FromSeconds(3)))
            _wake.Dispose();
    }
}
