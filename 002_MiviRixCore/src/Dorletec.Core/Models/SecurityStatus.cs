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
    public DateTimeOffset                       CollectedAt          { get; init; } = DateTimeOffset.Now;

    // Defender
    public bool                                 DefenderAvailable    { get; init; }
    public bool?                                DefenderEnabled      { get; init; }
    public bool?                                RealTimeProtection   { get; init; }
    public bool?                                BehaviorMonitor      { get; init; }
    public bool?                                TamperProtection     { get; init; }
    public string                               DefenderMode         { get; init; } = "";
    public int?                                 SignatureAgeDays     { get; init; }
    public int?                                 QuickScanAgeDays     { get; init; }

    // Antivirus
    public IReadOnlyList<AntivirusProduct>      AntivirusProducts    { get; init; } = Array.Empty<AntivirusProduct>();

    // Firewall
    public IReadOnlyDictionary<string, bool>    FirewallProfiles     { get; init; } = new Dictionary<string, bool>();

    // Arranque / políticas
    public bool?                                SecureBoot           { get; init; }
    public bool?                                UacEnabled           { get; init; }
    public bool?                                RebootPending        { get; init; }
    public bool?                                ControlledFolderAccess { get; init; }

    // Licencia de Windows
    public WindowsLicense?                      License              { get; init; }
}
