using MiviRix.Core.Models;

namespace MiviRix.Core.Reports;

/// <summary>
/// Mejoras que merece la pena proponer al cliente (apartado "Mejoras y recomendaciones"
/// del informe): no son fallos, sino piezas o ajustes que harían el equipo más rápido,
/// más seguro o más duradero. Los avisos van primero.
/// </summary>
public static class UpgradeAdvisor
{
    public static IReadOnlyList<ReportFinding> Advise(SystemSpecs specs, HardwareSnapshot snap, HealthReport health)
    {
        var list = new List<ReportFinding>();
        var mem = specs.Memory;
        var freeSlots = mem.SlotsTotal - mem.SlotsUsed;
        var slotsText = freeSlots > 0 ? $"Hay {freeSlots} ranura(s) libre(s): basta con añadir módulos." : "Hay que sustituir los módulos actuales por otros de más capacidad.";

        // --- Memoria: cantidad y doble canal ---
        if (mem.TotalGb is > 0 and < 7.5)
            list.Add(new(CheckSeverity.Warning, "Memoria RAM insuficiente",
                $"El equipo tiene {mem.TotalGb:0.#} GB de RAM; hoy se recomiendan al menos 16 GB para trabajar con fluidez.",
                "Ampliar la memoria a 16 GB. " + slotsText));
        else if (mem.TotalGb is > 0 and < 15.5 && health.Checks.Any(k => k.Id == "ram" && k.Severity >= CheckSeverity.Warning))
            list.Add(new(CheckSeverity.Info, "Ampliar la memoria RAM",
                $"Los {mem.TotalGb:0.#} GB instalados se quedan cortos: la memoria estaba casi llena durante la revisión.",
                "Ampliar la memoria a 16 GB mejoraría la fluidez. " + slotsText));

        if (mem.Modules.Count == 1 && mem.SlotsTotal >= 2)
            list.Add(new(CheckSeverity.Info, "Memoria en un solo canal",
                "Solo hay un módulo de memoria: el procesador lee la RAM por un único canal, a la mitad de velocidad posible.",
                $"Añadir un segundo módulo igual ({mem.Modules[0].CapacityGb:0.#} GB{(mem.Type.Length > 0 ? " " + mem.Type : "")}) para activar el doble canal."));

        // --- Windows en un disco mecánico ---
        foreach (var d in snap.Storage.Where(d => d.MediaType == "HDD" && d.DriveLetters.Contains("C:")))
            list.Add(new(CheckSeverity.Warning, "Windows está en un disco mecánico (HDD)",
                $"{d.Model}: los discos mecánicos son varias veces más lentos que un SSD al arrancar y abrir programas.",
                "Cambiar el disco del sistema por un SSD, copiando Windows y los datos (es la mejora que más se nota)."));

        // --- Otros discos casi llenos (el del sistema ya lo avisa el diagnóstico) ---
        foreach (var d in snap.Storage.Where(d => d.UsedSpacePercent >= 90 && !d.DriveLetters.Contains("C:")))
            list.Add(new(CheckSeverity.Info, $"Disco casi lleno: {d.Model}",
                $"Ocupado al {d.UsedSpacePercent:0}%{(d.DriveLetters.Count > 0 ? " (" + string.Join(" ", d.DriveLetters) + ")" : "")}.",
                "Mover archivos a otro disco o instalar uno de más capacidad."));

        // --- Sistema operativo ---
        if (specs.Os.Name.Contains("Windows 10", StringComparison.OrdinalIgnoreCase))
            list.Add(new(CheckSeverity.Warning, "Windows 10 ya no recibe actualizaciones",
                "Microsoft dejó de publicar parches de seguridad para Windows 10 el 14/10/2025.",
                "Actualizar a Windows 11 si el equipo es compatible; si no, valorar su renovación."));

        if (specs.Os.Architecture.Length > 0 && !specs.Os.Architecture.Contains("64") && mem.TotalGb > 4)
            list.Add(new(CheckSeverity.Warning, "Windows de 32 bits",
                $"Un Windows de 32 bits solo aprovecha unos 4 GB de los {mem.TotalGb:0.#} GB instalados.",
                "Reinstalar Windows en su versión de 64 bits."));

        // --- BIOS antigua ---
        if (specs.Motherboard.BiosDate is { } bios && DateTimeOffset.Now - bios > TimeSpan.FromDays(365 * 5))
            list.Add(new(CheckSeverity.Info, "BIOS antigua",
                $"La BIOS es de {bios:yyyy}: las versiones nuevas corrigen fallos y mejoran la compatibilidad.",
                "Valorar actualizar la BIOS desde la web del fabricante (solo lo hace un técnico)."));

        // --- Pantallas mal configuradas ---
        foreach (var m in specs.Monitors)
        {
            var name = $"{m.Manufacturer} {m.Name}".Trim();
            if (m.NativeResolution.Length > 0 && m.CurrentResolution.Length > 0 && m.NativeResolution != m.CurrentResolution)
                list.Add(new(CheckSeverity.Info, $"Resolución de la pantalla: {name}",
                    $"Funciona a {m.CurrentResolution} pero su resolución nativa es {m.NativeResolution}: la imagen puede verse borrosa.",
                    $"Poner la resolución a {m.NativeResolution} en Configuración > Pantalla."));
            if (m.MaxRefreshHz is { } max && m.CurrentRefreshHz is { } cur && cur < max)
                list.Add(new(CheckSeverity.Info, $"Frecuencia de la pantalla: {name}",
                    $"La pantalla admite {max} Hz pero funciona a {cur} Hz.",
                    "Subir la frecuencia en Configuración > Pantalla > Pantalla avanzada (se ve más fluido)."));
        }

        return list.OrderByDescending(f => f.Severity).ToList();
    }
}
