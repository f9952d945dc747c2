using System.Globalization;
using Microsoft.Win32;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Models;

namespace MiviRix.Core.Hardware;

/// <summary>
/// El estado de Windows y del software para la página Sistema y software: programas instalados, arranque,
/// actualizaciones, puntos de restauración, drivers con problemas, errores del visor de eventos, espacio
/// recuperable, cifrado, cuentas, copias y tiempo de arranque. Cada parte que no se puede leer queda vacía.
/// </summary>
public static partial class SoftwareInventory
{
    private const int EventDays = 30;

    /// <summary>Todo el informe salvo las actualizaciones pendientes (tardan y pueden tocar la red: hay un botón para eso).</summary>
    public static SystemReport Collect()
    {
        var programs = Safe("programas", ReadPrograms, []);
        var (lastUpdate, lastTitle) = Safe("ultima actualizacion", ReadLastUpdate, (null, ""));
        var points = Safe("puntos de restauracion", RestorePointManager.List, null);
        var unsigned = Safe("drivers sin firmar", () => Query("SELECT DeviceName FROM Win32_PnPSignedDriver WHERE IsSigned=FALSE")
            .Select(o => SystemInventory.Str(o, "DeviceName")).Where(n => n.Length > 0).Distinct().ToList(), []);
        return new SystemReport
        {
            Programs = programs,
            Startup = Safe("arranque", () => StartupManager.List()
                .Select(e => new StartupItem(e.Name, e.Command, e.Location, e.Enabled)).ToList(), []),
            LastUpdate = lastUpdate,
            LastUpdateTitle = lastTitle,
            RestorePoints = points?.Count,
            LastRestorePoint = points is { Count: > 0 } ? new DateTimeOffset(points[0].Created) : null,
            ProblemDrivers = Safe("drivers con error", () => Query("SELECT Name, ConfigManagerErrorCode FROM Win32_PnPEntity WHERE ConfigManagerErrorCode <> 0")
                .Select(o => (Name: SystemInventory.Str(o, "Name"), Code: SystemInventory.Int(o, "ConfigManagerErrorCode")))
                .Where(d => d.Code > 0)
                .Select(d => new ProblemDriver(d.Name.Length > 0 ? d.Name : "Dispositivo desconocido", d.Code, CodeText(d.Code))).ToList(), []),
            UnsignedDrivers = unsigned.Count,
            UnsignedDriverNames = unsigned,
            Events = Safe("resumen de eventos", ReadEvents, new EventSummary { Days = EventDays }),
            Cleanup = Safe("limpieza", ReadCleanup, []),
            BitLocker = Safe("bitlocker", SecurityExtras.ReadBitLocker, []),
            Accounts = Safe("cuentas", SecurityExtras.ReadAccounts, []),
            SuspiciousPrograms = SecurityExtras.FindSuspicious(programs),
            Backup = Safe("copias", CareInventory.ReadBackup, new BackupStatus()),
            Boot = Safe("arranque", CareInventory.ReadBoot, new BootInfo()),
        };
    }

    /// <summary>
    /// Las actualizaciones de software que Windows Update tiene pendientes (no ocultas), con el agente de
    /// Windows Update. Si no se puede consultar, 0, sin títulos y el motivo en <c>error</c>.
    /// </summary>
    public static Task<(int count, IReadOnlyList<string> titles, string? error)> SearchPendingUpdatesAsync(CancellationToken ct)
    {
        return Task.Run(Search, ct);

        static (int, IReadOnlyList<string>, string?) Search()
        {
            try
            {
                var type = Type.GetTypeFromProgID("Microsoft.Update.Session");
                if (type is null) return (0, [], "el servicio Windows Update no está disponible en este equipo.");
                dynamic session = Activator.CreateInstance(type)!;
                session.ClientApplicationID = "MiviRix";
                dynamic result = session.CreateUpdateSearcher().Search("IsInstalled=0 and IsHidden=0 and Type='Software'");
                var titles = new List<string>();
                for (int i = 0, n = result.Updates.Count; i < n; i++)
                    titles.Add((string)result.Updates.Item(i).Title);
                return (titles.Count, titles, null);
            }
            catch (Exception ex)
            {
                Diagnostics.Report("windows update", ex);
                return (0, [], ex.Message);
            }
        }
    }

    private static T Safe<T>(string what, Func<T> read, T fallback)
    {
        try { return read(); }
        catch (Exception e) { Diagnostics.Report("software:" + what, e); return fallback; }
    }

    private static IEnumerable<System.Management.ManagementBaseObject> Query(string wql) => SystemInventory.Query(wql);

    // ---------------------------------------------------------- programas ---

    private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    /// <summary>Los programas de Agregar o quitar programas (64 y 32 bits, de todos y de este usuario), sin parches ni componentes.</summary>
    internal static IReadOnlyList<InstalledProgram> ReadPrograms()
    {
        var found = new Dictionary<string, InstalledProgram>(StringComparer.OrdinalIgnoreCase);
        void From(RegistryKey hive, string path)
        {
            using var root = hive.OpenSubKey(path);
            foreach (var name in root?.GetSubKeyNames() ?? [])
            {
                using var k = root!.OpenSubKey(name);
                if (k?.GetValue("DisplayName") is not string display || display.Trim().Length == 0) continue;
                if (k.GetValue("SystemComponent") is int sc && sc == 1) continue;
                if (k.GetValue("ParentKeyName") is string parent && parent.Length > 0) continue; // parches de otro programa
                if (k.GetValue("ReleaseType") is string rt && (rt.Contains("Update") || rt == "Hotfix")) continue;
                var date = k.GetValue("InstallDate") as string ?? "";
                found.TryAdd(display.Trim(), new InstalledProgram(
                    display.Trim(),
                    k.GetValue("DisplayVersion")?.ToString()?.Trim() ?? "",
                    k.GetValue("Publisher")?.ToString()?.Trim() ?? "",
                    DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.ToString("dd/MM/yyyy") : "",
                    k.GetValue("EstimatedSize") is int kb && kb > 0 ? Math.Round(kb / 1024.0, 1) : null));
            }
        }
        From(NativeSystem.LocalMachine, Uninstall);
        From(NativeSystem.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
        From(Registry.CurrentUser, Uninstall);
        return found.Values.OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    // ---------------------------------------------------- actualizaciones ---

    /// <summary>La última actualización instalada: el evento 19 de Windows Update o, si ya no está, el último parche (QFE).</summary>
    private static (DateTimeOffset?, string) ReadLastUpdate()
    {
        var last = QueryEvents("System", "*[System[Provider[@Name='Microsoft-Windows-WindowsUpdateClient'] and EventID=19]]", 1);
        if (last is [var e, ..])
            return (new DateTimeOffset(e.Time), e.Data.Count > 0 ? e.Data[0] : "");
        var qfe = Query("SELECT HotFixID, InstalledOn FROM Win32_QuickFixEngineering")
            .Select(o => (Id: SystemInventory.Str(o, "HotFixID"),
                          On: DateTime.TryParse(SystemInventory.Str(o, "InstalledOn"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : (DateTime?)null))
            .Where(q => q.On is not null)
            .OrderByDescending(q => q.On)
            .FirstOrDefault();
        return qfe.On is { } on ? (new DateTimeOffset(on), qfe.Id) : (null, "");
    }

    // ------------------------------------------------------------ eventos ---

    private const string StorageProviders = "@Name='disk' or @Name='atapi' or @Name='storahci' or @Name='stornvme' or @Name='nvme' " +
                                            "or @Name='iaStorA' or @Name='iaStorAC' or @Name='iaStorAVC' or @Name='iaStorV' or @Name='storport'";

    /// <summary>Pantallazos azules, apagados bruscos, errores de disco, de hardware y programas que se cierran, de los últimos 30 días.</summary>
    private static EventSummary ReadEvents()
    {
        var since = $"TimeCreated[timediff(@SystemTime) <= {EventDays * 86_400_000L}]";
        var bsod = QueryEvents("System", $"*[System[Provider[@Name='Microsoft-Windows-WER-SystemErrorReporting'] and EventID=1001 and {since}]]", 100);
        if (bsod is null) return new EventSummary { Available = false, Days = EventDays };
        var power = QueryEvents("System", $"*[System[Provider[@Name='Microsoft-Windows-Kernel-Power'] and EventID=41 and {since}]]", 100) ?? [];
        const int diskCap = 200;
        var disk = QueryEvents("System", $"*[System[Provider[{StorageProviders}] and (EventID=7 or EventID=11) and {since}]]", diskCap) ?? [];
        var whea = QueryEvents("System", $"*[System[Provider[@Name='Microsoft-Windows-WHEA-Logger'] and (Level=1 or Level=2 or Level=3) and {since}]]", 500) ?? [];
        var crashes = QueryEvents("Application", $"*[System[Provider[@Name='Application Error'] and EventID=1000 and {since}]]", 500) ?? [];

        // El primer dato del evento 1001 es "0x0000009f (0x…, …)": el código va delante del paréntesis.
        var code = bsod.Count > 0 && bsod[0].Data.Count > 0 ? bsod[0].Data[0].Split(' ', '(')[0].Trim() : "";
        return new EventSummary
        {
            Available = true,
            Days = EventDays,
            BlueScreens = bsod.Count,
            LastBlueScreen = bsod.Count > 0 ? new DateTimeOffset(bsod[0].Time) : null,
            LastBlueScreenCode = code,
            UnexpectedShutdowns = power.Count,
            LastUnexpectedShutdown = power.Count > 0 ? new DateTimeOffset(power[0].Time) : null,
            DiskErrors = disk.Count,
            DiskErrorsCapped = disk.Count >= diskCap,
            LastDiskError = disk.Count > 0 ? new DateTimeOffset(disk[0].Time) : null,
            HardwareErrors = whea.Count,
            // Dato 10: ruta del programa que falló (dato 0: su nombre, en registros antiguos).
            AppCrashes = crashes
                .Select(c => c.Data.Count > 10 && c.Data[10].Length > 0 ? c.Data[10] : c.Data.Count > 0 ? c.Data[0] : "")
                .Where(p => p.Length > 0)
                .GroupBy(p => p, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(g => g.Count())
                .Take(5)
                .Select(g => (g.Key, g.Count()))
                .ToList(),
        };
    }

    // ----------------------------------------------------------- limpieza ---

    /// <summary>Lo que ocupan las carpetas que se pueden vaciar sin perder nada. Solo se mide; no se borra nada.</summary>
    private static IReadOnlyList<CleanupItem> ReadCleanup()
    {
        var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        (string Name, string Base, string Sub)[] places =
        [
            ("Archivos temporales del usuario", Path.GetTempPath(), ""),
            ("Archivos temporales de Windows", windows, "Temp"),
            ("Descargas de Windows Update", windows, @"SoftwareDistribution\Download"),
            ("Caché de Optimización de distribución", windows, @"ServiceProfiles\NetworkService\AppData\Local\Microsoft\Windows\DeliveryOptimization\Cache"),
            ("Volcados de pantallazos azules", windows, "Minidump"),
            ("Informes de errores de Windows", common, @"Microsoft\Windows\WER"),
            ("Volcados de programas", local, "CrashDumps"),
            ("Caché de Google Chrome", local, @"Google\Chrome\User Data\Default\Cache"),
            ("Caché de Microsoft Edge", local, @"Microsoft\Edge\User Data\Default\Cache"),
            ("Papelera de reciclaje", windows.Length > 0 ? Path.GetPathRoot(windows) ?? "" : "", "$Recycle.Bin"),
        ];
        var list = new List<CleanupItem>();
        foreach (var (name, root, sub) in places)
        {
            if (root.Length == 0) continue;
            var path = Path.Combine(root, sub);
            if (!Directory.Exists(path)) continue;
            var scan = Safe("limpieza:" + name, () => DiskUsage.Scan(path, null, CancellationToken.None), null);
            if (scan is null) continue;
            // Si alguna carpeta no se pudo leer, lo medido es un mínimo.
            list.Add(new CleanupItem(name, path, Math.Round(scan.Root.Size / 1048576.0, 1), scan.Skipped > 0));
        }
        return list;
    }
}
