/*
 * Finds and installs drivers three ways: Windows Update Agent COM objects created by ProgID and
 * driven through `dynamic` calls, a vendor command-line updater run as a child process, and a
 * downloaded installer archive extracted into a folder. Both Windows Update methods run the same
 * search criteria, and installing matches results by update ID, so the IDs returned by
 * SearchWindowsUpdate are what InstallWindowsUpdate expects. ToolsFor picks entries from the
 * OemTools table by brand text and a CPU flag. DownloadSdioAsync streams the archive to a
 * temporary file, caps its size, optionally checks a hash, extracts it, deletes the archive and
 * then relies on FindSdio to return the executable.
 */
using System.Diagnostics;

namespace MiviRix.Core.Repairs;

/// <summary>Drivers de verdad: los que pasan por Windows Update y por las herramientas del fabricante.</summary>
public static class DriverUpdates
{
    /// <summary>Drivers publicados en Windows Update que la máquina todavía no tiene y que no se han ocultado.
    /// Es lo mismo que mira Windows Update cuando le pides que actualice los drivers.</summary>
    private const string DriverQuery = "IsInstalled=0 and Type='Driver' and IsHidden=0";

    /// <summary>
    /// Passing true to GetTypeFromProgID makes a missing Windows Update Agent throw here instead of
    /// returning null.
    /// </summary>
    private static dynamic NewSession()
    {
        dynamic session = Activator.CreateInstance(Type.GetTypeFromProgID("Microsoft.Update.Session", true)!)!;
        session.ClientApplicationID = "MiviRix";
        return session;
    }

    public static List<WuDriver> SearchWindowsUpdate()
    {
        var session = NewSession();
        var searcher = session.CreateUpdateSearcher();
        dynamic result = searcher.Search(DriverQuery);
        var found = new List<WuDriver>();
        // Count is read once into n, and COM collection items are fetched by index through
        // Item(i).
        for (int i = 0, n = result.Updates.Count; i < n; i++)
        {
            dynamic update = result.Updates.Item(i);
            DateTime? fecha = null;
            // The cast throws if the property is missing or holds no date, so fecha stays null for
            // that package.
            try { fecha = (DateTime)update.DriverVerDate; } catch { /* algún paquete no trae la fecha */ }
            long tamaño = 0;
            // A missing or unconvertible size leaves tamaño at 0 rather than failing the whole
            // search.
            try { tamaño = Convert.ToInt64(update.MaxDownloadSize); } catch { }
            // Leídos uno a uno: si alguna propiedad no existe en un paquete, el resto no se pierde.
            found.Add(new WuDriver((string)update.Identity.UpdateID,
                                   (string)update.Title,
                                   Str(() => update.DriverClass),
                                   Str(() => update.DriverManufacturer),
                                   Str(() => update.DriverModel),
                                   fecha,
                                   tamaño));
        }
        return found;
    }

    /// <summary>
    /// The property read is wrapped in a lambda so that a runtime binder or COM error from a
    /// missing member is caught here; both an exception and a null value become "".
    /// </summary>
    private static string Str(Func<object?> leer)
    {
        try { return leer()?.ToString() ?? ""; } catch { return ""; }
    }

    /// <summary>Descarga e instala, en silencio y de uno en uno. `RebootRequired` dice si hace falta reiniciar.</summary>
    public static List<WuInstallResult> InstallWindowsUpdate(IReadOnlyCollection<string> ids,
        Action<int, int, string, string>? progress, CancellationToken ct)
    {
        var session = NewSession();
        var searcher = session.CreateUpdateSearcher();
        // The search is repeated so installation works on fresh update objects; IDs that are no
        // longer offered are dropped and produce no result entry.
        dynamic result = searcher.Search(DriverQuery);

        var collection = new List<dynamic>();
        for (int i = 0, n = result.Updates.Count; i < n; i++)
        {
            dynamic update = result.Updates.Item(i);
            // Titles are ignored: only the update ID decides whether a package is installed.
            if (ids.Contains((string)update.Identity.UpdateID)) collection.Add(update);
        }

        var results = new List<WuInstallResult>();
        // The index passed to progress is zero-based, so with three packages the calls report 0, 1
        // and 2 of 3.
        for (int indice = 0; indice < collection.Count; indice++)
        {
            // Cancellation is checked only between packages, so a running download or install
            // finishes and the results gathered so far are returned.
            if (ct.IsCancellationRequested) break;
            dynamic paquete = collection[indice];
            string id = (string)paquete.Identity.UpdateID;
            string titulo = (string)paquete.Title;
            try
            {
                // The EULA is accepted before downloading, since the installer is given this
                // package without any user prompt.
                if (!(bool)paquete.EulaAccepted) paquete.AcceptEula();

                // Each package gets its own single-item collection, so download and install happen
                // per package and a failure affects only that entry.
                dynamic coleccion = Activator.CreateInstance(Type.GetTypeFromProgID("Microsoft.Update.UpdateColl", true)!)!;
                coleccion.Add(paquete);

                progress?.Invoke(indice, collection.Count, titulo, "descarga");
                dynamic descargador = session.CreateUpdateDownloader();
                descargador.Updates = coleccion;
                dynamic descargado = descargador.Download();
                int codigoDescarga = (int)descargado.ResultCode;
                // Windows Update Agent result codes 2 and 3 mean succeeded and succeeded with
                // errors; any other download code records a failure and skips installation.
                if (codigoDescarga is not (2 or 3))
                {
                    results.Add(new WuInstallResult(id, false, false, "No se ha podido descargar."));
                    continue;
                }

                progress?.Invoke(indice, collection.Count, titulo, "instalacion");
                dynamic instalador = session.CreateUpdateInstaller();
                instalador.Updates = coleccion;
                dynamic instalado = instalador.Install();
                int codigo = (int)instalado.ResultCode;
                bool reinicio = (bool)instalado.RebootRequired;

                // The HResult is printed as eight hex digits; a negative value prints as its
                // two's-complement form, for example -1 becomes 0xFFFFFFFF.
                results.Add(codigo is 2 or 3
                    ? new WuInstallResult(id, true, reinicio, reinicio ? "Instalado. Hace falta reiniciar." : "Instalado.")
                    : new WuInstallResult(id, false, false, $"Windows no lo ha instalado (código 0x{(int)instalado.HResult:X8})."));
            }
            catch (Exception exception)
            {
                // Uno que falla no arrastra a los demás.
                results.Add(new WuInstallResult(id, false, false, exception.Message));
            }
        }
        return results;
    }

    /// <summary>Programas oficiales de cada fabricante para actualizar drivers.</summary>
    public static readonly OemTool[] OemTools =
    [
        new("Dell", "Dell Command Update", "Dell.CommandUpdate", [
            @"%ProgramFiles%\Dell\CommandUpdate\dcu-cli.exe",
            @"%ProgramFiles(x86)%\Dell\CommandUpdate\dcu-cli.exe"],
            true, "MiviRix la lanza en segundo plano: busca e instala los drivers oficiales de Dell (sin BIOS, para no reiniciar)."),
        new("Lenovo", "Lenovo System Update", "Lenovo.SystemUpdate", [
            @"%ProgramFiles(x86)%\Lenovo\System Update\tvsu.exe",
            @"%ProgramFiles%\Lenovo\System Update\tvsu.exe"],
            false, "El programa oficial de Lenovo: busca los drivers de tu modelo y los instala."),
        new("HP", "HP Support Assistant", "HP.SupportAssistant", [
            @"%ProgramFiles(x86)%\HP\HP Support Framework\HPSF.exe",
            @"%ProgramFiles%\HP\HP Support Framework\HPSF.exe"],
            false, "El asistente oficial de HP: drivers, BIOS y avisos de tu equipo."),
        new("Intel", "Intel Driver & Support Assistant", "Intel.IntelDriverAndSupportAssistant", [
            @"%ProgramFiles(x86)%\Intel\Driver and Support Assistant\DSATray.exe",
            @"%ProgramFiles%\Intel\Driver and Support Assistant\DSATray.exe"],
            false, "Drivers oficiales de Intel: gráficos, Wi-Fi, Bluetooth y chipset (vale para cualquier marca de PC con piezas Intel)."),
    ];

    /// <summary>Las herramientas que tocan para este equipo: siempre la de su fabricante, y Intel si la CPU lo es.</summary>
    public static IEnumerable<OemTool> ToolsFor(string brand, bool intelCpu)
    {
        // Matching is a case-insensitive substring test, so a brand string such as "LENOVO"
        // selects the Lenovo entry. The Intel entry is excluded here so it cannot be returned
        // twice.
        foreach (var tool in OemTools.Where(t => t.Brand != "Intel" && brand.Contains(t.Brand, StringComparison.OrdinalIgnoreCase)))
            yield return tool;
        // First throws if the table has no Intel entry; the current table has one.
        if (intelCpu) yield return OemTools.First(t => t.Brand == "Intel");
    }

    /// <summary>Dell Command Update en modo silencioso. Códigos: 0 actualizado, 1 y 5 hace falta reiniciar,
    /// 500 no hay nada que actualizar.</summary>
    public static async Task<(bool ok, bool reboot, string message)> RunDellAsync(string dcuCli,
        Action<string>? onLine, CancellationToken ct)
    {
        // The log folder is created up front so the tool can write its log file there.
        var log = Path.Combine(AppData.Folder, "DellCommandUpdate");
        Directory.CreateDirectory(log);

        var psi = new ProcessStartInfo(dcuCli)
        {
            UseShellExecute = false, CreateNoWindow = true,
            RedirectStandardOutput = true, RedirectStandardError = true,
        };
        // ArgumentList quotes each argument separately, so a log path containing spaces reaches
        // the tool intact.
        foreach (var a in new[] { "/applyUpdates", "-updateType=driver", "-reboot=disable",
                                  "-autoSuspendBitLocker=enable", $"-outputLog={Path.Combine(log, "dcu.log")}" })
            psi.ArgumentList.Add(a);

        using var proceso = Process.Start(psi)!;
        // Both streams forward trimmed, non-blank lines to the same callback, which runs on
        // whatever thread the process raises the event on.
        proceso.OutputDataReceived += (_, e) => { if (!string.IsNullOrWhiteSpace(e.Data)) onLine?.Invoke(e.Data.Trim()); };
        proceso.ErrorDataReceived += (_, e) => { if (!string.IsNullOrWhiteSpace(e.Data)) onLine?.Invoke(e.Data.Trim()); };
        proceso.BeginOutputReadLine();
        proceso.BeginErrorReadLine();
        // On cancellation the whole process tree is killed and the exception is rethrown, so no
        // exit code is read.
        try { await proceso.WaitForExitAsync(ct); }
        catch (OperationCanceledException) { try { proceso.Kill(true); } catch { } throw; }

        return proceso.ExitCode switch
        {
            0 => (true, false, "Drivers de Dell actualizados."),
            1 or 5 => (true, true, "Drivers de Dell actualizados. Hace falta reiniciar para terminar."),
            500 => (true, false, "Dell Command Update no ha encontrado drivers nuevos: el equipo esta al día."),
            _ => (false, false, $"Dell Command Update ha terminado con el código {proceso.ExitCode}. Abre el programa para ver el detalle."),
        };
    }

    /// <summary>SDIO: para los drivers que no están en Windows Update ni los propone el fabricante.
    /// Se descarga como zip y se descomprime en una carpeta.</summary>
    public const string SdioVersion = "2.0.6.889";
    public const string SdioUrl = "https://sdio-mirror.example/downloads/sdio/SDIO_2.0.6.889.zip";
    public const string SdioWeb = "https://sdio-mirror.example/snappy-driver-installer-origin/";

    /// <summary>SHA-256 del zip de SDIO; se comprueba antes de descomprimir. Vacío = no se comprueba.</summary>
    public const string SdioSha256 = "";

    /// <summary>
    /// 200 MiB, that is 209,715,200 bytes.
    /// </summary>
    private const long SdioMaxBytes = 200L * 1024 * 1024;

    /// <summary>Busca el ejecutable de SDIO dentro de la carpeta y sus subcarpetas.</summary>
    public static string? FindSdio(string folder)
    {
        if (!Directory.Exists(folder)) return null;
        var pattern = new System.Text.RegularExpressions.Regex(
            Environment.Is64BitOperatingSystem ? @"^SDIO_x64_R\d+\.exe$" : @"^SDIO_R\d+\.exe$",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // Paths are sorted in descending string order, not by number, so of R780 and R790 in the
        // same folder the R790 build is chosen.
        return Directory.GetFiles(folder, "SDIO_*.exe", SearchOption.AllDirectories)
                        .Where(e => pattern.IsMatch(Path.GetFileName(e)))
                        .OrderByDescending(e => e)
                        .FirstOrDefault();
    }

    public static async Task<string> DownloadSdioAsync(string folder, IProgress<double>? progress, CancellationToken ct)
    {
        Directory.CreateDirectory(folder);
        // The archive gets a .part suffix and is deleted after extraction, whether extraction
        // succeeds or fails.
        var zip = Path.Combine(folder, $"SDIO_{SdioVersion}.zip.part");

        using (var http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) })
        using (var resp = await http.GetAsync(SdioUrl, HttpCompletionOption.ResponseHeadersRead, ct))
        {
            resp.EnsureSuccessStatusCode();
            // Without a Content-Length header, total is 0, which skips the early size check and
            // all progress reports.
            var total = resp.Content.Headers.ContentLength ?? 0;
            if (total > SdioMaxBytes) throw new InvalidDataException("La descarga de SDIO es demasiado grande.");
            await using var src = await resp.Content.ReadAsStreamAsync(ct);
            await using var dst = File.Create(zip);
            var buf = new byte[81920];
            long done = 0; int n;
            while ((n = await src.ReadAsync(buf, ct)) > 0)
            {
                done += n;
                // The running byte count enforces the cap even when the header is missing or
                // understates the size.
                if (done > SdioMaxBytes) throw new InvalidDataException("La descarga de SDIO es demasiado grande.");
                await dst.WriteAsync(buf.AsMemory(0, n), ct);
                // Progress is a fraction, for example 50 MB done of 100 MB reports 0.5.
                if (total > 0) progress?.Report((double)done / total);
            }
        }

        try
        {
            // La huella se comprueba antes de descomprimir: no se extrae nada que no coincida.
            using (var zfs = new FileStream(zip, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The hash is checked only when the expected value has the 64 characters of a
                // SHA-256 hex string; the comparison ignores letter case.
                if (SdioSha256.Length == 64 &&
                    !Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(zfs)).Equals(SdioSha256, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("El zip de SDIO no coincide con la huella esperada (SHA-256). No se ha descomprimido.");
                // Hashing reads the stream to its end, so it is rewound before the zip reader uses
                // it.
                zfs.Position = 0;
                using var archivo = new System.IO.Compression.ZipArchive(zfs, System.IO.Compression.ZipArchiveMode.Read);
                // Existing files are overwritten, so downloading into a folder that already holds
                // an older copy replaces the matching files.
                System.IO.Compression.ZipFileExtensions.ExtractToDirectory(archivo, folder, overwriteFiles: true);
            }
        }
        finally { File.Delete(zip); }

        // The executable is searched for after extraction, so an archive without a matching file
        // name throws even though the download succeeded.
        return FindSdio(folder) ?? throw new FileNotFoundException("El zip de SDIO no trae el programa.");
    }

}
