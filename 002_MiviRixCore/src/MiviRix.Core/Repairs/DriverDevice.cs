/*
 * Holds one hardware device and its driver details, and derives a problem flag and an age flag
 * from them.
 */
namespace MiviRix.Core.Repairs;

/// <summary>Un dispositivo de hardware con los datos de su controlador.</summary>
public sealed record DriverDevice
{
    public required string Name { get; init; } = "";
    public required string Category { get; init; } = "";
    public required string Glyph { get; init; } = "\uE950";
    public required string Manufacturer { get; init; } = "";
    public required string InstanceId { get; init; } = "";
    public required int ErrorCode { get; init; }
    public required string Problem { get; init; } = "";
    public required string Version { get; init; } = "";
    public required DateTime? Date { get; init; }
    public required string Provider { get; init; } = "";
    public required string OfficialUrl { get; init; } = "";
    public required string OfficialName { get; init; } = "";
    public bool HasProblem => ErrorCode != 0 || Problem.Length > 0;
    /// <summary>
    /// False when Date is null; otherwise the driver must predate today minus four years and its
    /// provider must not contain "Microsoft" in any case, so a five-year-old third-party driver
    /// counts as old but a Microsoft one does not.
    /// </summary>
    public bool IsOld => Date is DateTime d && d < DateTime.Today.AddYears(-4) && !Provider.Contains("Microsoft", StringComparison.OrdinalIgnoreCase);
}
