using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.Intrinsics.X86;
using System.Text.RegularExpressions;
using MiviRix.Core.Models;

namespace MiviRix.Core.Hardware;

/// <summary>
/// La ficha del equipo (<see cref="SystemSpecs"/>): sistema, procesador, placa y BIOS, memoria con sus
/// módulos, gráficas, monitores y la identidad del equipo (fabricante, modelo, serie, chasis).
/// Todo sale de WMI; lo que WMI no da (fuera de Windows, sin permiso) queda vacío.
/// </summary>
public static partial class SystemInventory
{
    public static SystemSpecs Collect()
    {
        var cs = QueryFirst("SELECT Manufacturer, Model, SystemFamily, SystemSKUNumber, PCSystemType, HypervisorPresent FROM Win32_ComputerSystem");
        var product = QueryFirst("SELECT IdentifyingNumber FROM Win32_ComputerSystemProduct");
        var bios = QueryFirst("SELECT Manufacturer, SMBIOSBIOSVersion, ReleaseDate, SerialNumber FROM Win32_BIOS");
        var chassis = Values(QueryFirst("SELECT ChassisTypes FROM Win32_SystemEnclosure"), "ChassisTypes")
            .Select(t => Convert.ToInt32(t)).FirstOrDefault(t => t > 2);
        var serial = Clean(Str(product, "IdentifyingNumber"));

        return new SystemSpecs
        {
            Os = ReadOs(),
            Cpu = ReadCpu(Bool(cs, "HypervisorPresent")),
            Motherboard = ReadBoard(bios),
            Memory = ReadMemory(),
            Gpus = ReadGpus(),
            Monitors = ReadMonitors(),
            SystemManufacturer = Clean(Str(cs, "Manufacturer")),
            SystemModel = Clean(Str(cs, "Model")),
            SystemFamily = Clean(Str(cs, "SystemFamily")),
            SystemSerial = serial.Length > 0 ? serial : Clean(Str(bios, "SerialNumber")),
            SystemSku = Clean(Str(cs, "SystemSKUNumber")),
            ChassisType = ChassisName(chassis),
            // Portátil por el chasis o, si el firmware no lo dice, por el tipo de equipo (2 = móvil).
            IsLaptop = chassis is 8 or 9 or 10 or 11 or 14 or 30 or 31 or 32 || Int(cs, "PCSystemType") == 2,
        };
    }

    /// <summary>Textos de relleno que ponen los fabricantes de placas cuando no hay dato real.</summary>
    private static readonly string[] Placeholders =
    [
        "To Be Filled By O.E.M.", "To be filled by O.E.M.", "Default string", "System Product Name", "System manufacturer",
        "System Manufacturer", "System Version", "System Serial Number", "Not Applicable", "Not Specified", "None",
        "0123456789", "Base Board Serial Number", "Chassis Serial Number", "OEM", "O.E.M.", "SKU", "Default",
    ];

    /// <summary>El valor sin los textos de relleno del firmware ("" si es uno de ellos).</summary>
    internal static string Clean(string value)
    {
        var v = value.Trim();
        return Placeholders.Any(p => v.Equals(p, StringComparison.OrdinalIgnoreCase)) || v.Trim('0', ' ').Length == 0 ? "" : v;
    }

    private static object[] Values(ManagementBaseObject? o, string prop)
    {
        try { return o?[prop] is System.Array a ? a.Cast<object>().ToArray() : []; }
        catch { return []; }
    }

    private static DateTimeOffset? Offset(DateTime? d) => d is { } v ? new DateTimeOffset(v) : null;

    // ------------------------------------------------------------ sistema ---

    private static OsSpecs ReadOs()
    {
        var os = QueryFirst("SELECT Caption, Version, BuildNumber, OSArchitecture, InstallDate, LastBootUpTime FROM Win32_OperatingSystem");
        return new OsSpecs
        {
            Name = Str(os, "Caption"),
            Version = Str(os, "Version"),
            Build = Str(os, "BuildNumber"),
            Architecture = Str(os, "OSArchitecture"),
            InstallDate = Offset(WmiDate(os, "InstallDate")),
            LastBoot = Offset(WmiDate(os, "LastBootUpTime")),
        };
    }

    // --------------------------------------------------------- procesador ---

    private static CpuSpecs ReadCpu(bool hypervisor)
    {
        var p = QueryFirst("SELECT Name, Manufacturer, SocketDesignation, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed, " +
                           "L2CacheSize, L3CacheSize, Architecture, ProcessorId, VirtualizationFirmwareEnabled FROM Win32_Processor");
        if (p is null) return new CpuSpecs();
        // ProcessorId: 8 cifras de las capacidades (EDX) y 8 de la firma CPUID (EAX).
        var id = Str(p, "ProcessorId");
        long sig = id.Length == 16 && long.TryParse(id[8..], System.Globalization.NumberStyles.HexNumber, null, out var s) ? s : 0;
        var mhz = Math.Max(0, Int(p, "MaxClockSpeed"));
        return new CpuSpecs
        {
            Name = Regex.Replace(Str(p, "Name"), @"\s+", " "),
            Vendor = Str(p, "Manufacturer") switch { "GenuineIntel" => "Intel", "AuthenticAMD" => "AMD", var v => VendorNames.Short(v) },
            Socket = Str(p, "SocketDesignation"),
            PhysicalCores = Math.Max(0, Int(p, "NumberOfCores")),
            LogicalProcessors = Math.Max(0, Int(p, "NumberOfLogicalProcessors")),
            Stepping = (int)(sig & 0xF),
            Model = (int)((sig >> 4) & 0xF),
            Family = (int)((sig >> 8) & 0xF),
            ExtModel = (int)((sig >> 16) & 0xF),
            ExtFamily = (int)((sig >> 20) & 0xFF),
            BaseClockMhz = mhz,
            MaxClockMhz = mhz,
            L2CacheKb = Math.Max(0, Int(p, "L2CacheSize")),
            L3CacheKb = Math.Max(0, Int(p, "L3CacheSize")),
            Architecture = Int(p, "Architecture") switch { 0 => "x86", 5 => "ARM", 9 => "x64", 12 => "ARM64", _ => RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant() },
            Instructions = Instructions(),
            // Con Hyper-V activo, Windows esconde el bit de la BIOS: que haya hipervisor ya dice que está activada.
            VirtualizationEnabled = Bool(p, "VirtualizationFirmwareEnabled") || hypervisor,
        };
    }

    /// <summary>Las extensiones del juego de instrucciones que el procesador ofrece a los programas.</summary>
    private static IReadOnlyList<string> Instructions()
    {
        var list = new List<string>();
        void Add(bool supported, string name) { if (supported) list.Add(name); }
        Add(X86Base.X64.IsSupported, "x86-64");
        Add(Sse.IsSupported, "SSE"); Add(Sse2.IsSupported, "SSE2"); Add(Sse3.IsSupported, "SSE3");
        Add(Ssse3.IsSupported, "SSSE3"); Add(Sse41.IsSupported, "SSE4.1"); Add(Sse42.IsSupported, "SSE4.2");
        Add(Popcnt.IsSupported, "POPCNT"); Add(System.Runtime.Intrinsics.X86.Aes.IsSupported, "AES-NI");
        Add(Pclmulqdq.IsSupported, "CLMUL"); Add(Avx.IsSupported, "AVX"); Add(Avx2.IsSupported, "AVX2");
        Add(Fma.IsSupported, "FMA3"); Add(Bmi1.IsSupported, "BMI1"); Add(Bmi2.IsSupported, "BMI2");
        Add(Lzcnt.IsSupported, "LZCNT"); Add(Avx512F.IsSupported, "AVX-512"); Add(AvxVnni.IsSupported, "AVX-VNNI");
        Add(AdvSimd.IsSupported, "NEON"); Add(System.Runtime.Intrinsics.Arm.Aes.IsSupported, "AES");
        Add(Crc32.IsSupported, "CRC32"); Add(Dp.IsSupported, "DotProd"); Add(Sha256.IsSupported, "SHA2");
        return list;
    }

    // ------------------------------------------------------- placa y BIOS ---

    private static BoardSpecs ReadBoard(ManagementBaseObject? bios)
    {
        var b = QueryFirst("SELECT Manufacturer, Product, Version, SerialNumber FROM Win32_BaseBoard");
        return new BoardSpecs
        {
            Manufacturer = Clean(Str(b, "Manufacturer")),
            Model = Clean(Str(b, "Product")),
            Version = Clean(Str(b, "Version")),
            Serial = Clean(Str(b, "SerialNumber")),
            BiosVendor = Str(bios, "Manufacturer"),
            BiosVersion = Str(bios, "SMBIOSBIOSVersion"),
            BiosDate = Offset(WmiDate(bios, "ReleaseDate")),
        };
    }

    // ------------------------------------------------------------ memoria ---

    private static MemorySpecs ReadMemory()
    {
        var modules = Query("SELECT BankLabel, DeviceLocator, Manufacturer, PartNumber, SerialNumber, Capacity, Speed, " +
                            "ConfiguredClockSpeed, SMBIOSMemoryType, FormFactor, ConfiguredVoltage FROM Win32_PhysicalMemory")
            .Select(m => new MemoryModule
            {
                Slot = Str(m, "DeviceLocator"),
                Bank = Str(m, "BankLabel"),
                Manufacturer = Clean(Str(m, "Manufacturer")),
                PartNumber = Clean(Str(m, "PartNumber")),
                Serial = Clean(Str(m, "SerialNumber")),
                Type = MemoryType(Int(m, "SMBIOSMemoryType")),
                FormFactor = Int(m, "FormFactor") switch { 8 => "DIMM", 12 => "SO-DIMM", 13 => "SRIMM", 0 or -1 => "", var f => $"Formato {f}" },
                CapacityGb = Math.Max(0, Long(m, "Capacity")) / 1073741824.0,
                SpeedMts = Math.Max(0, Int(m, "Speed")),
                ConfiguredSpeedMts = Math.Max(0, Int(m, "ConfiguredClockSpeed")),
                VoltageV = Int(m, "ConfiguredVoltage") is > 0 and var mv ? mv / 1000.0 : null,
            })
            .Where(m => m.CapacityGb > 0)
            .ToList();
        var slots = Query("SELECT MemoryDevices FROM Win32_PhysicalMemoryArray").Sum(a => Math.Max(0, Int(a, "MemoryDevices")));
        return new MemorySpecs
        {
            TotalGb = Math.Round(modules.Sum(m => m.CapacityGb), 1),
            Type = modules.Select(m => m.Type).FirstOrDefault(t => t.Length > 0) ?? "",
            SlotsUsed = modules.Count,
            SlotsTotal = Math.Max(slots, modules.Count),
            Channels = Channels(modules),
            Modules = modules,
        };
    }

    private static string MemoryType(int smbios) => smbios switch
    {
        20 => "DDR", 21 => "DDR2", 24 => "DDR3", 26 => "DDR4", 34 => "DDR5",
        27 => "LPDDR", 28 => "LPDDR2", 29 => "LPDDR3", 30 => "LPDDR4", 35 => "LPDDR5",
        _ => "",
    };

    /// <summary>
    /// Los canales en uso, por la letra o el número de canal que el firmware pone en la ranura
    /// ("ChannelA-DIMM0", "DIMM_B1", "Controller1-ChannelA"…). "" si las ranuras no lo dicen.
    /// </summary>
    internal static string Channels(IReadOnlyList<MemoryModule> modules)
    {
        if (modules.Count == 0) return "";
        if (modules.Count == 1) return "Un canal";
        var channels = modules.Select(m =>
        {
            var text = $"{m.Bank} {m.Slot}";
            var c = Regex.Match(text, @"(?:Channel|CH)\s*([A-H0-9])|DIMM[_ ]?([A-H])\d", RegexOptions.IgnoreCase);
            var controller = Regex.Match(text, @"Controller\s*(\d)", RegexOptions.IgnoreCase);
            return c.Success ? controller.Value + (c.Groups[1].Success ? c.Groups[1].Value : c.Groups[2].Value).ToUpperInvariant() : null;
        }).ToList();
        if (channels.Any(c => c is null)) return "";
        return channels.Distinct().Count() switch { 1 => "Un canal", 2 => "Doble canal", 3 => "Triple canal", _ => "Cuádruple canal" };
    }

    // ----------------------------------------------------------- gráficas ---

    private static IReadOnlyList<GpuSpecs> ReadGpus()
    {
        var vram = VideoMemoryFromRegistry();
        return Query("SELECT Name, AdapterCompatibility, DriverVersion, DriverDate, AdapterRAM, PNPDeviceID, " +
                     "CurrentHorizontalResolution, CurrentVerticalResolution, CurrentRefreshRate FROM Win32_VideoController")
            .Where(v => !Str(v, "PNPDeviceID").StartsWith(@"ROOT\", StringComparison.OrdinalIgnoreCase)) // adaptadores virtuales
            .Select(v =>
            {
                var name = Str(v, "Name");
                var w = Int(v, "CurrentHorizontalResolution");
                var h = Int(v, "CurrentVerticalResolution");
                // AdapterRAM es de 32 bits y se queda en 4 GB: manda el valor del registro si lo hay.
                double? gb = vram.TryGetValue(name, out var bytes) ? bytes / 1073741824.0
                    : Long(v, "AdapterRAM") is > 0 and var ram ? ram / 1073741824.0 : null;
                return new GpuSpecs
                {
                    Name = name,
                    Vendor = VendorNames.Short(Str(v, "AdapterCompatibility")),
                    BoardPartner = VendorNames.PciSubsystemVendor(Str(v, "PNPDeviceID")),
                    DriverVersion = Str(v, "DriverVersion"),
                    DriverDate = Offset(WmiDate(v, "DriverDate")),
                    MemoryGb = gb is { } g ? Math.Round(g, 1) : null,
                    Resolution = w > 0 && h > 0 ? $"{w} x {h}" : "",
                    RefreshRateHz = Int(v, "CurrentRefreshRate") is > 1 and var hz ? hz : null,
                };
            }).ToList();
    }

    /// <summary>Memoria de vídeo de cada adaptador según su driver (HardwareInformation.qwMemorySize), por nombre.</summary>
    private static Dictionary<string, long> VideoMemoryFromRegistry()
    {
        var map = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var cls = NativeSystem.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}");
            foreach (var sub in cls?.GetSubKeyNames() ?? [])
            {
                try
                {
                    using var k = cls!.OpenSubKey(sub);
                    if (k?.GetValue("DriverDesc") is string desc && k.GetValue("HardwareInformation.qwMemorySize") is long size && size > 0)
                        map[desc] = size;
                }
                catch { /* subclave sin permiso */ }
            }
        }
        catch (Exception e) { Diagnostics.Report("vram", e); }
        return map;
    }

    // ----------------------------------------------------------- monitores ---

    private static IReadOnlyList<MonitorSpecs> ReadMonitors()
    {
        const string wmi = @"root\WMI";
        static string Key(ManagementBaseObject o) => Str(o, "InstanceName");
        static Dictionary<string, ManagementBaseObject> ByInstance(string wql) =>
            Query(wql, wmi).GroupBy(Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        var basic = ByInstance("SELECT InstanceName, MaxHorizontalImageSize, MaxVerticalImageSize FROM WmiMonitorBasicDisplayParams");
        var conn = ByInstance("SELECT InstanceName, VideoOutputTechnology FROM WmiMonitorConnectionParams");
        var modes = ByInstance("SELECT InstanceName, MonitorSourceModes, PreferredMonitorSourceModeIndex FROM WmiMonitorListedSupportedSourceModes");
        var outputs = DisplayOutputs();

        var list = new List<MonitorSpecs>();
        foreach (var m in Query("SELECT InstanceName, Active, ManufacturerName, ProductCodeID, SerialNumberID, UserFriendlyName, " +
                                "YearOfManufacture, WeekOfManufacture FROM WmiMonitorID", wmi))
        {
            var instance = Key(m);
            var code = Chars(m, "ManufacturerName");
            basic.TryGetValue(instance, out var b);
            int? wCm = Int(b, "MaxHorizontalImageSize") is > 0 and var x ? x : null;
            int? hCm = Int(b, "MaxVerticalImageSize") is > 0 and var y ? y : null;
            var (native, maxHz) = Modes(modes.GetValueOrDefault(instance));
            var edid = Edid(instance);
            var output = outputs.FirstOrDefault(o => instance.StartsWith(o.Instance, StringComparison.OrdinalIgnoreCase));
            conn.TryGetValue(instance, out var c);
            list.Add(new MonitorSpecs
            {
                Name = Chars(m, "UserFriendlyName"),
                Manufacturer = PnpVendor(code),
                ManufacturerCode = code,
                ProductCode = Chars(m, "ProductCodeID"),
                Serial = Clean(Chars(m, "SerialNumberID")),
                Year = Int(m, "YearOfManufacture") is > 1990 and var year ? year : null,
                Week = Int(m, "WeekOfManufacture") is > 0 and <= 53 and var week ? week : null,
                WidthCm = wCm,
                HeightCm = hCm,
                DiagonalInches = wCm is { } w && hCm is { } h ? Math.Round(Math.Sqrt(w * w + h * h) / 2.54, 1) : null,
                NativeResolution = native,
                CurrentResolution = output?.Resolution ?? "",
                CurrentRefreshHz = output?.Hz,
                MaxRefreshHz = maxHz,
                BitsPerColor = edid.Bits,
                Connection = c is null ? "" : Connection(Long(c, "VideoOutputTechnology")),
                IsPrimary = output?.Primary ?? false,
                IsActive = Bool(m, "Active"),
                EdidVersion = edid.Version,
                AdapterName = output?.Adapter ?? "",
            });
        }
        return list;
    }

    /// <summary>Las cadenas de WmiMonitorID vienen como listas de códigos de carácter terminadas en cero.</summary>
    private static string Chars(ManagementBaseObject o, string prop) =>
        new string(Values(o, prop).Select(Convert.ToInt32).TakeWhile(c => c != 0).Select(c => (char)c).ToArray()).Trim();

    /// <summary>La resolución preferida (la nativa del panel) y la frecuencia más alta de los modos que anuncia.</summary>
    private static (string Native, int? MaxHz) Modes(ManagementBaseObject? o)
    {
        if (o is null) return ("", null);
        var list = Values(o, "MonitorSourceModes").OfType<ManagementBaseObject>().ToList();
        if (list.Count == 0) return ("", null);
        var preferred = list[Math.Clamp(Int(o, "PreferredMonitorSourceModeIndex"), 0, list.Count - 1)];
        var native = $"{Int(preferred, "HorizontalActivePixels")} x {Int(preferred, "VerticalActivePixels")}";
        // Sin decimales, como la frecuencia actual que da Windows (59,94 Hz → 59).
        var max = list.Select(x => Long(x, "VerticalRefreshRateDenominator") is > 0 and var d
            ? (int)(Long(x, "VerticalRefreshRateNumerator") / d) : 0).DefaultIfEmpty().Max();
        return (native, max > 0 ? max : null);
    }

    /// <summary>Versión EDID y bits por color, leídos del EDID que Windows guarda en el registro del monitor.</summary>
    private static (string Version, int? Bits) Edid(string instance)
    {
        try
        {
            var path = Regex.Replace(instance, @"_\d+$", "");
            using var k = NativeSystem.LocalMachine.OpenSubKey($@"SYSTEM\CurrentControlSet\Enum\{path}\Device Parameters");
            if (k?.GetValue("EDID") is not byte[] e || e.Length < 128) return ("", null);
            // Byte 20, entrada digital (bit 7) de EDID 1.4: bits 6-4 = profundidad (1 = 6 bits … 6 = 16 bits).
            int? bits = (e[20] & 0x80) != 0 && e[19] >= 4 && ((e[20] >> 4) & 7) is >= 1 and <= 6 and var d ? 4 + 2 * d : null;
            return ($"{e[18]}.{e[19]}", bits);
        }
        catch { return ("", null); }
    }

    private static string Connection(long tech) => tech switch
    {
        0 => "VGA", 1 => "S-Video", 2 => "Compuesto", 4 => "DVI", 5 => "HDMI", 6 => "LVDS (pantalla interna)",
        10 => "DisplayPort", 11 => "eDP (pantalla interna)", 12 => "UDI", 13 => "UDI interna", 15 => "Miracast (inalámbrica)",
        16 => "Indirecta", 0x80000000 => "Interna", _ => "",
    };

    /// <summary>El fabricante que corresponde al código PnP de tres letras del EDID.</summary>
    private static string PnpVendor(string code) => code.ToUpperInvariant() switch
    {
        "ACR" => "Acer", "AOC" => "AOC", "AUO" => "AU Optronics", "BOE" => "BOE", "DEL" => "Dell", "GSM" => "LG",
        "LGD" => "LG Display", "HWP" => "HP", "HPN" => "HP", "LEN" => "Lenovo", "SAM" => "Samsung", "SDC" => "Samsung",
        "SEC" => "Samsung", "SNY" => "Sony", "PHL" => "Philips", "BNQ" => "BenQ", "AUS" => "ASUS", "ACI" => "ASUS",
        "MSI" => "MSI", "VSC" => "ViewSonic", "IVM" => "Iiyama", "SHP" => "Sharp", "CMN" => "Innolux", "NEC" => "NEC",
        "APP" => "Apple", "GBT" => "Gigabyte", "XMI" => "Xiaomi", "HKC" => "HKC", "KTC" => "KTC", "MEI" => "Panasonic",
        "EIZ" => "Eizo", "ENC" => "Eizo", "FUS" => "Fujitsu", "HSD" => "HannStar", "HSL" => "Hisense", "IQT" => "Hyundai",
        "CHD" => "ChangHong", "TCL" => "TCL", "MED" => "Medion", "NCP" => "Najing CEC", "TSB" => "Toshiba", "ELO" => "Elo",
        _ => code,
    };

    private static string ChassisName(int type) => type switch
    {
        3 => "Desktop", 4 => "Low Profile Desktop", 5 => "Pizza Box", 6 => "Mini-Tower", 7 => "Tower", 8 => "Portable",
        9 => "Laptop", 10 => "Notebook", 11 => "Hand Held", 12 => "Docking Station", 13 => "All in One",
        14 => "Sub Notebook", 15 => "Space-Saving", 16 => "Lunch Box", 17 => "Main System Chassis", 23 => "Rack Mount",
        24 => "Sealed-Case PC", 30 => "Tablet", 31 => "Convertible", 32 => "Detachable", 33 => "IoT Gateway",
        34 => "Embedded PC", 35 => "Mini PC", 36 => "Stick PC",
        _ => "",
    };

    // ------------------------------------------- salidas de vídeo (user32) ---

    private sealed record DisplayOutput(string Instance, string Adapter, string Resolution, int? Hz, bool Primary);

    /// <summary>
    /// Cada monitor encendido con el modo actual de su salida y si es el principal, de EnumDisplayDevices:
    /// el identificador del monitor ("\\?\DISPLAY#GSM5B08#…#{…}") es el InstanceName de WMI con otras barras.
    /// </summary>
    private static List<DisplayOutput> DisplayOutputs()
    {
        var list = new List<DisplayOutput>();
        try
        {
            var adapter = new DisplayDevice { cb = Marshal.SizeOf<DisplayDevice>() };
            for (uint i = 0; EnumDisplayDevices(null, i, ref adapter, 0); i++, adapter.cb = Marshal.SizeOf<DisplayDevice>())
            {
                if ((adapter.StateFlags & 1) == 0) continue; // no forma parte del escritorio
                var mode = new DevMode { dmSize = (short)Marshal.SizeOf<DevMode>() };
                var hasMode = EnumDisplaySettings(adapter.DeviceName, -1, ref mode);
                var monitor = new DisplayDevice { cb = Marshal.SizeOf<DisplayDevice>() };
                for (uint j = 0; EnumDisplayDevices(adapter.DeviceName, j, ref monitor, 1); j++, monitor.cb = Marshal.SizeOf<DisplayDevice>())
                {
                    var id = monitor.DeviceID ?? "";
                    var start = id.StartsWith(@"\\?\") ? 4 : 0;
                    var end = id.IndexOf("#{", StringComparison.Ordinal);
                    if (end <= start) continue;
                    list.Add(new DisplayOutput(id[start..end].Replace('#', '\\'), adapter.DeviceString ?? "",
                        hasMode ? $"{mode.dmPelsWidth} x {mode.dmPelsHeight}" : "",
                        hasMode && mode.dmDisplayFrequency > 1 ? mode.dmDisplayFrequency : null,
                        (adapter.StateFlags & 4) != 0));
                }
            }
        }
        catch (Exception e) { Diagnostics.Report("pantallas", e); }
        return list;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplayDevices(string? device, uint index, ref DisplayDevice info, uint flags);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplaySettings(string device, int mode, ref DevMode info);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DisplayDevice
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DevMode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
        public short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
        public int dmFields, dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
        public short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
        public int dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
    }
}
