namespace MiviRix.Core.Hardware;

/// <summary>Uso del disco: tamaños legibles.</summary>
public static partial class DiskUsage
{
    /// <summary>Tamaño en bytes como texto corto, como los de las copias ("12 MB", "1,5 GB").</summary>
    public static string Size(long bytes) => Maintenance.BackupManager.Size(bytes);
}
