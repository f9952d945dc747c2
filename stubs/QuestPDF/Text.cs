// Sustituto de QuestPDF para MiviRix: el texto. Tramos con estilo, enlaces y números de página; se parte
// en líneas por palabras (el espacio duro no parte), se recorta con ClampLines y sigue en la página
// siguiente por líneas. Fuentes del sistema, con otra del sistema para los caracteres que falten.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Elements;

internal sealed class Span
{
    public string Text = "";
    public Func<Ctx, string>? Dynamic;
    public string? Url;
    public TextStyle Own = new();
    public TextStyle Style = new();
}

/// <summary>Fuentes del sistema: la primera familia conocida que exista (Windows o Linux), si no la de por defecto.</summary>
internal static class Fonts
{
    static readonly string? Family = new[] { "Segoe UI", "Arial", "Helvetica", "DejaVu Sans", "Liberation Sans", "Noto Sans" }
        .FirstOrDefault(f => SKFontManager.Default.MatchFamily(f) != null);
    static readonly Dictionary<int, SKTypeface> Cache = [];

    static SKTypeface Get(int weight)
    {
        lock (Cache)
        {
            if (Cache.TryGetValue(weight, out var tf)) return tf;
            var style = new SKFontStyle(weight, (int)SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
            tf = (Family is null ? null : SKFontManager.Default.MatchFamily(Family, style))
                 ?? SKTypeface.FromFamilyName(null, style) ?? SKTypeface.Default;
            return Cache[weight] = tf;
        }
    }

    /// <summary>Fuente para una palabra: la normal, o una del sistema que tenga el carácter que falta.</summary>
    public static SKFont For(Res s, string word)
    {
        var tf = Get(s.Weight);
        var font = Font(tf, s);
        if (font.ContainsGlyphs(word)) return font;
        foreach (var rune in word.EnumerateRunes())
        {
            if (font.ContainsGlyph(rune.Value)) continue;
            if (SKFontManager.Default.MatchCharacter(Family, tf.FontStyle, null, rune.Value) is { } fb) return Font(fb, s);
            break;
        }
        return font;
    }

    static readonly Dictionary<(SKTypeface, float, bool), SKFont> Sized = [];

    static SKFont Font(SKTypeface tf, Res s)
    {
        var bold = s.Weight >= 600 && tf.FontWeight < 600;
        lock (Sized)
        {
            if (!Sized.TryGetValue((tf, s.Size, bold), out var f))
                Sized[(tf, s.Size, bold)] = f = new SKFont(tf, s.Size) { Subpixel = true, LinearMetrics = true, Hinting = SKFontHinting.None, Embolden = bold };
            return f;
        }
    }
}

/// <summary>Estilo resuelto (con los valores de QuestPDF por defecto).</summary>
internal readonly record struct Res(float Size, SKColor Color, int Weight, float Spacing, float? Height)
{
    public static Res Of(TextStyle s) => new(s.Size ?? 12, s.Color is { } c ? Ctx.Sk(c) : SKColors.Black, s.Weight ?? 400, s.Spacing ?? 0, s.Height);
}

internal sealed record Frag(string Text, SKFont Font, Res Style, float X, float W, string? Url);

internal sealed class Line
{
    public readonly List<Frag> Frags = [];
    public float Width, Height, Baseline;

    public void Grow(Res s, SKFont f)
    {
        var m = f.Metrics;
        var natural = -m.Ascent + m.Descent + m.Leading;
        var lh = s.Height is { } k ? s.Size * k : natural;
        Height = Math.Max(Height, lh);
        Baseline = Math.Max(Baseline, (lh - natural) / 2 + m.Leading / 2 - m.Ascent);
    }
}

internal sealed class TextBlock : Element
{
    public readonly List<Span> Spans = [];
    public Func<TextStyle, TextStyle>? DefaultStyle;
    public int? Clamp;
    public string Ellipsis = "…";
    int index;
    (float W, int Page, int Total, List<Line> Lines)? cache;

    public override void Inherit(TextStyle s)
    {
        var b = DefaultStyle?.Invoke(s) ?? s;
        foreach (var span in Spans) span.Style = span.Own.Over(b);
    }

    static float Measure(SKFont f, Res s, string t) => f.MeasureText(t) + s.Spacing * s.Size * t.Length;

    List<Line> Layout(Ctx c, float width)
    {
        var dynamic = Spans.Any(s => s.Dynamic != null);
        if (cache is { } k && Math.Abs(k.W - width) < Eps && (!dynamic || (k.Page == c.Page && k.Total == c.Total)))
            return k.Lines;

        var lines = new List<Line> { new() };
        var x = 0f;
        Frag? pending = null;  // espacios entre palabras aún sin colocar
        var wrapped = false;   // la línea actual empezó por un salto automático

        void NewLine(bool auto) { lines[^1].Width = x; lines.Add(new()); x = 0; pending = null; wrapped = auto; }

        void Place(string word, SKFont f, Res s, string? url)
        {
            var ww = Measure(f, s, word);
            var gap = pending?.W ?? 0;
            if (lines[^1].Frags.Count > 0 && x + gap + ww > width + Eps) NewLine(true);
            else
            {
                // Los espacios entre palabras también se dibujan: así el texto del PDF los lleva.
                if (pending != null && lines[^1].Frags.Count > 0) lines[^1].Frags.Add(pending with { X = x });
                x += gap;
            }
            pending = null;
            if (ww > width + Eps && lines[^1].Frags.Count == 0)
            {
                // Palabra más ancha que la línea: se corta por caracteres.
                var start = 0;
                for (var i = 1; i <= word.Length; i++)
                {
                    if (i < word.Length && Measure(f, s, word[start..(i + 1)]) <= width) continue;
                    var piece = word[start..i];
                    var pw = Measure(f, s, piece);
                    lines[^1].Frags.Add(new Frag(piece, f, s, 0, pw, url));
                    lines[^1].Grow(s, f);
                    x = pw;
                    start = i;
                    if (i < word.Length) NewLine(true);
                }
                return;
            }
            lines[^1].Frags.Add(new Frag(word, f, s, x, ww, url));
            lines[^1].Grow(s, f);
            x += ww;
        }

        foreach (var span in Spans)
        {
            var s = Res.Of(span.Style);
            var text = (span.Dynamic?.Invoke(c) ?? span.Text).Replace("\r\n", "\n").Replace('\t', ' ');
            var i = 0;
            while (i < text.Length)
            {
                var ch = text[i];
                if (ch == '\n')
                {
                    lines[^1].Grow(s, Fonts.For(s, " "));
                    NewLine(false);
                    i++;
                    continue;
                }
                var j = i;
                if (ch == ' ')
                {
                    while (j < text.Length && text[j] == ' ') j++;
                    if (!(wrapped && lines[^1].Frags.Count == 0))
                    {
                        var f = Fonts.For(s, " ");
                        var sp = text[i..j];
                        pending = new Frag((pending?.Text ?? "") + sp, f, s, 0, (pending?.W ?? 0) + Measure(f, s, sp), null);
                        lines[^1].Grow(s, f);
                    }
                }
                else
                {
                    while (j < text.Length && text[j] is not (' ' or '\n')) j++;
                    var word = text[i..j];
                    Place(word, Fonts.For(s, word), s, span.Url);
                }
                i = j;
            }
        }
        lines[^1].Width = x;
        if (lines[^1].Frags.Count == 0 && lines[^1].Height == 0) lines.RemoveAt(lines.Count - 1);

        if (Clamp is { } n && lines.Count > n)
        {
            lines.RemoveRange(n, lines.Count - n);
            if (n > 0) AddEllipsis(lines[^1], width);
        }

        cache = (width, c.Page, c.Total, lines);
        return lines;
    }

    // Recorta la última línea hasta que quepan los puntos suspensivos.
    void AddEllipsis(Line line, float width)
    {
        if (line.Frags.Count == 0) return;
        var last = line.Frags[^1];
        var ew = Measure(last.Font, last.Style, Ellipsis);
        while (line.Frags.Count > 0)
        {
            last = line.Frags[^1];
            if (last.X + last.W + ew <= width + Eps) break;
            var t = last.Text[..^1].TrimEnd();
            line.Frags.RemoveAt(line.Frags.Count - 1);
            if (t.Length > 0) line.Frags.Add(last with { Text = t, W = Measure(last.Font, last.Style, t) });
        }
        var end = line.Frags.Count > 0 ? line.Frags[^1].X + line.Frags[^1].W : 0;
        line.Frags.Add(new Frag(Ellipsis, last.Font, last.Style, end, ew, last.Url));
        line.Width = end + ew;
    }

    // Líneas que caben desde la actual.
    (int Count, float W, float H) Fitting(List<Line> lines, float h)
    {
        float y = 0, w = 0;
        var n = 0;
        for (var i = index; i < lines.Count && y + lines[i].Height <= h + Eps; i++, n++)
        {
            y += lines[i].Height;
            w = Math.Max(w, lines[i].Width);
        }
        return (n, w, y);
    }

    public override Plan Measure(Ctx c, float w, float h)
    {
        var lines = Layout(c, w);
        if (index >= lines.Count) return Plan.Full(0, 0);
        var (n, fw, fh) = Fitting(lines, h);
        if (n == 0) return Plan.Wrap;
        return new Plan(index + n == lines.Count ? Fit.Full : Fit.Partial, fw, fh);
    }

    public override void Draw(Ctx c, float w, float h)
    {
        var lines = Layout(c, w);
        var (n, _, _) = Fitting(lines, h);
        var y = 0f;
        using var paint = new SKPaint { IsAntialias = true };
        foreach (var line in lines.Skip(index).Take(n))
        {
            foreach (var f in line.Frags)
            {
                paint.Color = f.Style.Color;
                var baseline = y + line.Baseline;
                if (f.Style.Spacing == 0)
                    c.Canvas.DrawText(f.Text, f.X, baseline, SKTextAlign.Left, f.Font, paint);
                else
                {
                    var cx = f.X;
                    foreach (var ch in f.Text.EnumerateRunes())
                    {
                        var s = ch.ToString();
                        c.Canvas.DrawText(s, cx, baseline, SKTextAlign.Left, f.Font, paint);
                        cx += Measure(f.Font, f.Style, s);
                    }
                }
                if (f.Url != null && c.Pdf)
                    c.Canvas.DrawUrlAnnotation(SKRect.Create(f.X, y, f.W, line.Height), f.Url);
            }
            y += line.Height;
        }
        index += n;
    }

    public override void Reset() => index = 0;
}
