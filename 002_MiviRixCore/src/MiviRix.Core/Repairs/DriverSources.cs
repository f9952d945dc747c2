/*
 * Sends the technician to official driver sources: Windows Update's optional updates page, the
 * support site of the computer's maker, or the GPU vendor's download page. The maker and GPUs are
 * detected through WMI queries and matched by lowercase substrings against fixed tables. Every
 * launch goes through Open, which accepts only https and ms-settings targets. The three actions
 * return an already completed RepairOutcome, so an exception from Open reaches the caller directly
 * instead of through the task.
 */
using MiviRix.Core.Hardware;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Repairs;

/// <summary>Una actualización de driver ofrecida por Windows Update.</summary>
public sealed record WuDriver(
    string UpdateId,
    string Title,
    string? DriverClass,
    string? Manufacturer,
    string? Model,
    DateTime? Date,
    long SizeBytes);

/// <summary>
/// Origen oficial de los drivers: solo se abren las webs de soporte de los fabricantes del equipo
/// y de la gráfica, o Windows Update.
/// </summary>
public static class DriverSources
{
    /// <summary>
    /// Keys are lowercase substrings tested in table order, and the first hit wins. Several keys
    /// map to one brand, so "Hewlett-Packard" and "Micro-Star" resolve to HP and MSI. An empty tool
    /// name means no official tool is logged.
    /// </summary>
    private static readonly (string key, string name, string url, string herramienta)[] Makers =
    [
        ("dell", "Dell", "https://www.dell.com/support/home", "Dell Command Update / SupportAssist"),
        ("hp", "HP", "https://support.hp.com/drivers", "HP Support Assistant"),
        ("hewlett", "HP", "https://support.hp.com/drivers", "HP Support Assistant"),
        ("lenovo", "Lenovo", "https://pcsupport.lenovo.com", "Lenovo System Update / Vantage"),
        ("asus", "ASUS", "https://www.asus.com/support/download-center/", "MyASUS"),
        ("acer", "Acer", "https://www.acer.com/support", "Acer Care Center"),
        ("msi", "MSI", "https://www.msi.com/support/download", "MSI Center"),
        ("micro-star", "MSI", "https://www.msi.com/support/download", "MSI Center"),
        ("gigabyte", "Gigabyte", "https://www.gigabyte.com/Support", "GIGABYTE Control Center"),
        ("asrock", "ASRock", "https://www.asrock.com/support/index.asp", "ASRock App Shop"),
        ("microsoft", "Microsoft Surface", "https://support.microsoft.com/surface/download-drivers-and-firmware-for-surface", "Windows Update"),
        ("samsung", "Samsung", "https://www.samsung.com/support/", "Samsung Update"),
        ("toshiba", "Dynabook / Toshiba", "https://support.dynabook.com/", "Dynabook Service Station"),
        ("dynabook", "Dynabook", "https://support.dynabook.com/", "Dynabook Service Station"),
        ("huawei", "Huawei", "https://consumer.huawei.com/support/", "PC Manager"),
        ("medion", "Medion", "https://www.medion.com/support", ""),
    ];

    /// <summary>Fabricante del equipo (BIOS) reconocido en la tabla.</summary>
    public static (string name, string url, string herramienta)? ComputerMaker()
    {
        // The system manufacturer is tried before the motherboard manufacturer. A recognised
        // system maker wins even if the board vendor is different.
        var bios = SystemInventory.QueryFirst("SELECT Manufacturer, Model FROM Win32_ComputerSystem");
        var board = SystemInventory.QueryFirst("SELECT Manufacturer FROM Win32_BaseBoard");
        // The board vendor is only a fallback. It helps on custom builds where the system
        // manufacturer string is generic and matches no key.
        foreach (var fabricante in new[]
        {
            SystemInventory.Str(bios, "Manufacturer"),
            SystemInventory.Str(board, "Manufacturer"),
        })
        {
            // Lowercasing once lets plain Contains match keys regardless of the casing WMI
            // returns.
            var l = fabricante.ToLowerInvariant();
            foreach (var (key, name, url, herramienta) in Makers)
                if (l.Contains(key)) return (name, url, herramienta);
        }
        // Null means neither string contained any key, and OpenComputerMakerAsync turns that into
        // an Atencion outcome.
        return null;
    }

    /// <summary>Web oficial de las gráficas que tiene el equipo (AMD / NVIDIA / Intel).</summary>
    public static IReadOnlyList<(string name, string url)> GpuSources()
    {
        var resultado = new List<(string name, string url)>();
        // Each video controller is checked in the order WMI returns them.
        foreach (var gpu in SystemInventory.Query("SELECT Name FROM Win32_VideoController"))
        {
            string name = SystemInventory.Str(gpu, "Name");
            var l = name.ToLowerInvariant();
            // NVIDIA is tested first, then AMD or Radeon, then Intel. A name matching none of them
            // is skipped.
            string? url = l.Contains("nvidia") ? "https://www.nvidia.com/Download/index.aspx" :
                          l.Contains("amd") || l.Contains("radeon") ? "https://www.amd.com/en/support/download/drivers.html" :
                          l.Contains("intel") ? "https://www.intel.com/content/www/us/en/support/detect.html" : null;
            // One entry is kept per URL, holding the first GPU name seen for it. Two NVIDIA cards
            // give one entry, while Intel integrated graphics plus an NVIDIA card give two.
            if (url != null && resultado.All(x => x.url != url)) resultado.Add((name, url));
        }
        return resultado;
    }

    /// <summary>Abre una web (https) o una página de Configuración (ms-settings:).</summary>
    public static void Open(string url)
    {
        if (!url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) &&
            !url.StartsWith("ms-settings:", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Dirección no permitida.");

        // ShellLauncher reports failure by returning a message instead of throwing. This method
        // converts that message into InvalidOperationException.
        string? error = ShellLauncher.Open(url, ActionLog.IsElevated);
        if (error != null) throw new InvalidOperationException(error);
    }

    /// <summary>Página de Windows Update donde están los drivers opcionales, verificados por Microsoft.</summary>
    public static Task<RepairOutcome> OpenWindowsUpdateDriversAsync(RepairContext ctx)
    {
        // Opening happens before logging, so if the launch throws, nothing is logged and no
        // outcome is returned.
        Open("ms-settings:windowsupdate-optionalupdates");
        ctx.Log("Configuración > Windows Update > Opciones avanzadas > Actualizaciones opcionales");
        return Task.FromResult(new RepairOutcome(RepairStatus.Info,
            "Se ha abierto Windows Update: en \"Actualizaciones de controladores\" marca los que quieras instalar. Son drivers oficiales firmados por Microsoft.",
            "", false));
    }

    /// <summary>Abre la web de soporte del fabricante y, si lo hay, su herramienta oficial de drivers.</summary>
    public static Task<RepairOutcome> OpenComputerMakerAsync(RepairContext ctx)
    {
        // Without a recognised maker, nothing is opened and the result is a warning pointing to
        // Windows Update.
        if (ComputerMaker() is not { } marca)
            return Task.FromResult(new RepairOutcome(RepairStatus.Atencion,
                "No se ha reconocido el fabricante del equipo: usa Windows Update o la web del fabricante de la placa base.",
                "", false));
        ctx.Log($"Fabricante: {marca.name} · {marca.url}");
        // Medion's empty tool name skips this log line.
        if (marca.herramienta.Length > 0)
            ctx.Log($"Herramienta oficial de drivers: {marca.herramienta}");
        Open(marca.url);
        return Task.FromResult(new RepairOutcome(RepairStatus.Info,
            $"Se ha abierto la web oficial de soporte de {marca.name}. Busca el modelo o el número de serie del equipo (lo tienes en Especificaciones).",
            "", false));
    }

    public static Task<RepairOutcome> OpenGpuMakerAsync(RepairContext ctx)
    {
        var gpus = GpuSources();
        if (gpus.Count == 0)
            return Task.FromResult(new RepairOutcome(RepairStatus.Atencion,
                "No se ha reconocido la gráfica: usa Windows Update.",
                "", false));
        // URLs open one after another. If one launch throws, the remaining vendors are not opened.
        foreach (var (name, url) in gpus)
        {
            ctx.Log($"{name} · {url}");
            Open(url);
        }
        return Task.FromResult(new RepairOutcome(RepairStatus.Info,
            "Se ha abierto la web oficial de drivers de la gráfica (AMD, NVIDIA o Intel detectan el modelo automáticamente).",
            "", false));
    }
}
