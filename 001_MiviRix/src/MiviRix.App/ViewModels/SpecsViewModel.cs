/*
 * Turns one SystemSpecs record into display strings and then refreshes the live CPU readings from
 * each HardwareSnapshot. OnSpecs fills the fixed fields and clears the loading flag. OnSnapshot
 * keeps the latest snapshot so ExportCsv can combine it with the specs. OpenWarranty opens a
 * support page chosen by manufacturer and copies the serial number. ExportCsv writes one row per
 * component to a CSV in the downloads folder; both commands do nothing until the data they need
 * has arrived.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;

namespace MiviRix.App.ViewModels;

/// <summary>Especificaciones: todo el identificador del equipo a la vista —CPU, placa, memoria, sistema—.</summary>
public sealed partial class SpecsViewModel : PageViewModel
{
    public override string Title => "Especificaciones";
    public override string Glyph => "\uE950";
    public override string Group => "EQUIPO";

    /// <summary>
    /// Stays null until OnSpecs runs, and both commands check it before doing anything.
    /// </summary>
    [ObservableProperty] private SystemSpecs? _specs;
    [ObservableProperty] private bool      _isLoading   = true;

    /// <summary>
    /// Each text field shows "—" until OnSpecs replaces it, so the page never binds to an empty
    /// value.
    /// </summary>
    [ObservableProperty] private string _cpuSignature    = "—";
    [ObservableProperty] private string _cpuCores        = "—";
    [ObservableProperty] private string _cpuCache        = "—";
    [ObservableProperty] private string _cpuInstructions = "—";
    [ObservableProperty] private string _cpuBaseClock    = "—";
    /// <summary>
    /// The live fields are written only by OnSnapshot and keep "—" until the first snapshot
    /// arrives.
    /// </summary>
    [ObservableProperty] private string _cpuLiveClock    = "—";
    [ObservableProperty] private string _cpuLiveMaxClock = "—";
    [ObservableProperty] private string _cpuLiveVoltage  = "—";
    [ObservableProperty] private string _cpuLivePower    = "—";

    [ObservableProperty] private string _boardText  = "—";
    [ObservableProperty] private string _biosText   = "—";
    [ObservableProperty] private string _systemText = "—";
    [ObservableProperty] private string _osText     = "—";

    [ObservableProperty] private string _memorySummary   = "—";

    /// <summary>«Portátil HP» / «Sobremesa Dell» —el dato con el que se identifica un equipo de un vistazo—.</summary>
    [ObservableProperty] private string _equipmentType   = "";
    [ObservableProperty] private string _equipmentName   = "";
    [ObservableProperty] private string _equipmentSerial = "";

    [ObservableProperty] private bool   _hasMonitors;
    [ObservableProperty] private string _monitorSummary   = "";

    [ObservableProperty] private string _actionStatus   = "";

    /// <summary>
    /// Null until the first OnSnapshot, so ExportCsv returns without doing anything before then.
    /// </summary>
    private HardwareSnapshot? _lastSnapshot;

    public override void OnSpecs(SystemSpecs s)
    {
        Specs     = s;
        IsLoading = false;

        var cpu = s.Cpu;
        // The signature fields are printed in hex, so a family of 25 shows as "19".
        CpuSignature    = $"Familia {cpu.Family:X} · Modelo {cpu.Model:X} · Stepping {cpu.Stepping:X}   (Ext. {cpu.ExtFamily:X}/{cpu.ExtModel:X})";
        CpuCores        = $"{cpu.PhysicalCores} núcleos / {cpu.LogicalProcessors} hilos";
        // Kb turns 512 into "512 KB" and 32768 into "32 MB", and a value of zero or less into "—".
        CpuCache        = "L2 " + Kb(cpu.L2CacheKb) + " · L3 " + Kb(cpu.L3CacheKb);
        CpuInstructions = cpu.Instructions.Count > 0 ? string.Join(", ", cpu.Instructions) : "—";
        // A maximum clock that is zero or negative means the value is unknown, and it shows as
        // "—".
        CpuBaseClock    = cpu.MaxClockMhz > 0 ? Fmt.Mhz(cpu.MaxClockMhz) : "—";

        var m = s.Motherboard;
        // A version of "Default string" is checked for here because Join only drops whole parts,
        // and "rev. Default string" would get through it.
        BoardText  = Join(m.Manufacturer, m.Model, m.Version is { Length: > 0 } v && v != "Default string" ? "rev. " + v : "");
        // With no BIOS date the empty string is dropped by Join, so no empty parentheses appear.
        BiosText   = Join(m.BiosVendor, m.BiosVersion, m.BiosDate is { } d ? $"({d:dd/MM/yyyy})" : "");
        SystemText = Join(s.SystemManufacturer, s.SystemModel);
        // The "build " prefix makes this part non-empty, so Join keeps it even when Build is
        // blank.
        OsText     = Join(s.Os.Name, s.Os.Architecture, "build " + s.Os.Build);

        // An empty chassis type falls back to "Equipo", and the result is upper-cased.
        EquipmentType   = (s.ChassisType.Length > 0 ? s.ChassisType : "Equipo").ToUpperInvariant();
        EquipmentName   = s.DisplayName;
        // With no serial this is empty rather than a label with nothing after it.
        EquipmentSerial = s.SystemSerial.Length > 0 ? "N.º de serie: " + s.SystemSerial : "";

        HasMonitors    = s.Monitors.Count > 0;
        // With zero monitors the text reads "0 monitores"; HasMonitors says whether there are any.
        MonitorSummary = s.Monitors.Count == 1 ? "1 monitor" : $"{s.Monitors.Count} monitores";

        var mem = s.Memory;
        // The "0.#" format shows 15.86 GB as "15.9 GB" and 16 GB as "16 GB".
        MemorySummary = $"{mem.TotalGb:0.#} GB {mem.Type}  ·  {mem.SlotsUsed} de {mem.SlotsTotal} ranuras  ·  {mem.Channels}";
    }

    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        // Kept only so ExportCsv can read component details that SystemSpecs lacks.
        _lastSnapshot = snapshot;
        var cpu = snapshot.Cpu;
        CpuLiveClock    = Fmt.Mhz(cpu.AverageClockMhz);
        CpuLiveMaxClock = Fmt.Mhz(cpu.MaxClockMhz);
        CpuLiveVoltage  = Fmt.Volts(cpu.CoreVoltage);
        CpuLivePower    = Fmt.Watts(cpu.PackagePower);
    }

    /// <summary>El soporte del fabricante, con el número de serie ya escrito para no teclearlo.</summary>
    [RelayCommand]
    private void OpenWarranty()
    {
        if (Specs is null) return;
        // Both names are shortened and lower-cased so they can match the switch patterns; the
        // board maker is used only when the system maker matches no pattern.
        var vendor = VendorNames.Short(Specs.SystemManufacturer).ToLowerInvariant();
        var serial = Uri.EscapeDataString(Specs.SystemSerial);
        var board  = VendorNames.Short(Specs.Motherboard.Manufacturer).ToLowerInvariant();

        // The arms are tried in order: system manufacturer, then board manufacturer, then a web
        // search built from manufacturer and model. The Dell and Lenovo arms put the serial into
        // the path, so without a serial they fall through to the later arms.
        var url = vendor switch
        {
            "dell"      when serial.Length > 0 => "https://www.dell.com/support/home/es-es/product-support/servicetag/" + serial,
            "lenovo"    when serial.Length > 0 => "https://pcsupport.lenovo.com/es/es/products/" + serial + "/warranty",
            "hp"                               => "https://support.hp.com/es-es/check-warranty",
            "asus"                             => "https://www.asus.com/es/support/warranty-status-inquiry/",
            "acer"                             => "https://www.acer.com/es-es/support/warranty",
            "msi"                              => "https://www.msi.com/support/warranty-check",
            "microsoft"                        => "https://mybusinessservice.surface.com/",
            "samsung"                          => "https://www.samsung.com/es/support/warranty/",
            "toshiba" or "dynabook"            => "https://support.dynabook.com/warranty",
            "huawei"                           => "https://consumer.huawei.com/es/support/warranty-query/",
            "medion"                           => "https://www.medion.com/es/servicio/",
            "apple"                            => "https://checkcoverage.apple.com/es/es/",
            _ when board == "msi"              => "https://www.msi.com/support/warranty-check",
            _ when board == "asus"             => "https://www.asus.com/es/support/warranty-status-inquiry/",
            _ when board == "gigabyte"         => "https://www.gigabyte.com/es/Support/Warranty",
            _ when board == "asrock"           => "https://www.asrock.com/support/index.asp",
            _ => "https://www.google.com/search?q=" + Uri.EscapeDataString(Specs.SystemManufacturer + " " + Specs.SystemModel + " garantia"),
        };
        ReportSender.OpenUrl(url);

        if (Specs.SystemSerial.Length > 0)
        {
            try { System.Windows.Clipboard.SetText(Specs.SystemSerial); } catch { }
            ActionStatus = "Número de serie copiado al portapapeles: " + Specs.SystemSerial;
        }
    }

    /// <summary>La ficha completa —placa, CPU, GPUs, discos, memoria, pantallas, red— a un CSV que abre en Excel.</summary>
    [RelayCommand]
    private void ExportCsv()
    {
        // Needs both the specs and a snapshot, because the component rows come from both.
        if (Specs is null || _lastSnapshot is null) return;
        try
        {
            var lines = new System.Text.StringBuilder();
            lines.AppendLine("Equipo;Componente;Marca;Modelo;Detalle");

            // Each row starts with the computer name, every field is quoted by Q, and ';'
            // separates the fields; the third argument to ComponentRows is an empty collection.
            foreach (var (name, brand, model, detail) in PdfReportGenerator.ComponentRows(Specs, _lastSnapshot, []))
                lines.AppendLine(string.Join(';', [Q(Specs.ComputerName), Q(name), Q(brand), Q(model), Q(detail)]));

            // The timestamp only goes to the minute, and File.WriteAllText overwrites, so two
            // exports in the same minute share one file.
            var path = Path.Combine(ReportSender.FolderOf(ReportDestination.Descargas), $"Componentes_{Specs.ComputerName}_{DateTime.Now:yyyyMMdd_HHmm}.csv");
            File.WriteAllText(path, lines.ToString(), new System.Text.UTF8Encoding(true)); // BOM para que Excel lea las tildes
            ActionStatus = "Exportado a " + path;
            // The file is shown in its folder only after the write has succeeded; any failure goes
            // to the catch and is reported in ActionStatus.
            ReportSender.ShowInFolder(path);
        }
        catch (Exception ex) { App.Log(ex); ActionStatus = "No se ha podido exportar: " + ex.Message; }

        // -------------------------------------------------------------------- helpers locales del método
        string Q(string v) => "\"" + v.Replace("\"", "\"\"") + "\"";   // CSV: se duplican las comillas y se encierra
    }

    // ---------------------------------------------------------------- helpers

    private static string Kb(int kb) => kb <= 0 ? "—" : kb < 1024 ? kb + " KB" : (kb / 1024.0).ToString("0.#") + " MB";

    /// <summary>Une los datos útiles descartando los nulos y esos relleno que no dice nada.</summary>
    private static string Join(params string[] parts)
    {
        // Drops null, blank and two known filler strings, shortens each remaining part with
        // VendorNames.Short, and joins them with spaces.
        var s = string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p) && p != "To be filled by O.E.M." && p != "Default string").Select(VendorNames.Short)).Trim();
        // When every part was dropped the result is "—", the same placeholder used by the fields.
        return s.Length == 0 ? "—" : s;
    }
}
