using System.Management;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Consultas WMI y lectura tolerante de sus propiedades: una clase que no existe, un permiso que
/// falta o una propiedad vacía dan una lista vacía, "" o -1, nunca una excepción.
/// </summary>
public static partial class SystemInventory
{
    /// <summary>Ejecuta la consulta WQL en el espacio de nombres indicado. Vacía si WMI falla.</summary>
    public static IEnumerable<ManagementBaseObject> Query(string wql, string scope = @"root\CIMV2")
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(scope, wql);
            return searcher.Get().Cast<ManagementBaseObject>().ToList();
        }
        catch (Exception e)
        {
            Diagnostics.Report("wmi:" + wql, e);
            return [];
        }
    }

    /// <summary>El primer resultado de la consulta, o null.</summary>
    public static ManagementBaseObject? QueryFirst(string wql, string scope = @"root\CIMV2") =>
        Query(wql, scope).FirstOrDefault();

    private static object? Value(ManagementBaseObject? o, string prop)
    {
        if (o is null) return null;
        try { return o[prop]; }
        catch { return null; }
    }

    /// <summary>La propiedad como texto ("" si falta); las listas se unen con ", ".</summary>
    public static string Str(ManagementBaseObject? o, string prop) => Value(o, prop) switch
    {
        null => "",
        string s => s.Trim(),
        Array a => string.Join(", ", a.Cast<object?>().Where(x => x is not null)),
        var v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)?.Trim() ?? "",
    };

    /// <summary>La propiedad como entero; -1 si falta o no es un número.</summary>
    public static int Int(ManagementBaseObject? o, string prop)
    {
        try { return Value(o, prop) is { } v and not string ? Convert.ToInt32(v) : int.TryParse(Str(o, prop), out var n) ? n : -1; }
        catch { return -1; }
    }

    /// <summary>La propiedad como entero largo; -1 si falta o no es un número.</summary>
    public static long Long(ManagementBaseObject? o, string prop)
    {
        try { return Value(o, prop) is { } v and not string ? Convert.ToInt64(v) : long.TryParse(Str(o, prop), out var n) ? n : -1; }
        catch { return -1; }
    }

    /// <summary>La propiedad como booleano; false si falta.</summary>
    public static bool Bool(ManagementBaseObject? o, string prop) => Value(o, prop) switch
    {
        bool b => b,
        null => false,
        var v => Str(o, prop).Equals("True", StringComparison.OrdinalIgnoreCase) || Str(o, prop) == "1",
    };

    /// <summary>Una fecha CIM_DATETIME ("20240131000000.000000+000") como fecha local; null si falta.</summary>
    public static DateTime? WmiDate(ManagementBaseObject? o, string prop)
    {
        var s = Str(o, prop);
        if (s.Length < 14) return null;
        try { return ManagementDateTimeConverter.ToDateTime(s); }
        catch { return null; }
    }
}
