/*
 * Describes one snapshot of Windows security: Defender state, antivirus products, firewall
 * profiles, boot and policy flags, and the license. Every member but CollectedAt has a public
 * setter, so a collector can fill it in step by step after creating it.
 */
namespace MiviRix.Core.Models;

/// <summary>Producto antivirus.</summary>
public sealed record AntivirusProduct
{
    public string Name     { get; init; } = "";
    public bool   Enabled  { get; init; }
    public bool   UpToDate { get; init; }
}

/// <summary>
/// Estado de seguridad de Windows.
/// </summary>
public sealed record SecurityStatus
{
    /// <summary>
    /// Set to the local time with offset when the record is created, unless an initializer gives
    /// another value.
    /// </summary>
    public DateTimeOffset                       CollectedAt          { get; init; } = DateTimeOffset.Now;

    // Defender
    public bool                                 DefenderAvailable    { get; set; }
    /// <summary>
    /// Null here and in the other nullable members is kept apart from false, so consumers must
    /// handle three states.
    /// </summary>
    public bool?                                DefenderEnabled      { get; set; }
    public bool?                                RealTimeProtection   { get; set; }
    public bool?                                BehaviorMonitor      { get; set; }
    public bool?                                TamperProtection     { get; set; }
    public string                               DefenderMode         { get; set; } = "";
    public int?                                 SignatureAgeDays     { get; set; }
    public int?                                 QuickScanAgeDays     { get; set; }

    // Antivirus
    public IReadOnlyList<AntivirusProduct>      AntivirusProducts    { get; set; } = Array.Empty<AntivirusProduct>();

    // Firewall
    public IReadOnlyDictionary<string, bool>    FirewallProfiles     { get; set; } = new Dictionary<string, bool>();

    // Arranque / políticas
    public bool?                                SecureBoot           { get; set; }
    public bool?                                UacEnabled           { get; set; }
    public bool?                                RebootPending        { get; set; }
    public bool?                                ControlledFolderAccess { get; set; }

    // Licencia de Windows
    public WindowsLicense?                      License              { get; set; }
}
