using System.Runtime.InteropServices;

namespace MiviRix.Core.Tools;

/// <summary>
/// Resolución de herramientas del sistema.
/// </summary>
public static class SystemTools
{
    private static readonly string Windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
    private static readonly string System32 = NativeSystem.System32;

    /// <summary>
    /// Maps a bare tool name to a full path under the Windows or System32 folders; throws on null,
    /// empty or whitespace input.
    /// </summary>
    public static string Resolve(string tool)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(tool);
        // A fully qualified path comes back unchanged, skipping the character check and the .exe
        // suffix.
        if (Path.IsPathFullyQualified(tool))
        {
            return tool;
        }
        // Separators, drive colons and wildcards are refused, so "sub\x" throws instead of
        // resolving outside the chosen folder.
        if (tool.IndexOfAny(['\\', '/', ':', '*', '?', '"', '<', '>', '|']) >= 0)
        {
            throw new ArgumentException($"Nombre de herramienta no válido: {tool}", nameof(tool));
        }
        // "Notepad" becomes "Notepad.exe"; "cmd.EXE" is kept as is.
        string file = tool.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? tool : tool + ".exe";
        // Lowercased only for matching; the default branch keeps the caller's casing.
        return file.ToLowerInvariant() switch
        {
            "explorer.exe" => Path.Combine(Windows, "explorer.exe"),
            "winget.exe" => Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "WindowsApps", "winget.exe"),
            // Forma canónica, no el alias del PATH: algunos hosts lanzan procesos con un PATH
            // sin %SystemRoot%\System32\WindowsPowerShell\v1.0 y el alias se resuelve como
            // "comando inexistente" (o abre el Microsoft Store).
            "powershell.exe" => Path.Combine(System32, "WindowsPowerShell", "v1.0", "powershell.exe"),
            _ => Path.Combine(System32, file)
        };
    }
}
