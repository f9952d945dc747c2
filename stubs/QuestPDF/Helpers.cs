// Sustituto de QuestPDF para MiviRix: colores con nombre y tamaños de página que usan los informes.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

public static class Colors
{
    public static readonly Color White = new(0xFFFFFFFF);
    public static readonly Color Transparent = new(0x00000000);
}

/// <summary>Tamaño de página en puntos (1/72 de pulgada).</summary>
public sealed class PageSize
{
    internal float Width { get; }
    internal float Height { get; }

    public PageSize(float width, float height, Unit unit = Unit.Point)
    {
        Width = Units.Pt(width, unit);
        Height = Units.Pt(height, unit);
    }
}

public static class PageSizes
{
    public static PageSize A4 => new(210, 297, Unit.Millimetre);
}

internal static class Units
{
    internal static float Pt(float value, Unit unit) => unit == Unit.Millimetre ? value * 72f / 25.4f : value;
}
