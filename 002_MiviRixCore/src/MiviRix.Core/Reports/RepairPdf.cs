/*
 * Builds a PDF for a repair order in one of three variants (intake receipt, diagnosis and quote,
 * or delivery and warranty) and returns it as bytes. Generate lays out an A4 page with a header, a
 * footer and a column of sections. Each section is drawn by a helper into a QuestPDF container
 * that Generate passes in. The kind, together with whether the order has photos, findings, notes
 * or priced lines, decides which sections appear. Most labels pass through T for translation
 * before being written, and dates and amounts use the culture from Tr.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using MiviRix.Core.Models;
using MiviRix.Core.Workshop;

namespace MiviRix.Core.Reports;

/// <summary>Documentos PDF de reparacion: resguardo de entrada, diagnostico y entrega.</summary>
public static class RepairPdf
{
    /// <summary>
    /// Palette shared by every section: Line is used for borders, Soft for card and notice
    /// backgrounds, Muted for secondary text and Blue for accents.
    /// </summary>
    const string Blue = "#1D4ED8";
    const string Ink = "#0F172A";
    const string Muted = "#64748B";
    const string Line = "#E2E8F0";
    const string Soft = "#F8FAFC";

    /// <summary>
    /// The static constructor runs before any member of the class is first used, so the licence
    /// type is set before any document is generated.
    /// </summary>
    static RepairPdf() => QuestPDF.Settings.License = LicenseType.Community;

    /// <summary>
    /// Formats with two decimals and group separators in Tr.Culture, then appends the euro sign;
    /// under a Spanish culture 1234.5 becomes "1.234,50 €".
    /// </summary>
    public static string Money(decimal v) => v.ToString("N2", MiviRix.Core.Localization.Tr.Culture) + " €";

    /// <summary>
    /// Alias for Tr.Culture, used for every date format below.
    /// </summary>
    static System.Globalization.CultureInfo Es => MiviRix.Core.Localization.Tr.Culture;
    static string T(string s) => MiviRix.Core.Localization.Tr.T(s);

    /// <summary>
    /// Any kind other than Entrada or Presupuesto falls to the default arm, so it gets the delivery
    /// title.
    /// </summary>
    public static string Title(RepairDocKind k) => k switch
    {
        RepairDocKind.Entrada => "Resguardo de entrada",
        RepairDocKind.Presupuesto => "Diagnóstico y presupuesto",
        _ => "Entrega y garantía"
    };

    /// <summary>
    /// Header and footer are set once on the page descriptor, and QuestPDF repeats them on every
    /// page when the content spans several pages.
    /// </summary>
    public static byte[] Generate(RepairOrder o, RepairDocKind kind) =>
        Document.Create(doc => doc.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(26);
            page.DefaultTextStyle(t => t.FontSize(9.5f).FontColor(Ink));
            page.Header().Element(c => Header(c, o, kind));
            page.Footer().Element(Footer);
            page.Content().PaddingVertical(10).Column(col =>
            {
                col.Spacing(12);

                col.Item().Row(row =>
                {
                    // Card drops rows whose value is blank, so a missing phone or email leaves no
                    // empty label.
                    row.RelativeItem().Element(c => Card(c, "user", "Cliente",
                        ("Nombre", o.ClientName), ("Teléfono", o.ClientPhone), ("Correo", o.ClientEmail)));
                    row.ConstantItem(12);
                    row.RelativeItem().Element(c => Card(c, "laptop", "Equipo",
                        ("Tipo", T(o.DeviceType)), ("Marca y modelo", $"{o.Brand} {o.Model}".Trim()), ("N/S", o.Serial)));
                });

                // The intake details appear in all three kinds.
                col.Item().Element(c => Card(c, "info", "Entrada del equipo",
                    ("Problema indicado", o.Problem), ("Accesorios", o.Accessories), ("Estado al recibirlo", o.Condition),
                    ("Fecha de entrada", o.Created.ToString("dd/MM/yyyy HH:mm", Es))));

                // Photos are shown on the intake and delivery documents but not on the quote.
                if (kind is not RepairDocKind.Presupuesto && o.PhotoPaths.Any())
                    col.Item().Element(c => Photos(c, o));

                // A notes string of only spaces passes this length check; Diagnosis then draws its
                // heading and findings but skips the notes, because it trims them first.
                if (kind is not RepairDocKind.Entrada && (o.Findings.Count > 0 || o.TechNotes.Length > 0))
                    col.Item().Element(c => Diagnosis(c, o));

                // The priced table appears on the quote and delivery documents, and only when the
                // order has lines.
                if (kind is not RepairDocKind.Entrada && o.Lines.Count > 0)
                    col.Item().Element(c => Lines(c, o, kind));

                if (kind == RepairDocKind.Entrega)
                    col.Item().Element(c => Warranty(c, o));

                // The intake and quote kinds each end with their own printed notice before the
                // signatures.
                if (kind == RepairDocKind.Entrada)
                    PdfTextTranslation.Text(col.Item().Background(Soft).Padding(10), T("El cliente declara que los datos son correctos. Recomendamos tener copia de seguridad de los datos: durante la reparación pueden perderse. Te avisaremos por teléfono o WhatsApp cuando el equipo este listo.")).FontSize(8.5f).FontColor(Muted);
                if (kind == RepairDocKind.Presupuesto)
                    PdfTextTranslation.Text(col.Item().Background(Soft).Padding(10), T("Presupuesto válido durante 15 días. La reparación empieza cuando el cliente lo acepta.")).FontSize(8.5f).FontColor(Muted);

                // The signature block closes every kind of document.
                col.Item().PaddingTop(10).Element(c => Signatures(c, kind));
            });
        })).GeneratePdf();

    /// <summary>
    /// Two rows: a branding and order-number strip with a bottom border, then the document title
    /// beside the generation timestamp.
    /// </summary>
    static void Header(IContainer c, RepairOrder o, RepairDocKind kind) => c.Column(col =>
    {
        col.Item().BorderBottom(1).BorderColor(Line).PaddingBottom(8).Row(row =>
        {
            row.RelativeItem().Row(left =>
            {
                // When Brand.InfoRounded is null the logo cell is omitted and the shop name starts
                // at the left edge.
                if (Brand.InfoRounded is { } logo)
                    left.ConstantItem(30).Height(30).Image(logo).FitArea();
                left.RelativeItem().PaddingLeft(8).AlignMiddle().Column(x =>
                {
                    PdfTextTranslation.Text(x.Item(), "Taller Informático Demo").FontSize(14).Bold();
                    PdfTextTranslation.Text(x.Item(), T("Servicio técnico informático")).FontSize(7).FontColor(Muted);
                });
            });
            row.ConstantItem(170).AlignRight().AlignMiddle().Column(x =>
            {
                PdfTextTranslation.Text(x.Item().AlignRight(), T("Ficha") + " " + o.Number).FontSize(16).Bold().FontColor(Blue);
                // The status code is first turned into text by RepairOrder.StatusText and then
                // translated.
                PdfTextTranslation.Text(x.Item().AlignRight(), T(RepairOrder.StatusText(o.Status))).FontSize(8).FontColor(Muted);
            });
        });
        col.Item().PaddingTop(8).Row(row =>
        {
            PdfTextTranslation.Text(row.RelativeItem(), T(Title(kind))).FontSize(19).Bold();
            // This is the time the PDF is generated, not the order date, so regenerating the same
            // order prints a different time.
            PdfTextTranslation.Text(row.ConstantItem(130).AlignRight().AlignMiddle(), DateTime.Now.ToString("dd/MM/yyyy HH:mm", Es)).FontColor(Muted);
        });
    });

    /// <summary>
    /// Page number and total are placeholders that QuestPDF fills in at render time.
    /// </summary>
    static void Footer(IContainer c) => c.BorderTop(0.5f).BorderColor(Line).PaddingTop(6).Row(row =>
    {
        PdfTextTranslation.Text(row.RelativeItem(), "contacto@taller.example   ·   +34 600 000 000   ·   taller.example").FontSize(8).FontColor(Muted);
        row.ConstantItem(80).AlignRight().Text(t =>
        {
            t.DefaultTextStyle(x => x.FontSize(8).FontColor(Muted));
            t.Span(T("Página") + " ");
            t.CurrentPageNumber();
            t.Span(" " + T("de") + " ");
            t.TotalPages();
        });
    });

    /// <summary>
    /// The icon is an SVG that ReportIcons.Get returns already tinted with the accent colour.
    /// </summary>
    static void SectionTitle(IContainer c, string icon, string title) => c.Row(r =>
    {
        r.ConstantItem(16).Height(16).Svg(ReportIcons.Get(icon, Blue));
        PdfTextTranslation.Text(r.RelativeItem().PaddingLeft(6), T(title)).FontSize(11.5f).Bold();
    });

    static void Card(IContainer c, string icon, string title, params (string Label, string Value)[] rows)
    {
        c.Border(1).BorderColor(Line).Background(Soft).Padding(12).Column(col =>
        {
            col.Item().PaddingBottom(6).Element(x => SectionTitle(x, icon, title));
            // Rows with empty or whitespace-only values are filtered out; if every row is filtered
            // out, the card shows only its title.
            foreach (var (label, value) in rows.Where(r => r.Value.Trim().Length > 0))
                col.Item().PaddingVertical(2).Row(r =>
                {
                    PdfTextTranslation.Text(r.ConstantItem(110), T(label)).FontColor(Muted);
                    PdfTextTranslation.Text(r.RelativeItem(), value).SemiBold();
                });
        });
    }

    static void Photos(IContainer c, RepairOrder o)
    {
        // At most nine photos are printed; any further paths are ignored.
        var paths = o.PhotoPaths.Take(9).ToList();
        c.Column(col =>
        {
            col.Item().PaddingBottom(6).Element(x => SectionTitle(x, "camera", "Fotos del equipo"));
            // Photos are laid out three per row; seven photos give rows starting at i = 0, 3 and 6
            // holding 3, 3 and 1 images.
            for (var i = 0; i < paths.Count; i += 3)
            {
                var chunk = paths.Skip(i).Take(3).ToList();
                col.Item().PaddingBottom(6).Row(r =>
                {
                    foreach (var p in chunk)
                    {
                        r.RelativeItem().Height(130).Border(1).BorderColor(Line).Padding(2).AlignCenter().AlignMiddle()
                            .Element(x =>
                            {
                                // A file that cannot be read is replaced by its file name, so a
                                // missing photo does not stop the whole PDF from being generated.
                                try { x.Image(File.ReadAllBytes(p)).FitArea(); }
                                catch { PdfTextTranslation.Text(x, Path.GetFileName(p)).FontColor(Muted); }
                            });
                        r.ConstantItem(6);
                    }
                    // Short rows are padded with empty cells and gaps, so a lone photo keeps the
                    // same width as one in a full row instead of stretching across the page.
                    for (var k = chunk.Count; k < 3; k++)
                    {
                        r.RelativeItem();
                        r.ConstantItem(6);
                    }
                });
            }
        });
    }

    /// <summary>
    /// Maps severity to a dot colour; any severity not listed, including a passing one, gets green.
    /// </summary>
    static string Col(CheckSeverity s) => s switch
    {
        CheckSeverity.Critical => "#DC2626",
        CheckSeverity.Warning => "#D97706",
        CheckSeverity.Info => "#94A3B8",
        _ => "#16A34A"
    };

    static void Diagnosis(IContainer c, RepairOrder o) => c.Border(1).BorderColor(Line).Padding(12).Column(col =>
    {
        col.Item().Row(r =>
        {
            r.RelativeItem().Element(x => SectionTitle(x, "search", "Diagnóstico"));
            // The level is always shown; date and score are appended only when present, so a score
            // of 82 adds " · salud 82/100" with the word translated.
            var meta = T(o.DiagLevel) + (o.DiagDate is { } d ? " · " + d.ToString("dd/MM/yyyy", Es) : "") +
                       (o.DiagScore is { } sc ? $" · {T("salud")} {sc}/100" : "");
            PdfTextTranslation.Text(r.AutoItem().AlignMiddle(), meta).FontColor(Muted);
        });
        // Sorting by the enum's underlying value, highest first, puts the most severe findings at
        // the top; only the first 25 are printed.
        foreach (var f in o.Findings.OrderByDescending(l => l.Severity).Take(25))
            col.Item().PaddingTop(5).Row(r =>
            {
                r.ConstantItem(10).PaddingTop(3).Height(7).Width(7).Background(Col(f.Severity));
                r.RelativeItem().PaddingLeft(4).Column(x =>
                {
                    PdfTextTranslation.Text(x.Item(), f.Title).SemiBold();
                    if (f.Detail.Length > 0)
                        PdfTextTranslation.Text(x.Item(), f.Detail).FontSize(8.5f).FontColor(Muted);
                });
            });
        // Notes are trimmed both for this check and for printing.
        if (o.TechNotes.Trim().Length > 0)
            col.Item().PaddingTop(8).Text(t =>
            {
                t.Span(T("Notas del técnico") + ": ").SemiBold();
                t.Span(o.TechNotes.Trim());
            });
    });

    static void Lines(IContainer c, RepairOrder o, RepairDocKind kind) => c.Column(col =>
    {
        col.Item().PaddingBottom(6).Element(x => SectionTitle(x, "wrench", kind == RepairDocKind.Entrega ? "Trabajos realizados" : "Presupuesto"));
        col.Item().Table(t =>
        {
            // Concept gets five parts of the width, warranty and price two each.
            t.ColumnsDefinition(cd => { cd.RelativeColumn(5); cd.RelativeColumn(2); cd.RelativeColumn(2); });
            // Table header cells are repeated by QuestPDF when the table breaks across pages.
            t.Header(h =>
            {
                foreach (var head in new[] { "Concepto", "Garantía", "Precio" })
                    PdfTextTranslation.Text(h.Cell().Background(Blue).Padding(6), T(head)).FontColor("#FFFFFF").SemiBold();
            });
            foreach (var l in o.Lines)
            {
                PdfTextTranslation.Text(t.Cell().BorderBottom(.5f).BorderColor(Line).Padding(6), l.Concept);
                PdfTextTranslation.Text(t.Cell().BorderBottom(.5f).BorderColor(Line).Padding(6), T(RepairOrder.WarrantyText(l.WarrantyMonths)));
                PdfTextTranslation.Text(t.Cell().BorderBottom(.5f).BorderColor(Line).Padding(6).AlignRight(), Money(l.Price));
            }
            // The label spans the first two columns so the total lines up under the price column.
            // The amount comes from o.Total and is not summed from the lines here.
            PdfTextTranslation.Text(t.Cell().ColumnSpan(2).Padding(6).AlignRight(), T(o.PricesIncludeVat ? "Total (IVA incluido)" : "Total (sin IVA)")).Bold();
            PdfTextTranslation.Text(t.Cell().Padding(6).AlignRight(), Money(o.Total)).Bold().FontSize(12).FontColor(Blue);
        });
    });

    static void Warranty(IContainer c, RepairOrder o)
    {
        // Warranty end dates count from the delivery time, or from now if the order has no
        // delivery time yet.
        var from = o.DeliveredAt ?? DateTime.Now;
        c.Background("#EFF6FF").Padding(12).Column(col =>
        {
            col.Item().Element(x => SectionTitle(x, "shield", "Garantía"));
            // Lines with zero or negative months print "Sin garantía". Otherwise AddMonths gives
            // the end date and clamps to month end, so one month from the 31st of a 30-day-next
            // month lands on the 30th.
            foreach (var l in o.Lines)
                PdfTextTranslation.Text(col.Item().PaddingTop(4), l.WarrantyMonths <= 0
                    ? $"• {l.Concept}: {T("Sin garantía")}"
                    : $"• {l.Concept}: {T(RepairOrder.WarrantyText(l.WarrantyMonths))} ({T("hasta el")} {from.AddMonths(l.WarrantyMonths):dd/MM/yyyy})");
            PdfTextTranslation.Text(col.Item().PaddingTop(8), T("La garantía cubre el trabajo y las piezas indicadas durante el período senalado desde la fecha de entrega. No cubre golpes, liquidos, mal uso, virus ni programas instalados después por el cliente. Para usarla, presenta este documento.")).FontSize(8.5f).FontColor(Muted);
        });
    }

    static void Signatures(IContainer c, RepairDocKind kind)
    {
        // The client's signature caption states what they sign for: accepting the delivery,
        // accepting the quote, or just a plain signature at intake.
        var client = kind == RepairDocKind.Entrega ? "Firma del cliente (conforme con la entrega)"
            : kind == RepairDocKind.Presupuesto ? "Firma del cliente (acepto el presupuesto)"
            : "Firma del cliente";
        c.Row(r =>
        {
            // Two equal-width signature boxes, client first, each followed by a 30-point gap,
            // including after the last box.
            foreach (var label in new[] { client, "Firma del técnico" })
            {
                r.RelativeItem().Column(x =>
                {
                    x.Item().Height(50).BorderBottom(1).BorderColor(Muted);
                    PdfTextTranslation.Text(x.Item().PaddingTop(4), T(label)).FontSize(8.5f).FontColor(Muted);
                });
                r.ConstantItem(30);
            }
        });
    }
}
