using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using UglyToad.PdfPig;

namespace MiviRix.Core.Tests;

/// <summary>Las reglas de maquetación en las que descansan los informes, con la API fluida tal como la usan.</summary>
public class PdfLayoutTests
{
    private static List<List<UglyToad.PdfPig.Content.Word>> Words(byte[] pdf)
    {
        using var doc = PdfDocument.Open(pdf);
        return doc.GetPages().Select(p => p.GetWords().ToList()).ToList();
    }

    [Fact]
    public void LongTextWrapsInsideTheMarginsAndFlowsOntoNewPages()
    {
        var words = Enumerable.Range(1, 300).Select(i => $"palabra{i}").ToList();
        var pdf = Document.Create(doc => doc.Page(page =>
        {
            page.Size(new PageSize(200, 200));
            page.Margin(10);
            page.Content().Text(string.Join(" ", words)).FontSize(10);
        })).GeneratePdf();

        var pages = Words(pdf);
        Assert.True(pages.Count > 2, $"{pages.Count} páginas");
        Assert.Equal(words, pages.SelectMany(p => p.Select(w => w.Text)));
        Assert.All(pages.SelectMany(p => p), w =>
        {
            Assert.InRange(w.BoundingBox.Left, 9.5, 190.5);
            Assert.InRange(w.BoundingBox.Right, 9.5, 190.5);
            Assert.InRange(w.BoundingBox.Bottom, 9.5, 190.5);
        });
    }

    [Fact]
    public void HeaderFooterAndPageNumbersRepeatOnEveryPageOfTheDocument()
    {
        void Numbered(PageDescriptor page)
        {
            page.Size(PageSizes.A4);
            page.Header().Text("Cabecera");
            page.Footer().AlignRight().Text(t =>
            {
                t.Span("Página ");
                t.CurrentPageNumber();
                t.Span(" de ");
                t.TotalPages();
            });
        }

        var pdf = Document.Create(doc =>
        {
            doc.Page(page =>
            {
                Numbered(page);
                page.Content().Column(col =>
                {
                    col.Item().Text("Uno");
                    col.Item().PageBreak();
                    col.Item().Text("Dos");
                    col.Item().PageBreak();
                    col.Item().Text("Tres");
                });
            });
            doc.Page(page => { Numbered(page); page.Content().Text("Cuatro"); });
        }).GeneratePdf();

        var pages = Words(pdf).Select(p => string.Join(" ", p.Select(w => w.Text))).ToList();
        Assert.Equal(["Cabecera Uno Página 1 de 4", "Cabecera Dos Página 2 de 4", "Cabecera Tres Página 3 de 4", "Cabecera Cuatro Página 4 de 4"], pages);
    }

    [Fact]
    public void TableColumnsShareTheWidthAfterTheFixedOnes()
    {
        var pdf = Document.Create(doc => doc.Page(page =>
        {
            page.Size(new PageSize(400, 200));
            page.Margin(0);
            page.Content().Table(t =>
            {
                t.ColumnsDefinition(cd => { cd.ConstantColumn(100); cd.RelativeColumn(); cd.RelativeColumn(3); });
                t.Cell().Text("A");
                t.Cell().Text("B");
                t.Cell().Text("C");
                t.Cell().ColumnSpan(2).AlignRight().Text("D");
                t.Cell().PaddingLeft(20).Text("E");
            });
        })).GeneratePdf();

        var at = Words(pdf).Single().ToDictionary(w => w.Text, w => w.BoundingBox);
        // 100 fijos; los 300 restantes, uno a tres: 75 y 225.
        Assert.Equal(0, at["A"].Left, 0);
        Assert.Equal(100, at["B"].Left, 0);
        Assert.Equal(175, at["C"].Left, 0);
        Assert.Equal(175, at["D"].Right, 0);
        Assert.Equal(195, at["E"].Left, 0);
        Assert.True(at["D"].Top < at["A"].Bottom);
    }
}
