namespace MiviRix.App;

/// <summary>
/// Modo pendrive: cuando MiviRix se ejecuta desde una unidad extraíble, los ajustes, el historial y los
/// informes se guardan junto al programa, en el USB, y no se deja nada en el equipo del cliente.
/// </summary>
public static class PortableMode
{
    private static readonly string ProgramFolder = Path.GetDirectoryName(Environment.ProcessPath) ?? "";
    private static readonly DriveInfo? Drive = DriveOf(ProgramFolder);

    /// <summary>El programa está en una unidad extraíble (pendrive o disco USB).</summary>
    public static bool IsActive { get; } = Drive?.DriveType == DriveType.Removable;

    /// <summary>Letra de la unidad, por ejemplo "E:".</summary>
    public static string DriveName => Drive?.Name.TrimEnd('\\', '/') ?? "";

    /// <summary>Carpeta de datos en el USB, junto al programa.</summary>
    public static string DataFolder => Path.Combine(ProgramFolder, "MiviRix datos");

    /// <summary>Carpeta de los informes en el USB, junto al programa.</summary>
    public static string ReportsFolder => Path.Combine(ProgramFolder, "Informes");

    private static DriveInfo? DriveOf(string folder)
    {
        try { return Path.GetPathRoot(folder) is { Length: > 0 } root ? new DriveInfo(root) : null; }
        catch { return null; }
    }
}
