using MiviRix.Core.Hardware;
using MiviRix.Core.Localization;

namespace MiviRix.Core.Events;

/// <summary>
/// El Doctor de eventos: lee los errores y advertencias que Windows ha anotado en sus registros
/// (Sistema y Aplicación) en los últimos días y los pasa por <see cref="PatternEngine"/> para
/// explicar los que importan.
/// </summary>
public static class EventDoctor
{
    /// <summary>Registros que se leen.</summary>
    private static readonly string[] Logs = ["System", "Application"];

    /// <summary>Tope de eventos por registro: un equipo con un fallo en bucle puede tener decenas de miles.</summary>
    private const int MaxPerLog = 5000;

    /// <summary>El último análisis hecho (null si aún no se ha hecho ninguno); lo reutiliza el informe.</summary>
    public static EventReport? Last { get; private set; }

    /// <summary>
    /// Analiza los últimos <paramref name="days"/> días. <paramref name="progress"/> recibe el avance
    /// (0-100) y la etapa. Si no se puede leer ningún registro, el informe sale como no disponible.
    /// </summary>
    public static EventReport Analyze(int days, Action<double, string>? progress)
    {
        var ms = (long)TimeSpan.FromDays(days).TotalMilliseconds;
        var xpath = $"*[System[(Level=1 or Level=2 or Level=3) and TimeCreated[timediff(@SystemTime) <= {ms}]]]";
        var events = new List<SoftwareInventory.EventLine>();
        var readable = 0;
        for (var i = 0; i < Logs.Length; i++)
        {
            progress?.Invoke(i * 90.0 / Logs.Length, Tr.F("Leyendo el registro {0} de Windows...", Logs[i] == "System" ? Tr.T("del sistema") : Tr.T("de aplicaciones")));
            if (SoftwareInventory.QueryEvents(Logs[i], xpath, MaxPerLog) is { } list)
            {
                events.AddRange(list);
                readable++;
            }
        }
        progress?.Invoke(90, Tr.T("Analizando los errores..."));
        var report = readable == 0
            ? new EventReport(false, days, [], 0)
            : new EventReport(true, days, PatternEngine.Group(events), events.Count);
        progress?.Invoke(100, Tr.T("Análisis terminado."));
        Last = report;
        return report;
    }
}
