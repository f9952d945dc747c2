/*
 * Builds a one-shot security snapshot by querying WMI classes for Defender, registered antivirus
 * products, firewall profiles and Windows licensing, and by reading registry values for Secure
 * Boot, UAC and pending reboots. Collect is the entry point: it calls each private reader in turn
 * and copies their results into one SecurityStatus. The readers share no state. Each falls back to
 * null, an empty value or an empty collection when its query returns no rows or its key is absent,
 * so one missing source leaves only its own fields unset.
 */
using System.Net.NetworkInformation;
using Microsoft.Win32;
using MiviRix.Core.Models;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Estado de seguridad del equipo: antivirus (Defender o el de terceros registrado en Centro de
/// seguridad), Firewall de Windows por perfil y licencia de Windows.
/// </summary>
public static class SecurityInventory
{
    /// <summary>
    /// ApplicationID that the license query filters on, so only licensing products carrying this ID
    /// are considered.
    /// </summary>
    private const string WindowsAppId = "55c92734-d682-4d71-983e-d6ec3f16059f";

    public static SecurityStatus Collect()
    {
        var security = new SecurityStatus { CollectedAt = DateTimeOffset.Now };
        // ReadDefender fills d even when it returns false, with every field null and Mode empty,
        // so the copies below need no guard.
        security.DefenderAvailable = ReadDefender(out var d);
        security.DefenderEnabled = d.Enabled;
        security.RealTimeProtection = d.RealTime;
        security.BehaviorMonitor = d.Behavior;
        security.TamperProtection = d.Tamper;
        security.DefenderMode = d.Mode;
        security.SignatureAgeDays = d.SigAge;
        security.QuickScanAgeDays = d.ScanAge;
        security.AntivirusProducts = ReadAntivirusProducts();
        security.FirewallProfiles = ReadFirewall();
        // Only an integer value of 1 gives true and any other integer gives false; a missing key,
        // a missing value or a non-integer value gives null. UAC below follows the same rule.
        security.SecureBoot = ReadDword(@"SYSTEM\CurrentControlSet\Control\SecureBoot\State", "UEFISecureBootEnabled") is int sb ? sb == 1 : null;
        security.UacEnabled = ReadDword(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA") is int uac ? uac == 1 : null;
        // True when either key exists; nothing inside the keys is read.
        security.RebootPending = KeyExists(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending")
                                 || KeyExists(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");
        security.License = ReadLicense();
        var cfa = SystemInventory.Int(SystemInventory.QueryFirst("SELECT EnableControlledFolderAccess FROM MSFT_MpPreference", @"root\Microsoft\Windows\Defender"), "EnableControlledFolderAccess");
        // Any value other than 0, 1 or 2 maps to null, so an unrecognised mode is reported as
        // unknown rather than off.
        security.ControlledFolderAccess = cfa switch { 1 => true, 0 or 2 => false, _ => null }; // 1=on, 0/2=off, AuditMode
        return security;
    }

    private record struct DefenderInfo(bool? Enabled, bool? RealTime, bool? Behavior, bool? Tamper, string Mode, int? SigAge, int? ScanAge);

    private static bool ReadDefender(out DefenderInfo info)
    {
        // Any text that bool.TryParse rejects, including an empty string, becomes null rather than
        // false.
        static bool? B(string v) => bool.TryParse(v, out var b) ? b : null;
        // For example "3" gives 3, while "-1", "65535" or unparsable text give null.
        static int? Age(string v) => int.TryParse(v, out var d) && d >= 0 && d < 65_535 ? d : null; // Defender usa 65535 cuando no aplica
        info = new DefenderInfo(null, null, null, null, "", null, null);
        var mg = SystemInventory.QueryFirst("SELECT AntivirusEnabled, RealTimeProtectionEnabled, BehaviorMonitorEnabled, IsTamperProtected, AMRunningMode, AntivirusSignatureAge, QuickScanAge FROM MSFT_MpComputerStatus", @"root\Microsoft\Windows\Defender");
        // With no MSFT_MpComputerStatus row, Defender counts as unavailable and info keeps its
        // all-null defaults.
        if (mg is null) return false;
        info = new DefenderInfo(
            B(SystemInventory.Str(mg, "AntivirusEnabled")),
            B(SystemInventory.Str(mg, "RealTimeProtectionEnabled")),
            B(SystemInventory.Str(mg, "BehaviorMonitorEnabled")),
            B(SystemInventory.Str(mg, "IsTamperProtected")),
            SystemInventory.Str(mg, "AMRunningMode"),
            Age(SystemInventory.Str(mg, "AntivirusSignatureAge")),
            Age(SystemInventory.Str(mg, "QuickScanAge")));
        return true;
    }

    private static IReadOnlyList<AntivirusProduct> ReadAntivirusProducts()
    {
        var list = new List<AntivirusProduct>();
        foreach (var o in SystemInventory.Query("SELECT displayName, productState FROM AntiVirusProduct", @"root\SecurityCenter2"))
        {
            // Entries whose productState does not parse as an integer are skipped entirely instead
            // of being listed as disabled.
            if (!int.TryParse(SystemInventory.Str(o, "productState"), out var st)) continue;
            // Example: productState 397312 (0x061000) gives onOff 0x10, so Enabled is true, and
            // stamp 0x00, so UpToDate is true.
            var onOff = (st >> 8) & 0xFF;   // 0x10 = on, 0x11 = on (snooze)
            var stamp = st & 0xFF;          // 0x00 = definiciones al día
            list.Add(new AntivirusProduct { Name = SystemInventory.Str(o, "displayName"), Enabled = onOff is 0x10 or 0x11, UpToDate = stamp == 0 });
        }
        return list;
    }

    private static IReadOnlyDictionary<string, bool> ReadFirewall()
    {
        var map = new Dictionary<string, bool>();
        foreach (var o in SystemInventory.Query("SELECT Name, Enabled FROM MSFT_NetFirewallProfile", @"root\StandardCimv2"))
        {
            // Known profile names are translated to Spanish labels, and any other name passes
            // through unchanged.
            var name = SystemInventory.Str(o, "Name") switch { "Domain" => "Dominio", "Private" => "Privada", "Public" => "Pública", var n => n };
            // Empty names are dropped, and a repeated name overwrites the earlier entry. Only an
            // Enabled value of 1 counts as on.
            if (name.Length > 0) map[name] = SystemInventory.Int(o, "Enabled") == 1;
        }
        return map;
    }

    private static WindowsLicense? ReadLicense()
    {
        var o = SystemInventory.QueryFirst(
            "SELECT Name, Description, LicenseStatus, PartialProductKey FROM SoftwareLicensingProduct " +
            $"WHERE ApplicationID='{WindowsAppId}' AND PartialProductKey IS NOT NULL", @"root\CIMV2");
        // With no row matching the ID that has a product key, the license is reported as null.
        if (o is null) return null;
        var status = SystemInventory.Int(o, "LicenseStatus");
        // Upper-casing makes the channel checks below case-insensitive.
        var desc = SystemInventory.Str(o, "Description").ToUpperInvariant();
        // "Windows(R), Professional edition" becomes "Windows Professional edition". Channel arms
        // are tested top to bottom and the first match wins, so a description containing both KMS
        // and MAK markers is reported as KMS. When nothing matches, Channel is left empty.
        var license = new WindowsLicense
        {
            Product = SystemInventory.Str(o, "Name").Replace("Windows(R), ", "Windows ").Trim(),
            Activated = status == 1,
            StatusText = LicenseStatusText(status, "Windows"),
            Channel = desc switch
            {
                _ when desc.Contains("KMSCLIENT") || desc.Contains("VOLUME_KMS") => "Volumen (KMS)",
                _ when desc.Contains("MAK") => "Volumen (MAK)",
                _ when desc.Contains("OEM") => "OEM (incluida con el equipo)",
                _ when desc.Contains("RETAIL") => "Retail (comprada aparte)",
                _ => "",
            },
            PartialKey = SystemInventory.Str(o, "PartialProductKey"),
        };
        return license;
    }

    /// <summary>El LicenseStatus de SoftwareLicensingProduct en palabras (<paramref name="product"/>: «Windows», «Office»).</summary>
    internal static string LicenseStatusText(int status, string product) => status switch
    {
        0 => "Sin licencia", 1 => "Activado", 2 => "Período de gracia inicial",
        3 => "Período de gracia (cambio de hardware)", 4 => "Período de gracia (no original)",
        5 => $"Notificación: {product} no activado", 6 => "Período de gracia extendido",
        _ => $"Estado {status}",
    };

    private static int? ReadDword(string path, string value)
    {
        // Any exception while opening the key or reading the value becomes null, the same result
        // as a missing value.
        try
        {
            using var k = NativeSystem.LocalMachine.OpenSubKey(path);
            // Returns null when the key or value is absent, or when the value is not stored as an
            // integer, such as a string.
            return k?.GetValue(value) is int i ? i : null;
        }
        catch { return null; }
    }

    private static bool KeyExists(string path)
    {
        // Any exception while opening the key is reported as the key not existing.
        try
        {
            using var k = NativeSystem.LocalMachine.OpenSubKey(path);
            return k is not null;
        }
        catch { return false; }
    }
}
