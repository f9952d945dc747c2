/*
 * Turns nullable readings into display strings using the culture from Tr.Culture, and returns the
 * NoData dash for null. Most methods apply a fixed number pattern and append a unit, while Sensor
 * picks the pattern from a unit string.
 */
using System.Globalization;
using MiviRix.Core.Localization;
using MiviRix.Core.Settings;

namespace MiviRix.App.ViewModels;

/// <summary>Formateo numérico compartido entre vistas.</summary>
public static class Fmt
{
    public const string NoData = "—";

    private static CultureInfo Es => Tr.Culture;

    /// <summary>La temperatura con la unidad elegida y su grado.</summary>
    public static string Temp(double? v) => v is { } n ? Units.Temp(n, Es) : NoData;

    public static string Pct(double? v) => v is { } n ? n.ToString("0", Es) + "%" : NoData;

    /// <summary>
    /// From 1000 up the value is shown in GHz with two decimals, so 2400 becomes 2.40 GHz; below
    /// that it is whole MHz.
    /// </summary>
    public static string Mhz(double? v) => v is { } n
        ? (n >= 1000 ? (n / 1000.0).ToString("0.00", Es) + " GHz" : n.ToString("0", Es) + " MHz")
        : NoData;

    public static string Watts(double? v) => v is { } n ? n.ToString("0.0", Es) + " W" : NoData;

    public static string Volts(double? v) => v is { } n ? n.ToString("0.000", Es) + " V" : NoData;

    /// <summary>
    /// Storage switches at 1000 in the same way: 1500 becomes 1.5 TB, while 512 stays 512 GB.
    /// </summary>
    public static string Gb(double? v) => v is { } n
        ? (n >= 1000 ? (n / 1000.0).ToString("0.0#", Es) + " TB" : n.ToString("0.#", Es) + " GB")
        : NoData;

    public static string Rpm(double? v) => v is { } n ? n.ToString("0", Es) + " RPM" : NoData;

    public static string Hours(double? v) => v is { } n ? n.ToString("N0", Es) + " h" : NoData;

    public static string Number(double? v, string format = "0.#") =>
        v is { } n ? n.ToString(format, Es) : NoData;

    /// <summary>Un dato según su unidad, para la vista de sensores.</summary>
    public static string Sensor(double? v, string unit)
    {
        if (v is null)
        {
            return NoData;
        }

        // Celsius goes through Temp so the unit chosen in Units applies instead of the raw label.
        if (unit == "°C")
        {
            return Temp(v);
        }

        string f = unit switch
        {
            "V" => "0.000",
            "A" => "0.00",
            "MHz" or "RPM" or "mWh" or "MB" or "Hz" or "s" => "0",
            "MB/s" => "0.0",
            _ => "0.#",
        };
        string s = v.Value.ToString(f, Es);
        // An empty unit gives the bare number, and percent is attached without a space; every
        // other unit is preceded by one space.
        return unit.Length == 0 ? s : unit == "%" ? s + unit : s + " " + unit;
    }

    /// <summary>El uptime de forma legible: "3 d 4 h 12 min" o "42 min".</summary>
    public static string Uptime(TimeSpan t) =>
        t.TotalDays >= 1 ? $"{(int)t.TotalDays} d {t.Hours} h {t.Minutes} min" :
        t.TotalHours >= 1 ? $"{t.Hours} h {t.Minutes} min" :
        $"{t.Minutes} min";
}
