/*
 * Builds a small single-page QuestPDF label for a piece of equipment. Build lays out a fixed 62 ×
 * 29 mm page with a bordered box holding a header row, the equipment name, optional serial,
 * customer and score lines, and a small contact line. Generate renders that same document to PDF
 * bytes.
 */
using System;
using QuestPDF.Fluent;
using QuestPDF.Helpers;

namespace MiviRix.Core.Reports;

public static class LabelGenerator
{
    /// <summary>
    /// Runs once before the first call to Generate or Build, so the QuestPDF license is set before
    /// any document is rendered.
    /// </summary>
    static LabelGenerator()
        => QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

    public static byte[] Generate(string equipment, string serial, string customer, DateTimeOffset date, int? score)
        => Build(equipment, serial, customer, date, score).GeneratePdf();

    public static QuestPDF.Infrastructure.IDocument Build(string equipment, string serial, string customer, DateTimeOffset date, int? score)
        => Document.Create(doc => doc.Page(page =>
        {
            // After the 0.8 mm margin on each side and the 1.4 mm inner padding, about 57.6 mm of
            // the 62 mm width is left for text.
            page.Size(new PageSize(62, 29, QuestPDF.Infrastructure.Unit.Millimetre));
            page.Margin(0.8f, QuestPDF.Infrastructure.Unit.Millimetre);
            page.PageColor(Colors.Transparent);
            page.DefaultTextStyle(t => t.FontSize(6.2f).FontColor("#0F172A"));
            page.Content().Border(0.6f).BorderColor("#1D4ED8").CornerRadius(2, QuestPDF.Infrastructure.Unit.Millimetre)
                .Padding(1.4f, QuestPDF.Infrastructure.Unit.Millimetre)
                .Column(col =>
                {
                    col.Item().Row(r =>
                    {
                        var logo = Brand.InfoRounded;
                        // The logo cell and its 1 mm spacer are added only when an image is
                        // available; otherwise the name text starts at the left edge of the row.
                        if (logo is not null)
                        {
                            r.ConstantItem(1f + 2.6f, QuestPDF.Infrastructure.Unit.Millimetre).Height(3.6f, QuestPDF.Infrastructure.Unit.Millimetre).Image(logo).FitArea();
                            r.ConstantItem(1, QuestPDF.Infrastructure.Unit.Millimetre);
                        }
                        r.RelativeItem().AlignMiddle().Text("Contoso Repairs").Bold().FontSize(7).FontColor("#0B5FD1");
                        r.AutoItem().AlignMiddle().Text(date.ToString("dd/MM/yyyy")).SemiBold();
                    });
                    // Long equipment names are cut to two lines with an ellipsis so the
                    // fixed-height label keeps its layout.
                    col.Item().PaddingTop(1f).Text(equipment).Bold().FontSize(7.2f).ClampLines(2, "…");
                    // An empty serial or customer drops its whole line; both strings must be
                    // non-null because Length is read directly.
                    if (serial.Length > 0) col.Item().Text(MiviRix.Core.Localization.Tr.T("N.º de serie") + ": " + serial);
                    if (customer.Length > 0) col.Item().Text(MiviRix.Core.Localization.Tr.T("Cliente") + ": " + customer).ClampLines(1, "…");
                    // The score line appears only when score has a value, e.g. 87 prints as
                    // 87/100.
                    if (score is { } sc) col.Item().Text($"{MiviRix.Core.Localization.Tr.T("Puntuación de salud")}: {sc}/100");
                    col.Item().PaddingTop(1f).Text("+34 600 000 000 · contoso.example").FontSize(5.6f).FontColor("#64748B");
                });
        }));
}
