using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace MiviRix.Core.Tools;

/// <summary>Un aparato encontrado en la red local: dirección, nombre (si lo tiene), MAC y qué es para nosotros.</summary>
public sealed record LanDevice(string Ip, string Name, string Mac, string Kind);

/// <summary>
/// Qué hay conectado a la red local: router, impresoras, móviles, televisores… Solo se busca en la
/// subred del adaptador por el que sale este equipo (la que él mismo dice tener); en redes muy grandes,
/// en los 254 vecinos de su /24. Un ping a cada dirección y, después, la tabla ARP de Windows recoge
/// también a los que no contestan al ping pero sí se han dejado ver.
/// </summary>
public static class LanScanner
{
    private const int PingTimeoutMs = 600;
    private const int Concurrency = 64;

    public static async Task<IReadOnlyList<LanDevice>> ScanAsync(IProgress<double>? progress, CancellationToken ct)
    {
        if (LocalSubnet() is not { } net) return [];
        var hosts = Hosts(net.Address, net.PrefixLength).Where(h => !h.Equals(net.Address)).ToList();

        var alive = new System.Collections.Concurrent.ConcurrentBag<IPAddress>();
        var done = 0;
        await Parallel.ForEachAsync(hosts, new ParallelOptions { MaxDegreeOfParallelism = Concurrency, CancellationToken = ct },
            async (ip, token) =>
            {
                try
                {
                    using var ping = new Ping();
                    if ((await ping.SendPingAsync(ip, TimeSpan.FromMilliseconds(PingTimeoutMs), cancellationToken: token)).Status == IPStatus.Success)
                        alive.Add(ip);
                }
                catch (Exception e) when (e is PingException or SocketException or InvalidOperationException) { }
                progress?.Report(0.9 * Interlocked.Increment(ref done) / hosts.Count);
            });

        var macs = await ArpTableAsync(ct);
        var found = alive.Select(a => a.ToString()).Concat(macs.Keys)
            .Where(ip => IPAddress.TryParse(ip, out var a) && InSubnet(a, net.Address, net.PrefixLength) && !a.Equals(net.Address))
            .Distinct().ToList();

        var names = await Task.WhenAll(found.Select(ip => ReverseNameAsync(ip)));
        var list = found.Select((ip, i) => new LanDevice(ip, names[i], macs.GetValueOrDefault(ip, ""),
                net.Gateway == ip ? "Router" : "")).ToList();
        list.Add(new LanDevice(net.Address.ToString(), Environment.MachineName, net.Mac, "Este equipo"));
        progress?.Report(1);
        return list.OrderBy(d => IPAddress.Parse(d.Ip).GetAddressBytes(), new BytesOrder()).ToList();
    }

    private sealed record Subnet(IPAddress Address, int PrefixLength, string Gateway, string Mac);

    /// <summary>La dirección IPv4 y la máscara del adaptador activo con puerta de enlace (el que sale a Internet).</summary>
    private static Subnet? LocalSubnet()
    {
        try
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up
                            && n.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel))
                .Select(n => (Nic: n, Props: n.GetIPProperties()))
                .Select(x => (x.Nic,
                    Gateway: x.Props.GatewayAddresses.Select(g => g.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !a.Equals(IPAddress.Any)),
                    Unicast: x.Props.UnicastAddresses.FirstOrDefault(u => u.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(u.Address))))
                .Where(x => x.Unicast is not null && x.Gateway is not null)
                .Select(x => new Subnet(x.Unicast!.Address, Math.Max(x.Unicast.PrefixLength, 24),
                    x.Gateway!.ToString(), string.Join("-", x.Nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")))))
                .FirstOrDefault();
        }
        catch (Exception e) { Diagnostics.Report("lan:subred", e); return null; }
    }

    /// <summary>Las direcciones de host de la subred (sin la de red ni la de difusión).</summary>
    internal static IEnumerable<IPAddress> Hosts(IPAddress address, int prefix)
    {
        var ip = ToUInt(address);
        var mask = prefix == 0 ? 0u : uint.MaxValue << (32 - prefix);
        var first = (ip & mask) + 1;
        var last = (ip | ~mask) - 1;
        for (var h = first; h <= last && h != 0; h++) yield return FromUInt(h);
    }

    private static bool InSubnet(IPAddress a, IPAddress net, int prefix)
    {
        var mask = prefix == 0 ? 0u : uint.MaxValue << (32 - prefix);
        return a.AddressFamily == AddressFamily.InterNetwork && (ToUInt(a) & mask) == (ToUInt(net) & mask)
               && (ToUInt(a) | mask) != uint.MaxValue && (ToUInt(a) & ~mask) != 0;
    }

    private static uint ToUInt(IPAddress a) { var b = a.GetAddressBytes(); return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]); }
    private static IPAddress FromUInt(uint v) => new([(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v]);

    /// <summary>La tabla ARP de Windows ("arp -a"): IP → MAC de los vecinos que se han dejado ver.</summary>
    private static async Task<Dictionary<string, string>> ArpTableAsync(CancellationToken ct)
    {
        var map = new Dictionary<string, string>();
        var entry = new Regex(@"^\s*(\d{1,3}(?:\.\d{1,3}){3})\s+([0-9a-f]{2}(?:-[0-9a-f]{2}){5})\s", RegexOptions.IgnoreCase);
        await ConsoleTool.RunAsync("arp", "-a", line =>
        {
            var m = entry.Match(line + " ");
            var mac = m.Groups[2].Value.ToUpperInvariant();
            // Fuera las de difusión y multidifusión, que no son aparatos.
            if (m.Success && mac != "FF-FF-FF-FF-FF-FF" && !mac.StartsWith("01-00-5E")) lock (map) map.TryAdd(m.Groups[1].Value, mac);
        }, ct);
        return map;
    }

    /// <summary>El nombre con que el router o el DNS de la red conoce al aparato; "" si no tiene o tarda.</summary>
    private static async Task<string> ReverseNameAsync(string ip)
    {
        try
        {
            var lookup = Dns.GetHostEntryAsync(ip);
            if (await Task.WhenAny(lookup, Task.Delay(2000)) != lookup) return "";
            var name = (await lookup).HostName;
            return name == ip ? "" : name;
        }
        catch { return ""; }
    }

    private sealed class BytesOrder : IComparer<byte[]>
    {
        public int Compare(byte[]? x, byte[]? y)
        {
            for (var i = 0; i < Math.Min(x!.Length, y!.Length); i++)
                if (x[i] != y[i]) return x[i].CompareTo(y[i]);
            return x.Length.CompareTo(y.Length);
        }
    }
}
