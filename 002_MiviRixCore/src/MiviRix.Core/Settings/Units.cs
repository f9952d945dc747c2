using System.Globalization;

namespace MiviRix.Core.Settings;

/// <summary>Presentación de temperatura en °C o °F. El dato del sensor sigue
/// en Celsius; solo cambia cómo se enseña.</summary>
public static class Units
{
    /// <summary>
    /// Static, so one setting applies to every caller at once.
    /// </summary>
    public static TemperatureUnit Temperature { get; set; }

    public static string TempSymbol => Temperature == TemperatureUnit.Fahrenheit ? "°F" : "°C";

    public static double FromCelsius(double c) => Temperature == TemperatureUnit.Fahrenheit ? c * 9.0 / 5.0 + 32.0 : c;

    /// <summary>
    /// "0" rounds to whole degrees: 36.6 gives "37 °C", or 97.88 gives "98 °F".
    /// </summary>
    public static string Temp(double celsius, CultureInfo? culture = null)
        => FromCelsius(celsius).ToString("0", culture ?? CultureInfo.CurrentCulture) + " " + TempSymbol;
}
