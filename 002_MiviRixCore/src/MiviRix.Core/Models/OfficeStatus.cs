namespace MiviRix.Core.Models;

/// <summary>Genuineness of a Microsoft Office product on the machine.</summary>
public sealed record OfficeLicense
{
    public string Product { get; init; } = "";
    /// <summary>True when the product is licensed/activated.</summary>
    public bool Activated { get; init; }
    public string StatusText { get; init; } = "";
    public string Channel { get; init; } = "";
    public string PartialKey { get; init; } = "";
}

/// <summary>Microsoft Office installation and its licenses.</summary>
public sealed record OfficeStatus
{
    public bool Installed { get; init; }
    public string Version { get; init; } = "";
    /// <summary>
    /// Defaults to an empty list rather than null, so callers can enumerate licenses even when none
    /// were found.
    /// </summary>
    public IReadOnlyList<OfficeLicense> Licenses { get; init; } = Array.Empty<OfficeLicense>();
}
