using MiviRix.Core.Hardware;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;

namespace MiviRix.Core.Tests;

public class TelemetryServiceTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    [Fact]
    public void StartedServicePublishesCompleteSnapshots()
    {
        using var service = new TelemetryService(TimeSpan.FromMilliseconds(50));
        var snapshots = new List<HardwareSnapshot>();
        var failures = new List<Exception>();
        using var twoReads = new CountdownEvent(2);
        service.SnapshotAvailable += (_, s) =>
        {
            lock (snapshots) snapshots.Add(s);
            if (!twoReads.IsSet) twoReads.Signal();
        };
        service.ReadFailed += (_, ex) => { lock (failures) failures.Add(ex); };

        service.Start();

        Assert.True(twoReads.Wait(Timeout));
        Assert.NotNull(service.Latest);
        Assert.Empty(failures);
        lock (snapshots)
            foreach (var s in snapshots)
            {
                // Aquí no hay sensores: las partes llegan vacías.
                Assert.Equal(ActionLog.IsElevated, s.SensorAccess.IsElevated);
                Assert.Equal(OperatingSystem.IsWindows(), s.Memory.TotalGb > 0);   // sin sensores, la da Windows
            }
    }

    [Fact]
    public void RefreshNowReadsAtOnceAndPausedStopsReads()
    {
        using var service = new TelemetryService(TimeSpan.FromMinutes(10));
        var reads = 0;
        using var read = new AutoResetEvent(false);
        service.SnapshotAvailable += (_, _) => { Interlocked.Increment(ref reads); read.Set(); };

        service.Start();
        Assert.True(read.WaitOne(Timeout));          // la primera lectura, al arrancar

        service.RefreshNow();                        // sin esperar los 10 minutos
        Assert.True(read.WaitOne(Timeout));
        Assert.Equal(2, Volatile.Read(ref reads));

        service.Paused = true;
        service.RefreshNow();                        // en pausa no toca los sensores
        Assert.False(read.WaitOne(TimeSpan.FromMilliseconds(300)));
        Assert.Equal(2, Volatile.Read(ref reads));

        service.Paused = false;                      // al quitar la pausa lee enseguida
        Assert.True(read.WaitOne(Timeout));
        Assert.Equal(3, Volatile.Read(ref reads));
    }

    [Fact]
    public void IntervalHasLowerBoundOf250Milliseconds()
    {
        using var service = new TelemetryService();

        service.Interval = TimeSpan.FromMilliseconds(10);
        Assert.Equal(TimeSpan.FromMilliseconds(250), service.Interval);

        service.Interval = TimeSpan.FromSeconds(2);
        Assert.Equal(TimeSpan.FromSeconds(2), service.Interval);
    }

    [Fact]
    public void DisposeDuringASlowReadLeavesTheThreadRunning()
    {
        var service = new TelemetryService(TimeSpan.FromMinutes(10));
        using var reading = new ManualResetEventSlim();
        using var release = new ManualResetEventSlim();
        service.SnapshotAvailable += (_, _) => { reading.Set(); release.Wait(Timeout); };
        service.Start();
        Assert.True(reading.Wait(Timeout));

        service.Dispose();                           // la lectura dura más de los 3 s que espera
        release.Set();
        Thread.Sleep(300);                           // el hilo acaba su vuelta sin caerse el proceso
    }
}
