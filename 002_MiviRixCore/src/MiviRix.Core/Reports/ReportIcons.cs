using System.Globalization;
using System.Text;

namespace MiviRix.Core.Reports;

/// <summary>
/// Dibujos SVG de los informes PDF: iconos de trazo (24×24) por nombre, el anillo
/// de la puntuación de salud y la gráfica de temperaturas.
/// </summary>
public static class ReportIcons
{
    private const string Grid = "#E2E8F0", Axis = "#94A3B8", Cpu = "#F59E0B", Gpu = "#8B5CF6";

    // Trazos de cada icono sobre una rejilla de 24×24.
    private static readonly Dictionary<string, string> Paths = new()
    {
        ["alert"] = "<path d='M12 3 L22 20 H2 Z'/><path d='M12 9 V14'/><circle cx='12' cy='17' r='0.8'/>",
        ["battery"] = "<rect x='2' y='7' width='18' height='10' rx='2'/><path d='M22 11 V13'/><path d='M6 10 V14 M10 10 V14'/>",
        ["board"] = "<rect x='3' y='3' width='18' height='18' rx='2'/><rect x='8' y='8' width='8' height='8'/><path d='M12 3 V8 M12 16 V21 M3 12 H8 M16 12 H21'/>",
        ["camera"] = "<path d='M3 8 A2 2 0 0 1 5 6 H8 L10 4 H14 L16 6 H19 A2 2 0 0 1 21 8 V18 A2 2 0 0 1 19 20 H5 A2 2 0 0 1 3 18 Z'/><circle cx='12' cy='13' r='4'/>",
        ["chat"] = "<path d='M4 5 H20 A1 1 0 0 1 21 6 V16 A1 1 0 0 1 20 17 H9 L4 21 V17 A1 1 0 0 1 3 16 V6 A1 1 0 0 1 4 5 Z'/><path d='M7 10 H17 M7 13 H13'/>",
        ["check"] = "<circle cx='12' cy='12' r='9'/><path d='M8 12 L11 15 L16 9'/>",
        ["cpu"] = "<rect x='6' y='6' width='12' height='12' rx='1'/><rect x='9' y='9' width='6' height='6'/><path d='M9 2 V6 M15 2 V6 M9 18 V22 M15 18 V22 M2 9 H6 M2 15 H6 M18 9 H22 M18 15 H22'/>",
        ["disk"] = "<ellipse cx='12' cy='6' rx='8' ry='3'/><path d='M4 6 V18 C4 19.7 7.6 21 12 21 C16.4 21 20 19.7 20 18 V6'/><path d='M4 12 C4 13.7 7.6 15 12 15 C16.4 15 20 13.7 20 12'/>",
        ["gpu"] = "<path d='M2 5 V20'/><rect x='4' y='7' width='18' height='10' rx='1'/><circle cx='10' cy='12' r='3'/><path d='M16 10 H19 M16 14 H19 M7 17 V20 M12 17 V20'/>",
        ["info"] = "<circle cx='12' cy='12' r='9'/><path d='M12 11 V17'/><circle cx='12' cy='7.5' r='0.8'/>",
        ["laptop"] = "<rect x='4' y='4' width='16' height='11' rx='1'/><path d='M2 19 H22 L20 15 H4 Z'/>",
        ["net"] = "<circle cx='12' cy='12' r='9'/><ellipse cx='12' cy='12' rx='4' ry='9'/><path d='M3 12 H21 M5 7 H19 M5 17 H19'/>",
        ["ram"] = "<rect x='2' y='6' width='20' height='10' rx='1'/><path d='M6 9 V13 M10 9 V13 M14 9 V13 M18 9 V13 M4 16 V19 M8 16 V19 M16 16 V19 M20 16 V19'/>",
        ["screen"] = "<rect x='2' y='3' width='20' height='14' rx='1'/><path d='M8 21 H16 M12 17 V21'/>",
        ["search"] = "<circle cx='10.5' cy='10.5' r='6.5'/><path d='M15.5 15.5 L21 21'/>",
        ["shield"] = "<path d='M12 2 L20 5 V11 C20 16 16.5 20 12 22 C7.5 20 4 16 4 11 V5 Z'/><path d='M8.5 12 L11 14.5 L15.5 9.5'/>",
        ["tool"] = "<rect x='2' y='8' width='20' height='12' rx='1'/><path d='M8 8 V5 A1 1 0 0 1 9 4 H15 A1 1 0 0 1 16 5 V8 M2 13 H22 M10 13 V15 H14 V13'/>",
        ["user"] = "<circle cx='12' cy='8' r='4'/><path d='M4 21 C4 16.6 7.6 14 12 14 C16.4 14 20 16.6 20 21'/>",
        ["windows"] = "<path d='M3 5.5 L10.5 4.5 V11.5 H3 Z M12.5 4.2 L21 3 V11.5 H12.5 Z M3 13 H10.5 V20 L3 19 Z M12.5 13 H21 V21.5 L12.5 20.3 Z' fill='COLOR' stroke='none'/>",
        ["wrench"] = "<path d='M14.7 6.3 A4 4 0 0 0 19.6 11.2 L21 9.8 A6 6 0 0 1 14 3 L12.6 4.4 A4 4 0 0 0 14.7 6.3 Z'/><path d='M15 9 L4 20 A1.5 1.5 0 0 1 2 18 L13 7'/>",
    };

    /// <summary>Icono de trazo del color indicado; un nombre desconocido da el de información.</summary>
    public static string Get(string icon, string hexColor)
    {
        var body = Paths.GetValueOrDefault(icon) ?? Paths["info"];
        return "<svg xmlns='http://www.w3.org/2000/svg' width='24' height='24' viewBox='0 0 24 24'>" +
               $"<g fill='none' stroke='{hexColor}' stroke-width='2' stroke-linecap='round' stroke-linejoin='round'>" +
               body.Replace("COLOR", hexColor) + "</g></svg>";
    }

    /// <summary>Anillo de la puntuación (0-100): la parte hecha en el color del estado sobre un aro gris.</summary>
    public static string Ring(int score, string color)
    {
        const double r = 42, len = 2 * Math.PI * r;
        var done = len * Math.Clamp(score, 0, 100) / 100.0;
        return "<svg xmlns='http://www.w3.org/2000/svg' width='100' height='100' viewBox='0 0 100 100'>" +
               $"<circle cx='50' cy='50' r='{N(r)}' fill='none' stroke='{Grid}' stroke-width='9'/>" +
               (done <= 0 ? "" :
               $"<circle cx='50' cy='50' r='{N(r)}' fill='none' stroke='{color}' stroke-width='9' stroke-linecap='round' " +
               $"stroke-dasharray='{N(done)} {N(len)}' transform='rotate(-90 50 50)'/>") +
               "</svg>";
    }

    /// <summary>Gráfica de líneas de las temperaturas de procesador y gráfica (°C) en el tiempo.</summary>
    public static string TempChart(IReadOnlyList<TempPoint> points, int w, int h)
    {
        const double left = 34, right = 8, top = 8, bottom = 20;
        var values = points.SelectMany(p => new[] { p.Cpu, p.Gpu }).OfType<double>().ToList();
        var lo = values.Count > 0 ? Math.Floor(values.Min() / 10) * 10 : 20;
        var hi = values.Count > 0 ? Math.Ceiling(values.Max() / 10) * 10 : 100;
        if (hi - lo < 20) hi = lo + 20;
        double pw = w - left - right, ph = h - top - bottom;
        double X(int i) => left + (points.Count > 1 ? pw * i / (points.Count - 1) : pw / 2);
        double Y(double v) => top + ph * (hi - v) / (hi - lo);

        var sb = new StringBuilder($"<svg xmlns='http://www.w3.org/2000/svg' width='{w}' height='{h}' viewBox='0 0 {w} {h}'>");
        // Rejilla horizontal cada 10 °C (o 20 si el rango es amplio) con su rótulo.
        var step = hi - lo > 60 ? 20 : 10;
        for (var v = lo; v <= hi; v += step)
            sb.Append($"<line x1='{N(left)}' y1='{N(Y(v))}' x2='{N(w - right)}' y2='{N(Y(v))}' stroke='{Grid}' stroke-width='1'/>")
              .Append($"<text x='{N(left - 5)}' y='{N(Y(v) + 3.5)}' font-family='Arial, DejaVu Sans, sans-serif' font-size='10' fill='{Axis}' text-anchor='end'>{v:0}°</text>");
        // Hora del primer y del último punto.
        if (points.Count > 0)
        {
            sb.Append($"<text x='{N(left)}' y='{h - 5}' font-family='Arial, DejaVu Sans, sans-serif' font-size='10' fill='{Axis}'>{points[0].T:HH:mm}</text>");
            sb.Append($"<text x='{N(w - right)}' y='{h - 5}' font-family='Arial, DejaVu Sans, sans-serif' font-size='10' fill='{Axis}' text-anchor='end'>{points[^1].T:HH:mm}</text>");
        }
        Series(p => p.Cpu, Cpu);
        Series(p => p.Gpu, Gpu);
        return sb.Append("</svg>").ToString();

        // Una polilínea por tramo con datos (los huecos sin lectura cortan la línea).
        void Series(Func<TempPoint, double?> get, string color)
        {
            var run = new List<string>();
            void Flush()
            {
                if (run.Count > 1)
                    sb.Append($"<polyline points='{string.Join(" ", run)}' fill='none' stroke='{color}' stroke-width='2' stroke-linejoin='round'/>");
                run.Clear();
            }
            for (var i = 0; i < points.Count; i++)
            {
                if (get(points[i]) is { } v) run.Add($"{N(X(i))},{N(Y(v))}");
                else Flush();
            }
            Flush();
        }
    }

    private static string N(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);
}
