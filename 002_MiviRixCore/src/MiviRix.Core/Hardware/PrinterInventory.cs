using System.Management;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Hardware;

// Impresoras del equipo, clasificadas, con su cola de impresión, y el servicio spooler. Una cola con
// trabajos días y días suele indicar una impresora apagada o sin papel; el servicio que no arranca
// deja a todas sin imprimir. La prueba de impresión y el «establecer como predeterminada» se hacen
// por WMI, sin escribir en ningún puerto.
public static partial class PrinterInventory
{
  // Nombres de las impresoras virtuales (imprimen a PDF, a archivo o a otra aplicación), que se
  // marcan como tales.
  static readonly string[] VirtualHints = { "pdf", "xps", "onenote", "fax", "send to", "enviar a" };

  static readonly string[] PhysicalPorts = { "USB", "WSD", "IP_", "LPT", "COM", "DOT4", "TS0", "\\\\" };

  public static PrinterStatus Collect()
  {
    // impresoras IP (puerto TCP): dirección de cada puerto
    var ips = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    foreach (var p in SystemInventory.Query("SELECT Name, HostAddress FROM Win32_TCPIPPrinterPort"))
      ips[SystemInventory.Str(p, "Name")] = SystemInventory.Str(p, "HostAddress");

    // trabajos en cola: Name viene como «Impresora, 23», que es la impresora y el número del trabajo
    var jobs = SystemInventory.Query("SELECT Name, TimeSubmitted FROM Win32_PrintJob")
      .Select(j => (printer: SystemInventory.Str(j, "Name").Split(',')[0].Trim(),
          began: ParseWmiDate(SystemInventory.Str(j, "TimeSubmitted"))))
      .ToList();

    var list = new List<PrinterInfo>();
    foreach (var o in SystemInventory.Query(
      "SELECT Name, Default, WorkOffline, PrinterStatus, DetectedErrorState, PortName, DriverName, Network FROM Win32_Printer"))
    {
      var name = SystemInventory.Str(o, "Name");
      var port = SystemInventory.Str(o, "PortName");
      var isVirtual = VirtualHints.Any(h => name.Contains(h, StringComparison.OrdinalIgnoreCase))
                      || port.StartsWith("PORTPROMPT", StringComparison.OrdinalIgnoreCase)   // pide el nombre del archivo al imprimir
                      || port.Equals("nul:", StringComparison.OrdinalIgnoreCase)             // descarta el trabajo
                      || port.StartsWith("SHRFAX", StringComparison.OrdinalIgnoreCase);      // fax compartido
      var ip = ips.GetValueOrDefault(port);
      if (string.IsNullOrEmpty(ip))
      {
        var m = IpRegex().Match(port);
        if (m.Success) ip = m.Value;
      }
      var net = SystemInventory.Str(o, "Network").Equals("True", StringComparison.OrdinalIgnoreCase);
      var physical = PhysicalPorts.Any(x => port.StartsWith(x, StringComparison.OrdinalIgnoreCase))
                     || !string.IsNullOrEmpty(ip) || net;
      // sin puerto físico, dirección IP ni red: se trata como virtual
      if (!physical) isVirtual = true;

      string conn;
      if (isVirtual) conn = "Virtual";
      else if (port.StartsWith("USB", StringComparison.OrdinalIgnoreCase)) conn = "USB";
      else if (port.StartsWith("WSD", StringComparison.OrdinalIgnoreCase)) conn = "Red (WSD)";
      else if (!string.IsNullOrEmpty(ip)) conn = "Red (IP)";
      else if (net || port.StartsWith(@"\\")) conn = "Compartida en red";
      else if (port.StartsWith("LPT", StringComparison.OrdinalIgnoreCase)) conn = "Puerto paralelo";
      else conn = port;

      var offline = SystemInventory.Str(o, "WorkOffline").Equals("True", StringComparison.OrdinalIgnoreCase);
      var ps = SystemInventory.Int(o, "PrinterStatus");
      var de = SystemInventory.Int(o, "DetectedErrorState");
      var queue = jobs.Where(j => j.printer.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();

      list.Add(new PrinterInfo
      {
        Name = name, IsDefault = SystemInventory.Str(o, "Default").Equals("True", StringComparison.OrdinalIgnoreCase),
        IsOffline = offline || ps == 7, HasError = de > 2, IsVirtual = isVirtual,
        Status = offline || ps == 7 ? "Desconectada" : (ErrorText(de) ?? StateText(ps)),
        Connection = conn, PortName = port, Ip = ip ?? "", Driver = SystemInventory.Str(o, "DriverName"),
        Jobs = queue.Count, OldestJob = queue.Where(j => j.began != null).Min(j => j.began),
      });
    }

    var spooler = SystemInventory.Str(
      SystemInventory.QueryFirst("SELECT State FROM Win32_Service WHERE Name='Spooler'"), "State");
    // errores del servicio de impresión en los últimos siete días
    var since = DateTime.UtcNow.AddDays(-7).ToString("yyyy-MM-ddTHH:mm:ss.000Z");
    var log = SoftwareInventory.QueryEvents("Microsoft-Windows-PrintService/Admin",
      "*[System[(Level=1 or Level=2) and TimeCreated[@SystemTime>='" + since + "']]]", 50) ?? new List<SoftwareInventory.EventLine>();
    return new PrinterStatus
    {
      // predeterminada primero, luego virtuales al final, y por orden alfabético
      Printers = list.OrderByDescending(p => p.IsDefault).ThenBy(p => p.IsVirtual).ThenBy(p => p.Name).ToList(),
      SpoolerRunning = spooler.Length == 0 || spooler.Equals("Running", StringComparison.OrdinalIgnoreCase),
      SpoolerState = spooler, RecentErrors = log.Count, LastError = log.FirstOrDefault()?.Time,
    };
  }

  static string StateText(int s) => s switch { 4 => "Imprimiendo", 5 => "Calentando", 6 => "Detenida", _ => "Preparada" };

  static string? ErrorText(int e) => e switch
  {
    3 => "Poco papel", 4 => "Sin papel", 5 => "Poco toner o tinta", 6 => "Sin toner o tinta", 7 => "Puerta abierta",
    8 => "Papel atascado", 9 => "Fuera de línea", 10 => "Necesita revisión", 11 => "Bandeja de salida llena", _ => null,
  };

  static DateTime? ParseWmiDate(string s)
  {
    try { return s.Length < 14 ? null : ManagementDateTimeConverter.ToDateTime(s); }
    catch { return null; }
  }

  [GeneratedRegex(@"\b\d{1,3}(\.\d{1,3}){3}\b")]
  private static partial Regex IpRegex();

  // Vacía la cola de impresión: para el spooler, borra los archivos pendientes y lo vuelve a
  // arrancar. Es lo que se hace cuando una cola atascada tiene trabajos huérfanos que no se pueden
  // borrar del modo normal.
  public static async Task<(bool ok, int removed)> ClearQueueAsync(CancellationToken ct = default)
  {
    await ConsoleTool.RunAsync("net", "stop spooler /y", ct: ct);
    int removed = 0;
    var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "spool", "PRINTERS");
    try
    {
      foreach (var f in Directory.EnumerateFiles(dir))
      {
        try { File.Delete(f); removed++; }
        catch { /* archivo en uso o bloqueado: se deja */ }
      }
    }
    catch (Exception ex) { Diagnostics.Report("impresora:cola", ex); }
    var code = await ConsoleTool.RunAsync("net", "start spooler", ct: ct);
    return (code == 0 || code == 2, removed);
  }

  // Imprime una página de prueba en la impresora por WMI, sin escribir en ningún puerto. True si
  // la mandó; si falla, el detalle queda en el registro de fallos.
  public static bool PrintTestPage(string printer) => Invoke(printer, "PrintTestPage");

  // Vuelve predeterminada la impresora.
  public static bool SetDefault(string printer) => Invoke(printer, "SetDefaultPrinter");

  static bool Invoke(string printer, string method)
  {
    try
    {
      var name = printer.Replace(@"\", @"\\").Replace("'", @"\'");
      using var s = new ManagementObjectSearcher("SELECT * FROM Win32_Printer WHERE Name='" + name + "'");
      foreach (ManagementObject o in s.Get())
      {
        using (o)
        {
          var code = o.InvokeMethod(method, null);
          return code == null || Convert.ToInt32(code) == 0;
        }
      }
    }
    catch (Exception ex) { Diagnostics.Report("impresora:" + method, ex); }
    return false;
  }

  // Cuatro pings a una impresora de red: cuántos responden y el tiempo medio. Una impresora
  // encendida y bien conectada responde en pocos milisegundos; si no responden todos, hay pérdida
  // de paquetes entre el equipo y ella.
  public static async Task<(int ok, double avgMs)> PingAsync(string ip)
  {
    using var ping = new Ping();
    int ok = 0;
    double total = 0;
    for (int i = 0; i < 4; i++)
    {
      try
      {
        var reply = await ping.SendPingAsync(ip, 1500);
        if (reply.Status == IPStatus.Success) { ok++; total += reply.RoundtripTime; }
      }
      catch { /* sin respuesta */ }
    }
    return (ok, ok > 0 ? total / ok : 0);
  }
}

// Una impresora instalada, con su conexión y su cola.
public sealed record PrinterInfo
{
  public string Name { get; init; } = "";
  public string Status { get; init; } = "";
  public string Connection { get; init; } = "";
  public string PortName { get; init; } = "";
  public string Ip { get; init; } = "";
  public string Driver { get; init; } = "";
  public bool IsDefault { get; init; }
  public bool IsOffline { get; init; }
  public bool HasError { get; init; }
  public bool IsVirtual { get; init; }
  public int Jobs { get; init; }
  public DateTime? OldestJob { get; init; }
}

// Las impresoras del equipo y el estado del servicio de impresión.
public sealed record PrinterStatus
{
  public IReadOnlyList<PrinterInfo> Printers { get; init; } = [];
  public bool SpoolerRunning { get; init; }
  public string SpoolerState { get; init; } = "";
  public int RecentErrors { get; init; }
  public DateTimeOffset? LastError { get; init; }

  // la predeterminada, si la hay
  public PrinterInfo? Default => Printers.FirstOrDefault(p => p.IsDefault);

  // las impresoras físicas (no virtuales)
  public IEnumerable<PrinterInfo> Real => Printers.Where(p => !p.IsVirtual);

  // trabajos de las colas cuyo trabajo más antiguo lleva más de 10 minutos esperando
  public int StuckJobs => Printers.Where(p => p.OldestJob is { } t && DateTime.Now - t > TimeSpan.FromMinutes(10)).Sum(p => p.Jobs);
}
