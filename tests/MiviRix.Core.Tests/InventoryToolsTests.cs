using MiviRix.Core.Hardware;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Tests;

public sealed class InventoryToolsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("mivirix-test-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>Progreso que se apunta al momento (Progress&lt;T&gt; lo haría más tarde, en otro hilo).</summary>
    private sealed class Recorder<T>(Action<T>? also = null) : IProgress<T>
    {
        public List<T> Items { get; } = [];
        public void Report(T value) { lock (Items) Items.Add(value); also?.Invoke(value); }
    }

    private string File(string relative, int bytes)
    {
        var path = Path.Combine(_dir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllBytes(path, new byte[bytes]);
        return path;
    }

    // --------------------------------------------------------------- disco ---

    [Fact]
    public void DiskUsageScanAddsUpFoldersAndListsBiggestFiles()
    {
        File("suelto.txt", 10);
        File("fotos/a.jpg", 1000);
        var biggest = File("fotos/viaje/b.mov", 5000);
        File("docs/c.pdf", 300);
        var progress = new Recorder<(long files, string folder)>();

        var r = DiskUsage.Scan(_dir, progress, CancellationToken.None);

        Assert.Equal(6310, r.Root.Size);
        Assert.Equal(10, r.Root.FilesSize);
        Assert.Equal(4, r.TotalFiles);
        Assert.Equal(0, r.Skipped);
        Assert.Equal(["fotos", "docs"], r.Root.Children.Select(c => c.Name));
        Assert.Equal(6000, r.Root.Children[0].Size);
        Assert.Same(r.Root, r.Root.Children[0].Parent);
        Assert.Equal((biggest, 5000L), (r.BigFiles[0].Path, r.BigFiles[0].Size));
        Assert.Equal([5000L, 1000, 300, 10], r.BigFiles.Select(f => f.Size));
        Assert.Equal(4, progress.Items[^1].files);
    }

    [Fact]
    public void DiskUsageScanSkipsLinksAndCountsUnreadableFolders()
    {
        File("real/x.bin", 700);
        Directory.CreateSymbolicLink(Path.Combine(_dir, "enlace"), Path.Combine(_dir, "real"));

        var r = DiskUsage.Scan(_dir, null, CancellationToken.None);
        Assert.Equal(700, r.Root.Size);
        Assert.Equal(1, r.TotalFiles);

        var missing = DiskUsage.Scan(Path.Combine(_dir, "no-existe"), null, CancellationToken.None);
        Assert.Equal(1, missing.Skipped);
        Assert.Equal(0, missing.Root.Size);
    }

    [Fact]
    public void DiskUsageScanStopsWhenCancelled()
    {
        File("a/b.bin", 10);
        using var cts = new CancellationTokenSource();
        cts.Cancel();
        Assert.Throws<OperationCanceledException>(() => DiskUsage.Scan(_dir, null, cts.Token));
    }

    // ----------------------------------------------------------------- USB ---

    [Fact]
    public async Task UsbSpeedWritesReadsAndRemovesItsTestFile()
    {
        var progress = new Recorder<double>();

        var r = await UsbTester.SpeedAsync(_dir, progress, CancellationToken.None);

        Assert.True(r.WriteMBs > 0 && r.ReadMBs > 0);
        Assert.True(r.TestBytes > 0 && r.TestBytes % (4 * 1024 * 1024) == 0);
        Assert.Empty(Directory.EnumerateFileSystemEntries(_dir));
        Assert.Equal(1, progress.Items[^1], 3);
        Assert.True(progress.Items.SequenceEqual(progress.Items.Order()));
    }

    [Fact]
    public async Task UsbSpeedCancelledLeavesNothingBehind()
    {
        using var cts = new CancellationTokenSource();
        var progress = new Recorder<double>(_ => cts.Cancel());

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => UsbTester.SpeedAsync(_dir, progress, cts.Token));
        Assert.Empty(Directory.EnumerateFileSystemEntries(_dir));
    }

    // ------------------------------------------------------------- memoria ---

    [Fact]
    public async Task MemoryTestFindsNoErrorsAndReportsProgress()
    {
        var progress = new Recorder<MemoryTestProgress>();

        var r = await new MemoryTest().RunAsync(0.02, 2, progress, CancellationToken.None);

        Assert.Equal(0, r.Errors);
        Assert.Equal(2, r.Passes);
        Assert.Equal(0.02, r.TestedGb, 2);
        Assert.True(r.WriteGBs > 0 && r.ReadGBs > 0 && r.CopyGBs > 0);
        Assert.StartsWith("Sin errores", r.Verdict);
        Assert.StartsWith("Pasada 1 de 2", progress.Items[0].Phase);
        Assert.StartsWith("Pasada 2 de 2", progress.Items[^1].Phase);
        Assert.Equal(1, progress.Items[^1].Fraction, 6);
        Assert.True(progress.Items.Select(p => p.Fraction).SequenceEqual(progress.Items.Select(p => p.Fraction).Order()));
        Assert.All(progress.Items, p => Assert.Equal(0, p.ErrorsSoFar));
    }

    [Fact]
    public async Task MemoryTestStopsWhenCancelled()
    {
        using var cts = new CancellationTokenSource();
        var progress = new Recorder<MemoryTestProgress>(_ => cts.Cancel());

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new MemoryTest().RunAsync(0.02, 3, progress, cts.Token));
        Assert.Single(progress.Items);
    }

    // ------------------------------------------------------------- informe ---

    private static DiagnosticReport Report(bool technical) => new()
    {
        Customer = "<script>alert('x')</script>",
        Technician = "Ana & Luis",
        Specs = new SystemSpecs { SystemManufacturer = "LENOVO", SystemModel = "20S0 \"T14\"" },
        Office = new OfficeStatus { Installed = true, Version = "Office <2021>" },
        Repairs = [new ReportAction("Reparar <Windows Update>", null, DateTimeOffset.Now, CheckSeverity.Ok, "Hecho")],
        Technical = technical,
    };

    [Fact]
    public void HtmlReportShowsTheReportDataEscaped()
    {
        var html = HtmlReportGenerator.Generate(Report(technical: true));

        Assert.StartsWith("<!DOCTYPE html>", html);
        Assert.Contains("&lt;script&gt;alert(&#39;x&#39;)&lt;/script&gt;", html);
        Assert.DoesNotContain("<script>", html);
        Assert.Contains("Ana &amp; Luis", html);
        Assert.Contains("20S0 &quot;T14&quot;", html);
        Assert.Contains("Reparar &lt;Windows Update&gt;", html);
        Assert.Contains("MICROSOFT OFFICE", html);
        Assert.Contains("Office &lt;2021&gt;", html);
        Assert.Contains("Informe técnico de diagnóstico", html);
    }

    [Fact]
    public void HtmlReportWithoutTechnicalAnnexLeavesOutTheDetailSections()
    {
        var html = HtmlReportGenerator.Generate(Report(technical: false));

        Assert.DoesNotContain("MICROSOFT OFFICE", html);
        Assert.Contains("Reparar &lt;Windows Update&gt;", html);
        Assert.Contains("Informe de diagnóstico", html);
    }

    // ------------------------------------------------------ prueba de CPU ---

    [Fact]
    public async Task CpuStressTestCancelledSaysSo()
    {
        using var cts = new CancellationTokenSource();
        cts.Cancel();
        var snapshot = new HardwareSnapshot { Cpu = new CpuTelemetry { PackageTemperature = 60 } };

        var r = await new CpuStressTest().RunAsync(TimeSpan.FromMinutes(1), () => snapshot, null, cts.Token);

        Assert.False(r.Completed);
        Assert.Equal("Prueba cancelada antes de terminar.", r.Verdict);
    }

    // ------------------------------------------------------------ garantía ---

    private static readonly SystemSpecs Laptop = new()
    {
        SystemManufacturer = "LENOVO",
        SystemFamily = "ThinkPad T14 Gen 1",
        SystemModel = "20S0000AES",
        SystemSerial = "PF2ABCDE",
        IsLaptop = true,
        Motherboard = new BoardSpecs { Manufacturer = "LENOVO", Model = "20S0000AES", BiosVendor = "LENOVO", BiosVersion = "N2XET38W", BiosDate = new DateTimeOffset(2023, 5, 4, 0, 0, 0, TimeSpan.Zero) },
        Cpu = new CpuSpecs { Name = "Intel Core i5-10210U" },
        Memory = new MemorySpecs { TotalGb = 16, Type = "DDR4" },
    };

    private static readonly WindowsLicense Oem = new() { Product = "Windows 11 Pro", Activated = true, StatusText = "Activado", Channel = "OEM (incluida con el equipo)" };

    [Fact]
    public void WarrantySheetListsTheMachineDataForTheManufacturer()
    {
        var battery = new BatteryTelemetry { Manufacturer = "SMP", Model = "5B10W13975", WearPercent = 12, DesignCapacityMwh = 50000, FullChargeCapacityMwh = 44000, CycleCount = 231 };

        var rows = WarrantySheet.Build(Laptop, Oem, battery).ToDictionary(r => r.Label, r => r.Value);

        Assert.Equal("Lenovo", rows["Fabricante"]);
        Assert.Equal("ThinkPad T14 Gen 1 (20S0000AES)", rows["Modelo"]);
        Assert.Equal("PF2ABCDE", rows["Número de serie"]);
        Assert.Equal("Portátil", rows["Tipo de equipo"]);
        Assert.Equal("LENOVO N2XET38W (04/05/2023)", rows["BIOS"]);
        Assert.Equal("16 GB DDR4", rows["Memoria RAM"]);
        Assert.Equal("Windows 11 Pro · Activado · OEM (incluida con el equipo)", rows["Licencia de Windows"]);
        Assert.Equal("88 %", rows["Salud de la batería"]);
        Assert.Equal("44000 de 50000 mWh", rows["Capacidad de la batería"]);
        Assert.Equal("231", rows["Ciclos de carga"]);
    }

    [Fact]
    public void WarrantySheetLeavesOutMissingDataAndAlignsTheText()
    {
        var rows = WarrantySheet.Build(Laptop, new WindowsLicense(), null);

        Assert.DoesNotContain(rows, r => r.Label == "Referencia (SKU)" || r.Label == "Licencia de Windows" || r.Label.Contains("atería"));
        Assert.All(rows, r => Assert.False(string.IsNullOrWhiteSpace(r.Value)));
        Assert.Contains(("Modelo", "ThinkPad T14 Gen 1"), WarrantySheet.Build(Laptop with { SystemModel = "" }, Oem, null));

        var text = WarrantySheet.ToText([("Fabricante", "Lenovo"), ("N.º de serie de la placa", "X1")]).Split(Environment.NewLine);
        Assert.Equal("Ficha del equipo para la garantía", text[0]);
        Assert.Equal(text[2].IndexOf("Lenovo"), text[3].IndexOf("X1"));
    }

    // ------------------------------------------- sin Windows: "no disponible" ---

    [Fact]
    public async Task InventoriesReportNotAvailableInsteadOfThrowingOutsideWindows()
    {
        if (OperatingSystem.IsWindows()) return;

        var specs = SystemInventory.Collect();
        Assert.Equal("", specs.Os.Name);
        Assert.Empty(specs.Monitors);

        var report = SoftwareInventory.Collect();
        Assert.False(report.Events.Available);
        Assert.Empty(report.Programs);
        Assert.Null(report.RestorePoints);   // sin leer no es «ningún punto»

        Assert.False(OfficeInventory.Collect().Installed);
        Assert.False(NetworkInventory.Collect(withPings: false).Wifi.HasAdapter);

        var (count, titles, error) = await SoftwareInventory.SearchPendingUpdatesAsync(CancellationToken.None);
        Assert.Equal(0, count);
        Assert.Empty(titles);
        Assert.NotNull(error);

        var (ok, profiles, wifiError) = await WifiPasswords.ReadAsync();
        Assert.False(ok);
        Assert.Empty(profiles);
        Assert.NotEqual("", wifiError);
    }
}
