/*
 * Builds a per-disk health and identity snapshot from the Windows Storage WMI namespace. It joins
 * physical disk properties, reliability counters and drive letters in memory, keyed by the disk's
 * DeviceId. Get serves a cached list for up to 60 seconds and otherwise calls Read, which runs the
 * queries and maps numeric codes to labels. Drive letters come from MSFT_Partition, and the CIMV2
 * association query is used only when that yields no letters. The cache fields are instance state,
 * so each StorageInventory keeps its own snapshot.
 */
using System.Management;
using System.Text.RegularExpressions;
using MiviRix.Core.Models;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Inventario de almacenamiento: estado físico de cada disco vía el subsistema
/// Storage de Windows (MSFT_PhysicalDisk) y contadores de fiabilidad
/// (MSFT_StorageReliabilityCounter): temperatura, desgaste %, horas de
/// encendido, ciclos y errores.
///
/// Cruzamos por DiskNumber: Get-PhysicalDisk numera igual que Windows
/// (\\.\PhysicalDriveN), así que "intercambiar letras" con disco que no arranca
/// en Windows = mismo número físico, letras nuevas.
/// </summary>
public sealed class StorageInventory
{
    /// <summary>
    /// Namespace shared by the three MSFT_ queries in Read; the fallback letter query passes its
    /// own CIMV2 namespace instead.
    /// </summary>
    private const string Scope = @"root\Microsoft\Windows\Storage";

    /// <summary>
    /// Starts empty, so a first read that throws makes Get return an empty list rather than null.
    /// </summary>
    private IReadOnlyList<StorageTelemetry> _cache = Array.Empty<StorageTelemetry>();
    /// <summary>
    /// MinValue guarantees the first Get call always performs a read.
    /// </summary>
    private DateTime _cachedAt = DateTime.MinValue;
    private static readonly TimeSpan CacheTime = TimeSpan.FromSeconds(60);

    public IReadOnlyList<StorageTelemetry> Get()
    {
        if (DateTime.UtcNow - _cachedAt < CacheTime) return _cache;
        try
        {
            _cache = Read();
        }
        catch
        {
            // si falla la lectura devolvemos la caché anterior (lista vacía al principio)
        }
        // The timestamp is updated even when Read threw, so a failure is not retried for another
        // 60 seconds and the previous list keeps being served meanwhile.
        _cachedAt = DateTime.UtcNow;
        return _cache;
    }

    /// <summary>Fallback para modo usuario: mapear letras vía Win32_LogicalDiskToPartition de CIMV2.</summary>
    private static Dictionary<string, List<string>> LettersWithoutAdmin()
    {
        var map = new Dictionary<string, List<string>>();
        foreach (var row in SystemInventory.Query("SELECT Antecedent, Dependent FROM Win32_LogicalDiskToPartition", @"root\CIMV2"))
        {
            // Keys are the disk number as text, e.g. Antecedent "Disk #2, Partition #1" gives "2"
            // and Dependent DeviceID="D:" gives "D:", which lets Read look letters up by DeviceId;
            // rows where either pattern fails are skipped.
            var disk = Regex.Match(SystemInventory.Str(row, "Antecedent"), @"Disk #(\d+)");
            var letter = Regex.Match(SystemInventory.Str(row, "Dependent"), @"DeviceID=""([A-Z]:)""");
            if (!disk.Success || !letter.Success) continue;
            var key = disk.Groups[1].Value;
            if (!map.TryGetValue(key, out var list)) map[key] = list = new List<string>();
            // A letter can appear in more than one row, so it is added once; the later sort gives
            // a stable order such as C:, E:.
            if (!list.Contains(letter.Groups[1].Value)) list.Add(letter.Groups[1].Value);
        }
        foreach (var list in map.Values) list.Sort();
        return map;
    }

    private static IReadOnlyList<StorageTelemetry> Read()
    {
        // Counters are indexed by DeviceId; when several rows share an id only the first is kept,
        // and disks without any row get a null rel below.
        var reliability = SystemInventory.Query(
            "SELECT DeviceId, Temperature, Wear, PowerOnHours, ReadErrorsTotal, ReadErrorsUncorrected, " +
            "WriteErrorsTotal, WriteErrorsUncorrected, StartStopCycleCount " +
            "FROM MSFT_StorageReliabilityCounter", Scope)
            .GroupBy(r => SystemInventory.Str(r, "DeviceId")).ToDictionary(g => g.Key, g => g.First());

        // Letras: MSFT_Partition (necesita admin). Si va vacío (modo usuario),
        // fallback a Win32_LogicalDiskToPartition que SÍ funciona en user mode:
        //   Antecedent → Disk #2..., Dependent → DeviceID="D:"
        var letters = SystemInventory.Query("SELECT DiskNumber, DriveLetter FROM MSFT_Partition", Scope)
            .Select(p => new { Disk = SystemInventory.Str(p, "DiskNumber"), Letter = (char)SystemInventory.Int(p, "DriveLetter") })
            .Where(p => p.Letter is >= 'A' and <= 'Z')
            .GroupBy(p => p.Disk)
            .ToDictionary(g => g.Key, g => g.Select(p => $"{p.Letter}:").OrderBy(x => x).ToList());
        // DriveLetter arrives as a number cast to char; partitions without a letter fall outside
        // A..Z and are dropped, so a disk can be missing from the map entirely.
        if (letters.Count == 0) letters = LettersWithoutAdmin();

        var result = new List<StorageTelemetry>();
        foreach (var disk in SystemInventory.Query(
            "SELECT DeviceId, FriendlyName, Model, SerialNumber, FirmwareVersion, MediaType, BusType, Size, HealthStatus, SpindleSpeed " +
            "FROM MSFT_PhysicalDisk", Scope))
        {
            var deviceId = SystemInventory.Str(disk, "DeviceId");
            reliability.TryGetValue(deviceId, out var rel);

            // Atributos S.M.A.R.T. genéricos (un par clave/valor por métrica disponible)
            var attrs = new List<SmartAttribute>();
            // An attribute is added only when counters exist and the property string is non-empty;
            // a value that fails to parse counts as 0 and is never critical, while "3" uncorrected
            // errors with the flag set is critical.
            void Add(string key, string name, string prop, bool criticalIfPositive = false)
            {
                if (rel is null) return;
                var raw = SystemInventory.Str(rel, prop);
                if (raw == "") return;
                double.TryParse(raw, out var n);
                attrs.Add(new SmartAttribute { Id = key, Name = name, RawValue = raw,
                    IsCritical = criticalIfPositive && n > 0 });
            }
            Add("TEMP", "Temperatura actual (°C)", "Temperature");
            Add("WEAR", "Desgaste (%)", "Wear");
            Add("POH", "Horas de encendido", "PowerOnHours");
            Add("SSC", "Ciclos de arranque/parada", "StartStopCycleCount");
            Add("RET", "Errores de lectura (total)", "ReadErrorsTotal");
            Add("REU", "Errores de lectura no corregidos", "ReadErrorsUncorrected", criticalIfPositive: true);
            Add("WET", "Errores de escritura (total)", "WriteErrorsTotal");
            Add("WEU", "Errores de escritura no corregidos", "WriteErrorsUncorrected", criticalIfPositive: true);

            // Non-positive readings are turned into null in the object below rather than reported
            // as zero.
            var temp = SystemInventory.Int(rel, "Temperature");
            var wear = SystemInventory.Int(rel, "Wear");
            var hours = SystemInventory.Long(rel, "PowerOnHours");
            // Capacity is in decimal gigabytes, so Size 512110190592 gives 512.1; wear 12 gives
            // HealthPercent 88, while wear 0 or above 100 gives null; rotation is kept only from 1
            // to 29999, and codes missing from the switches become an empty string or
            // DriveHealth.Unknown.
            result.Add(new StorageTelemetry
            {
                Name = SystemInventory.Str(disk, "FriendlyName"),
                Model = SystemInventory.Str(disk, "Model") is { Length: > 0 } m ? m : SystemInventory.Str(disk, "FriendlyName"),
                Serial = SystemInventory.Str(disk, "SerialNumber").Trim().TrimEnd('.'),
                Firmware = SystemInventory.Str(disk, "FirmwareVersion"),
                Interface = SystemInventory.Int(disk, "BusType") switch
                {
                    17 => "NVMe", 11 => "SATA", 7 => "USB", 10 => "SAS",
                    8 => "RAID", 3 => "ATA", 1 => "SCSI", _ => ""
                },
                MediaType = SystemInventory.Int(disk, "MediaType") switch
                {
                    3 => "HDD", 4 => "SSD", 5 => "SCM", _ => ""
                },
                CapacityGb = Math.Round(SystemInventory.Long(disk, "Size") / 1e9, 1),
                Temperature = temp > 0 ? temp : null,
                HealthPercent = (wear > 0 && wear <= 100) ? 100 - wear : null,
                PowerOnHours = hours > 0 ? hours : null,
                PowerCycles = SystemInventory.Long(rel, "StartStopCycleCount") is > 0 and var c ? c : null,
                Health = SystemInventory.Int(disk, "HealthStatus") switch
                {
                    0 => DriveHealth.Good, 1 => DriveHealth.Caution, 2 => DriveHealth.Bad, _ => DriveHealth.Unknown
                },
                DiskNumber = int.TryParse(deviceId, out var dn) ? dn : null,
                RotationRpm = SystemInventory.Long(disk, "SpindleSpeed") is > 0 and < 30000 and var rpm ? (int)rpm : null,
                SmartAttributes = attrs,
                DriveLetters = letters.TryGetValue(deviceId, out var l) ? l : new List<string>()
            });
        }
        // Disks appear in the order the MSFT_PhysicalDisk query returned them.
        return result;
    }
}
