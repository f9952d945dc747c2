using MiviRix.Core.Maintenance;
using MiviRix.Core.Repairs;

namespace MiviRix.Core.Tests;

/// <summary>Pruebas que cambian las carpetas del usuario (AppData, XDG_*): no corren a la vez que otras.</summary>
[CollectionDefinition(nameof(UserFolders), DisableParallelization = true)]
public sealed class UserFolders;

[Collection(nameof(UserFolders))]
public sealed class ActionLogTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("mivirix-registro-").FullName;
    private readonly string _previous = AppData.Folder;

    public ActionLogTests() => AppData.Folder = _root;

    public void Dispose()
    {
        AppData.Folder = _previous;
        Directory.Delete(_root, true);
    }

    [Fact]
    public void WriteSavesTheRepairWithEachCommandAndNotesIt()
    {
        var definition = RepairCatalog.Find("chkdsk-scan")!;
        var outcome = new RepairOutcome(RepairStatus.Problema, "Hay errores que no se pueden corregir con Windows en marcha.", "chkdsk D: /scan · código 3");
        CommandResult[] results =
        [
            new()
            {
                Command = "chkdsk", Arguments = "D: /scan", StartTime = DateTimeOffset.Now, EndTime = DateTimeOffset.Now,
                ExitCode = 3, StandardOutput = "Windows ha encontrado problemas que deben corregirse sin conexión.", StandardError = "",
                TimedOut = false, Cancelled = false,
            },
        ];

        var file = ActionLog.Write(definition, "D:", outcome, results);

        Assert.NotNull(file);
        Assert.Equal(ActionLog.FolderFor(Environment.MachineName), Path.GetDirectoryName(file));
        var text = File.ReadAllText(file);
        Assert.Contains("Reparación: Comprobar disco (chkdsk-scan)", text);
        Assert.Contains("Orden:      chkdsk D: /scan", text);
        Assert.Contains("Resultado:  Problema · Hay errores que no se pueden corregir con Windows en marcha.", text);
        Assert.Contains("> chkdsk D: /scan", text);
        Assert.Contains("código 3 (0x00000003)", text);
        Assert.Contains("Windows ha encontrado problemas que deben corregirse sin conexión.", text);
        Assert.Contains("Reparación: Comprobar disco · Problema",
            File.ReadAllText(Path.Combine(ActionLog.FolderFor(Environment.MachineName), "acciones.log")));
    }

    [Fact]
    public void WriteReturnsNullWhenTheLogCannotBeWritten()
    {
        // Una carpeta de logs que es un archivo: no se puede crear el registro.
        File.WriteAllText(Path.Combine(_root, "Logs"), "");
        var outcome = new RepairOutcome(RepairStatus.Correcto, "Hecho.");

        Assert.Null(ActionLog.Write(RepairCatalog.Find("dns-flush")!, null, outcome, []));
    }
}

[Collection(nameof(UserFolders))]
public sealed class DataExportTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("mivirix-datos-").FullName;
    private readonly string? _data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string? _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public DataExportTests()
    {
        // Fuera de Windows, LocalApplicationData y ApplicationData salen de estas variables.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "roaming"));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _data);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
        Directory.Delete(_root, true);
    }

    private static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    [Fact]
    public async Task ExportCopiesTheBookmarksOfEachBrowserProfile()
    {
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
        var roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
        // Donde no se usan las variables XDG (Windows) la prueba se para aquí, antes de tocar las carpetas reales.
        Assert.StartsWith(_root, local);
        Write(Path.Combine(local, "Google", "Chrome", "User Data", "Default", "Bookmarks"), "{\"roots\":{}}");
        Write(Path.Combine(local, "Google", "Chrome", "User Data", "Profile 1", "Bookmarks"), "{\"roots\":{\"perfil\":1}}");
        Write(Path.Combine(local, "Google", "Chrome", "User Data", "Default", "History"), "no se copia");
        Write(Path.Combine(roaming, "Mozilla", "Firefox", "Profiles", "abcd.default-release", "places.sqlite"), "sqlite");
        Write(Path.Combine(roaming, "Mozilla", "Firefox", "Profiles", "abcd.default-release", "bookmarkbackups", "bookmarks-2025-03-10.jsonlz4"), "lz4");
        var progress = new List<double>();

        var folder = DataExport.NewFolder(Path.Combine(_root, "usb"));
        var lines = (await DataExport.ExportAsync(folder, ["favoritos"], (p, _) => progress.Add(p), CancellationToken.None)).ToList();

        var saved = Path.Combine(folder, "Favoritos");
        Assert.StartsWith(Path.Combine(_root, "usb", "MiviRix_Datos_" + Environment.MachineName + "_"), folder);
        Assert.Equal($"Favoritos de los navegadores: Chrome, Firefox (en {saved})", lines.Single());
        Assert.Equal("{\"roots\":{\"perfil\":1}}", File.ReadAllText(Path.Combine(saved, "Chrome", "Profile 1", "Bookmarks")));
        Assert.True(File.Exists(Path.Combine(saved, "Chrome", "Default", "Bookmarks")));
        Assert.False(File.Exists(Path.Combine(saved, "Chrome", "Default", "History")));
        Assert.True(File.Exists(Path.Combine(saved, "Firefox", "abcd.default-release", "places.sqlite")));
        Assert.True(File.Exists(Path.Combine(saved, "Firefox", "abcd.default-release", "bookmarkbackups", "bookmarks-2025-03-10.jsonlz4")));
        Assert.Equal([0.0, 100.0], progress);
    }

    [Fact]
    public async Task ExportSaysWhenThereIsNothingToSave()
    {
        var lines = await DataExport.ExportAsync(DataExport.NewFolder(_root), ["favoritos"], null, CancellationToken.None);

        Assert.Equal("Favoritos de los navegadores: no se ha encontrado ningún navegador con favoritos.", lines.Single());
    }
}
