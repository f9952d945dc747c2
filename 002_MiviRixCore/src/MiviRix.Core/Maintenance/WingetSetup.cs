using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using MiviRix.Core.Repairs;

namespace MiviRix.Core.Maintenance;

/// <summary>
/// Comprueba y activa winget (el instalador de programas de Microsoft) en equipos de clientes.
///
/// La realidad que motiva esto: en Windows 10 y 11 el "Instalador de aplicaciones" EXISTE pero
/// viene sin activar. No hay nada roto que arreglar: solo hay que registrarlo para este usuario.
/// Si el equipo no tiene el paquete (Windows anterior, equipo recién formateado, Windows
/// recortado), se instala el propio paquete oficial de Microsoft. 100% legal y sin desactivar
/// la protección: es la misma operación que hace Microsoft, solo que desde PowerShell.
/// </summary>
public sealed record WingetCheck(WingetState State, Version? Version = null)
{
    public bool IsOk    => State == WingetState.Ok;
    public string Message => State switch
    {
        WingetState.Ok             => "",
        WingetState.WindowsTooOld  => "Este Windows es demasiado antiguo para winget (el instalador de programas de Microsoft). " +
                                      "Actualiza Windows 10 con Windows Update y vuelve a intentarlo.",
        WingetState.TooOld         => "La versión de winget de este equipo es demasiado antigua y ya no funciona con el catálogo actual. " +
                                      "Pulsa Arreglarlo para instalar la versión oficial nueva.",
        _                          => "Este equipo no tiene winget (el Instalador de aplicaciones de Microsoft) o no está activado. " +
                                      "Pulsa Arreglarlo: MiviRix lo activa o lo instala desde Microsoft.",
    };
}

public static class WingetSetup
{
    /// <summary>FamilyName del paquete del Instalador de aplicaciones.</summary>
    public const string FamilyName = "Microsoft.DesktopAppInstaller_8wekyb3d8bbwe";

    private const string Release = "https://github.com/microsoft/winget-cli/releases/latest/download/";
    private const string BundleUrl = Release + FamilyName + ".msixbundle";
    private const string DepsUrl = Release + "DesktopAppInstaller_Dependencies.zip";

    /// <summary>Lo que ocupa la descarga de los componentes (solo la primera vez).</summary>
    public const int DownloadMegabytes = 320;

    /// <summary>Versión mínima de winget que se da por buena.</summary>
    public static readonly Version MinVersion = new(1, 6);

    /// <summary>Winget necesita Windows 10 (1809) o superior; el resto de SO quedan fuera.</summary>
    public static bool WindowsSupportsWinget =>
        Environment.OSVersion.Version.Major > 10 ||
        Environment.OSVersion.Version.Build >= 17763;

    /// <summary>Versión de winget instalada en este equipo, o null si no está disponible.</summary>
    public static async Task<Version?> VersionAsync(CancellationToken ct)
    {
        if (!WingetManager.IsAvailable) return null;
        try
        {
            var r = await CommandRunner.RunAsync(new CommandSpec("winget", ["--version"],
                TimeSpan.FromSeconds(30), OutputKind.Utf8), ct: ct);
            // "v1.7.11261" -> 1.7.11261
            return ParseVersion(r.StandardOutput);
        }
        catch (Exception) { return null; }
    }

    /// <summary>"v1.7.11261" / "winget v1.4.10033" -> 1.7.11261. Null si no hay versión.</summary>
    internal static Version? ParseVersion(string text)
    {
        var m = Regex.Match(text, @"v?(\d+)\.(\d+)(?:\.(\d+))?");
        return m.Success
            ? new Version(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value),
                          m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0)
            : null;
    }

    public static async Task<WingetCheck> CheckAsync(CancellationToken ct = default)
    {
        if (!WindowsSupportsWinget)
            return new WingetCheck(WingetState.WindowsTooOld, null);
        if (!WingetManager.IsAvailable)
            return new WingetCheck(WingetState.Missing, null);
        var version = await VersionAsync(ct);
        if (version is null)
            return new WingetCheck(WingetState.Missing, null);   // paquete en el disco, sin activar
        return new WingetCheck(version < MinVersion ? WingetState.TooOld : WingetState.Ok, version);
    }

    // ── Activación e instalación ──────────────────────────────────

    private static Task<CommandResult> PowerShell(string body, TimeSpan timeout, CancellationToken ct)
    {
        const string OkMarker = "TP_OK", ErrMarker = "TP_ERR";

        var script = "[Console]::OutputEncoding=[Text.Encoding]::UTF8; "
            + "$ProgressPreference='SilentlyContinue'; $ErrorActionPreference='Stop'; try { "
            + body
            // Un éxito que no se nombra se confunde con no haberse ejecutado nada.
            + "; '" + OkMarker + "' } catch { '" + ErrMarker + ": 0x' + ('{0:X8}' -f $_.Exception.HResult) + ' ' + $_.Exception.Message; exit 1 }";
        return CommandRunner.RunAsync(new CommandSpec("powershell",
            ["-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Bypass", "-Command", script],
            timeout, OutputKind.Utf8), ct: ct);
    }

    /// <summary>Comilla simple de PowerShell: un apóstrofe puede aparecer en el perfil o en el temporal.</summary>
    private static string Quote(string path) => "'" + path.Replace("'", "''") + "'";

    /// <summary>
    /// El registro de lo que ha pasado: sin esto, cuando el PowerShell se cierra en silencio
    /// solo le queda al cliente repetir el intento a ver si esta vez pasa algo.
    /// </summary>
    public static string LogFile => Path.Combine(AppData.Logs, "winget_instalacion.txt");

    private static void Log(StringBuilder log, string line) =>
        log.AppendLine($"{DateTime.Now:HH:mm:ss} {line}");

    private static void Log(StringBuilder log, string what, CommandResult r) =>
        Log(log, $"{what}: salida {r.ExitCode}{(r.TimedOut ? " (tiempo agotado)" : "")}\n{r.StandardOutput}\n{r.StandardError}".TrimEnd());

    private static void SaveLog(StringBuilder log)
    {
        try
        {
            Directory.CreateDirectory(AppData.Logs);
            File.WriteAllText(LogFile, log.ToString());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Caso 2: el paquete ya está en el equipo y solo hay que "registrarlo" para este usuario.
    ///
    /// No toca programas, controladores ni servicios.
    /// </summary>
    public static async Task<bool> RegisterAsync(CancellationToken ct = default)
    {
        var log = new StringBuilder();
        Log(log, $"Activar winget · Windows {Environment.OSVersion.Version} · {WingetManager.ArchText}");

        // Primero la forma limpia: registrar el paquete que ya está instalado.
        var r = await PowerShell(
            $"Add-AppxPackage -RegisterByFamilyName -MainPackage {FamilyName}", TimeSpan.FromMinutes(3), ct);
        Log(log, "RegisterByFamilyName", r);

        // Si no encuentra la familia registrada, la registra desde su manifiesto.
        if (!WingetManager.IsAvailable)
        {
            r = await PowerShell(
                "$p = Get-AppxPackage Microsoft.DesktopAppInstaller | Select-Object -First 1; " +
                "if (-not $p) { throw 'El Instalador de aplicaciones no esta en este Windows' }; " +
                "Add-AppxPackage -DisableDevelopmentMode -Register (Join-Path $p.InstallLocation 'AppxManifest.xml')",
                TimeSpan.FromMinutes(3), ct);
            Log(log, "Register manifest", r);
        }

        // El fichero tiene que estar, pero la ejecución de la aplicación (alias en
        // WindowsApps) puede tardar un instante en estar disponible: insistimos.
        for (var i = 0; i < 10 && !WingetManager.IsAvailable; i++)
            await Task.Delay(500, ct);

        Log(log, $"winget disponible: {WingetManager.IsAvailable}");
        SaveLog(log);
        return WingetManager.IsAvailable;
    }

    /// <summary>
    /// Las dependencias llegan en un zip con un paquete por arquitectura (x64, x86, arm64...).
    /// Hay que quedarse solo con la que corresponde a este equipo.
    /// </summary>
    private static string ArchToken =>
        WingetManager.IsArm ? "arm64" : (WingetManager.Is64Bit ? "x64" : "x86");

    /// <summary>
    /// ¿Este fichero del zip es un paquete (.appx o .msix) de la arquitectura que toca?
    ///
    /// La arquitectura se busca en la ruta como palabra suelta, separada por "\", "/", "_" o ".".
    /// </summary>
    internal static bool IsForArch(string entryPath, string arch) =>
        (entryPath.EndsWith(".appx", StringComparison.OrdinalIgnoreCase)
         || entryPath.EndsWith(".msix", StringComparison.OrdinalIgnoreCase)) &&
        Regex.IsMatch(entryPath, @"(^|[\\/_.])" + arch + @"([\\/_.]|$)",
            RegexOptions.IgnoreCase);

    /// <summary>
    /// Caso 1: el equipo no tiene el paquete. Se instala el de Microsoft.
    ///
    /// No se desactiva SmartScreen ni nada de eso: se baja de GitHub (la
    /// publicación oficial de Microsoft) y se registra para este usuario.
    /// </summary>
    public static async Task<string?> InstallFromMicrosoftAsync(
        IProgress<(string Status, double Fraction)>? progress, CancellationToken ct = default)
    {
        var dir = Path.Combine(Path.GetTempPath(), "MiviRix", "winget");
        var log = new StringBuilder();
        Log(log, $"Instalar winget · Windows {Environment.OSVersion.Version} · {WingetManager.ArchText} · admin {ActionLog.IsElevated}");
        try
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);

            var bundle = Path.Combine(dir, "AppInstaller.msixbundle");
            var zip = Path.Combine(dir, "deps.zip");
            var deps = Path.Combine(dir, "deps");

            using (var http = new HttpClient { Timeout = TimeSpan.FromMinutes(30) })
            {
                http.DefaultRequestHeaders.UserAgent.ParseAdd("MiviRix");

                await DownloadAsync(http, DepsUrl, zip,
                    f => progress?.Report(("Descargando los componentes de Microsoft...", f * 0.3)), ct);
                await DownloadAsync(http, BundleUrl, bundle,
                    f => progress?.Report(("Descargando el Instalador de aplicaciones de Microsoft...", 0.3 + f * 0.6)), ct);
            }
            Log(log, $"Descargado: componentes {new FileInfo(zip).Length:N0} bytes, instalador {new FileInfo(bundle).Length:N0} bytes");

            progress?.Report(("Preparando la instalación...", 0.9));
            Directory.CreateDirectory(deps);
            using (var za = ZipFile.OpenRead(zip))
            {
                // Solo los paquetes de la arquitectura de este equipo.
                foreach (var e in za.Entries.Where(e => IsForArch(e.FullName, ArchToken)))
                {
                    e.ExtractToFile(Path.Combine(deps, Path.GetFileName(e.FullName)), overwrite: true);
                    Log(log, "Componente: " + e.FullName);
                }
            }

            // 80073D06: ya hay uno instalado y más nuevo → su estado es correcto, no hay nada
            // que arreglar. PowerShell lo declara error; lo anotamos y seguimos.
            progress?.Report(("Instalando los componentes de Microsoft...", 0.92));
            var depResult = await PowerShell(
                "foreach ($x in @(Get-ChildItem -LiteralPath " + Quote(deps) + " -File | Sort-Object Name)) { " +
                "try { Add-AppxPackage -Path $x.FullName -ErrorAction Stop; 'DEP_OK ' + $x.Name } " +
                "catch { $h = '{0:X8}' -f $_.Exception.HResult; $m = $_.Exception.Message; " +
                "if ($h -eq '80073D06' -or $m -match '80073D06') { 'DEP_NUEVA ' + $x.Name } " +
                "else { 'DEP_ERR ' + $x.Name + ' 0x' + $h + ' ' + $m } } }",
                TimeSpan.FromMinutes(10), ct);
            Log(log, "Componentes", depResult);

            progress?.Report(("Instalando winget...", 0.96));
            var r = await PowerShell(
                $"Add-AppxPackage -Path {Quote(bundle)} -ForceApplicationShutdown",
                TimeSpan.FromMinutes(10), ct);
            Log(log, "Instalador de aplicaciones", r);

            // Si falla, se repite pasándole al instalador las dependencias extraídas del zip.
            if (!r.StandardOutput.Contains("TP_OK") && Directory.GetFiles(deps).Length > 0)
            {
                r = await PowerShell(
                    $"Add-AppxPackage -Path {Quote(bundle)} -DependencyPath @(Get-ChildItem -LiteralPath {Quote(deps)} -File | ForEach-Object FullName) -ForceApplicationShutdown",
                    TimeSpan.FromMinutes(10), ct);
                Log(log, "Segundo intento", r);
            }

            if (r.StandardOutput.Contains("TP_OK") && !WingetManager.IsAvailable)
                await RegisterAsync(ct);   // suele quedar instalado y de paso se registra

            for (var i = 0; i < 10 && !WingetManager.IsAvailable; i++)
                await Task.Delay(500, ct);
            Log(log, $"winget disponible: {WingetManager.IsAvailable}");
            if (WingetManager.IsAvailable)
            {
                progress?.Report(("winget listo.", 1));
                return null;
            }

            var depErrors = string.Join(" ", depResult.StandardOutput.Split('\n')
                .Where(l => l.StartsWith("DEP_ERR")).Select(l => l.Trim()));
            return DescribeInstallError(r, depErrors);
        }
        catch (OperationCanceledException)
        {
            Log(log, "Cancelado");
            throw;
        }
        catch (HttpRequestException ex)
        {
            Log(log, ex.ToString());
            return "No se ha podido descargar winget de Microsoft. Comprueba la conexión y la fecha del equipo. " + Detail(ex);
        }
        catch (Exception ex)
        {
            Log(log, ex.ToString());
            return "No se ha podido instalar winget. " + Detail(ex);
        }
        finally
        {
            SaveLog(log);
            try { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
    }

    private static string Detail(Exception ex)
    {
        var inner = ex.GetBaseException();
        var msg = inner.Message.Trim();
        return $"({inner.GetType().Name} 0x{inner.HResult:X8}{(msg.Length > 0 ? ": " + msg : "")})";
    }

    private static async Task DownloadAsync(HttpClient http, string url, string file,
        Action<double> onFraction, CancellationToken ct)
    {
        using var resp = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        resp.EnsureSuccessStatusCode();

        var total = resp.Content.Headers.ContentLength ?? 0L;
        long done = 0;
        var buf = new byte[81920];
        var tick = 0;   // 320 MB con buffer de 80 KB son ~4000 vueltas: sobra con cada 64
        await using var src = await resp.Content.ReadAsStreamAsync(ct);
        await using var dst = File.Create(file);
        int n;
        while ((n = await src.ReadAsync(buf, ct)) > 0)
        {
            await dst.WriteAsync(buf.AsMemory(0, n), ct);
            done += n;
            if (total > 0 && ++tick % 64 == 0) onFraction((double)done / total);
        }
        onFraction(1);
    }

    /// <summary>
    /// Convierte los códigos de winget/appx en algo accionable, y añade el texto original
    /// para que el técnico sepa qué ha pasado.
    /// </summary>
    internal static string DescribeInstallError(CommandResult r, string depErrors = "")
    {
        var text = (r.StandardOutput.Replace("TP_ERR:", "").Replace("TP_OK", "")
                    + " " + r.StandardError + " " + depErrors).Trim();
        var key = text.ToLowerInvariant();
        var what =
            key.Contains("80073cff") || key.Contains("sideload") || key.Contains("transferir")
                || key.Contains("directiva") || key.Contains("policy")
                ? "Windows no deja instalar paquetes fuera de la Tienda en este equipo (directiva " +
                  "de empresa). Pide al administrador que active la instalación de aplicaciones o " +
                  "instala winget desde la Microsoft Store."
            : key.Contains("80073d02") || key.Contains("en uso") || key.Contains("in use")
                ? "Hay que cerrar las aplicaciones abiertas (y la Microsoft Store) y volver a intentarlo."
            : key.Contains("80073cf3") || key.Contains("80073cfd") || key.Contains("80073d19")
                || key.Contains("dependen")
                ? "Este Windows necesita actualizarse antes de instalar winget. Pasa Windows Update y vuelve a intentarlo."
            : key.Contains("80073cf0") || key.Contains("80073cf6") || key.Contains("80070005")
                || key.Contains("acceso denegado") || key.Contains("access is denied")
                ? "Windows no ha dejado instalar el paquete en este usuario. Prueba desde la Microsoft Store o con otra cuenta de administrador."
            : key.Contains("80073d06") // una versión igual o más nueva ya está instalada.
                ? "Ya hay una versión más nueva instalada, pero no está activada para este usuario. Reinicia el equipo y vuelve a intentarlo."
            : "No se ha podido instalar winget.";

        // El técnico también necesita los datos: un mensaje genérico no sirve para diagnosticar.
        var detail = text.Length == 0
            ? $"(PowerShell terminó con el código {r.ExitCode} sin dar más datos)"
            : "(" + (text.Length > 400 ? text[..400] + "..." : text) + ")";
        return what + " " + detail;
    }

    /// <summary>
    /// Diferencia entre la hora del equipo y la de un servidor de Microsoft, según la cabecera
    /// Date de su respuesta. Null si no se ha podido saber.
    /// </summary>
    public static async Task<TimeSpan?> ClockSkewAsync(CancellationToken ct = default)
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
            using var resp = await http.GetAsync(
                "http://www.msftconnecttest.com/connecttest.txt", HttpCompletionOption.ResponseHeadersRead, ct);
            if (resp.Headers.Date is not { } server) return null;
            return DateTimeOffset.UtcNow - server;
        }
        catch (Exception) when (!ct.IsCancellationRequested) { return null; }
    }

    /// <summary>
    /// ¿Tiene el reloj tan mal puesto como para que se nieguen las conexiones seguras?
    /// Se da por mal puesto con más de 24 horas de diferencia.
    /// </summary>
    public static bool ClockIsWrong(TimeSpan? skew) => skew is { } s && Math.Abs(s.TotalHours) > 24;
}
