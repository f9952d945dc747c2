/*
 * Two immutable records carry decoded display and graphics-card details for presentation. Their
 * init-only properties are set once in an object initializer, and with-expressions produce changed
 * copies. Text fields default to empty strings, so only the nullable numbers and dates can show
 * that a value was never set.
 */
using System.Text.Json.Serialization;

namespace MiviRix.Core.Models;

/// <summary>Display leído del EDID + adaptador, decodificado por el SO.</summary>
public sealed record MonitorSpecs
{
    public string Name { get; init; } = "";
    public string Manufacturer { get; init; } = "";
    public string ManufacturerCode { get; init; } = "";
    public string ProductCode { get; init; } = "";
    public string Serial { get; init; } = "";
    public int? Year { get; init; }
    public int? Week { get; init; }
    public int? WidthCm { get; init; }
    public int? HeightCm { get; init; }
    public double? DiagonalInches { get; init; }
    public string NativeResolution { get; init; } = "";
    public string CurrentResolution { get; init; } = "";
    public int? CurrentRefreshHz { get; init; }
    public int? MaxRefreshHz { get; init; }
    public int? BitsPerColor { get; init; }
    public string Connection { get; init; } = "";
    public bool IsPrimary { get; init; }
    /// <summary>
    /// IsActive defaults to true while IsPrimary defaults to false, so a record built without
    /// setting either counts as an active, non-primary display.
    /// </summary>
    public bool IsActive { get; init; } = true;
    public string EdidVersion { get; init; } = "";
    public string AdapterName { get; init; } = "";
}

/// <summary>GPU decodificada para la ficha.</summary>
public sealed record GpuSpecs
{
    public string Name { get; init; } = "";
    public string Vendor { get; init; } = "";
    public string BoardPartner { get; init; } = "";
    public string DriverVersion { get; init; } = "";
    public DateTimeOffset? DriverDate { get; init; }
    /// <summary>
    /// A nullable double holds fractional sizes and stays null when no memory size was set.
    /// </summary>
    public double? MemoryGb { get; init; }
    public string Resolution { get; init; } = "";
    public int? RefreshRateHz { get; init; }
}
