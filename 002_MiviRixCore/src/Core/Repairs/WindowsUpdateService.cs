
namespace MiviRix.Core.Repairs;

public sealed record WuInstallResult(string UpdateId, bool Ok, bool RebootRequired, string Message);

/// <summary>
/// Installed re-checks the disk on every read, and earlier ExePaths entries win when several exist.
/// </summary>
public sealed record OemTool(
    string Brand,
    string Name,
    string WingetId,
    string[] ExePaths,
    bool SilentCli,
    string Explanation)
{
    /// <summary>Path encontrado del exe (primero existente). Null si el OEM no esta instalado.</summary>
    public string? Installed => ExePaths.Select(Environment.ExpandEnvironmentVariables).FirstOrDefault(File.Exists);
}
