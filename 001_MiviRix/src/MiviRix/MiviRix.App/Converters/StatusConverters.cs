/*
 * Maps status values to brushes for WPF bindings. StateBrushes holds five shared frozen brushes
 * built from hex strings, and Apply replaces all five from the theme palette at once. The
 * converters read these properties on every conversion, so a value converted before Apply keeps
 * the brush it already got. The severity converters look up some brushes by resource key at
 * conversion time. Every ConvertBack throws NotSupportedException, so these converters suit only
 * one-way bindings.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using MiviRix.Core.Models;
using MiviRix.Core.Settings;

namespace MiviRix.App.Converters;

internal static class StateBrushes
{
    /// <summary>
    /// These hard-coded colours are used until Apply first runs; each property has a private
    /// setter, so only this class can swap them.
    /// </summary>
    public static Brush Ok { get; private set; } = Make("#34D399");
    public static Brush Warn { get; private set; } = Make("#FBBF24");
    public static Brush Bad { get; private set; } = Make("#FB7185");
    public static Brush Neutral { get; private set; } = Make("#A3B3CB");
    public static Brush Cool { get; private set; } = Make("#60A5FA");

    /// <summary>
    /// Rebuilds all five brushes from palette keys for the light or dark variant that the flag
    /// selects.
    /// </summary>
    public static void Apply(bool light)
    {
        string H(string k) => ThemePalette.Hex(k, light);
        Ok = Make(H("Green")); Warn = Make(H("Amber")); Bad = Make(H("Red")); Neutral = Make(H("Ink2")); Cool = Make(H("Blue"));
    }

    private static Brush Make(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        // A frozen brush is immutable, so one instance can be shared by many elements and read
        // from any thread.
        brush.Freeze();
        return brush;
    }
}

/// <summary>Convierte una temperatura en el pincel de semaforo.</summary>
public sealed class TemperatureToBrushConverter : IValueConverter
{
    public double Warm { get; set; } = 80;
    public double Hot { get; set; } = 90;

    /// <summary>
    /// With the defaults Warm 80 and Hot 90, 95 gives Bad, 85 gives Warn, 30 gives Cool, and 60
    /// gives Ok; 0 or a negative value skips the Cool band and also gives Ok. Only a boxed double
    /// matches, so null or a boxed int gives Neutral.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is double t ? (t >= Hot ? StateBrushes.Bad : t >= Warm ? StateBrushes.Warn : t is > 0 and < 45 ? StateBrushes.Cool : StateBrushes.Ok)
                          : StateBrushes.Neutral;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>CheckSeverity a pincel tenue para el borde y el fondo del check.</summary>
public sealed class SeverityToSoftBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Critical, Warning and Info get their own soft keys; any other severity, and any value
        // that is not a CheckSeverity, falls back to the GreenSoft key.
        var key = value is CheckSeverity s
            ? s switch { CheckSeverity.Critical => "RedSoft", CheckSeverity.Warning => "AmberSoft", CheckSeverity.Info => "BlueSoft", _ => "GreenSoft" }
            : "GreenSoft";
        // TryFindResource returns null when the key is missing or is not a Brush, and that case
        // draws a transparent brush.
        return Application.Current.TryFindResource(key) as Brush ?? Brushes.Transparent;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>CheckSeverity a pincel solido.</summary>
public sealed class RowSeverityBrushConverter : IValueConverter
{
    /// <summary>
    /// A severity that is not listed, or a value that is not a CheckSeverity, takes the Ink
    /// resource, or Neutral when Ink is missing.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is CheckSeverity s
            ? s switch
            {
                CheckSeverity.Critical => StateBrushes.Bad,
                CheckSeverity.Warning => StateBrushes.Warn,
                CheckSeverity.Info => StateBrushes.Cool,
                _ => Application.Current.TryFindResource("Ink") as Brush ?? StateBrushes.Neutral,
            }
            : Application.Current.TryFindResource("Ink") as Brush ?? StateBrushes.Neutral;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
