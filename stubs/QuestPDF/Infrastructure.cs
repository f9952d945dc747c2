// Sustituto de QuestPDF para MiviRix (QuestPDF no se sirve aquí): tipos básicos que nombran los informes
// (licencia, unidades, colores, estilo de texto, interfaces de documento y contenedor). Escrito a partir de
// las llamadas de MiviRix, no del código de QuestPDF.
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    /// <summary>Ajustes globales: solo la licencia, que los informes fijan en su constructor estático.</summary>
    public static class Settings
    {
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community, Professional }

    public enum Unit { Point, Millimetre }

    public enum ImageFormat { Png }

    public sealed class ImageGenerationSettings
    {
        public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;
        public int RasterDpi { get; set; } = 144;
    }

    /// <summary>Color ARGB; se escribe como "#RRGGBB" (o "#AARRGGBB").</summary>
    public readonly struct Color
    {
        internal uint Argb { get; }
        internal Color(uint argb) => Argb = argb;

        public static implicit operator Color(string hex)
        {
            var h = hex.TrimStart('#');
            var v = Convert.ToUInt32(h, 16);
            return new Color(h.Length <= 6 ? 0xFF000000 | v : v);
        }

        internal bool IsTransparent => Argb >> 24 == 0;
    }

    /// <summary>Un hueco del árbol de maquetación que admite un solo hijo.</summary>
    public interface IContainer { }

    /// <summary>Documento listo para generar (PDF o imágenes).</summary>
    public interface IDocument { }

    public interface IDocumentContainer
    {
        void Page(Action<Fluent.PageDescriptor> page);
    }

    /// <summary>Estilo de texto; los valores sin fijar se heredan del contenedor.</summary>
    public sealed record TextStyle
    {
        internal float? Size { get; init; }
        internal Color? Color { get; init; }
        internal int? Weight { get; init; }
        internal float? Spacing { get; init; }
        internal float? Height { get; init; }

        internal static TextStyle Default { get; } = new();

        public TextStyle FontSize(float value) => this with { Size = value };
        public TextStyle FontColor(Color color) => this with { Color = color };
        public TextStyle Bold() => this with { Weight = 700 };
        public TextStyle LineHeight(float? factor) => this with { Height = factor };

        /// <summary>Este estilo encima de <paramref name="b"/>.</summary>
        internal TextStyle Over(TextStyle b) => new()
        {
            Size = Size ?? b.Size, Color = Color ?? b.Color, Weight = Weight ?? b.Weight,
            Spacing = Spacing ?? b.Spacing, Height = Height ?? b.Height,
        };
    }
}
