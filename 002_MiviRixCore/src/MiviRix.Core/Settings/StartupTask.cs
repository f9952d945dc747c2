/*
 * Manages a Task Scheduler logon task that starts the program with highest privileges 30 seconds
 * after sign-in, passing StartArgument. BuildCreateArgs checks its inputs and builds the schtasks
 * argument list. The async methods run schtasks through CommandRunner and report the outcome
 * instead of throwing.
 */
using MiviRix.Core.Repairs;

namespace MiviRix.Core.Settings;

/// <summary>Iniciar con Windows usando una Tarea Programada al iniciar sesión,
/// con privilegios máximos y 30 segundos de retardo.</summary>
public static class StartupTask
{
    /// <summary>
    /// The backslash places the task in a MiviRix folder. Create, delete and query all use this one
    /// name, so they must agree.
    /// </summary>
    public const string TaskName = "MiviRix\\Iniciar con Windows";
    public const string StartArgument = "--inicio";

    public static IReadOnlyList<string> BuildCreateArgs(string exePath, string user)
    {
        // The path ends up inside quotes in the /TR value, so a quote or a line break would split
        // that command. For example, C:\Apps\MiviRix.exe becomes "C:\Apps\MiviRix.exe" --inicio.
        if (string.IsNullOrWhiteSpace(exePath) ||
            !Path.IsPathFullyQualified(exePath) ||
            exePath.IndexOfAny(['"', '\r', '\n', '%']) >= 0 ||
            !exePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Ruta del programa no válida para una tarea de inicio.", nameof(exePath));
        if (string.IsNullOrWhiteSpace(user) || user.IndexOfAny(['"', '\r', '\n']) >= 0)
            throw new ArgumentException("Usuario no válido.", nameof(user));
        // /F replaces an existing task of the same name, so enabling twice just overwrites it.
        // /DELAY uses the mmmm:ss format, so 0000:30 means 30 seconds.
        return
        [
            "/Create", "/F", "/TN", TaskName, "/SC", "ONLOGON", "/RU", user, "/IT", "/RL", "HIGHEST",
            "/DELAY", "0000:30",
            "/TR", "\"" + exePath + "\" " + StartArgument
        ];
    }

    public static async Task<(bool Ok, string Message)> EnableAsync(string exePath)
    {
        try
        {
            var user = Environment.UserDomainName + "\\" + Environment.UserName;
            var r = await CommandRunner.RunAsync(new CommandSpec("schtasks",
                BuildCreateArgs(exePath, user), TimeSpan.FromSeconds(30), OutputKind.Oem));
            return r.Success
                ? (true, "MiviRix se abrirá minimizado 30 segundos después de iniciar sesión.")
                : (false, "Windows no ha aceptado la tarea de inicio: " + r.Output.Trim());
        }
        catch (Exception ex) { return (false, ex.Message); }
    }

    /// <summary>
    /// Only an exception yields Ok false. A schtasks failure still counts as success with a
    /// different message.
    /// </summary>
    public static async Task<(bool Ok, string Message)> DisableAsync()
    {
        try
        {
            var r = await CommandRunner.RunAsync(new CommandSpec("schtasks",
                ["/Delete", "/F", "/TN", TaskName], TimeSpan.FromSeconds(30), OutputKind.Oem));
            // Borrar lo que no existe también vale: el estado final es el que el técnico pidió.
            return (true, r.Success ? "Ya no se iniciará con Windows." : "No habia tarea de inicio: MiviRix no se inicia con Windows.");
        }
        catch (Exception ex) { return (false, ex.Message); }
    }

    /// <summary>
    /// A successful /Query means the task exists. Any failure, including an exception, reads as
    /// disabled.
    /// </summary>
    public static async Task<bool> IsEnabledAsync()
    {
        try
        {
            var r = await CommandRunner.RunAsync(new CommandSpec("schtasks",
                ["/Query", "/TN", TaskName], TimeSpan.FromSeconds(15), OutputKind.Oem));
            return r.Success;
        }
        catch { return false; }
    }
}
