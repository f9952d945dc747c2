using MiviRix.Core.Maintenance;
using MiviRix.Core.Repairs;

namespace MiviRix.Core.Tests;

public class WingetManagerTests
{
    private static CommandResult Result(uint code, string output = "", string error = "", bool cancelled = false) => new()
    {
        Command = "winget", Arguments = "install --exact --id Google.Chrome", StartTime = DateTimeOffset.Now, EndTime = DateTimeOffset.Now,
        ExitCode = unchecked((int)code), StandardOutput = output, StandardError = error, TimedOut = false, Cancelled = cancelled,
    };

    [Theory]
    [InlineData("  ██████████████▒▒▒▒▒▒▒▒▒▒▒▒▒▒▒▒  45%", 45.0)]
    [InlineData("  ███████████████▒▒▒▒▒▒▒▒▒▒▒▒▒▒▒  1024 KB / 2,00 MB", 50.0)]
    public void ParsePercentReadsBarsAndDownloadedSizes(string line, double expected)
    {
        Assert.Equal(expected, WingetManager.ParsePercent(line)!.Value, 3);
    }

    [Fact]
    public void ParsePercentIgnoresLinesWithoutProgress()
    {
        Assert.Null(WingetManager.ParsePercent("Downloading https://github.com/obsproject/obs-studio/releases/download/30.2.3/OBS-Studio-30.2%20Full-Installer-x64.exe"));
    }

    [Fact]
    public void PhaseOfFollowsAnInstallInEnglishAndSpanish()
    {
        string[] english =
        [
            "Found Google Chrome [Google.Chrome] Version 131.0.6778.86",
            "Downloading https://dl.google.com/dl/chrome/install/googlechromestandaloneenterprise64.msi",
            "Successfully verified installer hash",
            "Starting package install...",
            "Successfully installed",
        ];
        string[] spanish =
        [
            "Encontrado Google Chrome [Google.Chrome] Versión 131.0.6778.86",
            "Descargando https://dl.google.com/dl/chrome/install/googlechromestandaloneenterprise64.msi",
            "Hash del instalador verificado correctamente",
            "Iniciando la instalación del paquete...",
            "Instalado correctamente",
        ];
        double[] expected = [0.05, 0.1, 0.6, 0.7, 1.0];

        Assert.Equal(expected, english.Select(l => WingetManager.PhaseOf(l)!.Value));
        Assert.Equal(expected, spanish.Select(l => WingetManager.PhaseOf(l)!.Value));
        Assert.Null(WingetManager.PhaseOf("This application is licensed to you by its owner."));
        Assert.Null(WingetManager.PhaseOf("No installed package found matching input criteria."));
    }

    [Fact]
    public void DescribeExplainsWingetCodes()
    {
        Assert.Equal("Ya estaba instalado.", WingetManager.Describe(Result(0x8A150061, "Found an existing package already installed.")));
        Assert.Equal("Cancelado.", WingetManager.Describe(Result(0xFFFFFFFF, cancelled: true)));
    }

    [Fact]
    public void DescribeFallsBackToTheCodeOrTheReasonWingetDidNotRun()
    {
        Assert.Equal("Acceso denegado: hace falta ejecutar MiviRix como administrador.", WingetManager.Describe(Result(0x80070005)));
        Assert.Equal("No se ha podido completar (código 0x8A150042).", WingetManager.Describe(Result(0x8A150042)));
        Assert.Equal("No se ha podido ejecutar winget: winget no está disponible en este Windows.",
            WingetManager.Describe(Result(0xFFFFFFFF, error: "winget no está disponible en este Windows.")));
    }

    [Fact]
    public void IsSourceErrorRecognisesABrokenCatalogue()
    {
        var broken = Result(0x8A15000F,
            "Failed when searching source: winget\nAn unexpected error occurred while executing the command:\n0x8a15000f : Data required by the source is missing");
        var textOnly = Result(0x8A150014, "Failed when searching source: msstore\nNo package found matching input criteria.");
        var notFound = Result(0x8A150014, "No package found matching input criteria.");

        Assert.True(WingetManager.IsSourceError(broken));
        Assert.True(WingetManager.IsSourceError(textOnly));
        Assert.False(WingetManager.IsSourceError(notFound));
        Assert.Equal("El catálogo de programas de este equipo está dañado o sin actualizar.", WingetManager.Describe(broken));
    }

    [Fact]
    public void UpdatesEndAtTheSummaryAndSayWhyWingetFailed()
    {
        // Nombre e identificador cortos: la línea del resumen pasa de la tercera columna.
        const string output = "Name Id      Version Available Source\n" +
                              "-------------------------------------\n" +
                              "Git  Git.Git 2.45.1  2.46.0    winget\n" +
                              "1 upgrades available.\n";
        Assert.Equal([new WingetUpdate("Git", "Git.Git", "2.45.1", "2.46.0")], WingetManager.Updates(Result(0, output)));

        var broken = Result(0x8A15000F, "Failed when searching source: winget");
        Assert.Equal(WingetManager.Describe(broken), Assert.Throws<InvalidOperationException>(() => WingetManager.Updates(broken)).Message);
        Assert.Empty(WingetManager.Updates(Result(0x8A15002B, "No available upgrade found.")));
    }

    [Fact]
    public void PackHasUniqueIdsProfilesPointIntoItAndDriverToolsAreThere()
    {
        Assert.Equal(WingetManager.Pack.Count, WingetManager.Pack.Select(a => a.Id).Distinct().Count());
        Assert.All(WingetManager.Profiles.SelectMany(p => p.Ids), id => Assert.Contains(WingetManager.Pack, a => a.Id == id));
        Assert.All(DriverUpdates.OemTools, t => Assert.Contains(WingetManager.Pack, a => a.Id == t.WingetId));
        Assert.Contains(WingetManager.Pack, a => a.Id == "IObit.DriverBooster" && !a.Recommended && a.Note.Length > 0);
    }
}
