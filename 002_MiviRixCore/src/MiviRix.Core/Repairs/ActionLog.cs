using System.Security.Principal;

namespace MiviRix.Core.Repairs;

/// <summary>
/// Registro de lo que MiviRix hace en el equipo (reparaciones, drivers, inicio de Windows…),
/// en una carpeta por equipo dentro de los logs, para poder revisarlo o entregarlo al cliente.
/// </summary>
public static class ActionLog
{
    /// <summary>Si MiviRix está abierto como administrador.</summary>
    public static bool IsElevated { get; } = ReadElevated();

    private static bool ReadElevated()
    {
        try { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        catch { return false; }
    }

    /// <summary>Carpeta del registro de un equipo.</summary>
    public static string FolderFor(string machine) => Path.Combine(AppData.Logs, "Acciones", machine);

    /// <summary>Anota una acción suelta, con fecha y hora, en el registro de este equipo.</summary>
    public static void Note(string text)
    {
        try
        {
            var folder = FolderFor(Environment.MachineName);
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "acciones.log"),
                $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {text}{Environment.NewLine}");
        }
        catch (Exception e) { Diagnostics.Report("registro de acciones", e); }
    }
}
