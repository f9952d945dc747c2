/*
 * Renders a diagnostic report as a QuestPDF document. Build first turns the DiagnosticReport into
 * a ReportDocument with ReportComposer.Compose. It then lays out one A4 page template with a
 * repeating header and footer and a content column of numbered sections, and adds a technical
 * annex only when the document is flagged technical. Private helpers each draw one block: summary
 * box, component card, finding, repairs table, checks list or info card. They share the palette
 * constants, the Color severity mapping and the Section wrapper, which puts a title above a
 * column. Generate and GeneratePreview pass the report and optional logo to ClientPdf.Build and
 * render the result as PDF bytes or as PNG pages. ComponentRows is independent of the layout and
 * flattens specs, a hardware snapshot and device categories into inventory rows.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;

namespace MiviRix.Core.Reports;

/// <summary>
/// Genera el PDF del informe de diagnóstico con QuestPDF y el lenguaje de marca MiviRix
/// (barra de color de estado, tarjetas por componente, pie con datos de contacto).
/// </summary>
public static class PdfReportGenerator
{
    // Paleta de la marca
    private const string Blue = "#0B5FD1";
    private const string Cyan = "#0891B2";
    private const string Ink = "#0F172A";
    private const string Muted = "#64748B";
    private const string Line = "#E2E8F0";
    private const string Soft = "#F1F5F9";
    private const string Ok = "#059669";
    private const string Warn = "#D97706";
    private const string Bad = "#DC2626";

    /// <summary>
    /// Culture used for dates in the header and the repairs table; as an expression-bodied property
    /// it reads Tr.Culture again on every access.
    /// </summary>
    private static CultureInfo Es => Localization.Tr.Culture;

    /// <summary>
    /// The static constructor runs before the first access to any static member, so the license is
    /// set before Generate or GeneratePreview renders anything.
    /// </summary>
    static PdfReportGenerator()
    {
        QuestPDF.Settings.License = LicenseType.Professional;
    }

    /// <summary>
    /// The optional PNG logo is passed through unchanged; the returned array holds the whole PDF
    /// file.
    /// </summary>
    public static byte[] Generate(DiagnosticReport r, byte[]? logoPng = null) =>
        ClientPdf.Build(r, logoPng).GeneratePdf();

    /// <summary>Renderiza cada página del informe como PNG en una carpeta (para previsualizarlo en la app).</summary>
    public static void GeneratePreview(DiagnosticReport r, byte[]? logoPng, string folder)
    {
        // Creates the target folder when it is missing and does nothing when it already exists, so
        // repeated previews into the same folder do not fail here.
        Directory.CreateDirectory(folder);
        // GenerateImages passes a zero-based page index, so the first page is written as
        // pagina_1.png. At 110 DPI an A4 page comes out at roughly 910 × 1286 pixels.
        ClientPdf.Build(r, logoPng).GenerateImages(i => Path.Combine(folder, $"pagina_{i + 1}.png"),
            new ImageGenerationSettings { RasterDpi = 110, ImageFormat = ImageFormat.Png });
    }

    /// <summary>
    /// Everything except the header comes from the composed ReportDocument; the header reads the
    /// raw report for date, computer name and product version.
    /// </summary>
    private static IDocument Build(DiagnosticReport r, byte[]? logoPng)
    {
        // Compose runs once up front, so every section lambda below reads the same precomputed
        // values.
        var doc = ReportComposer.Compose(r);

        return Document.Create(d =>
        {
            d.Page(page =>
            {
                // A4 with a margin of 30, which QuestPDF measures in points by default.
                page.Size(PageSizes.A4);
                page.Margin(30);
                page.DefaultTextStyle(t => t.FontSize(9).FontColor(Ink));

                // Header and footer repeat on every page, including the annex pages after the page
                // break.
                page.Header().Element(c => Header(c, r, logoPng));
                page.Footer().Element(Footer);

                page.Content().PaddingVertical(8).Column(col =>
                {
                    col.Spacing(14);

                    col.Item().Element(c => Summary(c, doc));

                    col.Item().Element(c => Section(c, "2 · COMPONENTES", inner =>
                    {
                        inner.Spacing(8);
                        // One card per component, in the order the composed document lists them.
                        foreach (var comp in doc.Components) inner.Item().Element(x => ComponentCard(x, comp));
                    }));

                    col.Item().Element(c => Section(c, "3 · FALLOS DETECTADOS", inner =>
                    {
                        // With no faults a green notice is shown instead, and the foreach below
                        // then adds nothing.
                        if (doc.Faults.Count == 0)
                            inner.Item().Text("No se han detectado fallos.").Bold().FontColor(Ok);
                        foreach (var f in doc.Faults) inner.Item().Element(x => Finding(x, f, "Solución:"));
                    }));

                    // Section 4 is left out entirely when no repairs were recorded, so the printed
                    // numbering goes from 3 to 5 in that case.
                    if (doc.Repairs.Count > 0)
                        col.Item().Element(c => Section(c, "4 · REPARACIONES EFECTUADAS", inner => RepairsTable(inner, doc.Repairs)));

                    var cmp = doc.Comparison;
                    // The property pattern rejects a null comparison and one with no rows in a
                    // single check.
                    if (cmp is { Rows.Count: > 0 }) col.Item().Element(c => InfoCard(c, cmp));

                    col.Item().Element(c => Section(c, "5 · MEJORAS Y RECOMENDACIONES", inner =>
                    {
                        foreach (var f in doc.Improvements) inner.Item().Element(x => Finding(x, f, "Recomendación:"));
                    }));

                    // The technical annex starts on a new page and holds a short intro, the full
                    // checks list and each annex section. InfoCard silently skips annex sections
                    // that have no rows.
                    if (doc.Technical)
                    {
                        col.Item().PageBreak();
                        col.Item().Element(c => Section(c, "6 · ANEXO TÉCNICO", inner =>
                        {
                            inner.Item().Text("Detalle completo para el técnico: todas las comprobaciones, red, sistema y SMART.").FontColor(Muted);
                        }));
                        col.Item().Element(c => ChecksTable(c, doc.AllChecks));
                        foreach (var section in doc.Annex) col.Item().Element(c => InfoCard(c, section));
                    }
                });
            });
        });
    }

    // ------------------------------------------------ Cabecera y pie

    private static void Header(IContainer c, DiagnosticReport r, byte[]? logo)
    {
        // The logo is an optional 34-point square. The title column gets 10 points of left padding
        // only when the logo is drawn, and the right column is fixed at 170 points for date,
        // computer name and product version.
        c.BorderBottom(1.5f).BorderColor(Blue).PaddingBottom(8).Row(row =>
        {
            if (logo != null)
                row.ConstantItem(34).Height(34).Image(logo);

            row.RelativeItem().PaddingLeft(logo == null ? 0 : 10).Column(col =>
            {
                col.Item().Text("GarriNor BCN").Bold().FontSize(14).FontColor(Blue);
                // The subtitle switches on the report's Technical flag, the same flag that
                // controls whether the annex is added.
                col.Item().Text(r.Technical ? "Informe técnico de diagnóstico" : "Informe de diagnóstico").FontSize(10).FontColor(Muted);
            });

            row.ConstantItem(170).AlignRight().Column(col =>
            {
                // Day/month/year with 24-hour time, formatted with the report culture rather than
                // the thread culture.
                col.Item().AlignRight().Text(r.GeneratedAt.ToString("dd/MM/yyyy HH:mm", Es)).FontSize(10).SemiBold();
                col.Item().AlignRight().Text(r.Specs.ComputerName).FontSize(9).FontColor(Muted);
                col.Item().AlignRight().Text(r.Product + " " + r.ProductVersion).FontSize(8).FontColor(Muted);
            });
        });
    }

    /// <summary>
    /// The footer is laid out once for every page. CurrentPageNumber and TotalPages are filled in
    /// by QuestPDF at render time, which gives the page X of Y numbering in the last line.
    /// </summary>
    private static void Footer(IContainer c) => c.BorderTop(0.5f).BorderColor(Line).PaddingTop(6).Column(col =>
    {
        // The logo row is drawn only when both images are available; if either one is null,
        // neither logo appears.
        if (Brand.InfoRounded is { } infoPng && Brand.AiLight is { } aiPng)
        {
            col.Item().PaddingBottom(5).AlignCenter().Height(22).Row(logos =>
            {
                // Each logo is a clickable link and scales to the 22-point row height through
                // FitHeight, with 14 points of space between the two.
                logos.AutoItem().Height(22).Hyperlink("https://hardware.example").Image(infoPng).FitHeight();
                logos.ConstantItem(14);
                logos.AutoItem().Height(22).Hyperlink("https://software.example").Image(aiPng).FitHeight();
            });
        }

        col.Item().AlignCenter().Text(t =>
        {
            // One default style for the whole text block; each contact entry below is a clickable
            // link in brand blue, separated by middle dots.
            t.DefaultTextStyle(x => x.FontSize(8).FontColor(Muted));
            t.Span(Tr.T("Tel. / WhatsApp") + " ");
            t.Hyperlink("+34 600 000 000", "https://wa.me/34600000000").FontColor(Blue);
            t.Span("   ·   ");
            t.Hyperlink("contacto@hardware.example", "mailto:contacto@hardware.example").FontColor(Blue);
            t.Span("   ·   Hardware: "); t.Hyperlink("hardware.example", "https://hardware.example").FontColor(Blue);
            t.Span("   ·   Software: "); t.Hyperlink("software.example", "https://software.example").FontColor(Blue);
        });
        col.Item().AlignCenter().Text(t =>
        {
            t.DefaultTextStyle(x => x.FontSize(7.5f).FontColor(Muted));
            t.Span($"{Tr.T("Personas. Tecnología. Resultados.")}  ·  {Tr.T("Este informe solo contiene datos tecnicos del equipo")}  ·  {Tr.T("Página")} ");
            t.CurrentPageNumber();
            t.Span(" " + Tr.T("de") + " "); t.TotalPages();
        });
    });

    // ------------------------------------------------ Secciones

    private static void Summary(IContainer c, ReportDocument doc)
    {
        // The box colour follows the overall severity: Critical red, Warning amber, Info cyan,
        // anything else green.
        var color = Color(doc.Overall);
        c.Background(Soft).Border(1).BorderColor(Line).Padding(12).Column(col =>
        {
            col.Item().Text("1 · EQUIPO").FontSize(8.5f).Bold().FontColor(Blue).LetterSpacing(0.06f);
            col.Item().PaddingTop(4).Row(row =>
            {
                row.RelativeItem().Column(x =>
                {
                    x.Item().Text(doc.KindLabel).FontSize(8.5f).Bold().FontColor(Cyan).LetterSpacing(0.08f);
                    x.Item().Text(doc.DisplayName).FontSize(16).Bold();
                    x.Item().PaddingTop(6).Table(t =>
                    {
                        t.ColumnsDefinition(cd => { cd.ConstantColumn(118); cd.RelativeColumn(); });
                        // Identity rows come first and service rows after them, in one table with
                        // a 118-point label column.
                        foreach (var entry in doc.Identity.Concat(doc.Service))
                        {
                            t.Cell().PaddingVertical(2).Text(entry.Label).FontColor(Muted);
                            t.Cell().PaddingVertical(2).Text(entry.Value).SemiBold();
                        }
                    });
                });
                // The score panel is a fixed 150 points wide. Its 12-point left padding is applied
                // before the border, so it sits outside the box and separates it from the identity
                // table.
                row.ConstantItem(150).PaddingLeft(12).Border(1.5f).BorderColor(color).Background(Colors.White).Padding(10).Column(x =>
                {
                    x.Item().AlignCenter().Text($"{doc.Score}").FontSize(30).Bold().FontColor(color);
                    x.Item().AlignCenter().Text("PUNTUACIÓN DE SALUD (0-100)").FontSize(6.5f).FontColor(Muted);
                    x.Item().PaddingTop(4).AlignCenter().Text(doc.Verdict).FontSize(11).Bold().FontColor(color);
                    x.Item().PaddingTop(2).AlignCenter().Text(doc.Counts).FontSize(7).FontColor(Muted);
                });
            });
            // The reason line is shown only when the reason is not blank; both the label and the
            // reason pass through Tr.T.
            if (!string.IsNullOrWhiteSpace(doc.Reason))
                col.Item().PaddingTop(8).Text(t =>
                {
                    t.Span(Tr.T("Motivo del envio:") + " ").Bold();
                    t.Span(Tr.T(doc.Reason));
                });
        });
    }

    private static void ComponentCard(IContainer c, ReportComponent comp)
    {
        var color = Color(comp.Status);
        // ShowEntire keeps a card on one page, moving it whole to the next page instead of
        // splitting it. The 3-point strip on the left carries the status colour.
        c.ShowEntire().Row(outer =>
        {
            outer.ConstantItem(3).Background(color);
            outer.RelativeItem().Border(0.5f).BorderColor(Line).PaddingVertical(7).PaddingHorizontal(10).Element(inner =>
                ComponentBody(inner, comp, color));
        });
    }

    private static void ComponentBody(IContainer c, ReportComponent comp, string color)
    {
        c.Column(col =>
        {
            col.Item().Row(row =>
            {
                row.RelativeItem().Column(x =>
                {
                    // Upper-casing with invariant rules keeps the kind label the same whatever the
                    // thread culture is.
                    x.Item().Text(comp.Kind.ToUpperInvariant()).FontSize(7).Bold().FontColor(Muted).LetterSpacing(0.08f);
                    x.Item().Text(comp.Title).FontSize(11).Bold();
                    if (comp.Subtitle.Length > 0) x.Item().Text(comp.Subtitle).FontColor(Muted);
                });
                row.ConstantItem(110).AlignRight().AlignMiddle()
                   .Text(comp.StatusText).Bold().FontColor(color);
            });

            // Components without detail rows show only their title line, with no empty table.
            if (comp.Rows.Count > 0)
            {
                col.Item().PaddingTop(4).Table(t =>
                {
                    t.ColumnsDefinition(cd => { cd.ConstantColumn(170); cd.RelativeColumn(); });
                    foreach (var row in comp.Rows)
                    {
                        t.Cell().BorderTop(0.5f).BorderColor(Line).PaddingVertical(2.5f).Text(row.Label).FontColor(Muted);
                        var cell = t.Cell().BorderTop(0.5f).BorderColor(Line).PaddingVertical(2.5f).Text(row.Value);
                        // Values in Ok and Info rows stay in ink, and only the other severities
                        // take their mapped colour, so problems stand out in the table.
                        cell.FontColor(row.Severity is CheckSeverity.Ok or CheckSeverity.Info ? Ink : Color(row.Severity)).SemiBold();
                    }
                });
            }
        });
    }

    private static void Finding(IContainer c, ReportFinding f, string solutionLabel)
    {
        var color = Color(f.Severity);
        // The left border in the severity colour marks the finding. The detail and solution lines
        // are each skipped when null or whitespace.
        c.PaddingTop(4).BorderLeft(3).BorderColor(color).PaddingLeft(8).Column(x =>
        {
            x.Item().Text(f.Title).Bold().FontColor(color);
            if (!string.IsNullOrWhiteSpace(f.Detail)) x.Item().Text(f.Detail);
            if (!string.IsNullOrWhiteSpace(f.Solution)) x.Item().Text(t =>
            {
                // solutionLabel is chosen by the caller: Solución: for faults and Recomendación:
                // for improvements.
                t.Span(Tr.T(solutionLabel) + " ").SemiBold().FontColor(Blue);
                t.Span(Tr.T(f.Solution)).FontColor(Blue);
            });
        });
    }

    private static void RepairsTable(ColumnDescriptor col, IReadOnlyList<ReportAction> repairs)
    {
        col.Item().Table(t =>
        {
            // A 44-point time column, then name/command and result sharing the remaining width 1.2
            // : 1.6, about 43% and 57%.
            t.ColumnsDefinition(cd => { cd.ConstantColumn(44); cd.RelativeColumn(1.2f); cd.RelativeColumn(1.6f); });
            // A QuestPDF table header repeats at the top of each page when the table breaks across
            // pages.
            t.Header(h => { foreach (var head in new[] { "Hora", "Reparación", "Resultado" }) h.Cell().Element(HeadCell).Text(head); });
            foreach (var a in repairs)
            {
                t.Cell().Element(Cell).Text(a.When.ToString("HH:mm", Es)).FontColor(Muted);
                t.Cell().Element(Cell).Column(x =>
                {
                    x.Item().Text(a.Name).SemiBold();
                    x.Item().Text(a.Command).FontSize(7.5f).FontColor(Muted);
                });
                // Ok and Info results are shown in green, unlike component rows where they stay in
                // ink; other severities use their mapped colour.
                t.Cell().Element(Cell).Text(a.Result).FontColor(a.Severity is CheckSeverity.Ok or CheckSeverity.Info ? Ok : Color(a.Severity));
            }
        });
    }

    private static void ChecksTable(IContainer c, IReadOnlyList<HealthCheck> checks) =>
        Section(c, "SALUD Y SEGURIDAD", col =>
        {
            foreach (var h in checks)
            {
                // Each severity is paired with a label and a colour. Anything other than Critical,
                // Warning or Info shows as OK in green, matching Color.
                var (label, color) = h.Severity switch
                {
                    CheckSeverity.Critical => ("CRÍTICO", Bad),
                    CheckSeverity.Warning => ("AVISO", Warn),
                    CheckSeverity.Info => ("INFO", Cyan),
                    _ => ("OK", Ok),
                };
                col.Item().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(3).Row(row =>
                {
                    // A fixed 52-point label column keeps the titles aligned whatever the label
                    // length.
                    row.ConstantItem(52).Text(label).FontSize(8).Bold().FontColor(color);
                    row.RelativeItem().Column(x =>
                    {
                        x.Item().Text(h.Title).SemiBold();
                        if (!string.IsNullOrWhiteSpace(h.Detail)) x.Item().Text(h.Detail).FontColor(Muted);
                    });
                });
            }
        });

    private static void InfoCard(IContainer c, InfoSection s)
    {
        // Returns without drawing anything for an empty section, title included, so callers need
        // not check first.
        if (s.Rows.Count == 0) return;
        // The subtitle is appended after a middle dot only when it is non-empty, e.g. Red and
        // Wi-Fi give Red  ·  Wi-Fi.
        var title = s.Subtitle.Length > 0 ? s.Title + "  ·  " + s.Subtitle : s.Title;
        Section(c, title, col =>
        {
            // At most ReportMaxRows rows are printed. Ok rows keep ink rather than green here,
            // unlike Color.
            foreach (var r in s.Rows.Take(s.ReportMaxRows))
            {
                var color = r.Severity switch
                {
                    CheckSeverity.Critical => Bad,
                    CheckSeverity.Warning => Warn,
                    CheckSeverity.Info => Cyan,
                    _ => Ink,
                };
                col.Item().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(2.5f).Row(row =>
                {
                    row.ConstantItem(170).Text(r.Label).FontColor(Muted);
                    row.RelativeItem().Text(r.Value).FontColor(color).SemiBold();
                });
            }
            // When rows are cut, a note gives the hidden count, e.g. 25 rows with ReportMaxRows 20
            // prints ... y 5 más.
            if (s.Rows.Count > s.ReportMaxRows)
                col.Item().PaddingTop(3).Text($"... y {s.Rows.Count - s.ReportMaxRows} más (ver la app).").FontSize(7.5f).FontColor(Muted);
        });
    }

    // ------------------------------------------------ Inventario de componentes

    /// <summary>
    /// Filas (componente, marca, modelo, detalle) para el inventario de componentes: procesador, placa base,
    /// memoria, gráficas, discos, monitores, tarjetas de red y audio, y batería.
    /// </summary>
    public static IReadOnlyList<(string Kind, string Brand, string Model, string Extra)>
        ComponentRows(SystemSpecs s, HardwareSnapshot snap, IReadOnlyList<Hardware.DeviceCategory> devices)
    {
        // Rows are appended in a fixed order: processor, motherboard, one per RAM module, GPUs,
        // disks, monitors, network and audio devices, then the battery if present.
        var rows = new List<(string, string, string, string)>();
        var cpu = s.Cpu;
        // L3 cache is stored in KB and shown in MB with at most one decimal, e.g. 12288 gives 12
        // and 1536 gives 1.5, using the current culture's decimal separator.
        rows.Add(("Procesador", cpu.Vendor, cpu.Name, $"{cpu.PhysicalCores} núcleos / {cpu.LogicalProcessors} hilos · {cpu.Socket} · L3 {cpu.L3CacheKb / 1024.0:0.#} MB"));
        rows.Add(("Placa base", Hardware.VendorNames.Short(s.Motherboard.Manufacturer), s.Motherboard.Model, "BIOS " + s.Motherboard.BiosVersion));
        foreach (var m in s.Memory.Modules)
            rows.Add(("Memoria RAM", m.Manufacturer, m.PartNumber, $"{m.CapacityGb:0.#} GB {m.Type} · {m.ConfiguredSpeedMts} MT/s · {m.Slot}"));
        foreach (var g in s.Gpus)
            rows.Add(("Gráfica", Hardware.VendorNames.Short(g.Vendor), g.Name, $"{(g.MemoryGb is { } gg ? $"{gg:0.#} GB · " : "")}driver {g.DriverVersion}"));
        foreach (var d in snap.Storage)
            rows.Add(("Disco", Hardware.VendorNames.DiskBrand(d.Model), d.Model,
                $"{Capacity(d.CapacityGb)} {d.Interface} {d.MediaType}{(d.Serial.Length > 0 ? " · S/N " + d.Serial : "")}".Trim()));
        foreach (var mon in s.Monitors)
            rows.Add(("Monitor", mon.Manufacturer, mon.Name,
                $"{(mon.DiagonalInches is { } dia ? dia.ToString("0.#") + "\" · " : "")}{mon.NativeResolution}{(mon.MaxRefreshHz is { } hz ? $" · {hz} Hz" : "")}{(mon.Serial.Length > 0 ? " · S/N " + mon.Serial : "")}"));
        // Only the network and audio categories are read. Brand and MAC are looked up by the
        // property labels Fabricante and Dirección MAC, so any other label yields an empty value.
        foreach (var cat in devices.Where(d => d.Key is "network" or "audio"))
            foreach (var node in cat.Nodes)
            {
                var brand = Hardware.VendorNames.Short(node.Properties.FirstOrDefault(p => p.Label == "Fabricante")?.Value ?? "");
                // A shortened manufacturer name that starts with an opening parenthesis is
                // replaced by Genérico.
                if (brand.StartsWith("(")) brand = "Genérico";
                var mac = node.Properties.FirstOrDefault(p => p.Label == "Dirección MAC")?.Value ?? "";
                rows.Add((cat.Key == "network" ? "Red" : "Audio", brand, node.Name, mac.Length > 0 ? "MAC " + mac : ""));
            }
        // When Model is empty the battery Name is used. Trim(' ', '·') strips dangling separators,
        // e.g. health 92 with no cycles, chemistry or serial gives salud 92% instead of salud 92%
        // · .
        if (snap.Battery is { } bat)
            rows.Add(("Batería", bat.Manufacturer, bat.Model.Length > 0 ? bat.Model : bat.Name,
                $"{(bat.HealthPercent is { } h ? $"salud {h:0}% · " : "")}{(bat.CycleCount is { } ci ? $"{ci:0} ciclos · " : "")}{bat.Chemistry}{(bat.Serial.Length > 0 ? " · S/N " + bat.Serial : "")}".Trim(' ', '·')));
        return rows;
    }

    // ------------------------------------------------ Utilidades

    private static string Color(CheckSeverity s) => s switch
    {
        CheckSeverity.Critical => Bad,
        CheckSeverity.Warning => Warn,
        CheckSeverity.Info => Cyan,
        _ => Ok,
    };

    /// <summary>
    /// Draws a blue title 4 points above a nested column and hands that column to the caller's
    /// content action; Build, ChecksTable and InfoCard all draw their titled blocks through it.
    /// </summary>
    private static void Section(IContainer c, string title, Action<ColumnDescriptor> content) =>
        c.Column(col =>
        {
            col.Item().PaddingBottom(4).Text(title).FontSize(9).Bold().FontColor(Blue).LetterSpacing(0.06f);
            col.Item().Column(content);
        });

    /// <summary>
    /// Used through Element on header cells; the default text style makes header text bold, 8-point
    /// and muted without styling each label.
    /// </summary>
    private static IContainer HeadCell(IContainer c) =>
        c.Background(Soft).PaddingVertical(4).PaddingHorizontal(4).DefaultTextStyle(t => t.Bold().FontSize(8).FontColor(Muted));

    /// <summary>
    /// Body cell style shared by the repairs table: a thin bottom rule and 4 points of padding on
    /// every side.
    /// </summary>
    private static IContainer Cell(IContainer c) =>
        c.BorderBottom(0.5f).BorderColor(Line).PaddingVertical(4).PaddingHorizontal(4);

    /// <summary>
    /// From 1000 GB upward the value is shown in decimal terabytes with one decimal (2000 gives 2.0
    /// TB, 960 gives 960 GB); null gives an empty string.
    /// </summary>
    private static string Capacity(double? gb) => gb is { } g
        ? (g >= 1000 ? $"{g / 1000:0.0} TB" : $"{g:0} GB")
        : "";
}
