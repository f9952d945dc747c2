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

    /// <summary>
    /// Guarda el registro completo de una reparación (qué, con qué parámetro, resultado y la
    /// transcripción de cada comando con sus códigos) en un archivo propio, y lo anota en el
    /// registro de acciones. Devuelve la ruta del archivo, o null si no se ha podido escribir.
    /// </summary>
    public static string? Write(RepairDefinition definition, string? parameter, RepairOutcome outcome,
        IReadOnlyList<CommandResult> results)
    {
        Note($"Reparación: {definition.Name} · {outcome.Status} · {outcome.Message}");
        try
        {
            var folder = FolderFor(Environment.MachineName);
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, $"{DateTime.Now:yyyy-MM-dd_HHmmss}_{definition.Id}.log");
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Reparación: {definition.Name} ({definition.Id})");
            sb.AppendLine($"Categoría:  {definition.Category}");
            sb.AppendLine($"Orden:      {definition.CommandText.Replace("{0}", parameter ?? "")}");
            if (!string.IsNullOrEmpty(parameter)) sb.AppendLine($"Parámetro:  {parameter}");
            sb.AppendLine($"Equipo:     {Environment.MachineName} · administrador: {(IsElevated ? "sí" : "no")}");
            sb.AppendLine($"Fecha:      {DateTime.Now:dd/MM/yyyy HH:mm:ss}");
            sb.AppendLine($"Resultado:  {outcome.Status} · {outcome.Message}");
            if (outcome.RequiresRestart) sb.AppendLine("Hace falta reiniciar para completarla.");
            if (outcome.Technical.Length > 0) sb.AppendLine($"Detalle:    {outcome.Technical}");
            foreach (var r in results)
            {
                sb.AppendLine();
                sb.AppendLine($"> {r.Command} {r.Arguments}".TrimEnd());
                sb.AppendLine($"  {r.StartTime:HH:mm:ss} - {r.EndTime:HH:mm:ss} · código {r.ExitCode} (0x{r.ExitCode:X8})"
                    + (r.TimedOut ? " · tiempo máximo superado" : "") + (r.Cancelled ? " · cancelado" : ""));
                if (r.StandardOutput.Length > 0) sb.AppendLine(r.StandardOutput);
                if (r.StandardError.Length > 0) sb.AppendLine("[error] " + r.StandardError);
            }
            File.WriteAllText(file, sb.ToString());
            return file;
        }
        catch (Exception e)
        {
            Diagnostics.Report("registro de reparación", e);
            return null;
        }
    }
}
