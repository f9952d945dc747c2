// Sustituto de QuestPDF para MiviRix: la API fluida que llaman los informes (documento y páginas,
// contenedores, descriptores de columna/fila/tabla/capas/decoración/texto/imagen) y la generación del
// PDF (SKDocument de SkiaSharp) y de las páginas en PNG, ambas desde la misma maquetación.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;

namespace QuestPDF.Fluent;

public sealed class Document : IDocument, IDocumentContainer
{
    internal readonly List<PageDescriptor> Pages = [];

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var d = new Document();
        handler(d);
        return d;
    }

    public void Page(Action<PageDescriptor> handler)
    {
        var p = new PageDescriptor();
        handler(p);
        Pages.Add(p);
    }

    /// <summary>Maqueta todo el documento: una pasada para contar páginas y otra que dibuja.</summary>
    internal void Render(bool pdf, Func<float, float, SKCanvas> begin, Action end)
    {
        foreach (var p in Pages)
        {
            var style = p.Style?.Invoke(TextStyle.Default) ?? TextStyle.Default;
            p.HeaderSlot.Inherit(style);
            p.ContentSlot.Inherit(style);
            p.FooterSlot.Inherit(style);
        }
        using var dry = new SKNoDrawCanvas(1, 1);
        var total = Pass(new Ctx { Pdf = false }, (_, _) => dry, () => { });
        Pass(new Ctx { Pdf = pdf, Total = total }, begin, end);
    }

    int Pass(Ctx c, Func<float, float, SKCanvas> begin, Action end)
    {
        foreach (var p in Pages)
        {
            p.ContentSlot.Reset();
            while (true)
            {
                if (++c.Page > 5000) throw new InvalidOperationException("El documento no termina de maquetarse.");
                p.HeaderSlot.Reset();
                p.FooterSlot.Reset();
                float cw = p.Width - p.MarginLeft - p.MarginRight, ch = p.Height - p.MarginTop - p.MarginBottom;
                var hp = p.HeaderSlot.Measure(c, cw, ch);
                var fp = p.FooterSlot.Measure(c, cw, ch - hp.H);
                if (!hp.Fits || !fp.Fits) throw new InvalidOperationException("La cabecera o el pie no caben en la página.");
                var body = ch - hp.H - fp.H;

                c.Canvas = begin(p.Width, p.Height);
                if (!p.Background.IsTransparent)
                {
                    using var fill = new SKPaint { Color = Ctx.Sk(p.Background) };
                    c.Canvas.DrawRect(0, 0, p.Width, p.Height, fill);
                }
                c.At(p.MarginLeft, p.MarginTop, () => p.HeaderSlot.Draw(c, cw, hp.H));

                var plan = p.ContentSlot.Measure(c, cw, body);
                if (!plan.Fits)
                {
                    c.Force = true;
                    plan = p.ContentSlot.Measure(c, cw, body);
                    if (!plan.Fits) throw new InvalidOperationException("Hay contenido que no cabe ni en una página vacía.");
                }
                c.At(p.MarginLeft, p.MarginTop + hp.H, () => p.ContentSlot.Draw(c, cw, body));
                c.Force = false;

                c.At(p.MarginLeft, p.Height - p.MarginBottom - fp.H, () => p.FooterSlot.Draw(c, cw, fp.H));
                end();
                if (plan.Type == Fit.Full) break;
            }
        }
        return c.Page;
    }
}

public sealed class PageDescriptor
{
    internal float Width = PageSizes.A4.Width, Height = PageSizes.A4.Height;
    internal float MarginLeft, MarginTop, MarginRight, MarginBottom;
    internal Color Background = Colors.White;
    internal Func<TextStyle, TextStyle>? Style;
    internal readonly Slot HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

    public void Size(PageSize size) { Width = size.Width; Height = size.Height; }

    public void Margin(float value, Unit unit = Unit.Point) =>
        MarginLeft = MarginTop = MarginRight = MarginBottom = Units.Pt(value, unit);

    public void PageColor(Color color) => Background = color;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style;
    public IContainer Header() => HeaderSlot;
    public IContainer Content() => ContentSlot;
    public IContainer Footer() => FooterSlot;
}

public static class GenerateExtensions
{
    public static byte[] GeneratePdf(this IDocument document)
    {
        using var ms = new MemoryStream();
        using (var pdf = SKDocument.CreatePdf(ms))
            ((Document)document).Render(true, (w, h) => pdf.BeginPage(w, h), pdf.EndPage);
        return ms.ToArray();
    }

    /// <summary>Cada página como imagen PNG a la resolución pedida.</summary>
    public static IEnumerable<byte[]> GenerateImages(this IDocument document, ImageGenerationSettings settings)
    {
        var images = new List<byte[]>();
        var scale = settings.RasterDpi / 72f;
        SKSurface? surface = null;
        ((Document)document).Render(false, (w, h) =>
        {
            surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(w * scale), (int)Math.Ceiling(h * scale)));
            surface.Canvas.Clear(SKColors.Transparent);
            surface.Canvas.Scale(scale);
            return surface.Canvas;
        }, () =>
        {
            using var image = surface!.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            images.Add(data.ToArray());
            surface.Dispose();
        });
        return images;
    }

    public static void GenerateImages(this IDocument document, Func<int, string> path, ImageGenerationSettings settings)
    {
        var i = 0;
        foreach (var png in document.GenerateImages(settings)) File.WriteAllBytes(path(i++), png);
    }
}

// ----- Contenedores --------------------------------------------------------------

public static class ElementExtensions
{
    static T Put<T>(IContainer c, T e) where T : Element => ((Slot)c).Set(e);

    public static void Element(this IContainer c, Action<IContainer> handler) => handler(c);
    public static IContainer Element(this IContainer c, Func<IContainer, IContainer> handler) => handler(c);

    public static void Column(this IContainer c, Action<ColumnDescriptor> handler) => handler(new(Put(c, new Column())));
    public static void Row(this IContainer c, Action<RowDescriptor> handler) => handler(new(Put(c, new Row())));
    public static void Table(this IContainer c, Action<TableDescriptor> handler) => handler(new(Put(c, new Table())));
    public static void Layers(this IContainer c, Action<LayersDescriptor> handler) => handler(new(Put(c, new Layers())));
    public static void Decoration(this IContainer c, Action<DecorationDescriptor> handler) => handler(new(Put(c, new Decoration())));

    public static void Text(this IContainer c, Action<TextDescriptor> content) => content(new(Put(c, new TextBlock())));

    public static ImageDescriptor Image(this IContainer c, byte[] data) =>
        new(Put(c, new ImageElement(SKImage.FromEncodedData(data) ?? throw new ArgumentException("Imagen no válida."))));

    public static SvgImageDescriptor Svg(this IContainer c, string svg) => new(Put(c, new SvgElement(svg)));

    public static void PageBreak(this IContainer c) => Put(c, new PageBreak());

    static IContainer Pad(IContainer c, float l, float t, float r, float b, Unit u) => Put(c, new Padding
    {
        L = Units.Pt(l, u), T = Units.Pt(t, u), R = Units.Pt(r, u), B = Units.Pt(b, u),
    });

    public static IContainer Padding(this IContainer c, float v, Unit u = Unit.Point) => Pad(c, v, v, v, v, u);
    public static IContainer PaddingTop(this IContainer c, float v, Unit u = Unit.Point) => Pad(c, 0, v, 0, 0, u);
    public static IContainer PaddingBottom(this IContainer c, float v, Unit u = Unit.Point) => Pad(c, 0, 0, 0, v, u);
    public static IContainer PaddingLeft(this IContainer c, float v, Unit u = Unit.Point) => Pad(c, v, 0, 0, 0, u);
    public static IContainer PaddingRight(this IContainer c, float v, Unit u = Unit.Point) => Pad(c, 0, 0, v, 0, u);
    public static IContainer PaddingHorizontal(this IContainer c, float v, Unit u = Unit.Point) => Pad(c, v, 0, v, 0, u);
    public static IContainer PaddingVertical(this IContainer c, float v, Unit u = Unit.Point) => Pad(c, 0, v, 0, v, u);

    public static IContainer Height(this IContainer c, float v, Unit u = Unit.Point) => Put(c, new Constrained { H = Units.Pt(v, u) });
    public static IContainer Width(this IContainer c, float v, Unit u = Unit.Point) => Put(c, new Constrained { W = Units.Pt(v, u) });

    // Alinear en horizontal y en vertical seguidos actúa sobre el mismo elemento.
    static IContainer Align(IContainer c, float? x, float? y)
    {
        var a = c is Alignment { Child: null } same ? same : Put(c, new Alignment());
        a.X = x ?? a.X;
        a.Y = y ?? a.Y;
        return a;
    }

    public static IContainer AlignCenter(this IContainer c) => Align(c, 0.5f, null);
    public static IContainer AlignRight(this IContainer c) => Align(c, 1, null);
    public static IContainer AlignMiddle(this IContainer c) => Align(c, null, 0.5f);

    // Fondo, bordes y radio seguidos forman un solo recuadro.
    static Box Box(IContainer c) => c is Box { Child: null } same ? same : Put(c, new Box());

    public static IContainer Background(this IContainer c, Color color) { var b = Box(c); b.Background = color; return b; }
    public static IContainer Border(this IContainer c, float v) { var b = Box(c); b.Top = b.Right = b.Bottom = b.Left = v; return b; }
    public static IContainer BorderTop(this IContainer c, float v) { var b = Box(c); b.Top = v; return b; }
    public static IContainer BorderBottom(this IContainer c, float v) { var b = Box(c); b.Bottom = v; return b; }
    public static IContainer BorderLeft(this IContainer c, float v) { var b = Box(c); b.Left = v; return b; }
    public static IContainer BorderColor(this IContainer c, Color color) { var b = Box(c); b.BorderColor = color; return b; }
    public static IContainer CornerRadius(this IContainer c, float v, Unit u = Unit.Point) { var b = Box(c); b.Radius = Units.Pt(v, u); return b; }

    public static IContainer ShowEntire(this IContainer c) => Put(c, new KeepTogether());
    public static IContainer EnsureSpace(this IContainer c, float minHeight = 150) => Put(c, new KeepTogether { MinHeight = minHeight });
    public static IContainer ScaleToFit(this IContainer c) => Put(c, new ScaleToFit());
    public static IContainer ExtendVertical(this IContainer c) => Put(c, new ExtendVertical());
    public static IContainer Hyperlink(this IContainer c, string url) => Put(c, new Elements.Hyperlink(url));
    public static IContainer DefaultTextStyle(this IContainer c, Func<TextStyle, TextStyle> style) => Put(c, new DefaultStyle(style));
}

public static class TextExtensions
{
    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        var block = ((Slot)container).Set(new TextBlock());
        var span = new Span { Text = text ?? "" };
        block.Spans.Add(span);
        return new TextBlockDescriptor(block, span);
    }
}

// ----- Descriptores ------------------------------------------------------------

public sealed class ColumnDescriptor
{
    readonly Column column;
    internal ColumnDescriptor(Column column) => this.column = column;

    public IContainer Item()
    {
        var slot = new Slot();
        column.Items.Add(slot);
        return slot;
    }

    public void Spacing(float value, Unit unit = Unit.Point) => column.Spacing = Units.Pt(value, unit);
}

public sealed class RowDescriptor
{
    readonly Row row;
    internal RowDescriptor(Row row) => this.row = row;

    IContainer Add(ItemKind kind, float size)
    {
        var slot = new Slot();
        row.Items.Add((kind, size, slot));
        return slot;
    }

    public IContainer RelativeItem(float size = 1) => Add(ItemKind.Relative, size);
    public IContainer ConstantItem(float size, Unit unit = Unit.Point) => Add(ItemKind.Constant, Units.Pt(size, unit));
    public IContainer AutoItem() => Add(ItemKind.Auto, 0);
}

public interface ITableCellContainer : IContainer { }

public sealed class TableDescriptor
{
    readonly Table table;
    internal TableDescriptor(Table table) => this.table = table;

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new(table));
    public void Header(Action<TableCellDescriptor> handler) => handler(new(table.HeaderCells));

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        table.Cells.Add(cell);
        return cell;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    readonly Table table;
    internal TableColumnsDefinitionDescriptor(Table table) => this.table = table;

    public void ConstantColumn(float width, Unit unit = Unit.Point) => table.Columns.Add((true, Units.Pt(width, unit)));
    public void RelativeColumn(float size = 1) => table.Columns.Add((false, size));
}

public sealed class TableCellDescriptor
{
    readonly List<TableCell> cells;
    internal TableCellDescriptor(List<TableCell> cells) => this.cells = cells;

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        cells.Add(cell);
        return cell;
    }
}

public static class TableExtensions
{
    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((TableCell)cell).Span = (int)columns;
        return cell;
    }
}

public sealed class LayersDescriptor
{
    readonly Layers layers;
    internal LayersDescriptor(Layers layers) => this.layers = layers;

    IContainer Add(bool primary)
    {
        var slot = new Slot();
        layers.Items.Add((slot, primary));
        return slot;
    }

    public IContainer Layer() => Add(false);
    public IContainer PrimaryLayer() => Add(true);
}

public sealed class DecorationDescriptor
{
    readonly Decoration decoration;
    internal DecorationDescriptor(Decoration decoration) => this.decoration = decoration;

    public IContainer Before() => decoration.Before;
    public IContainer Content() => decoration.Content;
    public IContainer After() => decoration.After;
}

public sealed class ImageDescriptor
{
    readonly ImageElement image;
    internal ImageDescriptor(ImageElement image) => this.image = image;

    public ImageDescriptor FitArea() { image.Fit = ImageFit.Area; return this; }
    public ImageDescriptor FitHeight() { image.Fit = ImageFit.Height; return this; }
}

public sealed class SvgImageDescriptor
{
    internal SvgImageDescriptor(SvgElement svg) { }
}

// ----- Texto -------------------------------------------------------------------

public sealed class TextDescriptor
{
    readonly TextBlock block;
    internal TextDescriptor(TextBlock block) => this.block = block;

    Span Add(Span span) { block.Spans.Add(span); return span; }

    public TextSpanDescriptor Span(string? text) => new(Add(new Span { Text = text ?? "" }));
    public TextSpanDescriptor Hyperlink(string text, string url) => new(Add(new Span { Text = text, Url = url }));
    public TextPageNumberDescriptor CurrentPageNumber() => new(Add(new Span { Dynamic = c => c.Page.ToString() }));
    public TextPageNumberDescriptor TotalPages() => new(Add(new Span { Dynamic = c => c.Total.ToString() }));
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => block.DefaultStyle = style;
}

public class TextSpanDescriptor
{
    internal readonly Span Span;
    internal TextSpanDescriptor(Span span) => Span = span;
}

public sealed class TextPageNumberDescriptor : TextSpanDescriptor
{
    internal TextPageNumberDescriptor(Span span) : base(span) { }
}

public sealed class TextBlockDescriptor : TextSpanDescriptor
{
    readonly TextBlock block;
    internal TextBlockDescriptor(TextBlock block, Span span) : base(span) => this.block = block;

    public TextBlockDescriptor ClampLines(int maxLines, string ellipsis = "…")
    {
        block.Clamp = maxLines;
        block.Ellipsis = ellipsis;
        return this;
    }
}

public static class TextSpanDescriptorExtensions
{
    static T Style<T>(T d, Func<TextStyle, TextStyle> f) where T : TextSpanDescriptor
    {
        d.Span.Own = f(d.Span.Own);
        return d;
    }

    public static T FontSize<T>(this T d, float value) where T : TextSpanDescriptor => Style(d, s => s.FontSize(value));
    public static T FontColor<T>(this T d, Color color) where T : TextSpanDescriptor => Style(d, s => s.FontColor(color));
    public static T Bold<T>(this T d) where T : TextSpanDescriptor => Style(d, s => s.Bold());
    public static T SemiBold<T>(this T d) where T : TextSpanDescriptor => Style(d, s => s with { Weight = 600 });
    public static T LetterSpacing<T>(this T d, float value) where T : TextSpanDescriptor => Style(d, s => s with { Spacing = value });
}
