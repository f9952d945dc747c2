using System.Net.NetworkInformation;
using System.Net.Sockets;
using MiviRix.Core.Models;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Hardware;

/// <summary>
/// La red del equipo: cada tarjeta física (cable, Wi-Fi y Bluetooth) con su dirección y su driver, la
/// conexión Wi-Fi tal como la ve netsh, los adaptadores Bluetooth y, si se pide, la prueba de conexión
/// (ping al router, a dos servidores de Internet y a un nombre, que prueba también el DNS).
/// </summary>
public static class NetworkInventory
{
    public static NetworkStatus Collect(bool withPings)
    {
        var adapters = ReadAdapters();
        return new NetworkStatus
        {
            Adapters = adapters,
            Wifi = ReadWifi(adapters.Any(a => a.Kind == "Wi-Fi")),
            Bluetooth = ReadBluetooth(),
            Pings = withPings ? Pings(adapters) : [],
        };
    }

    // --------------------------------------------------------- adaptadores ---

    private static IReadOnlyList<NetworkAdapterInfo> ReadAdapters()
    {
        // Las tarjetas físicas según WMI (su GUID es el Id de NetworkInterface); fuera quedan VPN, Hyper-V y similares.
        var physical = SystemInventory.Query("SELECT GUID, Manufacturer, PNPDeviceID FROM Win32_NetworkAdapter WHERE PhysicalAdapter=TRUE")
            .Where(o => !SystemInventory.Str(o, "PNPDeviceID").StartsWith(@"ROOT\", StringComparison.OrdinalIgnoreCase)
                        && !SystemInventory.Str(o, "PNPDeviceID").StartsWith(@"SWD\", StringComparison.OrdinalIgnoreCase))
            .GroupBy(o => SystemInventory.Str(o, "GUID"), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        var drivers = SystemInventory.Query("SELECT DeviceID, DriverVersion, DriverDate FROM Win32_PnPSignedDriver WHERE DeviceClass='NET'")
            .GroupBy(o => SystemInventory.Str(o, "DeviceID"), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        NetworkInterface[] all;
        try { all = NetworkInterface.GetAllNetworkInterfaces(); }
        catch (Exception e) { Diagnostics.Report("red:adaptadores", e); return []; }

        var list = new List<NetworkAdapterInfo>();
        foreach (var nic in all)
        {
            var kind = nic.NetworkInterfaceType switch
            {
                NetworkInterfaceType.Wireless80211 => "Wi-Fi",
                NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet or NetworkInterfaceType.FastEthernetT
                    or NetworkInterfaceType.FastEthernetFx or NetworkInterfaceType.Ethernet3Megabit
                    => nic.Description.Contains("Bluetooth", StringComparison.OrdinalIgnoreCase) ? "Bluetooth" : "Ethernet",
                _ => "",
            };
            if (kind.Length == 0) continue;
            physical.TryGetValue(nic.Id, out var wmi);
            if (physical.Count > 0 && wmi is null) continue;

            var connected = nic.OperationalStatus == OperationalStatus.Up;
            IPInterfaceProperties? ip = null;
            try { ip = nic.GetIPProperties(); } catch { }
            bool? dhcp = null;
            try { dhcp = ip?.GetIPv4Properties()?.IsDhcpEnabled; } catch { }
            drivers.TryGetValue(SystemInventory.Str(wmi, "PNPDeviceID"), out var driver);
            long speed = 0;
            try { speed = nic.Speed; } catch { }

            list.Add(new NetworkAdapterInfo
            {
                Name = nic.Name,
                Description = nic.Description,
                Brand = VendorNames.Short(SystemInventory.Str(wmi, "Manufacturer")),
                Kind = kind,
                Mac = string.Join("-", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))),
                Connected = connected,
                LinkSpeedMbps = connected && speed > 0 ? speed / 1_000_000.0 : null,
                IpAddresses = Join(ip?.UnicastAddresses.Select(a => a.Address)),
                Gateway = Join(ip?.GatewayAddresses.Select(g => g.Address).Where(a => !a.Equals(System.Net.IPAddress.Any))),
                Dns = Join(ip?.DnsAddresses),
                Dhcp = dhcp,
                DriverVersion = SystemInventory.Str(driver, "DriverVersion"),
                DriverDate = SystemInventory.WmiDate(driver, "DriverDate")?.ToString("dd/MM/yyyy") ?? "",
            });
        }
        // Primero las conectadas.
        return list.OrderByDescending(a => a.Connected).ToList();
    }

    /// <summary>Las direcciones IPv4, separadas por comas.</summary>
    private static string Join(IEnumerable<System.Net.IPAddress>? addresses) =>
        string.Join(", ", (addresses ?? []).Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()).Distinct());

    // --------------------------------------------------------------- Wi-Fi ---

    private static WifiInfo ReadWifi(bool hasWifiAdapter)
    {
        var iface = Netsh("wlan show interfaces");
        var name = Field(iface, "Description", "Descripción");
        if (!hasWifiAdapter && name.Length == 0) return new WifiInfo();

        var drivers = Netsh("wlan show drivers");
        var state = Field(iface, "State", "Estado");
        var connected = state.StartsWith("connected", StringComparison.OrdinalIgnoreCase) || state.StartsWith("conectado", StringComparison.OrdinalIgnoreCase);
        var standards = Field(drivers, "Radio types supported", "Tipos de radio admitidos");
        return new WifiInfo
        {
            HasAdapter = true,
            Connected = connected,
            AdapterName = name,
            Ssid = connected ? Field(iface, "SSID") : "",
            Bssid = connected ? Field(iface, "BSSID", "AP BSSID") : "",
            SignalPercent = connected && int.TryParse(Field(iface, "Signal", "Señal").TrimEnd('%', ' '), out var signal) ? signal : null,
            Band = Field(iface, "Band", "Banda"),
            Channel = int.TryParse(Field(iface, "Channel", "Canal"), out var ch) ? ch : null,
            RadioType = Field(iface, "Radio type", "Tipo de radio"),
            ReceiveMbps = Number(Field(iface, "Receive rate (Mbps)", "Velocidad de recepción (Mbps)")),
            TransmitMbps = Number(Field(iface, "Transmit rate (Mbps)", "Velocidad de transmisión (Mbps)")),
            Authentication = Field(iface, "Authentication", "Autenticación"),
            SupportedStandards = standards,
            Generation = standards switch
            {
                _ when standards.Contains("802.11be") => "Wi-Fi 7",
                _ when standards.Contains("802.11ax") => "Wi-Fi 6",
                _ when standards.Contains("802.11ac") => "Wi-Fi 5",
                _ when standards.Contains("802.11n") => "Wi-Fi 4",
                _ => "",
            },
        };
    }

    private static double? Number(string s) =>
        double.TryParse(s.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : null;

    /// <summary>Las líneas "Etiqueta : valor" de una orden netsh (la primera vez que sale cada etiqueta).</summary>
    internal static Dictionary<string, string> Netsh(string args)
    {
        var lines = new List<string>();
        ConsoleTool.RunAsync("netsh", args, lines.Add).GetAwaiter().GetResult();
        return ParseFields(lines);
    }

    internal static Dictionary<string, string> ParseFields(IEnumerable<string> lines)
    {
        var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in lines)
        {
            var at = line.IndexOf(" : ", StringComparison.Ordinal);
            if (at <= 0) continue;
            fields.TryAdd(line[..at].Trim(), line[(at + 3)..].Trim());
        }
        return fields;
    }

    internal static string Field(Dictionary<string, string> fields, params string[] labels) =>
        labels.Select(l => fields.GetValueOrDefault(l)).FirstOrDefault(v => v is not null) ?? "";

    // ----------------------------------------------------------- Bluetooth ---

    /// <summary>Las radios Bluetooth (no los aparatos emparejados), con su estado si no funcionan.</summary>
    private static IReadOnlyList<string> ReadBluetooth() =>
        SystemInventory.Query("SELECT Name, PNPDeviceID, ConfigManagerErrorCode FROM Win32_PnPEntity WHERE PNPClass='Bluetooth'")
            .Where(o => SystemInventory.Str(o, "PNPDeviceID") is var id
                        && (id.StartsWith(@"USB\", StringComparison.OrdinalIgnoreCase) || id.StartsWith(@"PCI\", StringComparison.OrdinalIgnoreCase)))
            .Select(o => SystemInventory.Int(o, "ConfigManagerErrorCode") is > 0 and var code
                ? $"{SystemInventory.Str(o, "Name")} (con problemas: {SoftwareInventory.CodeText(code)})"
                : SystemInventory.Str(o, "Name"))
            .ToList();

    // --------------------------------------------------------------- pings ---

    private const int PingsPerTarget = 4;

    /// <summary>Cuatro pings a cada destino, todos a la vez.</summary>
    private static IReadOnlyList<PingResult> Pings(IReadOnlyList<NetworkAdapterInfo> adapters)
    {
        var gateway = adapters.Where(a => a.Connected).Select(a => a.Gateway.Split(',')[0].Trim()).FirstOrDefault(g => g.Length > 0);
        var targets = new List<(string Label, string Host)>();
        if (gateway is not null) targets.Add(("Router (puerta de enlace)", gateway));
        targets.Add(("Internet (Cloudflare)", "1.1.1.1"));
        targets.Add(("Internet (Google)", "8.8.8.8"));
        targets.Add(("Nombres de webs (DNS)", "www.google.com"));

        var results = targets.Select(async t =>
        {
            var times = new List<double>();
            for (var i = 0; i < PingsPerTarget; i++)
                if (await ConnectionMonitor.PingAsync(t.Host) is { } ms) times.Add(ms);
            return new PingResult
            {
                Label = t.Label,
                Target = t.Host,
                Sent = PingsPerTarget,
                Received = times.Count,
                AverageMs = times.Count > 0 ? times.Average() : null,
            };
        }).ToArray();
        return Task.WhenAll(results).GetAwaiter().GetResult();
    }
}
