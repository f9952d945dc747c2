namespace MiviRix.Core.Models;

public sealed record WindowsLicense
{
    public string Product { get; init; } = "";
    public bool Activated { get; init; }
    public string StatusText { get; init; } = "";
    public string Channel { get; init; } = "";
    public string PartialKey { get; init; } = "";
}

public sealed record LiveAlert
{
    public string Id { get; init; } = "";
    public CheckSeverity Severity { get; init; }
    public string Title { get; init; } = "";
    public string Detail { get; init; } = "";
}

/// <summary>Una fila de la sección Detalles del informe HTML o Markdown.</summary>
public sealed record InfoRow(string Label, string Value, CheckSeverity Severity = CheckSeverity.Ok);

/// <summary>
/// Sección genérica del informe detallado (un adaptador, batería, puerto de red, etc.).
/// El host las emite como tarjetas HTML o como secciones Markdown.
/// </summary>
public sealed record InfoSection
{
    public string Title { get; init; } = "";
    public string Subtitle { get; init; } = "";
    /// <summary>
    /// Defaults to an empty array, so Severity can read Count without a null check when Rows is
    /// never set.
    /// </summary>
    public IReadOnlyList<InfoRow> Rows { get; init; } = Array.Empty<InfoRow>();
    public bool Collapsed { get; init; }
    public int ReportMaxRows { get; init; } = int.MaxValue;

    /// <summary>
    /// Takes the highest severity among the rows, which relies on CheckSeverity values ordering
    /// from least to most serious. A section with no rows counts as Ok.
    /// </summary>
    public CheckSeverity Severity => Rows.Count == 0 ? CheckSeverity.Ok : Rows.Max(r => r.Severity);
}

public sealed record NetworkAdapterInfo
{
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public string Brand { get; init; } = "";
    public string Kind { get; init; } = "";
    public string Mac { get; init; } = "";
    public bool Connected { get; init; }
    public double? LinkSpeedMbps { get; init; }
    public string IpAddresses { get; init; } = "";
    public string Gateway { get; init; } = "";
    public string Dns { get; init; } = "";
    /// <summary>
    /// Nullable, so an unknown DHCP state stays distinct from false.
    /// </summary>
    public bool? Dhcp { get; init; }
    public string DriverVersion { get; init; } = "";
    public string DriverDate { get; init; } = "";
}
