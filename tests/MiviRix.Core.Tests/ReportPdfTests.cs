using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Workshop;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;

namespace MiviRix.Core.Tests;

/// <summary>Los trabajos PDF del programa: informe de cliente y técnico, ficha del equipo y etiquetas, documentos del taller.</summary>
public class ReportPdfTests
{
    /// <summary>Páginas del PDF como texto (palabras separadas por un espacio).</summary>
    internal static List<string> Pages(byte[] pdf)
    {
        using var doc = PdfDocument.Open(pdf);
        return doc.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToList();
    }

    private static SystemSpecs Specs() => new()
    {
        ComputerName = "TALLER-PC07",
        SystemManufacturer = "LENOVO", SystemFamily = "IdeaPad Slim 3", SystemModel = "82XV", SystemSerial = "PF4XK2Q9",
        IsLaptop = true,
        Os = new OsSpecs { Name = "Microsoft Windows 10 Pro", Version = "10.0.19045", Build = "19045", Architecture = "64 bits" },
        Cpu = new CpuSpecs { Name = "Intel(R) Core(TM) i5-1235U", Vendor = "Intel", PhysicalCores = 10, LogicalProcessors = 12, BaseClockMhz = 1300, MaxClockMhz = 4400, L3CacheKb = 12288 },
        Motherboard = new BoardSpecs { Manufacturer = "LENOVO", Model = "LNVNB161216", BiosVendor = "LENOVO", BiosVersion = "KZCN30WW", BiosDate = new DateTimeOffset(2017, 3, 1, 0, 0, 0, TimeSpan.Zero) },
        Memory = new MemorySpecs
        {
            TotalGb = 4, Type = "DDR4", SlotsTotal = 2, SlotsUsed = 1, Channels = "Un canal",
            Modules = [new MemoryModule { Slot = "DIMM 0", Manufacturer = "Samsung", PartNumber = "M471A5244CB0", CapacityGb = 4, SpeedMts = 3200, ConfiguredSpeedMts = 3200, Type = "DDR4", FormFactor = "SODIMM" }],
        },
        Gpus = [new GpuSpecs { Name = "Intel(R) Iris(R) Xe Graphics", Vendor = "Intel", DriverVersion = "31.0.101.4502" }],
        Monitors = [new MonitorSpecs { Manufacturer = "BOE", Name = "NV156FHM", NativeResolution = "1920x1080", CurrentResolution = "1366x768", CurrentRefreshHz = 60, MaxRefreshHz = 60, DiagonalInches = 15.6 }],
    };

    private static readonly StorageTelemetry Hdd = new()
    {
        Model = "ST1000LM035-1RK172", Serial = "WL1A2B3C", Interface = "SATA", MediaType = "HDD", CapacityGb = 1000,
        Temperature = 41, UsedSpacePercent = 96, PowerOnHours = 21500, Health = DriveHealth.Caution,
        HealthReason = "24 sectores reasignados.", DriveLetters = ["C:"],
    };

    private static DiagnosticReport Report(bool basic) => new()
    {
        ProductVersion = "4.2",
        Customer = "Marta Pérez", Technician = "Jordi", Notes = "El cliente dice que tarda mucho en arrancar.",
        Specs = Specs(),
        Snapshot = new HardwareSnapshot
        {
            Cpu = new CpuTelemetry { PackageTemperature = 97, TotalLoad = 35 },
            Memory = new MemoryTelemetry { TotalGb = 3.8, UsedGb = 3.6, AvailableGb = 0.2, LoadPercent = 94 },
            Storage = [Hdd],
            Battery = new BatteryTelemetry { Name = "L20M3PF0", Manufacturer = "Celxpert", Model = "L20M3PF0", WearPercent = 45, DesignCapacityMwh = 47000, FullChargeCapacityMwh = 25850, CycleCount = 612 },
        },
        Repairs = [new ReportAction("Limpieza de archivos temporales", "cleanmgr /sagerun:1", DateTimeOffset.Now, CheckSeverity.Ok, "3,2 GB liberados")],
        TempHistory = Enumerable.Range(0, 30).Select(i => new TempPoint(DateTimeOffset.Now.AddMinutes(i - 30), 60 + i, i % 7 == 0 ? null : 50 + i / 2.0)).ToList(),
        Technical = !basic,
        Basic = basic,
    };

    [Fact]
    public void ClientReportShowsEquipmentProblemsAndContact()
    {
        var pages = Pages(PdfReportGenerator.Generate(Report(basic: true)));

        Assert.Equal(2, pages.Count);
        Assert.Contains("Lenovo IdeaPad Slim 3 (82XV)", pages[0]);
        Assert.Contains("Temperatura del procesador", pages[1]);
        Assert.Contains("Batería desgastada", pages[1]);
        Assert.Contains(MiviRix.Core.CompanyInfo.Email, pages[1]);
        Assert.Contains("Página 2 de 2", pages[1]);
    }

    [Fact]
    public void TechnicalReportFlowsOntoExtraPagesWithAnnex()
    {
        // Notas del técnico de unos 4.000 caracteres: su fila del resumen sigue en la página siguiente.
        var notes = Enumerable.Range(1, 520).Select(i => $"nota{i}").ToList();
        var pdf = PdfReportGenerator.Generate(Report(basic: false) with { Notes = string.Join(" ", notes) });
        var pages = Pages(pdf);

        // Seis apartados con página propia; el análisis por componentes no cabe en una.
        Assert.True(pages.Count > 6, $"{pages.Count} páginas");
        Assert.All(pages.Select((p, i) => (p, i)), x => Assert.Contains($"Página {x.i + 1} de {pages.Count}", x.p));
        Assert.DoesNotContain("nota520", pages[0]);
        var all = string.Join("\n", pages);
        Assert.Contains("ST1000LM035-1RK172", all);
        Assert.Contains("Limpieza de archivos temporales", all);
        Assert.Contains("Todas las comprobaciones", all);
        Assert.Contains("Qué hemos encontrado y qué conviene hacer ahora", all);

        // Cada palabra de las notas, en orden, en el resumen y en las observaciones de la conclusión. En el resumen,
        // dentro de su columna: 105 puntos fijos tras el margen y el relleno (26 + 12) y hasta el borde del recuadro,
        // que ocupa 1,15 partes de lo que deja el hueco de 10 entre los dos.
        using var doc = PdfDocument.Open(pdf);
        Assert.Contains("nota1 nota2 nota3", doc.GetPage(1).Text);   // con los espacios en el texto del PDF
        var words = doc.GetPages().SelectMany(p => p.GetWords()).Where(w => Regex.IsMatch(w.Text, @"^nota\d+$")).ToList();
        Assert.Equal(notes.Concat(notes), words.Select(w => w.Text));
        words = words[..notes.Count];
        Assert.Equal(143, words.Min(w => w.BoundingBox.Left), 0);
        Assert.All(words, w => Assert.True(w.BoundingBox.Right <= 26 + (595.3 - 52 - 10) * 1.15 / 2.15 - 12));
    }

    [Fact]
    public void PcSheetAndLabelPreviewShowTheMachine()
    {
        var ssd = new StorageTelemetry { Model = "Samsung SSD 980 500GB", Interface = "NVMe", MediaType = "SSD", CapacityGb = 500 };
        var sheet = PcSheet.Collect(Specs(), [Hdd, ssd]);

        var page = Assert.Single(Pages(sheet.Pdf()));
        Assert.Contains("TALLER-PC07", page);
        Assert.Contains("Intel(R) Core(TM) i5-1235U", page);
        Assert.Contains("ST1000LM035-1RK172", page);

        // Etiqueta pequeña de 62×29 mm a 400 ppp.
        var png = PcSheet.PreviewPng(sheet.SmallDocument(), 400);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, png[..8]);
        Assert.Equal(977, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
        Assert.Equal(457, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
        Assert.Contains("i5-1235U", Assert.Single(Pages(sheet.LabelSmall())));
    }

    [Fact]
    public void RepairQuoteListsFindingsAndPricesAcrossPages()
    {
        var order = new RepairOrder
        {
            Number = "R-261210-A7K", ClientName = "Marta Pérez", ClientPhone = "600 111 222",
            Brand = "Lenovo", Model = "IdeaPad Slim 3", Serial = "PF4XK2Q9", Problem = "Va muy lento y se apaga solo.",
            DiagLevel = "profundo", DiagScore = 52,
            Findings = [new DiagFinding { Severity = CheckSeverity.Critical, Title = "Temperatura del procesador", Detail = "97 °C en reposo." }],
            Lines = Enumerable.Range(1, 30).Select(i => new WorkLine { Concept = $"Trabajo {i}", Price = 10m * i, WarrantyMonths = 3 }).ToList(),
        };

        var pages = Pages(RepairPdf.Generate(order, RepairDocKind.Presupuesto));

        Assert.Equal(2, pages.Count);
        Assert.Contains("Marta Pérez", pages[0]);
        Assert.Contains("Temperatura del procesador", pages[0]);
        Assert.Contains("Trabajo 1 3 meses 10,00 €", pages[0]);
        // La tabla sigue en la segunda página con su cabecera y el total al final.
        Assert.Contains("Concepto Garantía Precio", pages[1]);
        Assert.Contains("Trabajo 30 3 meses 300,00 €", pages[1]);
        Assert.Contains("Total (IVA incluido) 4.650,00 €", pages[1]);
        Assert.Contains("Página 2 de 2", pages[1]);
    }

    [Fact]
    public void EquipmentLabelFitsOneSmallPage()
    {
        var pdf = LabelGenerator.Generate("Lenovo IdeaPad Slim 3 (82XV)", "PF4XK2Q9", "Marta Pérez", new DateTimeOffset(2026, 12, 10, 0, 0, 0, TimeSpan.Zero), 72);

        using var doc = PdfDocument.Open(pdf);
        var page = Assert.Single(doc.GetPages());
        Assert.Equal(62 * 72 / 25.4, page.Width, 0);
        var text = string.Join(" ", page.GetWords().Select(w => w.Text));
        Assert.Contains("Lenovo IdeaPad Slim 3 (82XV)", text);
        Assert.Contains("PF4XK2Q9", text);
        Assert.Contains("Marta Pérez", text);
        Assert.Contains("72/100", text);
    }

    [Fact]
    public void UpgradeAdviceCoversSmallRamHddSystemAndOldWindowsButNotAModernPc()
    {
        var old = ReportComposer.Compose(Report(basic: false)).Improvements;
        Assert.Equal(CheckSeverity.Warning, old[0].Severity);
        Assert.Equal(
            ["Memoria RAM insuficiente", "Windows está en un disco mecánico (HDD)", "Windows 10 ya no recibe actualizaciones",
             "Memoria en un solo canal", "BIOS antigua", "Resolución de la pantalla: BOE NV156FHM"],
            old.Select(f => f.Title));
        Assert.Contains("1 ranura(s) libre(s)", old[0].Solution);

        var modern = Report(basic: false) with
        {
            Specs = Specs() with
            {
                Os = new OsSpecs { Name = "Microsoft Windows 11 Pro", Build = "26100", Architecture = "64 bits" },
                Motherboard = new BoardSpecs { BiosDate = DateTimeOffset.Now.AddYears(-1) },
                Memory = new MemorySpecs { TotalGb = 32, Type = "DDR5", SlotsTotal = 2, SlotsUsed = 2, Modules = [new MemoryModule { CapacityGb = 16 }, new MemoryModule { CapacityGb = 16 }] },
                Monitors = [],
            },
            Snapshot = new HardwareSnapshot { Storage = [Hdd with { MediaType = "SSD", UsedSpacePercent = 40 }] },
        };
        Assert.Empty(ReportComposer.Compose(modern).Improvements);
    }
}
