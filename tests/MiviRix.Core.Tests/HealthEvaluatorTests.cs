using MiviRix.Core.Hardware;
using MiviRix.Core.Health;
using MiviRix.Core.Models;

namespace MiviRix.Core.Tests;

public class HealthEvaluatorTests
{
    private static HealthReport Evaluate(HardwareSnapshot snap, PrinterStatus? printers = null) =>
        HealthEvaluator.Evaluate(snap, new SystemSpecs(), new SecurityStatus(),
            printers is null ? null : new HealthExtras(new NetworkStatus(), new SystemReport(), new OfficeStatus(), printers));

    [Fact]
    public void CpuTemperatureAboveCriticalLowersScoreAndIsCritical()
    {
        var cool = Evaluate(new HardwareSnapshot { Cpu = new CpuTelemetry { PackageTemperature = 50 } });
        var hot = Evaluate(new HardwareSnapshot { Cpu = new CpuTelemetry { PackageTemperature = 97 } });

        Assert.Equal(CheckSeverity.Ok, cool.Checks.Single(c => c.Id == "cpu-temp").Severity);
        var check = hot.Checks.Single(c => c.Id == "cpu-temp");
        Assert.Equal(CheckSeverity.Critical, check.Severity);
        Assert.Equal(cool.Score - 15, hot.Score);
        Assert.Equal(hot.Checks[0], check);
    }

    [Fact]
    public void DiscreteGpuWithoutTemperatureIsSkipped()
    {
        var report = Evaluate(new HardwareSnapshot
        {
            Gpus = [new GpuTelemetry { Name = "RTX", IsDiscrete = true }, new GpuTelemetry { Name = "GTX", IsDiscrete = true, Temperature = 95 }],
        });
        Assert.DoesNotContain(report.Checks, c => c.Id == "gpu-temp-RTX");
        Assert.Equal(CheckSeverity.Critical, report.Checks.Single(c => c.Id == "gpu-temp-GTX").Severity);
    }

    [Fact]
    public void PrinterQueueStuckAndDefaultOfflineAreReported()
    {
        var printers = new PrinterStatus
        {
            SpoolerRunning = true,
            Printers =
            [
                new PrinterInfo { Name = "HP", IsDefault = true, IsOffline = true, Connection = "USB", Jobs = 3, OldestJob = DateTime.Now.AddHours(-2) },
                new PrinterInfo { Name = "PDF", IsVirtual = true, Jobs = 5, OldestJob = DateTime.Now.AddMinutes(-1) },
            ],
        };

        var report = Evaluate(new HardwareSnapshot(), printers);
        Assert.Contains(report.Checks, c => c.Id == "print-stuck" && c.Title.StartsWith("3 "));
        Assert.Contains(report.Checks, c => c.Id == "print-offline" && c.Detail.Contains("HP (USB)"));
        Assert.DoesNotContain(report.Checks, c => c.Id == "spooler");
    }
}
