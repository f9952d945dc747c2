using System.Globalization;
using MiviRix.Core.Hardware;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;

namespace MiviRix.Core.Repairs;

/// <summary>
/// What model this PC is, written for whoever is standing in front of it, with the official
/// web address of its maker. Read from what the firmware declares about itself.
/// </summary>
/// <param name="IsLaptop">True when it is a laptop.</param>
/// <param name="Title">Model name, ready to read out loud.</param>
/// <param name="Brand">Maker, ready to read out loud.</param>
/// <param name="Model">Model, ready to read out loud.</param>
/// <param name="BiosVersion">Firmware version.</param>
/// <param name="SupportName">Name of the maker's support site.</param>
/// <param name="SupportUrl">Official address of the maker's support site.</param>
/// <param name="SupportTool">Name of the maker's own updating tool, blank when it has no one-click one.</param>
/// <param name="ChipsetName">Maker of the chipset driver package, taken from the processor.</param>
/// <param name="ChipsetUrl">Official page of that maker's chipset driver package.</param>
public sealed record DriverMachine(
    bool IsLaptop,
    string Title,
    string Brand,
    string Model,
    string BiosVersion,
    string SupportName,
    string SupportUrl,
    string SupportTool,
    string ChipsetName,
    string ChipsetUrl);

/// <summary>
/// Lists every device with its driver and version, says which ones do not work and fixes them by
/// reinstalling their driver.
/// </summary>
/// <remarks>
/// Only present devices are listed. A working device is shown when its class is one of the known
/// ones and it is not a virtual one; a device reporting a problem is always shown.
/// </remarks>
public static class DriverCenter
{
    /// <summary>What the machine is; for a PC assembled by us, its motherboard.</summary>
    public static DriverMachine DetectMachine(SystemSpecs specs)
    {
        var computer = DriverSources.ComputerMaker();

        // The chassis maker is who holds the support page for a laptop and a branded desktop. A
        // machine we built may carry a chassis maker of our own while the one named on its board is
        // who made it.
        var board = specs.Motherboard;
        string maker, line, detail;
        bool inOurOwnCase = specs.DisplayName.StartsWith("PC montado", StringComparison.OrdinalIgnoreCase);
        if (specs.IsLaptop || !inOurOwnCase)
        {
            maker = VendorNames.Short(specs.SystemManufacturer);
            line = specs.SystemFamily.Length > 0 && !specs.SystemFamily.Equals(specs.SystemModel, StringComparison.OrdinalIgnoreCase)
                ? $"{specs.SystemFamily} ({specs.SystemModel})" : specs.SystemModel;
            detail = specs.IsLaptop ? Tr.F("Portátil {0} {1}", maker, line) : Tr.F("Equipo {0} {1}", maker, line);
        }
        else
        {
            maker = VendorNames.Short(board.Manufacturer);
            line = board.Model;
            detail = Tr.F("PC de sobremesa · placa base {0} {1}", maker, line);
        }

        // The maker of the processor is who ships the chipset driver package.
        string cpu = specs.Cpu.Name.ToLowerInvariant();
        string chipsetMaker = cpu.Contains("amd") ? "AMD" : cpu.Contains("intel") ? "Intel" : "";
        string chipsetUrl = cpu.Contains("amd") ? "https://www.amd.com/en/support/download/drivers.html"
                          : cpu.Contains("intel") ? "https://www.intel.com/content/www/us/en/support/detect.html" : "";

        return new DriverMachine(specs.IsLaptop, detail.Trim(), maker, line.Trim(), board.BiosVersion,
            computer?.name ?? maker, computer?.url ?? "", computer?.herramienta ?? "",
            chipsetMaker, chipsetUrl);
    }

    static readonly (string cls, string kind, string glyph)[] Shown =
    {
        ("Display", "Gráfica", "\uE7F4"),
        ("Net", "Red e internet", "\uE839"),
        ("Bluetooth", "Bluetooth", "\uE702"),
        ("Media", "Sonido", "\uE767"),
        ("AudioEndpoint", "", ""),
        ("Camera", "Cámara", "\uE722"),
        ("Image", "Cámara", "\uE722"),
        ("Keyboard", "Teclado y ratón", "\uE765"),
        ("Mouse", "Teclado y ratón", "\uE962"),
        ("Biometric", "Huella y biometria", "\uE928"),
        ("SCSIAdapter", "Controladoras de disco", "\uEDA2"),
        ("HDC", "Controladoras de disco", "\uEDA2"),
        ("USB", "USB", "\uE88E"),
        ("Printer", "Impresoras", "\uE749"),
        ("Battery", "Batería", "\uE83F"),
    };

    /// <summary>Problem codes that are not counted as a fault: disabled, and not connected.</summary>
    const int Disabled = 22, NotConnected = 45;

    static readonly (string key, string name, string url)[] Vendors =
    {
        ("nvidia", "NVIDIA", "https://www.nvidia.com/Download/index.aspx"),
        ("advanced micro devices", "AMD", "https://www.amd.com/en/support/download/drivers.html"),
        ("amd", "AMD", "https://www.amd.com/en/support/download/drivers.html"),
        ("radeon", "AMD", "https://www.amd.com/en/support/download/drivers.html"),
        ("intel", "Intel", "https://www.intel.com/content/www/us/en/support/detect.html"),
        ("realtek", "Realtek", "https://www.realtek.com/Download/List?cate_id=593"),
        ("logitech", "Logitech", "https://support.logi.com/hc/es"),
        ("razer", "Razer", "https://www.razer.com/synapse-3"),
        ("corsair", "Corsair", "https://www.corsair.com/us/en/s/downloads"),
        ("steelseries", "SteelSeries", "https://steelseries.com/gg"),
        ("broadcom", "Broadcom", "https://www.broadcom.com/support/download-search"),
        ("qualcomm", "Qualcomm (Windows Update)", "ms-settings:windowsupdate-optionalupdates"),
        ("mediatek", "MediaTek (Windows Update)", "ms-settings:windowsupdate-optionalupdates"),
        ("synaptics", "Synaptics (web del fabricante del equipo)", ""),
        ("elan", "ELAN (web del fabricante del equipo)", ""),
        ("hp ", "HP", "https://support.hp.com/drivers"),
        ("epson", "Epson", "https://epson.com/Support/sl/s"),
        ("canon", "Canon", "https://www.canon.es/support/"),
        ("brother", "Brother", "https://support.brother.com/"),
    };

    /// <summary>
    /// Lists every present device with its driver, what is wrong with it and the official
    /// page that fixes it.
    /// </summary>
    public static List<DriverDevice> Scan()
    {
        // The driver behind each present device: its version, its date and who signed it.
        var installed = new Dictionary<string, (string version, DateTime? date, string provider)>(StringComparer.OrdinalIgnoreCase);
        foreach (var d in SystemInventory.Query(
            "SELECT DeviceID, DriverVersion, DriverDate, DriverProviderName FROM Win32_PnPSignedDriver"))
        {
            string id = SystemInventory.Str(d, "DeviceID");
            if (id.Length == 0) continue;
            DateTime? date = null;
            string when = SystemInventory.Str(d, "DriverDate");
            if (when.Length >= 8 && DateTime.TryParseExact(when[..8], "yyyyMMdd", null, DateTimeStyles.None, out var parsed))
                date = parsed;
            installed[id] = (SystemInventory.Str(d, "DriverVersion"), date, SystemInventory.Str(d, "DriverProviderName"));
        }

        var found = new List<DriverDevice>();
        foreach (var pe in SystemInventory.Query(
            "SELECT Name, Manufacturer, PNPClass, DeviceID, ConfigManagerErrorCode, Present FROM Win32_PnPEntity"))
        {
            string id = SystemInventory.Str(pe, "DeviceID");
            string cls = SystemInventory.Str(pe, "PNPClass");
            string name = SystemInventory.Str(pe, "Name");
            int code = int.TryParse(SystemInventory.Str(pe, "ConfigManagerErrorCode"), out var c) ? c : 0;

            if (!bool.TryParse(SystemInventory.Str(pe, "Present"), out var present))
                present = true;
            if (!present || id.Length == 0) continue;
            if (code == Disabled || code == NotConnected) code = 0;

            var shown = Shown.FirstOrDefault(s => s.cls.Equals(cls, StringComparison.OrdinalIgnoreCase));
            bool virtualDevice = id.StartsWith(@"ROOT\", StringComparison.OrdinalIgnoreCase)
                || id.StartsWith(@"SWD\", StringComparison.OrdinalIgnoreCase)
                || name.Contains("WAN Miniport", StringComparison.OrdinalIgnoreCase)
                || name.Contains("Virtual", StringComparison.OrdinalIgnoreCase)
                || name.Contains("Proxy", StringComparison.OrdinalIgnoreCase);
            if (code == 0 && (shown.kind is null or "" || virtualDevice)) continue;
            if (code != 0 || !cls.Equals("USB", StringComparison.OrdinalIgnoreCase)
                || name.Contains("Controller", StringComparison.OrdinalIgnoreCase)
                || name.Contains("controladora", StringComparison.OrdinalIgnoreCase))
            {
                string maker = SystemInventory.Str(pe, "Manufacturer");

                var driver = installed.TryGetValue(id, out var d) ? d : ("", null, "");
                string note = code == 0 ? "" : SoftwareInventory.CodeText(code);
                if (code == 0 && cls.Equals("Display", StringComparison.OrdinalIgnoreCase)
                    && name.Contains("Basic Display", StringComparison.OrdinalIgnoreCase))
                    note = "La gráfica funciona con el driver básico de Windows: falta el driver oficial (sin el, va lenta y sin aceleración).";

                string key = $"{maker} {name} {driver.provider}".ToLowerInvariant();
                var support = Vendors.FirstOrDefault(v => key.Contains(v.key));

                found.Add(new DriverDevice
                {
                    Name = name.Length > 0 ? name : Tr.T("Dispositivo desconocido"),
                    Category = code != 0 && shown.kind is null or "" ? "Con problemas" : shown.kind ?? "Otros",
                    Glyph = shown.glyph is { Length: > 0 } ? shown.glyph : "\uE7BA",
                    Manufacturer = VendorNames.Short(maker),
                    InstanceId = id,
                    ErrorCode = code,
                    Problem = note,
                    Version = driver.version,
                    Date = driver.date,
                    Provider = driver.provider,
                    OfficialName = support.name ?? "",
                    OfficialUrl = support.url ?? ""
                });
            }
        }
        return found.OrderByDescending(d => d.HasProblem).ThenBy(d => d.Category).ThenBy(d => d.Name).ToList();
    }

    /// <summary>The problem code right now of one device, from its instance identifier; -1 when it is not there anymore.</summary>
    public static int CurrentCode(string instanceId)
    {
        var row = SystemInventory
            .Query("SELECT DeviceID, ConfigManagerErrorCode FROM Win32_PnPEntity")
            .FirstOrDefault(x => string.Equals(SystemInventory.Str(x, "DeviceID"), instanceId, StringComparison.OrdinalIgnoreCase));
        return row is null ? -1
            : int.TryParse(SystemInventory.Str(row, "ConfigManagerErrorCode"), out var code) ? code : 0;
    }

    /// <summary>
    /// Ways to make Windows put the driver back on a device.
    /// </summary>
    /// <remarks>
    /// First the device is restarted, then the hardware is scanned for changes. When neither helps,
    /// the device is removed and the hardware scanned again, so Windows installs it anew with its
    /// driver. After each step the device's problem code is read again.
    /// </remarks>
    public static async Task<(bool ok, string message)> FixAsync(
        DriverDevice d, Action<double, string> progress, CancellationToken ct)
    {
        if (!ActionLog.IsElevated)
            return (false, "Para corregir drivers hay que abrir MiviRix como administrador.");

        var log = new List<string>();
        async Task<bool> Step(double pct, string text, params string[] args)
        {
            progress(pct, text);
            var run = await CommandRunner.RunAsync(new CommandSpec("pnputil", args, TimeSpan.FromMinutes(3), OutputKind.Oem), null, ct);
            log.Add($"pnputil {string.Join(" ", args)} -> {run.ExitCode}");
            await Task.Delay(2500, ct);
            return CurrentCode(d.InstanceId) == 0 && !IsBasicDisplay(d);
        }

        bool working =
            await Step(10, Tr.F("Reiniciando {0}...", d.Name), "/restart-device", d.InstanceId) ||
            await Step(40, Tr.T("Buscando cambios de hardware..."), "/scan-devices") ||
            (await Step(65, Tr.F("Quitando {0} para que Windows lo reinstale...", d.Name), "/remove-device", d.InstanceId)
            | await Step(85, Tr.T("Reinstalando el dispositivo con su driver..."), "/scan-devices"));

        progress(100, working ? Tr.T("Corregido.") : Tr.T("No se ha podido corregir solo."));
        ActionLog.Note($"Drivers: corregir {d.Name} [{d.InstanceId}] · {(working ? "corregido" : "sigue con problema")}\n{string.Join("\n", log)}");
        return working
            ? (true, "Corregido: el dispositivo ya funciona.")
            : (false, "Windows no lo ha podido corregir solo: instala el driver oficial desde la web del fabricante o desde Windows Update.");
    }

    /// <summary>
    /// True while the graphics card still runs on Windows' basic display driver.
    /// </summary>
    static bool IsBasicDisplay(DriverDevice d)
        => d.Problem.Contains("driver básico", StringComparison.OrdinalIgnoreCase)
           && SystemInventory.Query("SELECT Name FROM Win32_VideoController")
               .Any(v => SystemInventory.Str(v, "Name").Contains("Basic Display", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Checks for hardware changes, the same as right-clicking Device Manager and choosing scan for hardware changes.
    /// </summary>
    public static async Task<string> ScanAllAsync(CancellationToken ct = default)
    {
        if (!ActionLog.IsElevated) return "Para buscar cambios de hardware hay que abrir MiviRix como administrador.";
        var run = await CommandRunner.RunAsync(
            new CommandSpec("pnputil", new[] { "/scan-devices" }, TimeSpan.FromMinutes(3), OutputKind.Oem), null, ct);
        return run.Success ? "Busqueda de cambios de hardware hecha." : "No se ha podido completar la busqueda de hardware.";
    }
}
