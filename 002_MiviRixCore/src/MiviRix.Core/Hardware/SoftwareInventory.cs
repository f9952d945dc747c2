using System.Diagnostics.Eventing.Reader;

namespace MiviRix.Core.Hardware;

/// <summary>Software de Windows: registros de eventos y textos de los códigos de error de dispositivos.</summary>
public static partial class SoftwareInventory
{
    /// <summary>
    /// Un evento del registro de Windows: identificador, fecha, los datos de su mensaje, quién lo
    /// escribe (proveedor), su nivel (1 crítico, 2 error, 3 advertencia, 4 información) y el
    /// mensaje tal como lo muestra el Visor de eventos.
    /// </summary>
    public sealed record EventLine(int Id, DateTime Time, IReadOnlyList<string> Data,
        string Provider = "", int Level = 0, string Message = "");

    /// <summary>
    /// Los <paramref name="max"/> eventos más recientes del registro <paramref name="logName"/> que
    /// cumplen la consulta XPath. Null si el registro no se puede leer (no existe, sin permiso o fuera de Windows).
    /// </summary>
    public static List<EventLine>? QueryEvents(string logName, string xpath, int max)
    {
        try
        {
            var query = new EventLogQuery(logName, PathType.LogName, xpath) { ReverseDirection = true };
            using var reader = new EventLogReader(query);
            var list = new List<EventLine>();
            while (list.Count < max && reader.ReadEvent() is { } e)
            {
                using (e)
                {
                    // Un evento sin hora queda fuera: no se puede situar en el tiempo ni ordenar.
                    if (e.TimeCreated is not { } time) continue;
                    var data = e.Properties.Select(p => Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture) ?? "").ToList();
                    list.Add(new EventLine(e.Id, time, data,
                        e.ProviderName ?? "", e.Level ?? 0, Describe(e) ?? string.Join(" · ", data)));
                }
            }
            return list;
        }
        catch (Exception ex)
        {
            Diagnostics.Report("eventos:" + logName, ex);
            return null;
        }
    }

    // El texto del mensaje sale de la DLL del proveedor; si no está instalada, no hay texto.
    private static string? Describe(EventRecord e)
    {
        try { return e.FormatDescription(); }
        catch (EventLogException) { return null; }
    }

    /// <summary>Qué significa el código de error de un dispositivo (ConfigManagerErrorCode), en palabras.</summary>
    public static string CodeText(int code) => code switch
    {
        0 => "Funciona correctamente",
        1 => "No está bien configurado",
        3 => "El driver está dañado o falta memoria",
        10 => "El dispositivo no puede arrancar",
        12 => "No hay recursos libres para el dispositivo",
        14 => "Hay que reiniciar el equipo",
        18 => "Hay que reinstalar el driver",
        19 => "Su configuración en el registro está dañada",
        21 => "Windows lo está quitando",
        22 => "Está desactivado",
        24 => "No está presente o falta su driver",
        28 => "No tiene driver instalado",
        29 => "Desactivado en la BIOS",
        31 => "No funciona bien: Windows no puede cargar su driver",
        32 => "El servicio de su driver está desactivado",
        37 => "El driver no se ha podido iniciar",
        39 => "El driver falta o está dañado",
        43 => "Windows lo ha detenido porque informó de problemas",
        45 => "No está conectado",
        48 => "Su driver está bloqueado por problemas conocidos",
        52 => "No se puede comprobar la firma digital del driver",
        _ => $"Error {code}",
    };
}
