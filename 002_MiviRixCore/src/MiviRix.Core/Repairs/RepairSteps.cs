using System.Text;
using System.Text.RegularExpressions;
using MiviRix.Core.Hardware;
using MiviRix.Core.Usb;

namespace MiviRix.Core.Repairs;

/// <summary>
/// Pasos de reparación concretos: comandos de Windows y la interpretación de su resultado.
/// </summary>
public static partial class RepairSteps
{
    /// <summary>
    /// Punto de restauración con respuesta de 3 estados: el resultado se lee en marcas de
    /// la salida (TP_OK/TP_WARN/TP_ERR). Salida codificada en UTF-8.
    /// </summary>
    private const string RestorePointScript =
        "[Console]::OutputEncoding=[Text.Encoding]::UTF8; $w=$null; try { "
        + "Checkpoint-Computer -Description 'MiviRix - Antes de reparación' -RestorePointType MODIFY_SETTINGS -WarningVariable w -WarningAction SilentlyContinue -ErrorAction Stop; "
        + "if ($w) { 'TP_WARN: ' + ($w -join ' ') } else { 'TP_OK' } } "
        + "catch { 'TP_ERR: ' + $_.Exception.Message; exit 1 }";

    private static TimeSpan Min(int m) => TimeSpan.FromMinutes(m);

    // ==================================================================================
    // Parámetros y validación (listas cerradas: nada de texto libre llega a un comando)
    // ==================================================================================

    /// <summary>
    /// Valida y normaliza un parámetro. Devuelve <c>null</c> y rellena <paramref name="error"/>
    /// si el valor no es de confianza. <see cref="RepairParameterKind.Folder"/> crea la carpeta.
    /// </summary>
    public static string? Validate(RepairParameterKind kind, string? value, out string? error)
    {
        // Trimming first means surrounding spaces never cause a rejection. A null value stays null
        // and fails every check below.
        error = null; value = value?.Trim();
        switch (kind)
        {
            case RepairParameterKind.None:
                return null;
            case RepairParameterKind.Host:
                // The whole value must match the host pattern, so spaces, quotes and shell
                // characters can never reach the ping command. The colon allows IPv6 literals.
                if (string.IsNullOrEmpty(value) || !HostRegex().IsMatch(value))
                { error = "Escribe un nombre o una IP válida (por ejemplo google.com o 192.168.1.1)."; return null; }
                return value;
            case RepairParameterKind.Drive:
                if (string.IsNullOrEmpty(value) || !DriveRegex().IsMatch(value)
                    || !Directory.Exists(value + "\\"))
                { error = "Elige una unidad de la lista."; return null; }
                // "d:" becomes "D:", the same form that Drives() produces.
                return value.ToUpperInvariant();
            case RepairParameterKind.UsbDevice:
                // Only an instance ID in the current WMI listing is accepted, compared
                // case-insensitively. A device unplugged since the list was shown is rejected. The
                // value is returned as typed, not in the listing's casing.
                if (string.IsNullOrEmpty(value) || !ListUsbDevices().Any(
                    d => d.InstanceId.Equals(value, StringComparison.OrdinalIgnoreCase)))
                { error = "Elige un dispositivo USB de la lista (pulsa Actualizar si lo acabas de conectar)."; return null; }
                return value;
            case RepairParameterKind.Folder:
                try
                {
                    // Quotes, pipes, redirection, wildcards, ';', '&' and '%' are rejected before
                    // the path is ever placed in a command argument. An empty value is rejected as
                    // well.
                    if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { '\"', '|', '<', '>', '*', '?', ';', '&', '%' }) >= 0)
                        throw new ArgumentException("ruta no válida");
                    // A relative input is resolved against the process's current directory.
                    // Invalid path syntax throws here and ends up in the catch below.
                    var full = Path.GetFullPath(value);
                    if (!Path.IsPathRooted(full)) throw new ArgumentException("ruta no rooteada");
                    // Validation has a side effect: the folder is created on disk. A permission
                    // failure is reported as an invalid folder.
                    Directory.CreateDirectory(full);
                    // The trailing separator is dropped, so "D:\Backup\" becomes "D:\Backup".
                    return full.TrimEnd('\\');
                }
                catch { error = "La carpeta no es válida o no se puede crear."; return null; }
            // None and unknown kinds both return null with no error. Callers cannot tell "no
            // parameter" from a rejection by the return value alone.
            default:
                return null;
        }
    }

    /// <summary>
    /// The value starts with a letter or digit and has at most 253 characters in total. Only
    /// letters, digits, '.', '-' and ':' are allowed.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z0-9][A-Za-z0-9.\-:]{0,252}$")]
    private static partial Regex HostRegex();

    /// <summary>
    /// Letter plus colon only, with no backslash. Drives() trims the trailing separator so that its
    /// entries match this pattern.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z]:$")]
    private static partial Regex DriveRegex();

    /// <summary>Unidades fijas y extraíbles que están listas (sin CD/DVD ni unidades de red).</summary>
    public static IReadOnlyList<string> Drives() => DriveInfo.GetDrives()
        .Where(d => d.IsReady && (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable))
        .Select(d => d.Name.TrimEnd('\\')).ToList();

    /// <summary>Carpeta de backup de drivers sugerida: Backups\Drivers\EQUIPO_fecha.</summary>
    public static string DefaultDriverBackupFolder()
        => Path.Combine(AppData.Backups, "Drivers",
            $"{Environment.MachineName}_{DateTime.Now:yyyy-MM-dd_HHmm}");

    /// <summary>
    /// Dispositivos USB conectados (Win32_PnPEntity con PNPDeviceID USB*), primero los que
    /// dan error y después por nombre.
    /// </summary>
    public static IReadOnlyList<UsbDeviceInfo> ListUsbDevices() => SystemInventory
        .Query("SELECT Name, PNPDeviceID, Status, ConfigManagerErrorCode FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'USB%'")
        .Select(o => { var n = SystemInventory.Str(o, "Name"); return new UsbDeviceInfo(n is { Length: > 0 } ? n : "Dispositivo USB", SystemInventory.Str(o, "PNPDeviceID"), SystemInventory.Str(o, "Status"), SystemInventory.Int(o, "ConfigManagerErrorCode")); })
        .Where(d => d.InstanceId.Length > 0)
        .OrderByDescending(d => d.ErrorCode != 0).ThenBy(d => d.Name).ToList();

    /// <summary>"Comprobar USB" (informe): lista los dispositivos USB y cuáles dan error de Windows.</summary>
    public static Task<RepairOutcome> UsbListAsync(RepairContext ctx)
    {
        var devices = ListUsbDevices();
        foreach (var d in devices)
            ctx.Log($"{(d.ErrorCode == 0 ? "OK   " : "ERROR")}  {d.Name}  [{d.InstanceId}]{(d.ErrorCode != 0 ? $"  código {d.ErrorCode}" : "")}");
        // An empty device list still counts as Correcto and reports "0 dispositivos".
        var errors = devices.Count(d => d.ErrorCode != 0);
        return Task.FromResult(errors == 0
            ? new RepairOutcome(RepairStatus.Correcto, $"{devices.Count} dispositivos USB, todos funcionan correctamente.")
            : new RepairOutcome(RepairStatus.Problema, $"{errors} dispositivo(s) USB con error de {devices.Count}. Prueba \"Reiniciar dispositivo USB\" o reinstalar su driver."));
    }

    /// <summary>
    /// Quita los dispositivos USB "fantasma" (los que Windows recuerda pero están
    /// desconectados) con pnputil /remove-device. Si se vuelven a conectar, Windows los
    /// instala de nuevo.
    /// </summary>
    public static async Task<RepairOutcome> UsbGhostsAsync(RepairContext ctx)
    {
        // A failed listing is returned as a generic outcome before any removal is attempted.
        var list = await ctx.RunAsync(new CommandSpec("pnputil", ["/enum-devices", "/disconnected"], Min(2), OutputKind.Oem));
        if (list.ExitCode != 0) return ResultInterpreter.Default(list);
        // The instance ID after a colon is taken up to the next whitespace. Only USB and USBSTOR
        // IDs count, so ghosts of other buses are never removed. Duplicates are dropped
        // case-insensitively, so each device is removed once.
        var ids = GhostRegex().Matches(list.StandardOutput).Select(m => m.Groups[1].Value)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (ids.Count == 0)
            return new RepairOutcome(RepairStatus.Correcto, "No hay dispositivos USB fantasma.");
        var removed = 0;
        foreach (var id in ids)
        {
            // Cancelling stops before the next removal by throwing. No partial outcome is
            // returned.
            ctx.Token.ThrowIfCancellationRequested();
            // Individual failures are only counted. Any shortfall turns the result into Atencion.
            if ((await ctx.RunAsync(new CommandSpec("pnputil", ["/remove-device", id], Min(1), OutputKind.Oem))).ExitCode == 0)
                removed++;
        }
        return new RepairOutcome(removed == ids.Count ? RepairStatus.Correcto : RepairStatus.Atencion,
            $"Se han quitado {removed} de {ids.Count} dispositivo(s) USB fantasma. Si vuelves a conectarlos, Windows los instala de nuevo.");
    }

    [GeneratedRegex(@":\s+((?:USB|USBSTOR)\\\S+)", RegexOptions.IgnoreCase)]
    private static partial Regex GhostRegex();

    /// <summary>
    /// Reinicia todas las controladoras USB (clase USB en bus PCI) con pnputil /restart-device.
    /// </summary>
    public static async Task<RepairOutcome> UsbControllersAsync(RepairContext ctx)
    {
        // The class filter plus the "PCI" ID prefix limits the list to controllers on the PCI bus.
        // Hubs and devices enumerated under USB are left out.
        var controllers = SystemInventory
            .Query("SELECT Name, PNPDeviceID FROM Win32_PnPEntity WHERE ClassGuid='{36FC9E60-C465-11CF-8056-444553540000}' AND PNPDeviceID LIKE 'PCI%'")
            .Select(o => (Name: SystemInventory.Str(o, "Name"), Id: SystemInventory.Str(o, "PNPDeviceID")))
            .Where(c => c.Id.Length > 0).ToList();
        if (controllers.Count == 0)
            return new RepairOutcome(RepairStatus.Atencion, "No se han encontrado controladoras USB.");
        var ok = 0;
        foreach (var c in controllers)
        {
            ctx.Log($"Reiniciando {c.Name}...");
            if ((await ctx.RunAsync(new CommandSpec("pnputil", ["/restart-device", c.Id], Min(1), OutputKind.Oem))).ExitCode == 0)
                ok++;
        }
        return new RepairOutcome(ok == controllers.Count ? RepairStatus.Correcto : RepairStatus.Atencion,
            $"Controladoras USB reiniciadas: {ok} de {controllers.Count}.");
    }

    // ==================================================================================
    // Windows Update y rutas
    // ==================================================================================

    /// <summary>
    /// Ritual clásico "Windows Update no quiere buscar": parar servicios, renombrar
    /// SoftwareDistribution y catroot2 con sufijo .old_fecha y rearrancar los servicios.
    /// Si alguna carpeta está en uso y no se puede renombrar, se avisa para reiniciar.
    /// </summary>
    public static async Task<RepairOutcome> WindowsUpdateAsync(RepairContext ctx)
    {
        // Services are stopped before renaming because the folders are locked while they run. "/y"
        // also stops dependent services without a prompt. Stop results are ignored: a stop that
        // fails shows up later as a failed rename.
        string[] services = ["wuauserv", "bits", "cryptsvc", "msiserver"];
        foreach (var svc in services)
            await ctx.RunAsync(new CommandSpec("net", ["stop", svc, "/y"], Min(2), OutputKind.Oem));

        // The suffix has minute resolution. A second run in the same minute finds the ".old_"
        // target already there, so the move throws and the folder counts as failed.
        var stamp = DateTime.Now.ToString("yyyyMMdd_HHmm");
        var win = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        var renamed = new List<string>(); var failed = new List<string>();
        foreach (var target in new[] { Path.Combine(win, "SoftwareDistribution"), Path.Combine(win, "System32", "catroot2") })
        {
            // A missing folder is skipped and counted neither as renamed nor as failed.
            if (!Directory.Exists(target)) continue;
            var old = target + ".old_" + stamp;
            try { Directory.Move(target, old); ctx.Log("Renombrada: " + target + " -> " + old); renamed.Add(Path.GetFileName(target)); }
            catch (Exception ex) { ctx.Log("No se ha podido renombrar " + target + ": " + ex.Message); failed.Add(Path.GetFileName(target)); }
        }

        foreach (var svc in new[] { "cryptsvc", "bits", "wuauserv" })
            await ctx.RunAsync(new CommandSpec("net", ["start", svc], Min(2), OutputKind.Oem));

        // A failed rename takes precedence over successful ones, because only a reboot frees a
        // folder that is in use.
        if (failed.Count > 0)
            return new RepairOutcome(RepairStatus.Atencion,
                "Servicios reiniciados, pero no se ha podido renombrar " + string.Join(" y ", failed)
                + " (en uso). Reinicia el equipo y repite la reparación.");
        return new RepairOutcome(RepairStatus.Correcto,
            renamed.Count > 0 ? "Windows Update reiniciado desde cero. Busca actualizaciones de nuevo; la primera busqueda tardará algo más." : "Servicios de Windows Update reiniciados.");
    }

    /// <summary>
    /// Crea un punto de restauración con Checkpoint-Computer por PowerShell. Windows limita
    /// a un punto cada 24 h: si ya hay uno reciente, avisa con los minutos del intervalo
    /// (<c>1440</c>) y ese punto sirve igualmente para volver atrás. Salida en UTF-8
    /// porque el aviso trae tildes.
    /// </summary>
    public static async Task<RepairOutcome> RestorePointAsync(RepairContext ctx)
    {
        // The script prints exactly one marker. UTF-8 output keeps the accents in the warning text
        // intact.
        var r = await ctx.RunAsync(new CommandSpec(
            "powershell", ["-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Bypass", "-Command", RestorePointScript],
            Min(5), OutputKind.Utf8));
        var all = r.StandardOutput;
        // TP_OK is checked first. A warning only matters when creation did not report plain
        // success.
        if (all.Contains("TP_OK"))
            return new RepairOutcome(RepairStatus.Correcto, "Punto de restauración creado.");
        // The 24-hour limit warning mentions 1440. That case is treated as success, because a
        // recent restore point already exists.
        if (all.Contains("TP_WARN") && all.Contains("1440"))
            return new RepairOutcome(RepairStatus.Correcto,
                "Ya hay un punto de restauración de las últimas 24 horas: Windows no crea otro, y ese sirve para volver atrás.");
        if (all.Contains("TP_WARN"))
            return new RepairOutcome(RepairStatus.Atencion, "Windows ha avisado al crear el punto de restauración. Revisa el detalle.");
        // These checks are case-insensitive and cover both English and Spanish wording for a
        // disabled System Restore.
        var low = all.ToLowerInvariant();
        if (low.Contains("disabled") || low.Contains("deshabilit") || low.Contains("desactiv") || low.Contains("0x80042306"))
            return new RepairOutcome(RepairStatus.Atencion, "Restaurar sistema está desactivado en este equipo: activa la protección del sistema en la unidad C: para poder crear puntos.");
        // "with" keeps the technical detail from Default but forces Problema, even when the exit
        // code was 0.
        return ResultInterpreter.Default(r) with { Status = RepairStatus.Problema, Message = "No se ha podido crear el punto de restauración. Revisa el detalle." };
    }

    // ==================================================================================
    // Pruebas
    // ==================================================================================

    /// <summary>
    /// Resultado del último Diagnóstico de memoria de Windows. Solo marca "Crítico" si el
    /// último diagnóstico registrado es el que encontró errores.
    /// </summary>
    public static Task<RepairOutcome> MemoryResultAsync(RepairContext ctx)
    {
        // Both queries read at most 5 events, and index 0 of each is treated as the newest.
        var all = SoftwareInventory.QueryEvents("System",
            "*[System[Provider[@Name='Microsoft-Windows-MemoryDiagnostics-Results']]]", 5);
        var failures = SoftwareInventory.QueryEvents("System",
            "*[System[Provider[@Name='Microsoft-Windows-MemoryDiagnostics-Results'] and (Level=1 or Level=2 or Level=3)]]", 5);
        // Only a null "all" means the log could not be read. A null "failures" simply counts as no
        // failure.
        if (all == null)
            return Task.FromResult(new RepairOutcome(RepairStatus.Atencion, "No se ha podido leer el registro de Windows."));
        if (all.Count == 0)
            return Task.FromResult(new RepairOutcome(RepairStatus.Info,
                "Aun no se ha hecho ningún Diagnóstico de memoria de Windows en este equipo."));
        var last = all[0];
        ctx.Log($"Último diagnóstico: {last.Time:dd/MM/yyyy HH:mm} (evento {last.Id})");
        // A later clean run clears the alarm. For example, a failure on day 1 followed by a clean
        // diagnostic on day 3 gives Correcto.
        var bad = failures is { Count: > 0 } && failures[0].Time >= last.Time;
        return Task.FromResult(bad
            ? new RepairOutcome(RepairStatus.Critico, $"El diagnóstico del {last.Time:dd/MM/yyyy} encontro ERRORES en la memoria RAM: hay que probar los módulos uno a uno y sustituir el defectuoso.")
            : new RepairOutcome(RepairStatus.Correcto, $"El diagnóstico del {last.Time:dd/MM/yyyy} no encontro errores en la memoria."));
    }

    // ==================================================================================
    // Drivers
    // ==================================================================================

    /// <summary>Exporta todos los drivers de terceros a la carpeta indicada (o a la sugerida).</summary>
    public static async Task<RepairOutcome> DriverBackupAsync(RepairContext ctx)
    {
        // Without a parameter, a new timestamped folder is used, so earlier backups are not mixed
        // in.
        var folder = ctx.Parameter ?? DefaultDriverBackupFolder();
        Directory.CreateDirectory(folder);
        var r = await ctx.RunAsync(new CommandSpec("dism", ["/online", "/export-driver", "/destination:" + folder], Min(30), OutputKind.Oem));
        if (r.ExitCode != 0) return ResultInterpreter.Default(r);
        // One subfolder is counted per exported driver.
        var n = Directory.Exists(folder) ? Directory.GetDirectories(folder).Length : 0;
        return new RepairOutcome(RepairStatus.Correcto, $"Copia de drivers guardada: {n} driver(s) en {folder}");
    }

    // ==================================================================================
    // Red
    // ==================================================================================

    /// <summary>Restablecimiento completo de red: DNS, IP, Winsock y TCP/IP.</summary>
    public static async Task<RepairOutcome> NetworkFullAsync(RepairContext ctx)
    {
        // Flush and release results are ignored. Only the Winsock and TCP/IP resets decide the
        // status, and a failed renew only adds a warning.
        await ctx.RunAsync(new CommandSpec("ipconfig", ["/flushdns"], Min(1), OutputKind.Oem));
        await ctx.RunAsync(new CommandSpec("ipconfig", ["/release"], Min(2), OutputKind.Oem));
        var renew = await ctx.RunAsync(new CommandSpec("ipconfig", ["/renew"], Min(3), OutputKind.Oem));
        var ws = await ctx.RunAsync(new CommandSpec("netsh", ["winsock", "reset"], Min(2), OutputKind.Oem));
        var ip = await ctx.RunAsync(new CommandSpec("netsh", ["int", "ip", "reset"], Min(2), OutputKind.Oem));
        var sb = new StringBuilder("Red restablecida (DNS, IP, Winsock y TCP/IP). Reinicia Windows para terminar.");
        if (renew.ExitCode != 0) sb.Append(" Aviso: no se ha podido renovar la IP (puede que el cable o el Wi-Fi esten desconectados).");
        // The fourth argument marks that a restart is required.
        return new RepairOutcome(ws.ExitCode == 0 && ip.ExitCode == 0 ? RepairStatus.Correcto : RepairStatus.Atencion, sb.ToString(), "", true);
    }

    /// <summary>Libera y renueva la IP.</summary>
    public static async Task<RepairOutcome> RenewIpAsync(RepairContext ctx)
    {
        // The release result is ignored. With no connection, release can fail while renew still
        // decides the outcome.
        await ctx.RunAsync(new CommandSpec("ipconfig", ["/release"], Min(2), OutputKind.Oem));
        var r = await ctx.RunAsync(new CommandSpec("ipconfig", ["/renew"], Min(3), OutputKind.Oem));
        return r.ExitCode == 0
            ? new RepairOutcome(RepairStatus.Correcto, "IP renovada: el router ha dado una dirección nueva.")
            : new RepairOutcome(RepairStatus.Problema, "No se ha podido obtener una IP: comprueba el cable o el Wi-Fi y que el router este encendido.");
    }

    // ==================================================================================
    // Impresión
    // ==================================================================================

    /// <summary>
    /// Vacía la cola de impresión parando el spooler, borrando spool\PRINTERS y
    /// rearrancándolo — más fiable que cancelar trabajos uno a uno.
    /// </summary>
    public static async Task<RepairOutcome> PrintQueueAsync(RepairContext ctx)
    {
        ctx.Log("Deteniendo el servicio de impresion, vaciando spool\\PRINTERS y arrancandolo de nuevo...");
        // The number of removed jobs is logged even when the spooler fails to restart.
        var (ok, removed) = await PrinterInventory.ClearQueueAsync(ctx.Token);
        ctx.Log($"Trabajos borrados: {removed}");
        return ok
            ? new RepairOutcome(RepairStatus.Correcto, $"Cola vaciada ({removed} trabajo(s)) y servicio de impresión reiniciado.")
            : new RepairOutcome(RepairStatus.Problema, "No se ha podido reiniciar el servicio de impresión. Reinicia el equipo.");
    }
}
