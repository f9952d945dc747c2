using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Workshop;

namespace MiviRix.Core.Tests;

// Tr cambia el idioma (y la cultura) de todo el proceso: estas pruebas van solas, después de las demás.
[CollectionDefinition("Idioma", DisableParallelization = true)]
public sealed class LanguageCollection;

[Collection("Idioma")]
public class TranslationTests
{
    [Fact]
    public void EnglishResourceTranslatesTitlesAndTemplatesAndSpanishComesBack()
    {
        Assert.Contains(AppLanguage.En, Tr.Available);
        try
        {
            Tr.SetLanguage(AppLanguage.En);
            Assert.Equal("Restore point", Tr.T("Punto de restauración"));
            Assert.Equal("Every day at 08:30", Tr.F("Cada día a las {0}", "08:30"));
            Assert.Equal("Texto que no está en el archivo", Tr.T("Texto que no está en el archivo"));
        }
        finally { Tr.SetLanguage(AppLanguage.Es); }
        Assert.Equal("Punto de restauración", Tr.T("Punto de restauración"));
        Assert.Equal("Cada día a las 08:30", Tr.F("Cada día a las {0}", "08:30"));
    }

    [Fact]
    public void ReportsInEnglishDateAndWholeLabels()
    {
        try
        {
            Tr.SetLanguage(AppLanguage.En);
            var report = new DiagnosticReport
            {
                GeneratedAt = new DateTimeOffset(2026, 12, 10, 9, 0, 0, TimeSpan.Zero), Basic = true,
                Specs = new SystemSpecs { ComputerName = "PC-TALLER" }, Snapshot = new HardwareSnapshot(),
            };
            var first = ReportPdfTests.Pages(PdfReportGenerator.Generate(report))[0];
            Assert.Contains("10 December 2026", first);
            Assert.Contains("Your PC report", first);

            // "Estado al recibirlo" entero, no "Status al recibirlo" por una plantilla de una palabra.
            var intake = ReportPdfTests.Pages(RepairPdf.Generate(new RepairOrder { Problem = "No enciende", Condition = "Tapa rayada" }, RepairDocKind.Entrada))[0];
            Assert.Contains("Condition on arrival", intake);
        }
        finally { Tr.SetLanguage(AppLanguage.Es); }
    }
}
