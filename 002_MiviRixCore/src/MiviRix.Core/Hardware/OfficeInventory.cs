using Microsoft.Win32;
using MiviRix.Core.Models;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Microsoft Office: si está instalado (Hacer clic y ejecutar o MSI), qué versión, y sus licencias
/// como las ve la protección de software de Windows (las mismas que muestra ospp.vbs). Microsoft 365
/// se activa con la cuenta del usuario y no deja licencia ahí: se mira la suya en el registro.
/// </summary>
public static class OfficeInventory
{
    private const string OfficeAppId = "0ff1ce15-a989-479d-af46-f275c6370663";

    public static OfficeStatus Collect()
    {
        var (c2rVersion, products) = ReadClickToRun();
        var msi = ReadMsiVersion();
        var licenses = ReadLicenses();
        if (licenses.Count == 0 && products.Contains("O365", StringComparison.OrdinalIgnoreCase) && HasSubscription())
            licenses = [new OfficeLicense { Product = "Microsoft 365", Activated = true, StatusText = "Suscripción con cuenta de Microsoft", Channel = "Suscripción" }];

        var version = c2rVersion.Length > 0 ? $"{Edition(products)} ({c2rVersion})".Trim() : msi;
        return new OfficeStatus
        {
            Installed = version.Length > 0 || licenses.Count > 0,
            Version = version,
            Licenses = licenses,
        };
    }

    /// <summary>La versión y los productos de Office Hacer clic y ejecutar ("", "" si no está).</summary>
    private static (string Version, string Products) ReadClickToRun()
    {
        try
        {
            using var k = NativeSystem.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\Configuration");
            return (k?.GetValue("VersionToReport") as string ?? "", k?.GetValue("ProductReleaseIds") as string ?? "");
        }
        catch { return ("", ""); }
    }

    /// <summary>Office instalado con MSI (2010, 2013, 2016 por volumen): la versión cuya InstallRoot existe.</summary>
    private static string ReadMsiVersion()
    {
        foreach (var (key, name) in new[] { ("16.0", "Office 2016"), ("15.0", "Office 2013"), ("14.0", "Office 2010") })
        {
            try
            {
                using var k = NativeSystem.LocalMachine.OpenSubKey($@"SOFTWARE\Microsoft\Office\{key}\Common\InstallRoot")
                              ?? NativeSystem.LocalMachine.OpenSubKey($@"SOFTWARE\WOW6432Node\Microsoft\Office\{key}\Common\InstallRoot");
                if (k?.GetValue("Path") is string p && p.Length > 0) return $"{name} ({key})";
            }
            catch { return ""; }
        }
        return "";
    }

    private static string Edition(string products) => products switch
    {
        _ when products.Contains("O365", StringComparison.OrdinalIgnoreCase) => "Microsoft 365",
        _ when products.Contains("2024") => "Office 2024",
        _ when products.Contains("2021") => "Office 2021",
        _ when products.Contains("2019") => "Office 2019",
        _ => "Office",
    };

    private static List<OfficeLicense> ReadLicenses()
    {
        return SystemInventory.Query(
                "SELECT Name, Description, LicenseStatus, PartialProductKey FROM SoftwareLicensingProduct " +
                $"WHERE ApplicationID='{OfficeAppId}' AND PartialProductKey IS NOT NULL")
            .Select(o =>
            {
                var status = SystemInventory.Int(o, "LicenseStatus");
                var desc = SystemInventory.Str(o, "Description").ToUpperInvariant();
                return new OfficeLicense
                {
                    // "Office 19, Office19ProPlus2019VL_MAK_AE edition" → "Office19ProPlus2019VL_MAK_AE"
                    Product = SystemInventory.Str(o, "Name").Split(',').Last().Replace(" edition", "").Trim(),
                    Activated = status == 1,
                    StatusText = SecurityInventory.LicenseStatusText(status, "Office"),
                    Channel = desc switch
                    {
                        _ when desc.Contains("KMS") => "Volumen (KMS)",
                        _ when desc.Contains("MAK") => "Volumen (MAK)",
                        _ when desc.Contains("OEM") => "OEM (incluida con el equipo)",
                        _ when desc.Contains("RETAIL") => "Retail (comprada aparte)",
                        _ when desc.Contains("SUBSCRIPTION") => "Suscripción",
                        _ => "",
                    },
                    PartialKey = SystemInventory.Str(o, "PartialProductKey"),
                };
            }).ToList();
    }

    /// <summary>Hay una licencia de suscripción (LicensingNext) de la cuenta con la que se abrió Office.</summary>
    private static bool HasSubscription()
    {
        try
        {
            using var k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\16.0\Common\Licensing\LicensingNext");
            return k?.GetValueNames().Any(n => n.Contains("o365", StringComparison.OrdinalIgnoreCase)) == true;
        }
        catch { return false; }
    }
}
