namespace MiviRix.Core.Hardware;

/// <summary>Uso del disco: tamaños legibles.</summary>
public static partial class DiskUsage
{
    private static readonly string[] Units = ["B", "KB", "MB", "GB", "TB", "PB"];

    /// <summary>Tamaño en bytes como texto corto ("512 B", "1,5 GB").</summary>
    public static string Size(long bytes)
    {
        double v = Math.Max(0, bytes);
        var i = 0;
        while (v >= 1024 && i < Units.Length - 1) { v /= 1024; i++; }
        return i == 0 ? $"{v:0} {Units[i]}" : $"{v:0.#} {Units[i]}";
    }
}
