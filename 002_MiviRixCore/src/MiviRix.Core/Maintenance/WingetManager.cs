using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using MiviRix.Core.Repairs;

namespace MiviRix.Core.Maintenance;

/// <summary>Un programa del catálogo de winget que tiene una versión nueva.</summary>
public sealed record WingetUpdate(string Name, string Id, string Current, string Available);

/// <summary>
/// winget (el gestor de paquetes de Windows): si está y para qué arquitectura instala, qué hay
/// instalado y qué se puede actualizar, instalar y actualizar programas, y qué quiere decir su
/// salida (porcentaje, fase y código de resultado).
/// </summary>
public static partial class WingetManager
{
    /// <summary>¿Está winget instalado para este usuario?</summary>
    public static bool IsAvailable => CommandRunner.IsAvailable("winget");

    public static bool IsArm => RuntimeInformation.OSArchitecture == Architecture.Arm64;

    public static bool Is64Bit => Environment.Is64BitOperatingSystem;

    /// <summary>Arquitectura del Windows, como la muestra winget.</summary>
    public static string ArchText => IsArm ? "ARM64" : Is64Bit ? "x64" : "x86";

    /// <summary>
    /// Ejecuta winget con salida UTF-8; en vivo si hay a quién pasarle las líneas. Si winget no
    /// se puede arrancar, el resultado lleva el código -1 y el motivo en el error, en lugar de
    /// una excepción: así cada programa muestra por qué no se ha podido.
    /// </summary>
    private static async Task<CommandResult> RunAsync(string[] args, TimeSpan timeout, Action<string>? onLine, CancellationToken ct)
    {
        var spec = new CommandSpec("winget", args, timeout, OutputKind.Utf8) { Live = onLine != null };
        try { return await CommandRunner.RunAsync(spec, onLine, ct); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            var now = DateTimeOffset.Now;
            return new CommandResult
            {
                Command = "winget", Arguments = string.Join(" ", args), StartTime = now, EndTime = now,
                ExitCode = -1, StandardOutput = "", StandardError = ex.GetBaseException().Message,
                TimedOut = false, Cancelled = false,
            };
        }
    }

    /// <summary>
    /// Identificadores de los programas instalados que winget conoce (de su catálogo o de la
    /// Microsoft Store), sacados de <c>winget export</c>: el listado en tabla recorta los
    /// identificadores largos. Vacío si winget no responde.
    /// </summary>
    public static async Task<HashSet<string>> InstalledIdsAsync(CancellationToken ct = default)
    {
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var file = Path.Combine(Path.GetTempPath(), $"MiviRix_winget_{Environment.ProcessId}.json");
        try
        {
            await ExportAsync(file, ct);
            if (!File.Exists(file)) return ids;
            using var doc = JsonDocument.Parse(await File.ReadAllTextAsync(file, ct));
            foreach (var source in doc.RootElement.GetProperty("Sources").EnumerateArray())
                foreach (var package in source.GetProperty("Packages").EnumerateArray())
                    if (package.TryGetProperty("PackageIdentifier", out var id) && id.GetString() is { Length: > 0 } s)
                        ids.Add(s);
        }
        catch (Exception ex) when (ex is IOException or JsonException or KeyNotFoundException or InvalidOperationException)
        {
            Diagnostics.Report("winget export", ex);
        }
        finally
        {
            try { File.Delete(file); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return ids;
    }

    /// <summary>
    /// <c>winget export</c>: los programas instalados que están en el catálogo, en un JSON que
    /// <c>winget import</c> vuelve a instalar en otro equipo.
    /// </summary>
    internal static Task<CommandResult> ExportAsync(string file, CancellationToken ct) =>
        RunAsync(["export", "-o", file, "--accept-source-agreements"], TimeSpan.FromMinutes(3), null, ct);

    /// <summary>Los programas instalados que tienen versión nueva en el catálogo (<c>winget upgrade</c>).</summary>
    public static async Task<IReadOnlyList<WingetUpdate>> UpdatesAsync(CancellationToken ct = default) =>
        Updates(await RunAsync(["upgrade", "--accept-source-agreements"], TimeSpan.FromMinutes(3), null, ct));

    /// <summary>Las filas de la salida de <c>winget upgrade</c>; si winget ha fallado sin dar ninguna, el motivo (<see cref="Describe"/>) como excepción.</summary>
    public static IReadOnlyList<WingetUpdate> Updates(CommandResult r)
    {
        var list = ParseTable(r.StandardOutput)
            .Where(row => row.Length >= 4 && row[1].Length > 0 && !row[1].EndsWith('…'))
            .Select(row => new WingetUpdate(row[0], row[1], row[2], row[3]))
            .ToList();
        if (list.Count == 0 && !r.Success && unchecked((uint)r.ExitCode) != NoUpdate) throw new InvalidOperationException(Describe(r));
        return list;
    }

    /// <summary>
    /// Las filas de la primera tabla de la salida de winget. Las columnas empiezan donde empieza
    /// cada palabra del encabezado (la línea de encima de los guiones), y la tabla acaba en la
    /// primera línea vacía o en el resumen («2 upgrades available.»).
    /// </summary>
    private static List<string[]> ParseTable(string output)
    {
        // Lo último de cada línea tras un '\r': el indicador de actividad se reescribe encima.
        var lines = output.Split('\n').Select(l => l.TrimEnd('\r')).Select(l => l[(l.LastIndexOf('\r') + 1)..]).ToList();
        var rows = new List<string[]>();
        var dashes = lines.FindIndex(l => l.Trim().Length > 10 && l.Trim().All(c => c == '-'));
        if (dashes < 1) return rows;
        var header = lines[dashes - 1];
        var starts = new List<int>();
        for (var i = 0; i < header.Length; i++)
            if (header[i] != ' ' && (i == 0 || header[i - 1] == ' ')) starts.Add(i);
        if (starts.Count < 3) return rows;
        foreach (var line in lines.Skip(dashes + 1))
        {
            if (line.Length <= starts[2] || (char.IsDigit(line[0]) && line.TrimEnd().EndsWith('.'))) break;
            rows.Add(starts.Select((start, c) => start >= line.Length ? ""
                : line[start..(c + 1 < starts.Count ? Math.Min(starts[c + 1], line.Length) : line.Length)].Trim()).ToArray());
        }
        return rows;
    }

    /// <summary>Instala un programa del catálogo, en silencio y desde su origen (winget o msstore).</summary>
    public static Task<CommandResult> InstallAsync(WingetApp app, Action<string>? onLine, CancellationToken ct = default) =>
        RunAsync(["install", "--exact", "--id", app.Id, "--source", app.Source, "--silent",
            "--accept-package-agreements", "--accept-source-agreements"], TimeSpan.FromMinutes(30), onLine ?? (_ => { }), ct);

    /// <summary>Actualiza un programa instalado a la versión del catálogo, en silencio.</summary>
    public static Task<CommandResult> UpgradeAsync(string id, Action<string>? onLine, CancellationToken ct = default) =>
        RunAsync(["upgrade", "--exact", "--id", id, "--silent",
            "--accept-package-agreements", "--accept-source-agreements"], TimeSpan.FromMinutes(30), onLine ?? (_ => { }), ct);

    /// <summary>Vuelve a descargar el catálogo de programas (cuando el del equipo está dañado o viejo).</summary>
    public static Task<CommandResult> SourceUpdateAsync(CancellationToken ct = default) =>
        RunAsync(["source", "update"], TimeSpan.FromMinutes(5), null, ct);

    // Códigos de winget (APPINSTALLER_CLI_ERROR_*), como los da el proceso.
    private const uint AlreadyInstalled = 0x8A150061, InstallAlreadyInstalled = 0x8A15010D,
        RebootToFinish = 0x8A150109, RebootToInstall = 0x8A15010A, NoUpdate = 0x8A15002B,
        NotFound = 0x8A150014, NoInstaller = 0x8A150010, InUse = 0x8A150101, InUseByApp = 0x8A150111,
        InstallRunning = 0x8A150102, FileInUse = 0x8A150103, DiskFull = 0x8A150105, NoNetwork = 0x8A150107,
        DownloadFailed = 0x8A150008, CancelledByUser = 0x8A15010C, Downgrade = 0x8A15010E,
        BlockedByPolicy = 0x8A15010F, HashMismatch = 0x8A150011, NeedsAdmin = 0x8A150019,
        SourcesInvalid = 0x8A15000B, SourceDataMissing = 0x8A15000F;

    /// <summary>El resultado de una instalación o actualización, en una frase para el usuario.</summary>
    public static string Describe(CommandResult r)
    {
        if (r.Cancelled) return "Cancelado.";
        if (r.TimedOut) return "No ha terminado en el tiempo máximo y se ha detenido.";
        if (IsSourceError(r)) return "El catálogo de programas de este equipo está dañado o sin actualizar.";
        return unchecked((uint)r.ExitCode) switch
        {
            0 => "Hecho correctamente.",
            AlreadyInstalled or InstallAlreadyInstalled => "Ya estaba instalado.",
            RebootToFinish => "Hecho: hace falta reiniciar el equipo para terminar.",
            RebootToInstall => "Hay que reiniciar el equipo antes de instalarlo.",
            NoUpdate => "No hay una versión nueva que se pueda instalar.",
            NotFound => "No está en el catálogo de programas.",
            NoInstaller => "No hay instalador para esta versión o arquitectura de Windows.",
            InUse or InUseByApp => "El programa está abierto: ciérralo y vuelve a intentarlo.",
            InstallRunning => "Hay otra instalación en marcha: espera a que termine y vuelve a intentarlo.",
            FileInUse => "Hay archivos en uso: cierra los programas abiertos y vuelve a intentarlo.",
            DiskFull => "No hay espacio suficiente en el disco.",
            NoNetwork or DownloadFailed => "No se ha podido descargar: comprueba la conexión a internet.",
            CancelledByUser => "Se ha cancelado la instalación.",
            Downgrade => "Ya hay instalada una versión más nueva.",
            BlockedByPolicy => "Una directiva de la empresa impide instalarlo.",
            HashMismatch => "El instalador descargado no coincide con el del catálogo y se ha descartado por seguridad.",
            NeedsAdmin => "Hace falta abrir MiviRix como administrador.",
            _ when r.ExitCode == -1 && r.StandardError.Length > 0 => "No se ha podido ejecutar winget: " + r.StandardError,
            _ => ResultInterpreter.Explain(r.ExitCode) ?? $"No se ha podido completar (código 0x{r.ExitCode:X8}).",
        };
    }

    /// <summary>
    /// ¿Ha fallado porque el catálogo del equipo está dañado o a medias? («Failed when searching
    /// source», 0x8a15000f). Se arregla con <see cref="SourceUpdateAsync"/> y se reintenta.
    /// </summary>
    public static bool IsSourceError(CommandResult r)
    {
        if (unchecked((uint)r.ExitCode) is SourcesInvalid or SourceDataMissing) return true;
        var text = ResultInterpreter.Norm(r.Output); // winget habla en el idioma de Windows
        return text.Contains("searching source") || text.Contains("buscar en el origen") || text.Contains("0x8a15000f");
    }

    /// <summary>
    /// El avance (0-100) de una línea de progreso de winget: «  ███▒▒▒  45%» o, en las
    /// descargas, «  ███▒▒▒  12.0 MB / 80.5 MB». Null si la línea no lo lleva.
    /// </summary>
    public static double? ParsePercent(string line)
    {
        var m = PercentRegex().Match(line);
        if (m.Success && Number(m.Groups[1].Value) is { } pct && pct <= 100) return pct;
        m = SizeRegex().Match(line);
        if (m.Success && Number(m.Groups[1].Value) is { } done && Number(m.Groups[3].Value) is { } total)
        {
            var bytes = total * Unit(m.Groups[4].Value);
            if (bytes > 0) return Math.Min(100, done * Unit(m.Groups[2].Value) / bytes * 100);
        }
        return null;
    }

    private static double? Number(string s) =>
        double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;

    private static double Unit(string u) => u.ToUpperInvariant() switch
    {
        "KB" => 1024d, "MB" => 1024d * 1024, "GB" => 1024d * 1024 * 1024, _ => 1d,
    };

    // «%20» y demás escapes de las direcciones de descarga no son porcentajes.
    [GeneratedRegex(@"(\d{1,3}(?:[.,]\d+)?)\s?%(?![0-9A-Fa-f]{2})")]
    private static partial Regex PercentRegex();

    [GeneratedRegex(@"([\d.,]+)\s*(B|KB|MB|GB)\s*/\s*([\d.,]+)\s*(B|KB|MB|GB)", RegexOptions.IgnoreCase)]
    private static partial Regex SizeRegex();

    /// <summary>
    /// Cuánto se ha avanzado (0-1) según la fase que anuncia winget cuando no hay porcentaje:
    /// encontrado, descargando, hash comprobado, extrayendo, instalando, instalado. En inglés y
    /// en español. Null si la línea no es de fase.
    /// </summary>
    public static double? PhaseOf(string line)
    {
        var t = ResultInterpreter.Norm(line.Trim());
        if (t.StartsWith("found ") || t.StartsWith("encontrado ") || t.StartsWith("se encontro ")) return 0.05;
        if (t.StartsWith("downloading ") || t.StartsWith("descargando ")) return 0.1;
        if (t.Contains("installer hash") || t.Contains("hash del instalador")) return 0.6;
        if (t.StartsWith("extracting") || t.StartsWith("extrayendo")) return 0.65;
        if (t.StartsWith("starting package install") || t.StartsWith("iniciando la instalacion")
            || t.StartsWith("iniciando instalacion")) return 0.7;
        if (t.StartsWith("successfully installed") || t.StartsWith("instalado correctamente")
            || t.StartsWith("se instalo correctamente")) return 1.0;
        return null;
    }
}
