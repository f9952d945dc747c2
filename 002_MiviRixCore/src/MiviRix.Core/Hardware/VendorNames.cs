namespace MiviRix.Core.Hardware;

/// <summary>
/// Folding the names hardware reports into what users call them. A GPU's subsystem vendor is its card maker (ASUS,
/// Gigabyte...), a DIMM's module part number maps to its series, and vendor, disk and CPU names are mapped by prefix
/// or trimmed of marketing noise.
/// </summary>
public static class VendorNames
{
    /// <summary>
    /// Prefixes match case-insensitively and the first hit wins, so a prefix must come before any
    /// shorter prefix it starts with when the two map to different brands.
    /// </summary>
    private static readonly (string Prefix, string Brand)[] Map =
    {
        ("Micro-Star", "MSI"), ("ASUSTeK", "ASUS"), ("Gigabyte", "Gigabyte"), ("ASRock", "ASRock"),
        ("American Megatrends", "AMI"), ("Hewlett-Packard", "HP"), ("HP Inc", "HP"), ("Dell Inc", "Dell"),
        ("LENOVO", "Lenovo"), ("Phoenix Technologies", "Phoenix"), ("Insyde", "Insyde"), ("Acer", "Acer"),
        ("TOSHIBA", "Toshiba"), ("Dynabook", "Dynabook"), ("Advanced Micro Devices", "AMD"), ("AMD", "AMD"),
        ("NVIDIA", "NVIDIA"), ("Intel", "Intel"), ("Micro Star", "MSI"), ("Hewlett Packard", "HP"),
        ("Samsung Electronics", "Samsung"), ("Apple", "Apple"), ("Microsoft Corporation", "Microsoft"),
        ("Huawei", "Huawei"), ("Xiaomi", "Xiaomi"), ("Medion", "Medion"), ("Fujitsu", "Fujitsu"),
        ("Razer", "Razer"), ("Alienware", "Alienware"),
    };

    /// <summary>A vendor's full name folded to the short brand people use, e.g. "Hewlett-Packard" to "HP".</summary>
    public static string Short(string vendor)
    {
        var v = (vendor ?? "").Trim();
        foreach (var (prefix, brand) in Map)
            if (v.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return brand;
        // Null becomes empty, and a vendor with no matching prefix comes back trimmed but
        // otherwise unchanged.
        return v;
    }

    /// <summary>
    /// A disk model number mapped to the brand as printed on the drive (Samsung, Western Digital, SK hynix...).
    /// Windows reports "WDC WD6400B..." or "MZ-V8P1T0" style strings, never the nice one.
    /// </summary>
    public static string DiskBrand(string model)
    {
        var m = (model ?? "").Trim().ToUpperInvariant();
        (string Prefix, string Brand)[] table =
        {
            ("WDC", "Western Digital"), ("WD", "Western Digital"), ("WESTERN DIGITAL", "Western Digital"),
            ("SAMSUNG", "Samsung"), ("MZ", "Samsung"),
            ("ST", "Seagate"), ("SEAGATE", "Seagate"),
            ("CRUCIAL", "Crucial"), ("CT", "Crucial"), ("MICRON", "Micron"),
            ("KINGSTON", "Kingston"), ("SA400", "Kingston"), ("SNV", "Kingston"), ("SKC", "Kingston"),
            ("SABRENT", "Sabrent"), ("FORCE", "Corsair"), ("CORSAIR", "Corsair"),
            ("TOSHIBA", "Toshiba"), ("KIOXIA", "Kioxia"), ("KXG", "Kioxia"),
            ("HGST", "HGST"), ("HITACHI", "Hitachi"), ("SANDISK", "SanDisk"),
            ("INTEL", "Intel"), ("SSDPE", "Intel"),
            ("SK HYNIX", "SK hynix"), ("HFS", "SK hynix"),
            ("ADATA", "ADATA"), ("XPG", "ADATA"), ("LEXAR", "Lexar"), ("PNY", "PNY"),
            ("NETAC", "Netac"), ("PATRIOT", "Patriot"), ("T-FORCE", "Teamgroup"), ("TEAM", "Teamgroup"),
            ("GIGABYTE", "Gigabyte"), ("APACER", "Apacer"), ("TS", "Transcend"), ("TRANSCEND", "Transcend"),
            ("HP SSD", "HP"), ("LITEON", "Lite-On"), ("LITE-ON", "Lite-On"), ("PHISON", "Phison"),
            ("VERBATIM", "Verbatim"), ("SOLIDIGM", "Solidigm"), ("MSI", "MSI"), ("NVME CA", "Lexar"),
        };
        // The model is uppercased and compared ordinally, so table prefixes must be uppercase. The
        // first hit wins, and two-letter prefixes such as "WD", "ST", "MZ", "CT" and "TS" claim
        // any model starting with them. For example, "MZ-V8P1T0" gives Samsung. No match returns
        // empty.
        foreach (var (prefix, brand) in table)
            if (m.StartsWith(prefix, StringComparison.Ordinal))
                return brand;
        return "";
    }

    /// <summary>
    /// GPU card maker from a PCI PnP id's subsystem vendor: the maker of the card (Sapphire, XFX, Zotac,
    /// PowerColor...) reads far better than the chip vendor.
    /// </summary>
    public static string PciSubsystemVendor(string pnpId)
    {
        var id = (pnpId ?? "").ToUpperInvariant();
        var at = id.IndexOf("SUBSYS_", StringComparison.Ordinal);
        // The 8 hex digits after "SUBSYS_" must be present (7 + 8 = 15 characters). For example,
        // "SUBSYS_88E21043" gives "1043", which maps to ASUS. Uppercasing lets lowercase hex match
        // the table.
        if (at < 0 || id.Length < at + 15) return "";
        var sub = id.Substring(at + 11, 4); // SUBSYS_XXXXXXXX: device id first, then the subsystem vendor id
        return sub switch
        {
            "1043" => "ASUS", "1458" => "Gigabyte", "1462" => "MSI", "1DA2" => "Sapphire", "148C" => "PowerColor",
            "1682" => "XFX", "19DA" => "Zotac", "3842" => "EVGA", "1569" => "Palit", "10B0" => "Gainward",
            "196E" => "PNY", "1B4C" => "KFA2 / Galax", "7377" => "Colorful", "1849" => "ASRock", "174B" => "PC Partner",
            "1787" => "HIS", "1028" => "Dell", "103C" => "HP", "17AA" => "Lenovo", "1025" => "Acer", "1179" => "Toshiba",
            "144D" => "Samsung", "1558" => "Clevo", "1D05" => "Tongfang", "152D" => "Quanta", "1414" => "Microsoft",
            "106B" => "Apple", "1734" => "Fujitsu", "1A58" => "Razer", "1D72" => "Xiaomi", "19E5" => "Huawei",
            _ => "",
        };
    }

    /// <summary>CPU name without the parts that read as noise: "(R)", the iGPU suffix, the base clock.</summary>
    public static string CpuShortName(string name)
    {
        var s = (name ?? "").Replace("(R)", "").Replace("(TM)", "").Replace("(tm)", "").Replace("®", "").Replace("™", "");
        // Some names carry a core count like "8-Core" with no "Processor" after it, so cut at the core-count word too.
        foreach (var cut in new[] { " with Radeon", " w/ Radeon", " CPU @", " @ ", " Processor", "-Core", " CPU" })
        {
            // Cuts run in order on the already shortened string, and a match at index 0 is
            // ignored. "AMD Ryzen 7 5800X 8-Core Processor" loses " Processor" first, then "-Core"
            // and the "8", leaving "AMD Ryzen 7 5800X".
            var at = s.IndexOf(cut, StringComparison.OrdinalIgnoreCase);
            if (at > 0)
            {
                s = s[..at];
                // With no space before the count word, LastIndexOf gives -1 and the name becomes
                // empty.
                if (cut == "-Core") s = s[..Math.Max(0, s.LastIndexOf(' '))]; // "8-Core" drops the count word with it
            }
        }
        // Rejoining on single spaces drops the doubled and trailing spaces that the removals
        // leave.
        return string.Join(' ', s.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// The product-family name a RAM module's part number points at, which is how RAM is usually sold (Corsair Vengeance,
    /// G.Skill Trident Z, Kingston FURY...). The manufacturer only gates the Corsair "CM" prefixes.
    /// </summary>
    public static string RamSeries(string manufacturer, string partNumber)
    {
        var p = (partNumber ?? "").Trim().ToUpperInvariant();
        var m = Short(manufacturer).ToUpperInvariant();
        (string Prefix, string Series)[] table =
        {
            ("CMK", "Vengeance LPX"), ("CMW", "Vengeance RGB PRO"), ("CMT", "Dominator Platinum"),
            ("CMSX", "Vengeance SODIMM"), ("CMSO", "SODIMM"), ("CMH", "Vengeance RGB"), ("CMN", "Vengeance RGB RT"),
            ("KF", "FURY"), ("HX", "HyperX"), ("KVR", "ValueRAM"), ("BL", "Ballistix"),
        };
        // F4-/F5- part numbers: Trident Z or Ripjaws V, split on the part number's own suffix markers.
        if (p.StartsWith("F4-", StringComparison.Ordinal) || p.StartsWith("F5-", StringComparison.Ordinal))
        {
            // This is tested before the suffixes, so "TZ" anywhere in the part number means
            // Trident Z. Other F4-/F5- parts return empty and never reach the prefix table.
            if (p.Contains("TZ")) return "Trident Z";
            if (p.EndsWith("GVK") || p.EndsWith("GIS") || p.EndsWith("GBKD")) return "Ripjaws V";
            if (p.Contains("GTZ")) return "Trident Z";
            return "";
        }
        // CM prefixes apply only when the manufacturer is Corsair, empty or starts with "Unknown";
        // all other prefixes ignore the manufacturer. For example, "CMK16GX4M2B3200C16" reported
        // by Kingston matches nothing and returns empty.
        foreach (var (prefix, series) in table)
            if (p.StartsWith(prefix, StringComparison.Ordinal) && (prefix.StartsWith("CM")
                ? (m.Contains("CORSAIR") || m.Length == 0 || m.StartsWith("UNKNOWN"))
                : true))
                return series;
        return "";
    }
}
