/*
 * Builds a device-manager-style tree for display. Collect turns already gathered system specs and
 * an optional live hardware snapshot into ordered categories of device nodes, and each node
 * carries a flat list of section/label/value properties. CPU, board, memory, GPU, monitor, disk
 * and battery nodes come from those models. Audio, network and USB nodes are queried from WMI at
 * call time, and each of those three is wrapped so that a failure only empties its own category.
 * Driver details are read once per Collect call into a dictionary keyed by PnP device ID, and the
 * WMI-based builders share it. Every property goes through Props, which drops blank values, so
 * missing data yields no row, and categories left without nodes are removed at the end.
 */
using System.Globalization;
using System.Management;
using System.Text.RegularExpressions;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Inventario de dispositivos en un árbol como el administrador de dispositivos
/// de Windows: cada categoría con sus dispositivos y, al seleccionar uno, sus
/// datos (fabricante, modelo, número de serie y todo lo que Windows exponga).
/// </summary>
public static class DeviceInventory
{
    /// <summary>
    /// Used only by Num, so live readings always use a comma decimal separator, e.g. 45.5 prints as
    /// "45,5". Other interpolated numbers follow the current culture.
    /// </summary>
    private static readonly CultureInfo Es = CultureInfo.GetCultureInfo("es-ES");

    /// <summary>
    /// The initializer order below is the display order of the categories. With a null snapshot
    /// there are no live CPU or GPU readings, no disks and no battery. The model-based builders are
    /// not wrapped in Safe, so their exceptions reach the caller.
    /// </summary>
    public static IReadOnlyList<DeviceCategory> Collect(MiviRix.Core.Models.SystemSpecs specs, MiviRix.Core.Models.HardwareSnapshot? snap)
    {
        // Read before the WMI builders because all three of them look up drivers here. The call
        // sits outside Safe, so an exception from it propagates out of Collect.
        var drivers = ReadDrivers();
        var list = new List<DeviceCategory>
        {
            Category("cpu", "Procesador", [CpuNode(specs, snap)]),
            Category("board", specs.IsLaptop ? "Equipo, placa y BIOS" : "Equipo, placa base y BIOS", [BoardNode(specs)]),
            Category("memory", "Memoria", MemoryNodes(specs)),
            Category("gpu", "Adaptador gráfico", GpuNodes(specs, snap)),
            Category("monitor", "Monitores", MonitorNodes(specs)),
            Category("disk", "Unidades de disco", DiskNodes(snap)),
            Category("audio", "Audio", Safe(() => AudioNodes(drivers))),
            Category("network", "Red", Safe(() => NetworkNodes(drivers))),
            Category("usb", "Puertos USB", Safe(() => UsbNodes(drivers))),
        };
        // Appended after USB, so the battery is the last category, and only when the snapshot
        // reports one.
        if (snap?.Battery is not null) list.Add(Category("battery", "Batería", [BatteryNode(snap.Battery)]));

        // Categories with no nodes are removed, e.g. disks when there is no snapshot, or a WMI
        // category that Safe emptied after an error.
        return list.Where(c => c.Nodes.Count > 0).ToList();
    }

    private static DeviceCategory Category(string key, string name, IReadOnlyList<DeviceNode> nodes) =>
        new() { Key = key, Name = name, Nodes = nodes };

    /// <summary>
    /// Any exception is reported under "dispositivos" and turned into an empty list, so Collect
    /// later drops that category instead of failing.
    /// </summary>
    private static IReadOnlyList<DeviceNode> Safe(Func<IReadOnlyList<DeviceNode>> read)
    {
        try { return read(); }
        catch (Exception e) { Diagnostics.Report("dispositivos", e); return []; }
    }

    // ---------------------------------------------------------------- nodos ---

    private static DeviceNode CpuNode(MiviRix.Core.Models.SystemSpecs s, MiviRix.Core.Models.HardwareSnapshot? snap)
    {
        var c = s.Cpu;
        var p = new Props();
        p.Add("Información general", "Procesador", c.Name);
        p.Add("Información general", "Fabricante", c.Vendor);
        p.Add("Información general", "Socket", c.Socket);
        p.Add("Información general", "Núcleos / hilos", $"{c.PhysicalCores} / {c.LogicalProcessors}");
        p.Add("Información general", "Arquitectura", c.Architecture);
        // CPUID fields print in hex with an "h" suffix, e.g. family 25 becomes "19h". Stepping
        // gets no suffix.
        p.Add("CPUID", "Familia", $"{c.Family:X}h");
        p.Add("CPUID", "Modelo", $"{c.Model:X}h");
        p.Add("CPUID", "Stepping", $"{c.Stepping:X}");
        p.Add("CPUID", "Familia / modelo extendidos", $"{c.ExtFamily:X}h / {c.ExtModel:X}h");
        // A zero clock becomes an empty string, which Props discards, so the row is omitted.
        p.Add("Cache y frecuencia", "Frecuencia nominal", c.MaxClockMhz > 0 ? $"{c.MaxClockMhz:0} MHz" : "");
        // Kb switches to MB from 1024 KB upward, e.g. 512 gives "512 KB" and 32768 gives
        // 32768/1024.0 = 32 → "32 MB". Zero or negative values give no row.
        p.Add("Cache y frecuencia", "Cache L2", Kb(c.L2CacheKb));
        p.Add("Cache y frecuencia", "Cache L3", Kb(c.L3CacheKb));
        p.Add("Capacidades", "Instrucciones", string.Join(", ", c.Instructions));
        p.Add("Capacidades", "Virtualización", c.VirtualizationEnabled ? "Activada" : "Desactivada en la BIOS");
        // Num returns an empty string for a null reading, so each absent sensor drops only its own
        // row.
        if (snap is not null)
        {
            p.Add("Estado actual", "Carga", Num(snap.Cpu.TotalLoad, "%"));
            p.Add("Estado actual", "Temperatura", Num(snap.Cpu.PackageTemperature, " °C"));
            p.Add("Estado actual", "Frecuencia media", Num(snap.Cpu.AverageClockMhz, " MHz", "0"));
            p.Add("Estado actual", "Consumo", Num(snap.Cpu.PackagePower, " W"));
        }
        return new DeviceNode { Name = c.Name, Subtitle = c.Socket, Properties = p.List };
    }

    private static DeviceNode BoardNode(MiviRix.Core.Models.SystemSpecs s)
    {
        var b = s.Motherboard;
        var p = new Props();
        p.Add("Equipo", "Tipo", s.ChassisType);
        p.Add("Equipo", "Marca", VendorNames.Short(s.SystemManufacturer));
        // When a family name exists, the raw model follows it in parentheses. Otherwise only the
        // model is shown.
        p.Add("Equipo", "Modelo", s.SystemFamily.Length > 0 ? $"{s.SystemFamily} ({s.SystemModel})" : s.SystemModel);
        p.Add("Equipo", "N.º de serie del equipo", s.SystemSerial);
        p.Add("Equipo", "SKU", s.SystemSku);
        p.Add("Placa base", "Fabricante", b.Manufacturer);
        p.Add("Placa base", "Modelo", b.Model);
        p.Add("Placa base", "Revision", b.Version);
        p.Add("Placa base", "N.º de serie", b.Serial);
        p.Add("BIOS / UEFI", "Fabricante", b.BiosVendor);
        p.Add("BIOS / UEFI", "Version", b.BiosVersion);
        // A null BIOS date becomes an empty string and the row is skipped.
        p.Add("BIOS / UEFI", "Fecha", b.BiosDate?.ToString("dd/MM/yyyy") ?? "");
        p.Add("Sistema", "Fabricante del equipo", s.SystemManufacturer);
        p.Add("Sistema", "Modelo del equipo", s.SystemModel);
        p.Add("Sistema", "Sistema operativo", $"{s.Os.Name} ({s.Os.Architecture})");
        p.Add("Sistema", "Versión / build", $"{s.Os.Version} / {s.Os.Build}");
        p.Add("Sistema", "Instalado el", s.Os.InstallDate?.ToString("dd/MM/yyyy") ?? "");
        return new DeviceNode
        {
            Name = s.DisplayName,
            Subtitle = $"{s.ChassisType} · placa {VendorNames.Short(b.Manufacturer)} {b.Model}".Trim(' ', '·'),
            Properties = p.List
        };
    }

    /// <summary>
    /// The summary node is added unconditionally, so the memory category is never empty even when
    /// no modules are listed.
    /// </summary>
    private static IReadOnlyList<DeviceNode> MemoryNodes(MiviRix.Core.Models.SystemSpecs s)
    {
        var nodes = new List<DeviceNode>();
        var totalProps = new Props();
        totalProps.Add("Resumen", "Memoria total", $"{s.Memory.TotalGb:0.#} GB");
        totalProps.Add("Resumen", "Tipo", s.Memory.Type);
        totalProps.Add("Resumen", "Ranuras", $"{s.Memory.SlotsUsed} de {s.Memory.SlotsTotal} ocupadas");
        totalProps.Add("Resumen", "Canales", s.Memory.Channels);
        nodes.Add(new DeviceNode { Name = $"{s.Memory.TotalGb:0.#} GB {s.Memory.Type}", Subtitle = "Resumen", Properties = totalProps.List });

        foreach (var m in s.Memory.Modules)
        {
            var p = new Props();
            p.Add("Módulo", "Ranura", m.Slot);
            p.Add("Módulo", "Banco", m.Bank);
            p.Add("Módulo", "Fabricante", m.Manufacturer);
            p.Add("Módulo", "Referencia", m.PartNumber);
            p.Add("Módulo", "N.º de serie", m.Serial);
            p.Add("Módulo", "Capacidad", $"{m.CapacityGb:0.#} GB");
            // Concatenating and then trimming avoids a stray space when either type or form factor
            // is missing. If both are missing, the row is dropped.
            p.Add("Módulo", "Tipo / formato", (m.Type + " " + m.FormFactor).Trim());
            p.Add("Velocidad", "Velocidad nominal", m.SpeedMts > 0 ? $"{m.SpeedMts} MT/s" : "");
            // Nominal and configured speeds are separate rows, and a zero in either hides only
            // that row.
            p.Add("Velocidad", "Velocidad actual", m.ConfiguredSpeedMts > 0 ? $"{m.ConfiguredSpeedMts} MT/s" : "");
            p.Add("Velocidad", "Voltaje", m.VoltageV is { } v ? $"{v:0.00} V" : "");
            nodes.Add(new DeviceNode
            {
                Name = $"{m.Slot} - {m.CapacityGb:0.#} GB {m.Type}",
                Subtitle = (m.Manufacturer + " " + m.PartNumber).Trim(),
                Properties = p.List
            });
        }
        return nodes;
    }

    private static IReadOnlyList<DeviceNode> GpuNodes(MiviRix.Core.Models.SystemSpecs s, MiviRix.Core.Models.HardwareSnapshot? snap)
    {
        return s.Gpus.Select(g =>
        {
            // Live GPU sensors are matched by case-insensitive containment in either direction, so
            // a shorter name such as "GeForce X" matches "NVIDIA GeForce X". The first match wins.
            // With no snapshot, or no match, the GPU gets no live section.
            var t = snap?.Gpus.FirstOrDefault(x => x.Name.Contains(g.Name, StringComparison.OrdinalIgnoreCase)
                                                   || g.Name.Contains(x.Name, StringComparison.OrdinalIgnoreCase));
            var p = new Props();
            p.Add("Información general", "Adaptador", g.Name);
            p.Add("Información general", "Fabricante", g.Vendor);
            p.Add("Información general", "Memoria de video", g.MemoryGb is { } gb ? $"{gb:0.#} GB" : "");
            p.Add("Información general", "Resolución actual", g.Resolution);
            p.Add("Información general", "Frecuencia de refresco", g.RefreshRateHz is { } hz ? $"{hz} Hz" : "");
            p.Add("Controlador", "Version", g.DriverVersion);
            p.Add("Controlador", "Fecha", g.DriverDate?.ToString("dd/MM/yyyy") ?? "");
            if (t is not null)
            {
                p.Add("Estado actual", "Carga", Num(t.CoreLoad, "%"));
                p.Add("Estado actual", "Temperatura", Num(t.Temperature, " °C"));
                p.Add("Estado actual", "Punto caliente", Num(t.HotSpotTemperature, " °C"));
                p.Add("Estado actual", "Frecuencia núcleo", Num(t.CoreClockMhz, " MHz", "0"));
                p.Add("Estado actual", "Frecuencia memoria", Num(t.MemoryClockMhz, " MHz", "0"));
                p.Add("Estado actual", "Consumo", Num(t.Power, " W"));
                p.Add("Estado actual", "Ventilador", Num(t.FanRpm, " RPM", "0"));
            }
            return new DeviceNode { Name = g.Name, Subtitle = g.MemoryGb is { } gbv ? $"{gbv:0.#} GB" : "", Properties = p.List };
        }).ToList();
    }

    private static IReadOnlyList<DeviceNode> MonitorNodes(MiviRix.Core.Models.SystemSpecs s)
    {
        return s.Monitors.Select(m =>
        {
            var p = new Props();
            p.Add("Información general", "Modelo", m.Name);
            // Joins the manufacturer name with its code in parentheses.
            p.Add("Información general", "Fabricante", $"{m.Manufacturer} ({m.ManufacturerCode})");
            p.Add("Información general", "Código de producto", m.ProductCode);
            p.Add("Información general", "N.º de serie", m.Serial);
            // Year and week give "Semana 14 de 2021". A year alone gives "2021". A missing year
            // drops the row even if the week is known.
            p.Add("Información general", "Fecha de fabricación", m.Year is { } y ? (m.Week is { } w ? $"Semana {w} de {y}" : $"{y}") : "");
            p.Add("Información general", "Monitor principal", m.IsPrimary ? "Si" : "No");
            // The size row needs a diagonal. The centimetre dimensions are appended in parentheses
            // next to it.
            p.Add("Pantalla", "Tamaño", m.DiagonalInches is { } d ? $"{d:0.#}\" ({m.WidthCm} x {m.HeightCm} cm)" : "");
            p.Add("Pantalla", "Resolución nativa", m.NativeResolution);
            p.Add("Pantalla", "Resolución actual", m.CurrentResolution);
            p.Add("Pantalla", "Frecuencia actual", m.CurrentRefreshHz is { } hz ? $"{hz} Hz" : "");
            p.Add("Pantalla", "Frecuencia máxima", m.MaxRefreshHz is { } maxHz ? $"{maxHz} Hz" : "");
            p.Add("Pantalla", "Profundidad de color", m.BitsPerColor is { } bits ? $"{bits} bits por canal" : "");
            p.Add("Conexión", "Tipo de conexión", m.Connection);
            p.Add("Conexión", "Conectado a", m.AdapterName);
            p.Add("Conexión", "Versión EDID", m.EdidVersion);
            return new DeviceNode
            {
                Name = $"{m.Manufacturer} {m.Name}".Trim(),
                Subtitle = m.DiagonalInches is { } inches ? $"{inches:0.#}\"" : "",
                Properties = p.List
            };
        }).ToList();
    }

    private static IReadOnlyList<DeviceNode> DiskNodes(MiviRix.Core.Models.HardwareSnapshot? snap)
    {
        // A null snapshot yields an empty sequence, so the disk category disappears rather than
        // failing.
        return (snap?.Storage ?? []).Select(d =>
        {
            var p = new Props();
            p.Add("Información general", "Modelo", d.Model);
            p.Add("Información general", "N.º de serie", d.Serial);
            p.Add("Información general", "Firmware", d.Firmware);
            p.Add("Información general", "Interfaz", d.Interface);
            p.Add("Información general", "Tipo", d.MediaType);
            // Uses decimal units with 1000 GB as the cutoff, e.g. 512 gives "512 GB", and 2000
            // gives 2000/1000.0 = 2 shown with one decimal in TB.
            p.Add("Información general", "Capacidad", d.CapacityGb is { } gb ? (gb >= 1000 ? $"{gb / 1000.0:0.0} TB" : $"{gb:0} GB") : "");
            p.Add("Información general", "Letras de unidad", string.Join(" ", d.DriveLetters));
            p.Add("Información general", "Velocidad de rotación", d.RotationRpm is { } rpm ? $"{rpm} RPM" : "");
            p.Add("Información general", "Modo de transferencia", d.TransferMode);
            // Any health value other than the three named ones maps to "Desconocido", so this row
            // is always present.
            p.Add("Salud", "Estado", d.Health switch
            {
                MiviRix.Core.Models.DriveHealth.Good => "Bueno",
                MiviRix.Core.Models.DriveHealth.Caution => "Precaución",
                MiviRix.Core.Models.DriveHealth.Bad => "Malo",
                _ => "Desconocido"
            });
            p.Add("Salud", "Vida restante", Num(d.HealthPercent, "%", "0"));
            p.Add("Salud", "Temperatura", Num(d.Temperature, " °C", "0"));
            // N0 adds group separators and no decimals.
            p.Add("Salud", "Horas encendido", d.PowerOnHours is { } h ? $"{h:N0} h" : "");
            p.Add("Salud", "Encendidos", d.PowerCycles is { } c ? $"{c:N0}" : "");
            // Written data is kept in GB and divided by 1000 for display in TB with two decimals.
            p.Add("Salud", "Total escrito", d.DataWrittenGb is { } writtenGb ? $"{writtenGb / 1000.0:0.00} TB" : "");
            p.Add("Salud", "Diagnóstico", d.HealthReason);
            return new DeviceNode { Name = d.Model, Subtitle = string.Join(" ", d.DriveLetters), Properties = p.List };
        }).ToList();
    }

    private static DeviceNode BatteryNode(MiviRix.Core.Models.BatteryTelemetry b)
    {
        var p = new Props();
        p.Add("Batería", "Nombre", b.Name);
        p.Add("Batería", "Fabricante", b.Manufacturer);
        p.Add("Batería", "Modelo", b.Model);
        p.Add("Batería", "N.º de serie", b.Serial);
        p.Add("Batería", "Química", b.Chemistry);
        p.Add("Estado", "Carga", Num(b.ChargePercent, "%", "0"));
        p.Add("Estado", "Salud", Num(b.HealthPercent, "% de la capacidad original", "0"));
        p.Add("Estado", "Capacidad de diseño", Num(b.DesignCapacityMwh, " mWh", "0"));
        p.Add("Estado", "Capacidad real", Num(b.FullChargeCapacityMwh, " mWh", "0"));
        p.Add("Estado", "Ciclos", Num(b.CycleCount, "", "0"));
        // PowerOnline is tri-state: null drops the row, and true or false give "Si" or "No".
        p.Add("Estado", "Conectado a la corriente", b.PowerOnline is { } on ? (on ? "Si" : "No") : "");
        return new DeviceNode
        {
            Name = string.IsNullOrWhiteSpace(b.Name) ? "Batería" : b.Name,
            Subtitle = Num(b.ChargePercent, "%", "0"),
            Properties = p.List
        };
    }

    // ------------------------------------------------------ adaptadores red ---

    /// <summary>Datos de red por dispositivo: controlador y direccionamiento de la configuración IP.</summary>
    private static IReadOnlyList<DeviceNode> NetworkNodes(Dictionary<string, DriverInfo> drivers)
    {
        // IP settings exist only for configurations with IP enabled. They are keyed by the adapter
        // Index as text so they can be joined to adapters below. ToDictionary throws on a repeated
        // Index, and Safe then empties the network category.
        var configs = SystemInventory.Query("SELECT Index, IPAddress, DefaultIPGateway, DHCPEnabled, DNSServerSearchOrder " +
                                            "FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled=TRUE", @"root\CIMV2")
            .ToDictionary(c => SystemInventory.Str(c, "Index"), c => c);
        var list = new List<DeviceNode>();
        // Only physical adapters are listed. Each one's PNPDeviceID is used both for filtering and
        // for the driver lookup.
        foreach (var o in SystemInventory.Query("SELECT Index, Name, Manufacturer, MACAddress, Speed, " +
                                                "NetConnectionID, NetConnectionStatus, PNPDeviceID FROM Win32_NetworkAdapter " +
                                                "WHERE PhysicalAdapter=TRUE", @"root\CIMV2"))
        {
            var pnp = SystemInventory.Str(o, "PNPDeviceID");
            // Se omiten los adaptadores virtuales de software (VPN, miniport, RAS).
            if (pnp.StartsWith(@"ROOT\", StringComparison.OrdinalIgnoreCase)
                || pnp.StartsWith(@"SWD\", StringComparison.OrdinalIgnoreCase)) continue;
            // Status 2 is the value the switch below labels "Conectado". It also drives the
            // subtitle and whether a link speed is shown.
            var connected = SystemInventory.Int(o, "NetConnectionStatus") == 2;
            var speedBps = SystemInventory.Long(o, "Speed");
            var p = new Props();
            p.Add("Información general", "Tarjeta de red", SystemInventory.Str(o, "Name"));
            p.Add("Información general", "Fabricante", VendorNames.Short(SystemInventory.Str(o, "Manufacturer")));
            p.Add("Información general", "Dirección MAC", SystemInventory.Str(o, "MACAddress").Replace(':', '-'));
            p.Add("Información general", "Conexión", SystemInventory.Str(o, "NetConnectionID"));
            p.Add("Estado", "Estado", SystemInventory.Int(o, "NetConnectionStatus") switch
            {
                2 => "Conectado",
                7 => "Cable desconectado",
                0 => "Desconectado",
                1 => "Conectando",
                3 => "Desconectando",
                4 => "Hardware no presente",
                5 => "Deshabilitado",
                _ => "Desconocido"
            });
            // Link speed appears only while connected and when the value is above zero and below
            // long.MaxValue.
            p.Add("Estado", "Velocidad de enlace actual",
                connected && speedBps > 0 && speedBps < long.MaxValue ? FormatSpeed(speedBps) : "");
            // Adapters without an IP-enabled configuration keep their general and driver rows but
            // get no IP section.
            if (configs.TryGetValue(SystemInventory.Str(o, "Index"), out var cfg))
            {
                // Addresses are split by separator: entries containing '.' count as IPv4 and
                // entries containing ':' as IPv6.
                p.Add("Dirección IP", "IPv4", string.Join(", ", StrArray(cfg, "IPAddress").Where(ip => ip.Contains('.'))));
                p.Add("Dirección IP", "IPv6", string.Join(", ", StrArray(cfg, "IPAddress").Where(ip => ip.Contains(':'))));
                p.Add("Dirección IP", "Puerta de enlace", string.Join(", ", StrArray(cfg, "DefaultIPGateway")));
                p.Add("Dirección IP", "Servidores DNS", string.Join(", ", StrArray(cfg, "DNSServerSearchOrder")));
                // Shows "Si" only when the value's text is exactly "True". Anything else shows
                // "No".
                p.Add("Dirección IP", "DHCP", SystemInventory.Str(cfg, "DHCPEnabled") == "True" ? "Si" : "No");
            }
            // Done after the IP section, so the driver rows come last for each adapter.
            AddDriver(p, drivers, pnp);
            list.Add(new DeviceNode { Name = SystemInventory.Str(o, "Name"), Subtitle = connected ? "Conectado" : "Sin conexión", Properties = p.List });
        }
        return list;
    }

    private static string[] StrArray(System.Management.ManagementBaseObject o, string prop)
    {
        // A missing property, a value that is not a string array, or an exception while reading
        // all give an empty array, so the joins above produce empty rows that Props drops.
        try { return o[prop] as string[] ?? []; }
        catch { return []; }
    }

    // ----------------------------------------------------------- buses USB ---

    private static IReadOnlyList<DeviceNode> UsbNodes(Dictionary<string, DriverInfo> drivers)
    {
        var list = new List<DeviceNode>();
        // One node is built for each USB controller, with its status and driver details.
        foreach (var o in SystemInventory.Query("SELECT Name, Manufacturer, PNPDeviceID, Status FROM Win32_USBController", @"root\CIMV2"))
        {
            var p = new Props();
            p.Add("Controladora USB", "Nombre", SystemInventory.Str(o, "Name"));
            p.Add("Controladora USB", "Fabricante", SystemInventory.Str(o, "Manufacturer"));
            p.Add("Controladora USB", "Estado", SystemInventory.Str(o, "Status") == "OK" ? "Funcionando correctamente" : SystemInventory.Str(o, "Status"));
            AddDriver(p, drivers, SystemInventory.Str(o, "PNPDeviceID"));
            list.Add(new DeviceNode { Name = SystemInventory.Str(o, "Name"), Subtitle = "Controladora", Properties = p.List });
        }
        // Dispositivos conectados, agrupados en un nodo aparte.
        var connected = SystemInventory.Query("SELECT Name, Manufacturer, PNPDeviceID, PNPClass FROM Win32_PnPEntity " +
                                              @"WHERE PNPDeviceID LIKE 'USB\\VID%'", @"root\CIMV2")
            .Where(d => !SystemInventory.Str(d, "Name").Contains("Hub", StringComparison.OrdinalIgnoreCase)
                        && !SystemInventory.Str(d, "Name").Contains("concentrador", StringComparison.OrdinalIgnoreCase))
            .ToList();
        // All connected devices share one node with one row each: the device name as label, and
        // its class plus VID/PID as value. The node is added only when at least one device
        // remains.
        if (connected.Count > 0)
        {
            var p = new Props();
            foreach (var d in connected)
            {
                var pnp = SystemInventory.Str(d, "PNPDeviceID");
                // Pulls the two four-digit hex IDs, e.g. "VID_1234&PID_ABCD" becomes "VID 1234 PID
                // ABCD". When there is no match, only the class is shown.
                var vidpid = Regex.Match(pnp, @"VID_([0-9A-F]{4})&PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                p.Add("Dispositivos conectados", SystemInventory.Str(d, "Name"),
                    SystemInventory.Str(d, "PNPClass") + (vidpid.Success ? $"  ·  VID {vidpid.Groups[1].Value} PID {vidpid.Groups[2].Value}" : ""));
            }
            list.Add(new DeviceNode { Name = "Dispositivos USB conectados", Subtitle = $"{connected.Count} dispositivos", Properties = p.List });
        }
        return list;
    }

    // -------------------------------------------------------------- sonido ---

    private static IReadOnlyList<DeviceNode> AudioNodes(Dictionary<string, DriverInfo> drivers)
    {
        var list = new List<DeviceNode>();
        foreach (var o in SystemInventory.Query("SELECT Name, Manufacturer, Status, PNPDeviceID FROM Win32_SoundDevice", @"root\CIMV2"))
        {
            var p = new Props();
            p.Add("Información general", "Dispositivo", SystemInventory.Str(o, "Name"));
            p.Add("Información general", "Fabricante", VendorNames.Short(SystemInventory.Str(o, "Manufacturer")));
            // Shows a fixed readable text for "OK" and the raw status string otherwise.
            p.Add("Información general", "Estado", SystemInventory.Str(o, "Status") == "OK" ? "Funcionando correctamente" : SystemInventory.Str(o, "Status"));
            AddDriver(p, drivers, SystemInventory.Str(o, "PNPDeviceID"));
            list.Add(new DeviceNode { Name = SystemInventory.Str(o, "Name"), Subtitle = SystemInventory.Str(o, "Manufacturer"), Properties = p.List });
        }
        return list;
    }

    // ------------------------------------------------------ controladores ---

    private sealed record DriverInfo(string Version, string Date, string Provider, string Manufacturer, string Description);

    /// <summary>
    /// Only the NET, MEDIA, USB, DISPLAY and MONITOR driver classes are loaded. Keys ignore case,
    /// so PnP IDs in any casing match.
    /// </summary>
    private static Dictionary<string, DriverInfo> ReadDrivers()
    {
        const string q = "SELECT DeviceID, DriverVersion, DriverDate, DriverProviderName, Manufacturer, Description " +
                         "FROM Win32_PnPSignedDriver WHERE DeviceClass='NET' OR DeviceClass='MEDIA' OR DeviceClass='USB' " +
                         "OR DeviceClass='DISPLAY' OR DeviceClass='MONITOR'";
        var d = new Dictionary<string, DriverInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var o in SystemInventory.Query(q, @"root\CIMV2"))
        {
            var id = SystemInventory.Str(o, "DeviceID");
            // Entries without a device ID are skipped because they could never be looked up.
            if (id.Length == 0) continue;
            // A repeated device ID overwrites the earlier entry, so the last one returned wins. A
            // date that cannot be read becomes an empty string.
            d[id] = new DriverInfo(SystemInventory.Str(o, "DriverVersion"),
                SystemInventory.WmiDate(o, "DriverDate")?.ToString("dd/MM/yyyy") ?? "",
                SystemInventory.Str(o, "DriverProviderName"),
                SystemInventory.Str(o, "Manufacturer"),
                SystemInventory.Str(o, "Description"));
        }
        return d;
    }

    /// <summary>Añade al dispositivo los datos del controlador y su ID de hardware.</summary>
    private static void AddDriver(Props p, Dictionary<string, DriverInfo> drivers, string pnp)
    {
        // The hardware ID row is added even when no driver matches. The driver rows follow only on
        // an exact, case-insensitive ID match.
        p.Add("Controlador", "ID de hardware", HardwareId(pnp));
        if (!drivers.TryGetValue(pnp, out var d)) return;
        p.Add("Controlador", "Fabricante del controlador", d.Manufacturer);
        p.Add("Controlador", "Descripción", d.Description);
        p.Add("Controlador", "Proveedor", d.Provider);
        p.Add("Controlador", "Version", d.Version);
        p.Add("Controlador", "Fecha", d.Date);
    }

    /// <summary>El identificador base del dispositivo, como lo muestra el administrador (sin la sección final de la instancia).</summary>
    private static string HardwareId(string pnp)
    {
        // Cuts off the last backslash segment, e.g. "A\B\C" becomes "A\B". With no backslash, or
        // one only at index 0, the ID is returned unchanged.
        var i = pnp.LastIndexOf('\\');
        return i > 0 ? pnp[..i] : pnp;
    }

    /// <summary>
    /// Decimal units, e.g. 2_500_000_000 / 1e9 = 2.5 gives "2.5 Gbps", and 100_000_000 gives "100
    /// Mbps".
    /// </summary>
    private static string FormatSpeed(long bps) =>
        bps >= 1_000_000_000 ? $"{bps / 1e9:0.#} Gbps" : $"{bps / 1e6:0} Mbps";

    // --------------------------------------------------------------- utils ---

    private static string Kb(int kb) => kb > 0 ? (kb >= 1024 ? $"{kb / 1024.0:0.#} MB" : $"{kb} KB") : "";

    /// <summary>
    /// A null value gives an empty string, which Props drops. The unit is appended directly, so
    /// callers include any leading space themselves.
    /// </summary>
    private static string Num(double? v, string unit, string format = "0.#") =>
        v is { } x ? x.ToString(format, Es) + unit : "";

    /// <summary>
    /// Collects the rows of one node in insertion order, which is the order they are displayed.
    /// </summary>
    private sealed class Props
    {
        public List<DeviceProperty> List { get; } = [];
        public void Add(string section, string label, string value)
        {
            // Blank values and a lone "-" are skipped, so callers can pass empty strings for
            // unknown data without checking first.
            if (string.IsNullOrWhiteSpace(value) || value == "-") return;
            List.Add(new DeviceProperty(section, label, value.Trim()));
        }
    }
}
