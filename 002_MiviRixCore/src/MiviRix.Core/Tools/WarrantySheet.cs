using System.Text;
using MiviRix.Core.Hardware;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;

namespace MiviRix.Core.Tools;

/// <summary>
/// Ficha para reclamar la garantía: lo que pide el fabricante en su formulario o su chat (marca, modelo,
/// número de serie, referencia, BIOS, licencia de Windows y estado de la batería), lista para copiar.
/// Las filas sin dato no salen.
/// </summary>
public static class WarrantySheet
{
    public static IReadOnlyList<(string Label, string Value)> Build(SystemSpecs specs, WindowsLicense license, BatteryTelemetry? battery)
    {
        var b = specs.Motherboard;
        var m = specs.Memory;
        var rows = new List<(string, string)>
        {
            ("Fabricante", VendorNames.Short(specs.SystemManufacturer.Length > 0 ? specs.SystemManufacturer : b.Manufacturer)),
            ("Modelo", specs.SystemModel.Length == 0 ? specs.SystemFamily
                : specs.SystemFamily.Length > 0 && !specs.SystemFamily.Equals(specs.SystemModel, StringComparison.OrdinalIgnoreCase)
                ? $"{specs.SystemFamily} ({specs.SystemModel})" : specs.SystemModel),
            ("Número de serie", specs.SystemSerial),
            ("Referencia (SKU)", specs.SystemSku),
            ("Tipo de equipo", specs.IsLaptop ? Tr.T("Portátil") : specs.ChassisType),
            ("Placa base", $"{VendorNames.Short(b.Manufacturer)} {b.Model} {b.Version}".Trim()),
            ("N.º de serie de la placa", b.Serial),
            ("BIOS", $"{b.BiosVendor} {b.BiosVersion}".Trim() + (b.BiosDate is { } date ? $" ({date:dd/MM/yyyy})" : "")),
            ("Procesador", specs.Cpu.Name),
            ("Memoria RAM", m.TotalGb > 0 ? $"{m.TotalGb:0.#} GB {m.Type}".Trim() : ""),
        };
        rows.AddRange(specs.Gpus.Select((g, i) => (specs.Gpus.Count > 1 ? $"{Tr.T("Gráfica")} {i + 1}" : "Gráfica", g.Name)));
        rows.Add(("Sistema operativo", $"{specs.Os.Name} {specs.Os.Architecture}".Trim() + (specs.Os.Build.Length > 0 ? $" (build {specs.Os.Build})" : "")));
        rows.Add(("Licencia de Windows", string.Join(" · ", new[] { license.Product, license.StatusText, license.Channel }.Where(x => x.Length > 0))));
        if (battery is not null)
        {
            rows.Add(("Batería", string.Join(" · ", new[] { battery.Manufacturer, battery.Model, battery.Serial.Length > 0 ? "S/N " + battery.Serial : "" }.Where(x => x.Length > 0))));
            rows.Add(("Salud de la batería", battery.HealthPercent is { } h ? $"{h:0} %" : ""));
            rows.Add(("Capacidad de la batería", battery.FullChargeCapacityMwh is { } full && battery.DesignCapacityMwh is { } design
                ? $"{full:0} de {design:0} mWh" : ""));
            rows.Add(("Ciclos de carga", battery.CycleCount is { } cycles ? $"{cycles:0}" : ""));
        }
        rows.Add(("Nombre del equipo", specs.ComputerName));
        rows.Add(("Fecha de la ficha", DateTime.Now.ToString("dd/MM/yyyy HH:mm")));
        return rows.Where(r => !string.IsNullOrWhiteSpace(r.Item2)).Select(r => (Tr.T(r.Item1), r.Item2.Trim())).ToList();
    }

    /// <summary>La ficha como texto: un título y una fila por línea, con las etiquetas alineadas.</summary>
    public static string ToText(IReadOnlyList<(string Label, string Value)> rows)
    {
        var width = rows.Count == 0 ? 0 : rows.Max(r => r.Label.Length) + 2;
        var sb = new StringBuilder();
        sb.AppendLine(Tr.T("Ficha del equipo para la garantía"));
        sb.AppendLine(new string('=', 40));
        foreach (var (label, value) in rows)
            sb.AppendLine((label + ":").PadRight(width) + value);
        return sb.ToString();
    }
}
