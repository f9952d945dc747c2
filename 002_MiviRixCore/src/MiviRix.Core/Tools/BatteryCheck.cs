namespace MiviRix.Core.Tools;

using MiviRix.Core.Models;

/// <summary>
/// Veredicto de la prueba de cargador a partir de lo anotado antes de conectar y después de la prueba
/// (sin WPF). El criterio es el mismo que el de la prueba real asistida.
/// </summary>
public static class ChargerCheck
{
    public static (CheckSeverity severity, string text) Evaluate(IReadOnlyList<BatteryTelemetry> s)
    {
        if (s.Count == 0)
            return (CheckSeverity.Info, "No se ha podido leer la batería durante la prueba.");

        // Se le dijo que lo enchufara y no lo detecta: fallo seguro, aunque diga que la batería carga.
        if (s.All(x => x.PowerOnline != true))
            return (CheckSeverity.Warning, "El equipo no detecta el cargador. Comprueba que esté bien enchufado a la pared y al portátil; si sigue igual, prueba otro cargador o el conector.");

        // Only reached when some sample did see power, so a mix of online and offline samples
        // means the plug dropped during the test.
        if (s.Any(x => x.PowerOnline != true))
            return (CheckSeverity.Critical, "El cargador se ha desconectado y vuelto a conectar durante la prueba: falso contacto en el cable o el conector del portátil.");

        var rates = s.Where(x => x.ChargeRateW is not null).Select(x => x.ChargeRateW!.Value).ToList();
        // A missing percentage counts as 0, so an unknown level is never taken as full.
        var last = s[^1].ChargePercent ?? 0;

        // Only samples with a rate are averaged. Readings of -3 and 0 W average -1.5 W, which
        // counts as draining.
        if (rates.Count > 0 && rates.Average() < -1)
            return (CheckSeverity.Critical, "Está enchufado pero la batería se descarga: el cargador no da potencia suficiente para este portátil (o no es el original).");

        // One sample not charging is enough for Ok. This check must stay after the drain check, or
        // a discharging laptop would pass.
        if (last >= 95 || s.Any(x => x.Charging != true))
            return (CheckSeverity.Ok, "El cargador funciona. La batería está llena o Windows/el fabricante limita la carga para cuidarla (es normal que no cargue al 100 %).");

        if (rates.Count > 0)
        {
            var avg = rates.Average();
            // An average of exactly 0 W, or 10 W and above, falls through to the final Ok.
            if (avg > 0 && avg < 10)
                return (CheckSeverity.Warning, "Carga, pero despacio (menos de 10 W). Puede ser un cargador de poca potencia o un cargador USB-C de móvil.");
        }

        return (CheckSeverity.Ok, "El cargador funciona bien: la batería está cargando.");
    }
}
