// Sustituto de QuestPDF para MiviRix: el motor de maquetación. Cada elemento se mide (Measure: cabe entero,
// cabe en parte o no cabe en el hueco dado) y se dibuja (Draw) en el espacio que le da su padre; los que
// pueden partirse entre páginas (columna, tabla, texto, fila) guardan por dónde van.
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;

namespace QuestPDF.Elements;

internal enum Fit { Wrap, Partial, Full }

internal readonly record struct Plan(Fit Type, float W, float H)
{
    public static Plan Wrap => new(Fit.Wrap, 0, 0);
    public static Plan Full(float w, float h) => new(Fit.Full, w, h);
    public bool Fits => Type != Fit.Wrap;
}

/// <summary>Lo que comparten los elementos al medir y dibujar una página.</summary>
internal sealed class Ctx
{
    public SKCanvas Canvas = null!;
    public int Page;
    public int Total;
    public bool Pdf;
    /// <summary>Página recién empezada en la que nada cabe: ShowEntire/EnsureSpace ceden y se parte.</summary>
    public bool Force;

    public void At(float x, float y, Action draw)
    {
        Canvas.Save();
        Canvas.Translate(x, y);
        draw();
        Canvas.Restore();
    }

    public static SKColor Sk(Color c) => new(c.Argb);
}

internal abstract class Element
{
    public const float Eps = 0.01f;
    public abstract Plan Measure(Ctx c, float w, float h);
    public abstract void Draw(Ctx c, float w, float h);
    public virtual void Reset() { }
    public virtual void Inherit(TextStyle s) { }
}

/// <summary>Hueco con un solo hijo (un IContainer); sin hijo ocupa 0×0.</summary>
internal class Slot : Element, IContainer
{
    public Element? Child;

    public T Set<T>(T e) where T : Element
    {
        if (Child != null) throw new InvalidOperationException("Este contenedor ya tiene contenido.");
        Child = e;
        return e;
    }

    public override Plan Measure(Ctx c, float w, float h) => Child?.Measure(c, w, h) ?? Plan.Full(0, 0);
    public override void Draw(Ctx c, float w, float h) => Child?.Draw(c, w, h);
    public override void Reset() => Child?.Reset();
    public override void Inherit(TextStyle s) => Child?.Inherit(s);
}

internal sealed class Padding : Slot
{
    public float L, T, R, B;

    public override Plan Measure(Ctx c, float w, float h)
    {
        if (T + B > h + Eps || L + R > w + Eps) return Plan.Wrap;
        var p = base.Measure(c, w - L - R, h - T - B);
        return p.Fits ? p with { W = p.W + L + R, H = p.H + T + B } : p;
    }

    public override void Draw(Ctx c, float w, float h) => c.At(L, T, () => base.Draw(c, Math.Max(0, w - L - R), Math.Max(0, h - T - B)));
}

/// <summary>Width/Height fijos.</summary>
internal sealed class Constrained : Slot
{
    public float? W, H;

    public override Plan Measure(Ctx c, float w, float h)
    {
        if (W > w + Eps || H > h + Eps) return Plan.Wrap;
        var p = base.Measure(c, W ?? w, H ?? h);
        return p.Fits ? p with { W = W ?? p.W, H = H ?? p.H } : p;
    }

    public override void Draw(Ctx c, float w, float h) => base.Draw(c, Math.Min(W ?? w, w), Math.Min(H ?? h, h));
}

/// <summary>AlignCenter/AlignRight/AlignMiddle: el hijo a su tamaño, colocado dentro del hueco.</summary>
internal sealed class Alignment : Slot
{
    public float? X, Y;

    public override void Draw(Ctx c, float w, float h)
    {
        var p = base.Measure(c, w, h);
        if (!p.Fits) return;
        var cw = X is null ? w : p.W;
        var ch = Y is null ? h : p.H;
        c.At((w - cw) * (X ?? 0), (h - ch) * (Y ?? 0), () => base.Draw(c, cw, ch));
    }
}

/// <summary>Fondo, bordes y esquinas redondeadas de un mismo recuadro.</summary>
internal sealed class Box : Slot
{
    public Color? Background;
    public Color BorderColor = new(0xFF000000);
    public float Top, Right, Bottom, Left, Radius;

    public override void Draw(Ctx c, float w, float h)
    {
        var rect = SKRect.Create(0, 0, w, h);
        if (Background is { IsTransparent: false } bg)
        {
            using var fill = new SKPaint { Color = Ctx.Sk(bg), IsAntialias = true };
            c.Canvas.DrawRoundRect(rect, Radius, Radius, fill);
        }

        c.Canvas.Save();
        if (Radius > 0) c.Canvas.ClipRoundRect(new SKRoundRect(rect, Radius), antialias: true);
        base.Draw(c, w, h);
        c.Canvas.Restore();

        using var pen = new SKPaint { Color = Ctx.Sk(BorderColor), IsAntialias = true };
        if (Radius > 0 && Top > 0 && Top == Right && Top == Bottom && Top == Left)
        {
            pen.Style = SKPaintStyle.Stroke;
            pen.StrokeWidth = Top;
            var r = Math.Max(0, Radius - Top / 2);
            c.Canvas.DrawRoundRect(SKRect.Create(Top / 2, Top / 2, w - Top, h - Top), r, r, pen);
            return;
        }
        if (Top > 0) c.Canvas.DrawRect(0, 0, w, Top, pen);
        if (Bottom > 0) c.Canvas.DrawRect(0, h - Bottom, w, Bottom, pen);
        if (Left > 0) c.Canvas.DrawRect(0, 0, Left, h, pen);
        if (Right > 0) c.Canvas.DrawRect(w - Right, 0, Right, h, pen);
    }
}

/// <summary>ShowEntire (MinHeight null) y EnsureSpace: pasan a la página siguiente en vez de partirse.</summary>
internal sealed class KeepTogether : Slot
{
    public float? MinHeight;

    public override Plan Measure(Ctx c, float w, float h)
    {
        var p = base.Measure(c, w, h);
        if (p.Type != Fit.Partial || c.Force) return p;
        return MinHeight is { } min && h >= min ? p : Plan.Wrap;
    }
}

internal sealed class ScaleToFit : Slot
{
    float Scale(Ctx c, float w, float h)
    {
        if (base.Measure(c, w, h).Type == Fit.Full) return 1;
        float lo = 0.02f, hi = 1;
        if (base.Measure(c, w / lo, h / lo).Type != Fit.Full) return 0;
        for (var i = 0; i < 14; i++)
        {
            var mid = (lo + hi) / 2;
            if (base.Measure(c, w / mid, h / mid).Type == Fit.Full) lo = mid; else hi = mid;
        }
        return lo;
    }

    public override Plan Measure(Ctx c, float w, float h)
    {
        var s = Scale(c, w, h);
        if (s == 0) return Plan.Wrap;
        var p = base.Measure(c, w / s, h / s);
        return Plan.Full(p.W * s, p.H * s);
    }

    public override void Draw(Ctx c, float w, float h)
    {
        var s = Scale(c, w, h);
        if (s == 0) return;
        c.Canvas.Save();
        c.Canvas.Scale(s);
        base.Draw(c, w / s, h / s);
        c.Canvas.Restore();
    }
}

internal sealed class ExtendVertical : Slot
{
    public override Plan Measure(Ctx c, float w, float h)
    {
        var p = base.Measure(c, w, h);
        return p.Fits ? p with { H = h } : p;
    }
}

internal sealed class Hyperlink(string url) : Slot
{
    public override void Draw(Ctx c, float w, float h)
    {
        var p = base.Measure(c, w, h);
        base.Draw(c, w, h);
        if (c.Pdf && p.Fits) c.Canvas.DrawUrlAnnotation(SKRect.Create(0, 0, p.W, p.H), url);
    }
}

internal sealed class DefaultStyle(Func<TextStyle, TextStyle> style) : Slot
{
    public override void Inherit(TextStyle s) => base.Inherit(style(s));
}

internal sealed class PageBreak : Element
{
    bool done;
    public override Plan Measure(Ctx c, float w, float h) => done ? Plan.Full(0, 0) : new Plan(Fit.Partial, 0, 0);
    public override void Draw(Ctx c, float w, float h) => done = true;
    public override void Reset() => done = false;
}

/// <summary>Hijos en vertical con separación; se parte entre páginas por elementos.</summary>
internal sealed class Column : Element
{
    public readonly List<Slot> Items = [];
    public float Spacing;
    int index;

    // Recorre los elementos que caben desde el actual; draw != null los dibuja.
    Plan Walk(Ctx c, float w, float h, bool draw)
    {
        float y = 0, maxW = 0;
        var any = false;
        for (var i = index; i < Items.Count; i++)
        {
            var gap = any ? Spacing : 0;
            var p = Items[i].Measure(c, w, Math.Max(0, h - y - gap));
            if (!p.Fits || y + gap > h + Eps) return any ? new Plan(Fit.Partial, maxW, y) : Plan.Wrap;
            var empty = p.H < Eps && p.W < Eps;
            if (empty) gap = 0;
            if (draw)
            {
                var top = y + gap;
                var item = Items[i];
                c.At(0, top, () => item.Draw(c, w, p.H));
                if (p.Type == Fit.Full) index = i + 1;
            }
            if (!empty) { y += gap + p.H; any = true; }
            maxW = Math.Max(maxW, p.W);
            if (p.Type == Fit.Partial) return new Plan(Fit.Partial, maxW, y);
        }
        return Plan.Full(maxW, y);
    }

    public override Plan Measure(Ctx c, float w, float h) => Walk(c, w, h, false);
    public override void Draw(Ctx c, float w, float h) => Walk(c, w, h, true);
    public override void Reset() { index = 0; Items.ForEach(i => i.Reset()); }
    public override void Inherit(TextStyle s) => Items.ForEach(i => i.Inherit(s));
}

internal enum ItemKind { Relative, Constant, Auto }

/// <summary>Hijos en horizontal: anchos fijos, automáticos (su ancho natural) y relativos (el resto, a partes).</summary>
internal sealed class Row : Element
{
    public readonly List<(ItemKind Kind, float Size, Slot Slot)> Items = [];
    readonly HashSet<int> done = [];

    float[]? Widths(Ctx c, float w, float h)
    {
        var widths = new float[Items.Count];
        var used = 0f;
        for (var i = 0; i < Items.Count; i++)
        {
            var (kind, size, slot) = Items[i];
            if (kind == ItemKind.Relative) continue;
            if (kind == ItemKind.Auto)
            {
                var p = done.Contains(i) ? Plan.Full(0, 0) : slot.Measure(c, Math.Max(0, w - used), h);
                if (!p.Fits) return null;
                size = p.W;
            }
            widths[i] = size;
            used += size;
        }
        var total = Items.Where(x => x.Kind == ItemKind.Relative).Sum(x => x.Size);
        for (var i = 0; i < Items.Count; i++)
            if (Items[i].Kind == ItemKind.Relative)
                widths[i] = total > 0 ? Math.Max(0, w - used) * Items[i].Size / total : 0;
        return widths;
    }

    public override Plan Measure(Ctx c, float w, float h)
    {
        if (Widths(c, w, h) is not { } widths) return Plan.Wrap;
        float height = 0;
        var partial = false;
        for (var i = 0; i < Items.Count; i++)
        {
            if (done.Contains(i)) continue;
            var p = Items[i].Slot.Measure(c, widths[i], h);
            if (!p.Fits) return Plan.Wrap;
            height = Math.Max(height, p.H);
            partial |= p.Type == Fit.Partial;
        }
        var width = Items.Any(x => x.Kind == ItemKind.Relative) ? w : widths.Sum();
        return new Plan(partial ? Fit.Partial : Fit.Full, width, height);
    }

    public override void Draw(Ctx c, float w, float h)
    {
        if (Widths(c, w, h) is not { } widths) return;
        float x = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var (slot, iw, left) = (Items[i].Slot, widths[i], x);
            x += iw;
            if (done.Contains(i)) continue;
            var p = slot.Measure(c, iw, h);
            if (!p.Fits) continue;
            c.At(left, 0, () => slot.Draw(c, iw, h));
            if (p.Type == Fit.Full) done.Add(i);
        }
    }

    public override void Reset() { done.Clear(); Items.ForEach(i => i.Slot.Reset()); }
    public override void Inherit(TextStyle s) => Items.ForEach(i => i.Slot.Inherit(s));
}

internal sealed class TableCell : Slot, Fluent.ITableCellContainer
{
    public int Span = 1;
}

/// <summary>Tabla de columnas fijas y relativas; una fila que no cabe sigue en la página siguiente (sus celdas
/// se parten como una columna) y la cabecera se repite en cada página.</summary>
internal sealed class Table : Element
{
    public readonly List<(bool Constant, float Size)> Columns = [];
    public readonly List<TableCell> HeaderCells = [];
    public readonly List<TableCell> Cells = [];
    readonly HashSet<TableCell> done = [];   // celdas ya acabadas de la fila que sigue en otra página
    int index;

    public float[] ColumnWidths(float w)
    {
        var fixedW = Columns.Where(x => x.Constant).Sum(x => x.Size);
        var rel = Columns.Where(x => !x.Constant).Sum(x => x.Size);
        return Columns.Select(x => x.Constant ? x.Size : rel > 0 ? Math.Max(0, w - fixedW) * x.Size / rel : 0).ToArray();
    }

    // Reparte las celdas en filas según el número de columnas y lo que abarca cada una.
    List<List<(TableCell Cell, int Col)>> Rows(List<TableCell> cells)
    {
        var rows = new List<List<(TableCell, int)>>();
        var col = Columns.Count;
        foreach (var cell in cells)
        {
            if (col + cell.Span > Columns.Count || rows.Count == 0) { rows.Add([]); col = 0; }
            rows[^1].Add((cell, col));
            col += cell.Span;
        }
        return rows;
    }

    // Cómo cabe lo que queda de una fila (entera, en parte o nada) y su alto.
    Plan RowPlan(Ctx c, List<(TableCell Cell, int Col)> row, float[] widths, float h)
    {
        float rh = 0;
        var partial = false;
        foreach (var (cell, col) in row)
        {
            if (done.Contains(cell)) continue;
            var p = cell.Measure(c, widths.Skip(col).Take(cell.Span).Sum(), h);
            if (!p.Fits) return Plan.Wrap;
            partial |= p.Type == Fit.Partial;
            rh = Math.Max(rh, p.H);
        }
        return new Plan(partial ? Fit.Partial : Fit.Full, 0, rh);
    }

    Plan Walk(Ctx c, float w, float h, bool draw)
    {
        var widths = ColumnWidths(w);
        var lefts = widths.Select((_, i) => widths.Take(i).Sum()).ToArray();
        var width = Columns.Any(x => !x.Constant) ? w : widths.Sum();
        float y = 0;

        // Dibuja lo que queda de la fila; devuelve las celdas que acaban en esta página.
        List<TableCell> DrawRow(List<(TableCell Cell, int Col)> row, float top, float rh)
        {
            var ended = new List<TableCell>();
            foreach (var (cell, col) in row)
            {
                if (done.Contains(cell)) continue;
                var cw = widths.Skip(col).Take(cell.Span).Sum();
                if (cell.Measure(c, cw, rh).Type == Fit.Full) ended.Add(cell);
                c.At(lefts[col], top, () => cell.Draw(c, cw, rh));
            }
            return ended;
        }

        foreach (var row in Rows(HeaderCells))
        {
            if (RowPlan(c, row, widths, h - y) is not { Type: Fit.Full, H: var rh }) return Plan.Wrap;
            if (draw) { DrawRow(row, y, rh); row.ForEach(x => x.Cell.Reset()); }
            y += rh;
        }

        var rows = Rows(Cells);
        var any = false;
        for (var i = index; i < rows.Count; i++)
        {
            var p = RowPlan(c, rows[i], widths, h - y);
            if (!p.Fits) return any ? new Plan(Fit.Partial, width, y) : Plan.Wrap;
            if (draw)
            {
                var ended = DrawRow(rows[i], y, p.H);
                if (p.Type == Fit.Full) { index = i + 1; done.Clear(); } else done.UnionWith(ended);
            }
            y += p.H;
            any = true;
            if (p.Type == Fit.Partial) return new Plan(Fit.Partial, width, y);
        }
        return Plan.Full(width, y);
    }

    public override Plan Measure(Ctx c, float w, float h) => Walk(c, w, h, false);
    public override void Draw(Ctx c, float w, float h) => Walk(c, w, h, true);

    public override void Reset()
    {
        index = 0;
        done.Clear();
        HeaderCells.ForEach(x => x.Reset());
        Cells.ForEach(x => x.Reset());
    }

    public override void Inherit(TextStyle s)
    {
        HeaderCells.ForEach(x => x.Inherit(s));
        Cells.ForEach(x => x.Inherit(s));
    }
}

/// <summary>Capas superpuestas; la principal marca el tamaño, las demás se dibujan debajo o encima en cada página.</summary>
internal sealed class Layers : Element
{
    public readonly List<(Slot Slot, bool Primary)> Items = [];
    Slot Primary => Items.First(x => x.Primary).Slot;

    public override Plan Measure(Ctx c, float w, float h) => Primary.Measure(c, w, h);

    public override void Draw(Ctx c, float w, float h)
    {
        foreach (var (slot, primary) in Items)
        {
            slot.Draw(c, w, h);
            if (!primary) slot.Reset();
        }
    }

    public override void Reset() => Items.ForEach(x => x.Slot.Reset());
    public override void Inherit(TextStyle s) => Items.ForEach(x => x.Slot.Inherit(s));
}

/// <summary>Antes / contenido / después: lo de antes y lo de después se repiten en cada página.</summary>
internal sealed class Decoration : Element
{
    public readonly Slot Before = new(), Content = new(), After = new();

    (Plan B, Plan C, Plan A)? Plans(Ctx c, float w, float h)
    {
        var b = Before.Measure(c, w, h);
        var a = After.Measure(c, w, Math.Max(0, h - b.H));
        if (b.Type != Fit.Full || a.Type != Fit.Full || b.H + a.H > h + Eps) return null;
        var m = Content.Measure(c, w, h - b.H - a.H);
        return m.Fits ? (b, m, a) : null;
    }

    public override Plan Measure(Ctx c, float w, float h) => Plans(c, w, h) is var (b, m, a)
        ? new Plan(m.Type, Math.Max(m.W, Math.Max(b.W, a.W)), b.H + m.H + a.H)
        : Plan.Wrap;

    public override void Draw(Ctx c, float w, float h)
    {
        if (Plans(c, w, h) is not var (b, m, a)) return;
        Before.Draw(c, w, b.H);
        c.At(0, b.H, () => Content.Draw(c, w, m.H));
        c.At(0, b.H + m.H, () => After.Draw(c, w, a.H));
        Before.Reset();
        After.Reset();
    }

    public override void Reset() { Before.Reset(); Content.Reset(); After.Reset(); }
    public override void Inherit(TextStyle s) { Before.Inherit(s); Content.Inherit(s); After.Inherit(s); }
}

internal enum ImageFit { Width, Height, Area }

/// <summary>Imagen de mapa de bits (PNG/JPEG…), escalada sin deformar.</summary>
internal sealed class ImageElement(SKImage image) : Element
{
    public ImageFit Fit = ImageFit.Width;

    (float W, float H) Size(float w, float h)
    {
        float iw = image.Width, ih = image.Height;
        return Fit switch
        {
            ImageFit.Width => (w, w * ih / iw),
            ImageFit.Height => (h * iw / ih, h),
            _ => (Math.Min(w / iw, h / ih) * iw, Math.Min(w / iw, h / ih) * ih),
        };
    }

    public override Plan Measure(Ctx c, float w, float h)
    {
        var (sw, sh) = Size(w, h);
        return sw > w + Eps || sh > h + Eps ? Plan.Wrap : Plan.Full(sw, sh);
    }

    public override void Draw(Ctx c, float w, float h)
    {
        var (sw, sh) = Size(w, h);
        c.Canvas.DrawImage(image, SKRect.Create(0, 0, sw, sh), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
    }
}

/// <summary>Dibujo SVG (Svg.Skia), escalado sin deformar para caber en el hueco.</summary>
internal sealed class SvgElement : Element
{
    readonly SKSvg svg = new();
    readonly SKRect bounds;

    public SvgElement(string markup)
    {
        svg.FromSvg(markup);
        bounds = svg.Picture?.CullRect ?? SKRect.Empty;
    }

    float Scale(float w, float h) => bounds.Width <= 0 || bounds.Height <= 0 ? 0 : Math.Min(w / bounds.Width, h / bounds.Height);

    public override Plan Measure(Ctx c, float w, float h)
    {
        var s = Scale(w, h);
        return Plan.Full(bounds.Width * s, bounds.Height * s);
    }

    public override void Draw(Ctx c, float w, float h)
    {
        var s = Scale(w, h);
        if (s <= 0 || svg.Picture is not { } pic) return;
        c.Canvas.Save();
        c.Canvas.Scale(s);
        c.Canvas.Translate(-bounds.Left, -bounds.Top);
        c.Canvas.DrawPicture(pic);
        c.Canvas.Restore();
    }
}
