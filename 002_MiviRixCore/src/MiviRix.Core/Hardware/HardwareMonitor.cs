using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using LibreHardwareMonitor.Hardware;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Lectura del hardware que hace <see cref="TelemetryService"/> en cada ciclo: el árbol completo de
/// sensores de LibreHardwareMonitor (del que salen CPU, GPU y RAM), los discos con su S.M.A.R.T.
/// (<see cref="StorageInventory"/>, <see cref="AtaSmartReader"/>, <see cref="NativeHealthReader"/>)
/// y la batería (<see cref="BatteryInventory"/>). Un lector que falla deja su parte vacía: la
/// lectura sale igual.
/// </summary>
public sealed class HardwareMonitor : IDisposable
{
    private readonly Computer _computer = new()
    {
        IsCpuEnabled = true,
        IsGpuEnabled = true,
        IsMemoryEnabled = true,
        IsMotherboardEnabled = true,
        IsControllerEnabled = true,
        IsStorageEnabled = true,
        IsBatteryEnabled = true,
        IsPsuEnabled = true,
    };
    private readonly StorageInventory _storage = new();
    private readonly AtaSmartReader _ata = new();
    private readonly NativeHealthReader _native = new();
    private readonly BatteryInventory _battery = new();
    private SensorAccess _access = new() { IsElevated = ActionLog.IsElevated };
    private bool _noAcpi;

    /// <summary>Abre los sensores. Si falla, <see cref="Read"/> sigue dando el resto de la lectura.</summary>
    public void Open()
    {
        // El driver de núcleo (PawnIO) es el que da temperaturas, voltajes y frecuencias de CPU y placa.
        _access = new SensorAccess
        {
            IsElevated = ActionLog.IsElevated,
            KernelDriverAvailable = DriverSupport.IsPawnIoInstalled(),
        };
        _computer.Open();
    }

    public HardwareSnapshot Read()
    {
        var tree = Part("sensores", ReadTree, []);
        return new HardwareSnapshot
        {
            SensorAccess = _access,
            Cpu = Part("cpu", () => Cpu(tree), new CpuTelemetry()),
            Memory = Part("memoria", () => Memory(tree), new MemoryTelemetry()),
            Gpus = Part("gpu", () => Gpus(tree), []),
            Storage = Part("discos", () => Storage(tree), []),
            SensorTree = tree,
            Battery = Part("batería", _battery.Read, null),
        };
    }

    public void Dispose() => _computer.Close();

    private static T Part<T>(string name, Func<T> read, T empty)
    {
        try { return read(); }
        catch (Exception ex)
        {
            Diagnostics.Report("monitor:" + name, ex);
            return empty;
        }
    }

    // ---------------------------------------------------------------------
    //  Árbol de sensores
    // ---------------------------------------------------------------------

    private IReadOnlyList<SensorGroup> ReadTree() => _computer.Hardware.Select(Group).ToList();

    private static SensorGroup Group(IHardware hw)
    {
        hw.Update();
        return new SensorGroup
        {
            Id = hw.Identifier.ToString(),
            Name = hw.Name,
            HardwareType = hw.HardwareType.ToString(),
            Children = hw.SubHardware.Select(Group).ToList(),
            Sensors = hw.Sensors.Select(s =>
            {
                // La transferencia llega en bytes/s: se muestra en MB/s.
                double? Scale(float? v) => v is { } f ? s.SensorType == SensorType.Throughput ? f / 1e6 : f : null;
                return new SensorReading
                {
                    Id = s.Identifier.ToString(),
                    Name = s.Name,
                    Type = s.SensorType.ToString(),
                    Unit = Unit(s.SensorType),
                    Value = Scale(s.Value),
                    Min = Scale(s.Min),
                    Max = Scale(s.Max),
                };
            }).ToList(),
        };
    }

    private static string Unit(SensorType t) => t switch
    {
        SensorType.Temperature => "°C",
        SensorType.Voltage => "V",
        SensorType.Current => "A",
        SensorType.Power => "W",
        SensorType.Clock => "MHz",
        SensorType.Load or SensorType.Control or SensorType.Level => "%",
        SensorType.Frequency => "Hz",
        SensorType.Fan => "RPM",
        SensorType.Flow => "L/h",
        SensorType.Data => "GB",
        SensorType.SmallData => "MB",
        SensorType.Throughput => "MB/s",
        SensorType.TimeSpan => "s",
        SensorType.Energy => "mWh",
        SensorType.Noise => "dBA",
        _ => "",
    };

    /// <summary>El primer sensor con lectura del tipo y con uno de los nombres, por orden de preferencia.</summary>
    private static SensorReading? FindSensor(SensorGroup? g, string type, params string[] names)
    {
        if (g is null) return null;
        foreach (var name in names)
            if (g.Sensors.FirstOrDefault(s => s.Type == type && s.Value is not null
                    && s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) is { } hit)
                return hit;
        return null;
    }

    private static double? Find(SensorGroup? g, string type, params string[] names) => FindSensor(g, type, names)?.Value;

    private static IEnumerable<SensorGroup> All(IEnumerable<SensorGroup> groups) =>
        groups.SelectMany(g => All(g.Children).Prepend(g));

    // ---------------------------------------------------------------------
    //  CPU
    // ---------------------------------------------------------------------

    private static readonly string[] PackageTemps =
        { "CPU Package", "Core (Tctl/Tdie)", "Core (Tdie)", "Core (Tctl)", "Package", "Core Max", "Core Average" };

    private CpuTelemetry Cpu(IReadOnlyList<SensorGroup> tree)
    {
        var g = All(tree).FirstOrDefault(x => x.HardwareType == nameof(HardwareType.Cpu));

        var package = FindSensor(g, "Temperature", PackageTemps);
        var temp = package?.Value;
        var source = package?.Name ?? "";
        // Sin sensor del procesador, la zona térmica ACPI; si el equipo no la tiene, no se vuelve a preguntar.
        if (temp is null && !_noAcpi)
        {
            temp = AcpiTemperature();
            _noAcpi = temp is null;
            source = temp is null ? "" : "ACPI (zona térmica)";
        }

        // Núcleos: "CPU Core #1" (carga, temperatura) y "Core #1" (frecuencia); con SMT la carga
        // viene por hilo ("CPU Core #1 Thread #2") y se promedia. Los híbridos dan la carga por
        // "CPU Core #n" y la temperatura y la frecuencia por "P-Core #k" y "E-Core #k": los P son los
        // primeros núcleos y los E los siguientes. "Core #1 (Effective)" no es la frecuencia del núcleo.
        var cores = new List<CoreReading>();
        if (g is not null)
        {
            var sensors = g.Sensors
                .Where(s => !s.Name.Contains("TjMax", StringComparison.OrdinalIgnoreCase) && !s.Name.Contains("(Effective)", StringComparison.OrdinalIgnoreCase))
                .Select(s => (Sensor: s, Match: Regex.Match(s.Name, @"(?:(?<kind>[PE])-)?Core #(?<n>\d+)")))
                .Where(x => x.Match.Success)
                .Select(x => (x.Sensor, Kind: x.Match.Groups["kind"].Value, N: int.Parse(x.Match.Groups["n"].Value)))
                .ToList();
            var pCores = sensors.Where(x => x.Kind == "P").Select(x => x.N).DefaultIfEmpty().Max();
            var byCore = sensors.GroupBy(x => x.Kind == "E" ? pCores + x.N : x.N).OrderBy(x => x.Key);
            foreach (var core in byCore)
            {
                double? Avg(string type)
                {
                    var values = core.Where(x => x.Sensor.Type == type && x.Sensor.Value is not null).Select(x => x.Sensor.Value!.Value).ToList();
                    return values.Count > 0 ? values.Average() : null;
                }
                var label = core.MaxBy(x => x.Kind);   // "P-Core #k"/"E-Core #k" si lo hay
                cores.Add(new CoreReading
                {
                    Index = cores.Count,
                    Name = $"Núcleo {label.Kind}{label.N}",
                    Load = Avg("Load"),
                    Temperature = Avg("Temperature"),
                    ClockMhz = Avg("Clock"),
                });
            }
        }
        var clocks = cores.Where(c => c.ClockMhz is > 0).Select(c => c.ClockMhz!.Value).ToList();

        return new CpuTelemetry
        {
            Name = g?.Name ?? "",
            TotalLoad = Find(g, "Load", "CPU Total"),
            PackageTemperature = temp,
            TemperatureSource = source,
            PackagePower = Find(g, "Power", "CPU Package", "Package"),
            CoreVoltage = Find(g, "Voltage", "CPU Core", "Core (SVI2 TFN)", "Core"),
            AverageClockMhz = clocks.Count > 0 ? Math.Round(clocks.Average()) : null,
            MaxClockMhz = clocks.Count > 0 ? clocks.Max() : null,
            Cores = cores,
        };
    }

    /// <summary>Temperatura aproximada de la zona térmica ACPI, cuando el procesador no da la suya.</summary>
    private static double? AcpiTemperature()
    {
        // CurrentTemperature en décimas de kelvin.
        var zone = SystemInventory.QueryFirst("SELECT CurrentTemperature FROM MSAcpi_ThermalZoneTemperature", @"root\WMI");
        var t = SystemInventory.Long(zone, "CurrentTemperature") / 10.0 - 273.15;
        return t is > 5 and < 125 ? Math.Round(t, 1) : null;
    }

    // ---------------------------------------------------------------------
    //  Memoria
    // ---------------------------------------------------------------------

    private static MemoryTelemetry Memory(IReadOnlyList<SensorGroup> tree)
    {
        // La física: puede haber también un nodo "Virtual Memory", con la memoria comprometida.
        var g = All(tree).FirstOrDefault(x => x.HardwareType == nameof(HardwareType.Memory) && !x.Name.Contains("Virtual", StringComparison.OrdinalIgnoreCase));
        if (Find(g, "Data", "Memory Used") is { } used && Find(g, "Data", "Memory Available") is { } free)
        {
            var vUsed = Find(g, "Data", "Virtual Memory Used");
            var vFree = Find(g, "Data", "Virtual Memory Available");
            return new MemoryTelemetry
            {
                TotalGb = used + free,
                UsedGb = used,
                AvailableGb = free,
                LoadPercent = Find(g, "Load", "Memory") ?? (used + free > 0 ? used / (used + free) * 100 : 0),
                VirtualUsedGb = vUsed,
                VirtualTotalGb = vUsed + vFree,
            };
        }
        return OsMemory();
    }

    private const double Gb = 1024.0 * 1024 * 1024;

    /// <summary>La memoria según el sistema, cuando los sensores no la dan.</summary>
    private static MemoryTelemetry OsMemory()
    {
        if (OperatingSystem.IsWindows())
        {
            var m = new MemoryStatusEx { Length = (uint)Marshal.SizeOf<MemoryStatusEx>() };
            if (!GlobalMemoryStatusEx(ref m)) return new MemoryTelemetry();
            return new MemoryTelemetry
            {
                TotalGb = m.TotalPhys / Gb,
                UsedGb = (m.TotalPhys - m.AvailPhys) / Gb,
                AvailableGb = m.AvailPhys / Gb,
                LoadPercent = m.MemoryLoad,
                VirtualUsedGb = (m.TotalPageFile - m.AvailPageFile) / Gb,
                VirtualTotalGb = m.TotalPageFile / Gb,
            };
        }
        return new MemoryTelemetry();
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MemoryStatusEx
    {
        public uint Length;
        public uint MemoryLoad;
        public ulong TotalPhys;
        public ulong AvailPhys;
        public ulong TotalPageFile;
        public ulong AvailPageFile;
        public ulong TotalVirtual;
        public ulong AvailVirtual;
        public ulong AvailExtendedVirtual;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx buffer);

    // ---------------------------------------------------------------------
    //  GPU
    // ---------------------------------------------------------------------

    private static IReadOnlyList<GpuTelemetry> Gpus(IReadOnlyList<SensorGroup> tree) =>
        All(tree).Where(g => g.HardwareType.StartsWith("Gpu", StringComparison.Ordinal)).Select(g => new GpuTelemetry
        {
            Name = g.Name,
            Vendor = g.HardwareType switch
            {
                nameof(HardwareType.GpuNvidia) => "NVIDIA",
                nameof(HardwareType.GpuAmd) => "AMD",
                _ => "Intel",
            },
            IsDiscrete = !Reports.PcSheet.IsIntegrated(g.Name),
            CoreLoad = Find(g, "Load", "GPU Core", "D3D 3D"),
            Temperature = Find(g, "Temperature", "GPU Core"),
            HotSpotTemperature = Find(g, "Temperature", "GPU Hot Spot"),
            CoreClockMhz = Find(g, "Clock", "GPU Core"),
            MemoryClockMhz = Find(g, "Clock", "GPU Memory"),
            Power = Find(g, "Power", "GPU Package", "GPU Power", "GPU Core"),
            FanRpm = g.Sensors.FirstOrDefault(s => s.Type == "Fan")?.Value,
            MemoryUsedMb = Find(g, "SmallData", "GPU Memory Used", "D3D Dedicated Memory Used"),
            MemoryTotalMb = Find(g, "SmallData", "GPU Memory Total"),
        }).ToList();

    // ---------------------------------------------------------------------
    //  Discos
    // ---------------------------------------------------------------------

    /// <summary>
    /// Cada disco físico que da Windows, completado con su S.M.A.R.T.: en NVMe el log de salud, en
    /// SATA/USB la tabla de atributos y, donde falte, las estadísticas del dispositivo.
    /// </summary>
    private IReadOnlyList<StorageTelemetry> Storage(IReadOnlyList<SensorGroup> tree)
    {
        var result = new List<StorageTelemetry>();
        foreach (var disk in _storage.Get())
        {
            var d = disk;
            if (d.DiskNumber is int n)
            {
                // Lo del lector más detallado manda: tabla S.M.A.R.T. > estadísticas del dispositivo > Windows.
                d = Merge(d, _native.Read(n, d.Interface));
                if (d.Interface != "NVMe") d = Merge(d, _ata.Read(n, d.Interface == "USB"));
            }

            var health = d.Health;
            var critical = d.SmartAttributes.Where(a => a.IsCritical).Select(a => a.Name).Distinct().ToList();
            if (critical.Count > 0 && health < DriveHealth.Caution) health = DriveHealth.Caution;
            var list = string.Join(", ", critical);

            var lhm = All(tree).FirstOrDefault(g => g.HardwareType == nameof(HardwareType.Storage)
                && d.Model.Length > 0 && g.Name.Contains(d.Model, StringComparison.OrdinalIgnoreCase));

            result.Add(d with
            {
                Health = health,
                HealthReason = health switch
                {
                    DriveHealth.Bad => critical.Count > 0 ? $"Fallo en S.M.A.R.T.: {list}." : "El disco o Windows informan de un fallo.",
                    DriveHealth.Caution => critical.Count > 0 ? $"Valores a vigilar: {list}." : "Windows avisa de un problema en el disco.",
                    DriveHealth.Good => "Sin errores en S.M.A.R.T.",
                    _ => "Sin datos de S.M.A.R.T.",
                },
                UsedSpacePercent = UsedSpace(d.DriveLetters),
                ReadRateMbs = Find(lhm, "Throughput", "Read Rate"),
                WriteRateMbs = Find(lhm, "Throughput", "Write Rate"),
            });
        }
        return result;
    }

    /// <summary>Completa el disco con lo que da un lector de S.M.A.R.T.; la salud queda en la peor de las dos.</summary>
    private static StorageTelemetry Merge(StorageTelemetry d, StorageTelemetry? s) => s is null ? d : d with
    {
        MediaType = d.MediaType.Length > 0 ? d.MediaType : s.MediaType,
        Temperature = s.Temperature ?? d.Temperature,
        HealthPercent = s.HealthPercent ?? d.HealthPercent,
        PowerOnHours = s.PowerOnHours ?? d.PowerOnHours,
        PowerCycles = s.PowerCycles ?? d.PowerCycles,
        DataReadGb = s.DataReadGb ?? d.DataReadGb,
        DataWrittenGb = s.DataWrittenGb ?? d.DataWrittenGb,
        RotationRpm = d.RotationRpm ?? s.RotationRpm,
        TransferMode = d.TransferMode.Length > 0 ? d.TransferMode : s.TransferMode,
        TrimSupported = d.TrimSupported ?? s.TrimSupported,
        Health = s.Health > d.Health ? s.Health : d.Health,
        SmartAttributes = s.SmartAttributes.Count > 0 ? s.SmartAttributes : d.SmartAttributes,
    };

    /// <summary>Porcentaje ocupado de los volúmenes del disco.</summary>
    private static double? UsedSpace(IReadOnlyList<string> letters)
    {
        long total = 0, free = 0;
        foreach (var letter in letters)
        {
            var drive = new DriveInfo(letter);
            if (!drive.IsReady) continue;
            total += drive.TotalSize;
            free += drive.TotalFreeSpace;
        }
        return total > 0 ? Math.Round((1.0 - (double)free / total) * 100.0, 1) : null;
    }
}
