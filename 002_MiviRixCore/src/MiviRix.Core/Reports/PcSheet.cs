/*
 * Builds a one-page hardware and network summary of the machine and renders it as plain text, an
 * A4 PDF sheet, two landscape spec labels and a portrait card. Collect is the entry point: it
 * reads the network adapters and the Windows version itself, takes the rest from a SystemSpecs
 * snapshot and a storage list, and precomputes every display string into init-only properties. The
 * renderers (ToText, SheetDocument, SmallDocument, LargeDocument, CardDocument) only read those
 * properties, so a PcSheet must be built through Collect or an object initializer first. Labels
 * are kept in Spanish and passed through the translator when they are drawn, and rows with empty
 * values are dropped at render time.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using MiviRix.Core.Models;

namespace MiviRix.Core.Reports;

/// <summary>
/// Ficha rápida del equipo (una sola hoja) para enviar al técnico o entregar al cliente.
/// Define { nombre, título, IP, MAC, placa, procesador, RAM, disco, gráfica, serie, windows, usuario, modelo, tipo }.
/// </summary>
public sealed class PcSheet
{
    /// <summary>Nombre del equipo (NetBIOS).</summary>
    public string ComputerName { get; init; } = Environment.MachineName;
    /// <summary>Nombre visible del equipo.</summary>
    public string Title { get; init; } = "";
    /// <summary>
    /// Quick summary values drawn on the sheet's identity card: primary adapter address, board,
    /// cleaned CPU name and RAM, filled by Collect from the first entry of the ordered network
    /// list.
    /// </summary>
    public string Ip { get; init; } = "";
    public string Mac { get; init; } = "";
    public string Board { get; init; } = "";
    public string Cpu { get; init; } = "";
    public string Ram { get; init; } = "";
    public string RamShort { get; init; } = "";
    /// <summary>
    /// The *Spec strings are compact one-line forms built for the labels and the card; the *Short
    /// variants are tighter versions used only by the 62 mm label.
    /// </summary>
    public string CpuSpec { get; init; } = "";
    public string RamSpec { get; init; } = "";
    public string StorageSpec { get; init; } = "";
    public string GpuSpec { get; init; } = "";
    public string CpuSpecShort { get; init; } = "";
    public string GpuSpecShort { get; init; } = "";
    public string WinSpec { get; init; } = "";
    public string Disks { get; init; } = "";
    public string Gpu { get; init; } = "";
    public string Windows { get; init; } = "";
    public string Serial { get; init; } = "";
    public string UserName { get; init; } = Environment.UserName;
    public string Model { get; init; } = "";
    public string Kind { get; init; } = "";
    /// <summary>
    /// One line per non-USB drive, built by DiskLine; the card numbers them only when there is more
    /// than one.
    /// </summary>
    public IReadOnlyList<string> DiskLines { get; init; } = [];
    /// <summary>
    /// Every adapter kept by Networks, in the same order, so the card can list an IP and a MAC per
    /// connection type.
    /// </summary>
    public IReadOnlyList<(string Kind, string Ip, string Mac)> NetLines { get; init; } = [];
    public DateTime Date { get; init; } = DateTime.Now;
    /// <summary>
    /// Titled groups of label/value rows shared by ToText and SheetDocument; labels are
    /// untranslated keys and values may be empty.
    /// </summary>
    public IReadOnlyList<PcSheetSection> Sections { get; init; } = [];

    /// <summary>
    /// Colour constants shared by every layout so the sheet, labels and card look alike.
    /// </summary>
    private const string Blue = "#1D4ED8";
    private const string Ink = "#0F172A";
    private const string Muted = "#64748B";
    private const string Line = "#E2E8F0";

    /// <summary>
    /// The static constructor runs before any instance or static member is used, so the QuestPDF
    /// licence type is set before any document below is generated.
    /// </summary>
    static PcSheet() => QuestPDF.Settings.License = LicenseType.Community;

    /// <summary>
    /// Routes every visible label through the shared translator; the keys passed in are the Spanish
    /// texts.
    /// </summary>
    private static string T(string s) => Localization.Tr.T(s);

    /// <summary>
    /// Formats a capacity in GB, switching to decimal terabytes from 1000 upward: 512 gives "512
    /// GB", 1500 gives "1.5 TB" (separator from the current culture); null, zero or negative give
    /// an empty string so callers can drop the part.
    /// </summary>
    private static string Gb(double? gb) => gb is > 0
        ? gb >= 1000 ? $"{gb / 1000:0.#} TB" : $"{gb:0} GB"
        : "";

    /// <summary>
    /// Returns the usable network adapters as (description, IPv4, MAC, gateway, kind) tuples; on
    /// any exception it reports it and returns whatever was gathered so far.
    /// </summary>
    private static List<(string Name, string Ip, string Mac, string Gateway, string Kind)> Networks()
    {
        var found = new List<(string Name, string Ip, string Mac, string Gateway, string Kind)>();
        try
        {
            foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are down, loopback or tunnel adapters are skipped.
                if (n.OperationalStatus != OperationalStatus.Up
                    || n.NetworkInterfaceType is NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel)
                    continue;
                var desc = n.Description.ToLowerInvariant();
                // Adapters whose description contains one of these keywords are skipped too,
                // matched case-insensitively through the lower-cased copy.
                if (desc.Contains("virtual") || desc.Contains("vmware") || desc.Contains("hyper-v")
                    || desc.Contains("vpn") || desc.Contains("bluetooth"))
                    continue;
                var ipp = n.GetIPProperties();
                // Only the first IPv4 unicast address is used; an adapter without one is left out
                // entirely.
                var ip = ipp.UnicastAddresses
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString();
                if (ip is null) continue;
                // The gateway is optional and becomes an empty string; its presence drives the
                // ordering below.
                var gw = ipp.GatewayAddresses
                    .FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? "";
                // Each MAC byte is written as two upper-case hex digits joined by hyphens; an
                // adapter with no physical address yields an empty string.
                var mac = string.Join("-",
                    n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                // Only 802.11 interfaces are tagged Wi-Fi; every other kept type, including
                // unknown ones, is tagged Ethernet.
                var kind = n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? "Wi-Fi" : "Ethernet";
                found.Add((n.Description, ip, mac, gw, kind));
            }
        }
        catch (Exception ex)
        {
            // Sin red disponible la ficha sale igual, pero que quede el rastro del fallo.
            Diagnostics.Report("ficha-red", ex);
        }
        // Adapters with a gateway come first, then Ethernet before Wi-Fi (false sorts before
        // true), so a wired adapter with a gateway becomes the primary entry Collect uses for Ip
        // and Mac.
        return found.OrderByDescending(x => x.Gateway.Length > 0).ThenBy(x => x.Kind == "Wi-Fi").ToList();
    }

    /// <summary>Nombre comercial del fabricante a partir de la ficha SMBIOS.</summary>
    public static string Vendor(string v)
    {
        var p = v.ToLowerInvariant();
        if (p.Contains("micro-star")) return "MSI";
        if (p.Contains("asustek")) return "ASUS";
        if (p.Contains("gigabyte")) return "Gigabyte";
        if (p.Contains("asrock")) return "ASRock";
        if (p.Contains("hewlett") || p == "hp") return "HP";
        if (p.Contains("lenovo")) return "Lenovo";
        if (p.Contains("dell")) return "Dell";
        if (p.Contains("acer")) return "Acer";
        if (p.Contains("american megatrends")) return "AMI";
        return v.Replace(", Ltd.", "").Replace(" Co.", "").Replace(" Inc.", "").Replace(" Corporation", "").Trim();
    }

    // Edición con número de versión (23H2, 24H2, 25H2).
    private static string DisplayVersion()
    {
        // Reads the Windows display version from the CurrentVersion registry key, falling back to
        // ReleaseId and then to an empty string, including when the key is missing or reading
        // throws.
        try
        {
            using var key = NativeSystem.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            return key?.GetValue("DisplayVersion") as string ?? key?.GetValue("ReleaseId") as string ?? "";
        }
        catch { return ""; }
    }

    /// <summary>
    /// Gathers adapters and the Windows version, then derives every display property and the five
    /// sections from the snapshot; each value is built in several lengths because the sheet, the
    /// two labels and the card have different space.
    /// </summary>
    public static PcSheet Collect(SystemSpecs s, IReadOnlyList<StorageTelemetry> storage)
    {
        var nets = Networks();
        // With no adapters FirstOrDefault returns a default tuple whose strings are null, which is
        // why Ip and Mac below fall back with ??.
        var primary = nets.FirstOrDefault();
        var board = $"{Vendor(s.Motherboard.Manufacturer)} {s.Motherboard.Model}".Trim();
        var winVer = DisplayVersion();
        // RAM text uses only the first module for size and speed: 32 GB DDR4 in two 16 GB modules
        // at 3200 gives "32 GB DDR4 (2× 16 GB, 3200 MT/s)"; a zero total gives an empty string.
        var ram = s.Memory.TotalGb > 0
            ? $"{s.Memory.TotalGb:0} GB {s.Memory.Type}".Trim() +
              (s.Memory.Modules.Count > 0 ? $" ({s.Memory.Modules.Count}× {s.Memory.Modules[0].CapacityGb:0} GB" +
               (s.Memory.Modules[0].SpeedMts > 0 ? $", {s.Memory.Modules[0].SpeedMts} MT/s)" : ")") : "")
            : "";
        // When media type or interface is empty the doubled space is collapsed once and stray
        // spaces or separator dots are trimmed from both ends.
        var diskLines = storage.Select(d =>
            $"{d.Model} · {d.MediaType} {d.Interface} · {Gb(d.CapacityGb)}".Replace("  ", " ").Trim(' ', '·')).ToList();
        var gpus = s.Gpus.Select(g => (g.Name + (g.MemoryGb is > 0 ? $" ({g.MemoryGb:0} GB)" : "") + " · " + GpuTag(g)))
            .ToList();
        // Long OS description: name plus display version, then build and architecture only when
        // known.
        var windows = $"{s.Os.Name} {winVer}".Trim()
            + (s.Os.Build.Length > 0 ? $" · build {s.Os.Build}" : "")
            + (s.Os.Architecture.Length > 0 ? $" · {s.Os.Architecture}" : "");
        var domain = "";
        // The DNS domain is optional; any exception leaves it empty, and the empty row is dropped
        // when rendered.
        try { domain = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName; } catch { }
        var sections = new List<PcSheetSection>();
        sections.Add(new("laptop", "Identificación", new (string, string)[]
        {
            ("Nombre del equipo", s.ComputerName),
            ("Tipo", T(s.IsLaptop ? "Portátil" : "Sobremesa")),
            ("Fabricante y modelo", $"{Vendor(s.SystemManufacturer)} {s.SystemModel}".Trim()),
            ("Número de serie", s.SystemSerial),
            ("Usuario", Environment.UserName),
            ("Dominio", domain),
        }));
        // With no adapters the section holds a single status row; otherwise each adapter
        // contributes IP, MAC and gateway rows, and empty values (such as a missing gateway) are
        // removed here.
        var netRows = nets.Count == 0
            ? new List<(string L, string V)> { ("Estado", T("Sin conexión de red")) }
            : nets.SelectMany(n => new[]
            {
                ($"IP ({n.Kind})", n.Ip), ($"MAC ({n.Kind})", n.Mac), ("Puerta de enlace", n.Gateway),
            }).Where(r => r.Item2.Length > 0).ToList();
        sections.Add(new("net", "Red", netRows));
        sections.Add(new("board", "Placa base y BIOS", new[]
        {
            ("Placa base", board),
            ("Número de serie de la placa", s.Motherboard.Serial),
            ("BIOS", $"{Vendor(s.Motherboard.BiosVendor)} {s.Motherboard.BiosVersion}".Trim() +
                     (s.Motherboard.BiosDate is { } b ? $" ({b:dd/MM/yyyy})" : "")),
        }));
        // Cores/threads and slot usage are shown only when their counts are positive; the empty
        // strings otherwise are filtered at render time.
        sections.Add(new("cpu", "Procesador y memoria", new[]
        {
            ("Procesador", s.Cpu.Name),
            ("Núcleos / hilos", s.Cpu.PhysicalCores > 0 ? $"{s.Cpu.PhysicalCores} / {s.Cpu.LogicalProcessors}" : ""),
            ("Memoria RAM", ram),
            ("Ranuras de memoria", s.Memory.SlotsTotal > 0 ? $"{s.Memory.SlotsUsed} {T("de")} {s.Memory.SlotsTotal}" : ""),
        }));
        // Disks are always numbered, even when there is only one, while graphics adapters are
        // numbered only when there are two or more.
        sections.Add(new("disk", "Discos y gráfica", diskLines.Select((d, i) => ($"{T("Disco")} {i + 1}", d))
            .Concat(gpus.Select((g, i) => (gpus.Count > 1 ? $"{T("Gráfica")} {i + 1}" : T("Gráfica"), g))).ToList()));
        sections.Add(new("windows", "Windows", new[]
        {
            ("Edición", s.Os.Name),
            ("Versión", (winVer.Length > 0 ? winVer : s.Os.Version) + (s.Os.Build.Length > 0 ? $" (build {s.Os.Build})" : "")),
            ("Arquitectura", s.Os.Architecture),
            ("Instalado el", s.Os.InstallDate?.ToString("dd/MM/yyyy") ?? ""),
        }));
        // USB drives are left out of DiskLines and StorageSpec, but StorageSpec falls back to the
        // full list when every drive is USB; the Disks summary always covers all drives.
        var shownDisks = storage.Where(d => d.Interface != "USB").ToList();
        return new PcSheet
        {
            UserName = Environment.UserName,
            Model = $"{Vendor(s.SystemManufacturer)} {s.SystemModel}".Trim(),
            Kind = T(s.IsLaptop ? "Portátil" : "Sobremesa"),
            DiskLines = shownDisks.Select(DiskLine).ToList(),
            NetLines = nets.Select(n => (n.Kind, n.Ip, n.Mac)).ToList(),
            ComputerName = s.ComputerName,
            Title = s.DisplayName,
            Ip = primary.Ip ?? "",
            Mac = primary.Mac ?? "",
            Board = board,
            Cpu = s.Cpu.Name.Replace(" with Radeon Graphics", "").Replace(" with Radeon Vega Graphics", "")
                .Replace("(R)", "").Replace("(TM)", "").Replace("  ", " ").Trim(),
            Ram = ram,
            RamShort = s.Memory.TotalGb > 0 ? $"{s.Memory.TotalGb:0} GB {s.Memory.Type}".Trim() : "",
            Disks = string.Join(" + ", storage.Select(d => $"{d.MediaType} {Gb(d.CapacityGb)}".Trim())),
            Gpu = string.Join(" + ", s.Gpus.Select(g => g.Name)),
            Windows = windows,
            CpuSpec = CleanCpu(s.Cpu.Name) +
                (s.Cpu.PhysicalCores > 0 ? $" · {s.Cpu.PhysicalCores}C/{s.Cpu.LogicalProcessors}T" : "") +
                (s.Cpu.MaxClockMhz > 0 ? $" · {s.Cpu.MaxClockMhz / 1000.0:0.0} GHz" : "") +
                (s.Gpus.Any(g => IsIntegrated(g.Name)) ? $" · {T("con gráficos integrados")}" : ""),
            CpuSpecShort = CleanCpu(s.Cpu.Name) +
                (s.Cpu.PhysicalCores > 0 ? $" · {s.Cpu.PhysicalCores}C/{s.Cpu.LogicalProcessors}T" : "") +
                (s.Cpu.MaxClockMhz > 0 ? $" · {s.Cpu.MaxClockMhz / 1000.0:0.0} GHz" : "") +
                (s.Gpus.Any(g => IsIntegrated(g.Name)) ? " · iGPU" : ""),
            GpuSpecShort = string.Join(" + ", s.Gpus.Select(g =>
                CleanGpu(g.Name).Replace("AMD Radeon", "Radeon")
                + (g.MemoryGb is > 0 ? $" {g.MemoryGb:0} GB" : "")
                + " (" + T(IsIntegrated(g.Name) ? "integ." : "dedic.") + ")")),
            RamSpec = RamCompact(s.Memory),
            StorageSpec = StorageCompact(shownDisks.Count > 0 ? shownDisks : storage),
            GpuSpec = string.Join(" + ", s.Gpus.Select(g => CleanGpu(g.Name)
                + (g.MemoryGb is > 0 ? $" {g.MemoryGb:0} GB" : "")
                + " (" + GpuTag(g) + ")")),
            WinSpec = (s.Os.Name.Replace("Microsoft ", "") + " " + winVer).Trim()
                + (s.Os.Architecture.Contains("64") ? " x64" : s.Os.Architecture.Length > 0 ? " x86" : "")
                + (s.Os.Build.Length > 0 ? $" ({s.Os.Build})" : ""),
            Serial = s.SystemSerial,
            Sections = sections,
        };
    }

    /// <summary>
    /// Builds one drive line from media and size, interface and model, joined with dots and
    /// skipping empty parts; the interface is omitted when it repeats the media text, and a missing
    /// media type becomes the translated "Disco".
    /// </summary>
    private static string DiskLine(StorageTelemetry d)
    {
        var media = d.MediaType.Length > 0 ? d.MediaType : T("Disco");
        var iface = d.Interface is { Length: > 0 } x && x != media ? x : "";
        return string.Join(" · ", new[] { $"{media} {Gb(d.CapacityGb)}".Trim(), iface, d.Model.Trim() }
            .Where(s => s.Length > 0));
    }

    /// <summary>
    /// Removes integrated-graphics suffixes, trademark marks and the word " CPU" from a processor
    /// name, then collapses a doubled space once.
    /// </summary>
    private static string CleanCpu(string n) => n.Replace(" with Radeon Graphics", "")
        .Replace(" with Radeon Vega Graphics", "").Replace("(R)", "").Replace("(TM)", "")
        .Replace(" CPU", "").Replace("  ", " ").Trim();

    /// <summary>Detecta gráficos integradas (Intel UHD/Iris/Xe, AMD Radeon Graphics/Vega/iGPU) frente a tarjetas dedicadas.</summary>
    public static bool IsIntegrated(string gpu)
    {
        var n = gpu.ToLowerInvariant().Replace("(tm)", "").Replace("(r)", "");
        if (n.Contains("intel")) return !n.Contains("arc a") && !n.Contains("arc b");
        if (n.Contains("radeon(tm) graphics") || n.Contains("radeon graphics")) return true;
        if (n.Contains("vega") && !n.Contains("frontier") && !n.Contains("radeon vii")) return true;
        if (n.Contains("radeon 610m") || n.Contains("radeon 660m") || n.Contains("radeon 680m")
            || n.Contains("radeon 740m") || n.Contains("radeon 760m") || n.Contains("radeon 780m")
            || n.Contains("radeon 880m") || n.Contains("radeon 890m")) return true;
        return false;
    }

    /// <summary>
    /// Translated "integrada"/"dedicada" tag used in the sheet rows and in GpuSpec.
    /// </summary>
    private static string GpuTag(GpuSpecs g) => T(IsIntegrated(g.Name) ? "integrada" : "dedicada");

    // "NVIDIA GeForce RTX 5080" → "GeForce RTX 5080"
    private static string CleanGpu(string n) => n.Replace("(TM)", "").Replace("(R)", "")
        .Replace("NVIDIA ", "").Replace("  ", " ").Trim();

    /// <summary>RAM compacta: "64 GB DDR5 6400 MT/s (2x32 GB) · 4/4 ranuras".</summary>
    private static string RamCompact(MemorySpecs m)
    {
        // No total memory yields an empty string, so the RAM row disappears from labels and card.
        if (m.TotalGb <= 0) return "";
        // Speed is the highest module speed, preferring each module's configured speed over its
        // rated one; DefaultIfEmpty keeps Max from throwing when no module reports a speed.
        var speed = m.Modules.Select(x => x.ConfiguredSpeedMts > 0 ? x.ConfiguredSpeedMts : x.SpeedMts)
            .Where(v => v > 0).DefaultIfEmpty(0).Max();
        // Modules are grouped by capacity, so 16, 16 and 8 GB modules read "2x16 GB + 1x8 GB"; the
        // form factor comes from the first module only.
        var groups = m.Modules.GroupBy(x => x.CapacityGb)
            .Select(g => $"{g.Count()}x{g.Key:0} GB");
        var form = m.Modules.FirstOrDefault()?.FormFactor is { Length: > 0 } f ? " " + f : "";
        return $"{m.TotalGb:0} GB {m.Type}".Trim()
            + (speed > 0 ? $" {speed} MT/s" : "")
            + (m.Modules.Count > 0 ? $" ({string.Join(" + ", groups)}{form})" : "")
            + (m.SlotsTotal > 0 ? $" · {m.SlotsUsed}/{m.SlotsTotal} {T("ranuras")}" : "");
    }

    /// <summary>Discos compactos, agrupando unidades idénticas: "2x SSD NVMe 2 TB + HDD 3,6 TB · total 6,6 TB".</summary>
    private static string StorageCompact(IReadOnlyList<StorageTelemetry> storage)
    {
        // Identical drives share a group key of media, interface and size; with hypothetical
        // entries two "SSD NVMe" at 1000 GB and one "HDD SATA" at 4000 GB this gives "2x SSD NVMe
        // 1 TB + HDD SATA 4 TB · total 5 TB".
        if (storage.Count == 0) return "";
        var parts = storage.GroupBy(d => $"{d.MediaType} {d.Interface} {Gb(d.CapacityGb)}".Replace("  ", " ").Trim())
            .Select(g => (g.Count() > 1 ? $"{g.Count()}x " : "") + g.Key);
        // The total is appended only when there are at least two drives and it is positive; drives
        // without a capacity count as zero.
        var total = storage.Sum(d => d.CapacityGb ?? 0);
        return string.Join(" + ", parts) + (storage.Count > 1 && total > 0 ? " · total " + Gb(total) : "");
    }

    /// <summary>
    /// Plain-text version of the sheet: a heading line, then each section title upper-cased with
    /// the translator's culture and its non-empty rows indented below.
    /// </summary>
    public string ToText()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"{T("FICHA DEL EQUIPO")} · {ComputerName} · {Date:dd/MM/yyyy}");
        foreach (var sec in Sections)
        {
            sb.AppendLine().AppendLine(T(sec.Title).ToUpper(Localization.Tr.Culture));
            // Unlike the PDF renderers this check does not trim, so a whitespace-only value is
            // still printed.
            foreach (var (l, v) in sec.Rows.Where(r => r.V.Length > 0)) sb.AppendLine($"  {T(l)}: {v}");
        }
        return sb.ToString();
    }

    /// <summary>
    /// The full A4 sheet; the label methods below produce separate single-page PDFs at their own
    /// page sizes.
    /// </summary>
    public byte[] Pdf() => SheetDocument().GeneratePdf();

    // Lo que realmente se imprime: etiqueta compacta de 62 mm o etiqueta grande de 100 mm de ancho (RL-41/42/51).
    public byte[] LabelSmall() => SmallDocument().GeneratePdf();
    public byte[] LabelLarge() => LargeDocument().GeneratePdf();
    public byte[] LabelCard() => CardDocument().GeneratePdf();

    /// <summary>Render PNG de la primera página (vista previa en pantalla, sin Poppler).</summary>
    public static byte[] PreviewPng(IDocument document, int dpi = 140) =>
        document.GenerateImages(new ImageGenerationSettings { ImageFormat = ImageFormat.Png, RasterDpi = dpi }).First();

    /// <summary>
    /// A4 page with a header (brand block left, computer name, user and timestamp right), a contact
    /// footer, and a body made of an identity card followed by the sections in two columns.
    /// </summary>
    public IDocument SheetDocument() => Document.Create(doc =>
    {
        doc.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(26);
            page.DefaultTextStyle(t => t.FontSize(9.5f).FontColor(Ink));

            page.Header().BorderBottom(1).BorderColor(Line).PaddingBottom(8).Row(row =>
            {
                row.RelativeItem().Row(left =>
                {
                    // The brand icon is optional; without it the text column simply takes the
                    // whole left block.
                    if (Brand.InfoRounded is { } icon)
                        left.ConstantItem(30).Height(30).Image(icon).FitArea();
                    left.RelativeItem().PaddingLeft(8).AlignMiddle().Column(x =>
                    {
                        PdfTextTranslation.Text(x.Item(), "GarriNor BCN").Bold().FontSize(14);
                        PdfTextTranslation.Text(x.Item(), T("Ficha del equipo")).FontSize(8).FontColor(Muted);
                    });
                });
                row.ConstantItem(200).AlignMiddle().AlignRight().Column(x =>
                {
                    PdfTextTranslation.Text(x.Item().AlignRight(), ComputerName).Bold().FontSize(16).FontColor(Blue);
                    PdfTextTranslation.Text(x.Item().AlignRight(), T("Usuario") + ": " + UserName).SemiBold();
                    PdfTextTranslation.Text(x.Item().AlignRight(), Date.ToString("dd/MM/yyyy HH:mm")).FontColor(Muted);
                });
            });

            page.Footer().Background("#EFF6FF").BorderTop(1).BorderColor(Blue).Padding(8).Column(f =>
            {
                f.Item().Text(t =>
                {
                    t.Span(T("¿Necesitas ayuda?") + " ").FontSize(9).FontColor(Muted);
                    t.Span("GarriNor BCN").Bold().FontSize(9).FontColor(Blue);
                });
                f.Item().PaddingTop(2).Text(t =>
                {
                    t.Span(T("Móvil / WhatsApp") + " ").FontSize(8.5f).FontColor(Muted);
                    t.Span("+34 600 000 000").Bold().FontSize(10);
                    t.Span("   ·   contacto@soporte.example   ·   ").FontSize(8.5f);
                    t.Span("soporte.example").SemiBold().FontSize(8.5f).FontColor(Blue);
                });
            });

            page.Content().PaddingVertical(10).Column(col =>
            {
                col.Spacing(10);

                // Tarjeta de identidad
                col.Item().Background("#EFF6FF").Padding(12).Column(x =>
                {
                    PdfTextTranslation.Text(x.Item(), Title).Bold().FontSize(15);
                    PdfTextTranslation.Text(x.Item().PaddingTop(4),
                        string.Join("   ·   ", new[] { T("Usuario") + " " + UserName, Ip.Length > 0 ? $"IP {Ip}" : "", Cpu, Ram, Disks }
                            .Where(v => v.Length > 0))).FontColor(Muted);
                    PdfTextTranslation.Text(x.Item(), Windows).FontColor(Muted);
                });

                // Solo secciones con datos, dos por fila
                var cards = Sections.Where(s => s.Rows.Any(r => r.V.Trim().Length > 0)).ToList();
                // Walks the cards two at a time, one row each, with a 10-point gutter between the
                // pair.
                for (var i = 0; i < cards.Count; i += 2)
                {
                    var pair = cards.Skip(i).Take(2).ToList();
                    col.Item().Row(row =>
                    {
                        foreach (var sec in pair)
                        {
                            row.RelativeItem().Element(x => SectionCard(x, sec));
                            // The gutter goes only after the first card of a pair, never after the
                            // last one.
                            if (sec != pair[^1])
                            {
                                row.ConstantItem(10);
                            }
                        }
                        // An odd last card gets the gutter plus an empty relative item so it keeps
                        // half the width instead of stretching across the page.
                        if (pair.Count == 1) { row.ConstantItem(10); row.RelativeItem(); }
                    });
                }
            });
        });
    });

    /// <summary>
    /// Draws one bordered section: icon and translated title, then for each non-blank row a muted
    /// label above a semi-bold value.
    /// </summary>
    private static void SectionCard(IContainer x, PcSheetSection sec) => x.Border(1).BorderColor(Line).Padding(10).Column(c =>
    {
        c.Item().PaddingBottom(4).Row(r =>
        {
            r.ConstantItem(16).Height(16).Svg(ReportIcons.Get(sec.Icon, Blue));
            PdfTextTranslation.Text(r.RelativeItem().PaddingLeft(6), T(sec.Title)).Bold().FontSize(11);
        });
        foreach (var (l, v) in sec.Rows.Where(r => r.V.Trim().Length > 0))
        {
            c.Item().PaddingVertical(2).Column(r =>
            {
                PdfTextTranslation.Text(r.Item(), T(l)).FontSize(8).FontColor(Muted);
                PdfTextTranslation.Text(r.Item(), v).SemiBold();
            });
        }
    });

    // Etiqueta pequeña de 62×29 mm con los datos técnicos y el contacto.
    public IDocument SmallDocument()
    {
        // Page size in millimetres and font sizes in points for the 62×29 mm label, passed
        // straight to SpecLabel.
        const float w = 62f, h = 29f;
        const float size = 5.2f, title = 7f, foot = 4;
        const float labelMm = 8.5f;        // ancho fijo de la etiqueta
        const float rowPad = 0.42f;        // separación vertical compacta entre filas

        // The MAC is folded into the IP row to save a line, and the serial is shown only when
        // shorter than 30 characters; the MAC alone never appears if the IP is empty but MAC is
        // not, since the row then still starts with the empty IP.
        var rows = new (string L, string V)[]
        {
            ("Usuario", UserName),
            ("IP", Mac.Length > 0 ? $"{Ip} · MAC {Mac}" : Ip),
            ("CPU", CpuSpecShort),
            ("RAM", RamSpec),
            ("Discos", StorageSpec),
            ("GPU", GpuSpecShort),
            ("S.O.", WinSpec),
            ("N/S", Serial.Length is > 0 and < 30 ? Serial : ""),
        };
        return SpecLabel(w, h, size, title, foot, labelMm, rowPad, rows);
    }

    // Etiqueta grande: mismo diseño pero en 100×62.
    public IDocument LargeDocument()
    {
        // Same layout as the small label at 100×62 mm, with a 28 mm label column and separate rows
        // for MAC, board and full-length specs.
        const float w = 100f, h = 62f;
        const float size = 8.6f, title = 12f, foot = 6.6f;
        const float labelMm = 28f;         // ancho de la columna de etiquetas
        const float rowPad = 0.45f;
        var rows = new (string L, string V)[]
        {
            ("Usuario", UserName),
            ("IP", Ip),
            ("MAC", Mac),
            ("Placa", Board),
            ("Procesador", CpuSpec),
            ("RAM", RamSpec),
            ("Discos", StorageSpec),
            ("Gráfica", GpuSpec),
            ("Sistema operativo", WinSpec),
            ("N/S", Serial),
        };
        return SpecLabel(w, h, size, title, foot, labelMm, rowPad, rows);
    }

    // Etiqueta compacta: misma estética que la de revisión, pero en vertical y con las especificaciones del equipo.
    public IDocument CardDocument()
    {
        return Document.Create(doc =>
        {
            doc.Page(page =>
            {
                // Portrait 80×110 mm card with a blue header band, a contact footer and grouped
                // spec rows in between.
                const float w = 80f, h = 110f;
                float size = 7.4f, title = 12.5f, foot = 7f;
                page.Size(new PageSize(w, h, Unit.Millimetre));
                page.Margin(1, Unit.Millimetre);
                page.PageColor(QuestPDF.Helpers.Colors.Transparent);
                page.DefaultTextStyle(t => t.FontSize(size).FontColor(Ink).LineHeight(1.05f));

                page.Content()
                    .Border(0.8f).BorderColor(Blue).CornerRadius(4.5f, Unit.Millimetre).Background(QuestPDF.Helpers.Colors.White)
                    .Decoration(frame =>
                    {
                        frame.Before().Background(Blue).PaddingHorizontal(2, Unit.Millimetre).PaddingVertical(1.4f, Unit.Millimetre).Row(top =>
                    {
                        if (Brand.InfoRounded is { } icon)
                        {
                            top.ConstantItem(10.5f, Unit.Millimetre).AlignMiddle().Height(10.5f, Unit.Millimetre).Image(icon).FitArea();
                        }
                        // Without an icon the title column needs no left padding.
                        top.RelativeItem().PaddingLeft(Brand.InfoRounded is null ? 0f : 1.8f, Unit.Millimetre).AlignMiddle().Column(h =>
                        {
                            h.Item().Row(r =>
                            {
                                PdfTextTranslation.Text(r.RelativeItem(), ComputerName).Bold().FontSize(title).FontColor("#FFFFFF").ClampLines(1);
                                PdfTextTranslation.Text(r.AutoItem().AlignMiddle(), Date.ToString("dd/MM/yyyy")).FontSize(foot + 0.5f).FontColor("#DBEAFE");
                            });
                            PdfTextTranslation.Text(h.Item(), T("Ficha del equipo") + " · GarriNor BCN").FontSize(foot - 0.5f).FontColor("#DBEAFE");
                        });
                    });
                        frame.After().Background("#EFF6FF").BorderTop(0.8f).BorderColor(Blue)
                            .PaddingHorizontal(2, Unit.Millimetre).PaddingVertical(1.2f, Unit.Millimetre).Column(f =>
                    {
                        PdfTextTranslation.Text(f.Item(), T("¿Necesitas ayuda? Contacta con GarriNor")).Bold().FontSize(foot).FontColor(Blue);
                        f.Item().Text(t =>
                        {
                            t.Span(T("Móvil / WhatsApp") + ": ").FontSize(foot).FontColor(Muted);
                            t.Span("+34 600 000 000").Bold().FontSize(foot + 2.5f);
                        });
                        f.Item().Text(t =>
                        {
                            t.Span(T("Correo") + ": ").FontSize(foot - 0.4f).FontColor(Muted);
                            t.Span("contacto@soporte.example").SemiBold().FontSize(foot - 0.2f);
                        });
                        f.Item().Text(t =>
                        {
                            t.Span("Web: ").FontSize(foot - 0.4f).FontColor(Muted);
                            t.Span("soporte.example").SemiBold().FontSize(foot - 0.2f).FontColor(Blue);
                        });
                    });
                        // ExtendVertical makes the body fill the space between header and footer,
                        // and ScaleToFit shrinks the groups instead of overflowing the page when
                        // there is too much text.
                        frame.Content().ExtendVertical().PaddingHorizontal(2, Unit.Millimetre).PaddingVertical(1, Unit.Millimetre).ScaleToFit().Column(col =>
                    {
                        // One IP and one MAC row per adapter; with no adapters a single IP row is
                        // added, which CardGroup drops if Ip is also empty.
                        var networks = new List<(string L, string V)>();
                        foreach (var n in NetLines) { networks.Add(($"IP ({n.Kind})", n.Ip)); networks.Add(($"MAC ({n.Kind})", n.Mac)); }
                        if (networks.Count == 0) networks.Add(("IP", Ip));

                        CardGroup(col, "Equipo",
                        [
                            ("Usuario", UserName),
                            ("Modelo", string.Join(" · ", new[] { Model, Kind }.Where(x => x.Length > 0))),
                            ("N.º de serie", Serial),
                        ]);

                        CardGroup(col, "Sistema operativo",
                        [
                            ("Windows", WinSpec),
                        ]);

                        // The spread inserts one row per disk line, numbered only when there are
                        // at least two.
                        CardGroup(col, "Hardware",
                        [
                            ("Procesador", CpuSpec),
                            ("Memoria RAM", RamSpec),
                            .. DiskLines.Select((d, i) => (DiskLines.Count > 1 ? $"{T("Disco")} {i + 1}" : T("Disco"), d)),
                            ("Gráfica", GpuSpec),
                            ("Placa base", Board),
                        ]);

                        CardGroup(col, "Red", [.. networks]);

                        // The next review is suggested one year after Date, shown as month/year: a
                        // sheet dated in month M of year Y shows M/(Y+1).
                        CardGroup(col, "Revisión",
                        [
                            ("Revisado el", Date.ToString("dd/MM/yyyy")),
                            ("Próxima revisión", T("recomendada en") + " " + Date.AddYears(1).ToString("MM/yyyy")),
                        ]);
                    });
                    });
            });
        });
    }

    /// <summary>
    /// Writes a group heading and its rows onto the card; blank values are removed first, and a
    /// group left with no rows is skipped entirely, heading included.
    /// </summary>
    private static void CardGroup(ColumnDescriptor col, string title, (string L, string V)[] rows)
    {
        var real = rows.Where(r => r.V.Trim().Length > 0).ToList();
        if (real.Count == 0) return;
        PdfTextTranslation.Text(col.Item().PaddingTop(1.1f, Unit.Millimetre)
            .BorderBottom(0.5f).BorderColor(Blue).PaddingBottom(0.3f, Unit.Millimetre),
            T(title).ToUpper(Localization.Tr.Culture)).Bold().FontSize(6.4f).FontColor(Blue).LetterSpacing(0.05f);
        for (var i = 0; i < real.Count; i++)
        {
            var (label, value) = real[i];
            var item = col.Item();
            // Every row except the last gets a thin divider so the group ends without a trailing
            // line.
            if (i < real.Count - 1) item = item.BorderBottom(0.25f).BorderColor(Line);
            item.PaddingVertical(0.45f, Unit.Millimetre).Row(r =>
            {
                // Fixed 19 mm label column; the value takes the rest, keeps numbers and units
                // together and is clamped to two lines.
                PdfTextTranslation.Text(r.ConstantItem(19, Unit.Millimetre), T(label)).FontSize(6.6f).FontColor(Muted);
                PdfTextTranslation.Text(r.RelativeItem(), KeepUnits(value)).SemiBold().ClampLines(2);
            });
        }
    }

    // Etiqueta con datos técnicos: lo que lee el técnico de un vistazo al abrir la caja.
    private IDocument SpecLabel(float w, float h, float size, float titleSize, float footSize,
                                float labelMm, float rowPadMm, (string L, string V)[] rows)
    {
        // Shared layout for both spec labels: a blue header with the computer name and date, a
        // single-line contact footer, and a two-column list of the given rows.
        return Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Size(new PageSize(w, h, Unit.Millimetre));
                page.Margin(0.8f, Unit.Millimetre);
                page.PageColor(QuestPDF.Helpers.Colors.Transparent);
                page.DefaultTextStyle(t => t.FontSize(size).FontColor(Ink).LineHeight(1.02f));

                // The corner radius is 7% of the shorter side: 29 mm gives about 2.03 mm on the
                // small label, 62 mm about 4.34 mm on the large one.
                page.Content().Border(0.6f).BorderColor(Blue).CornerRadius(Math.Min(w, h) * 0.07f, Unit.Millimetre).Background("#FFFFFF").Decoration(d =>
                {
                    // Cabecera con el nombre del equipo y fecha.
                    d.Before()!.Background(Blue).PaddingHorizontal(1.3f, Unit.Millimetre).PaddingVertical(0.45f, Unit.Millimetre).Row(r =>
                    {
                        if (Brand.InfoRounded is { } icon)
                        {
                            // The icon scales with the title size, read as millimetres: a 7-point
                            // title gives a 3.5 mm icon and a 0.84 mm gap.
                            var iconMm = titleSize * 0.5f;
                            r.ConstantItem(iconMm, Unit.Millimetre).AlignMiddle().Height(iconMm, Unit.Millimetre).Image(icon).FitArea();
                            r.ConstantItem(titleSize * 0.12f, Unit.Millimetre);
                        }
                        PdfTextTranslation.Text(r.RelativeItem().AlignMiddle(), ComputerName).Bold().FontSize(titleSize).FontColor("#FFFFFF").ClampLines(1);
                        PdfTextTranslation.Text(r.AutoItem().AlignMiddle(), Date.ToString("dd/MM/yyyy")).FontSize(footSize + 0.3f).FontColor("#DBEAFE");
                    });

                    // Pie con el contacto: teléfono destacado, correo y web.
                    d.After()!.Background("#EFF6FF").BorderTop(0.4f).BorderColor(Blue)
                        .PaddingHorizontal(1.3f, Unit.Millimetre).PaddingVertical(0.35f, Unit.Millimetre).Row(r =>
                    {
                        PdfTextTranslation.Text(r.RelativeItem(), "+34 600 000 000").Bold().FontSize(footSize + 0.6f).FontColor(Ink);
                        PdfTextTranslation.Text(r.AutoItem().AlignCenter(), "contacto@soporte.example").FontSize(footSize).FontColor(Ink);
                        PdfTextTranslation.Text(r.RelativeItem().AlignRight(), "soporte.example").FontSize(footSize).FontColor(Blue).SemiBold();
                    });

                    // Datos técnicos: '.ScaleToFit()' para que la composición nunca se salga de la etiqueta.
                    d.Content().ExtendVertical().PaddingHorizontal(1.3f, Unit.Millimetre).ScaleToFit().Column(list =>
                    {
                        // Only rows whose trimmed value is non-empty are drawn; the divider logic
                        // below counts against this filtered list so the last visible row has no
                        // border.
                        var real = rows.Where(x => x.V.Trim().Length > 0).ToArray();
                        for (int i = 0; i < real.Length; i++)
                        {
                            var (label, value) = real[i];
                            var cell = list.Item();
                            if (i < real.Length - 1)
                                cell = cell.BorderBottom(0.25f).BorderColor(Line);
                            cell.PaddingVertical(rowPadMm, Unit.Millimetre).Row(r =>
                            {
                                PdfTextTranslation.Text(r.ConstantItem(labelMm, Unit.Millimetre), T(label)).Bold().FontColor(Blue);
                                // Values are clamped to two lines after KeepUnits so a long spec
                                // cannot push the layout beyond what ScaleToFit can absorb.
                                PdfTextTranslation.Text(r.RelativeItem(), KeepUnits(value)).ClampLines(2);
                            });
                        }
                    });
                });
            });
        });
    }

    // Evita que el salto de línea automático deje la unidad sola al final de una línea ("20" / "GB").
    private static string KeepUnits(string v)
    {
        // Nunca deja la unidad sola al final de una línea: el espacio entre el número y la unidad se vuelve sin romper.
        foreach (var unit in new[] { " GB", " TB", " MT/s", " GHz", " MB" })
        {
            // The range drops the leading space of the unit, so "20 GB" becomes "20" followed by a
            // non-breaking space and "GB".
            v = v.Replace(unit, "\u00A0" + unit[1..]);
        }
        return v;
    }

}
