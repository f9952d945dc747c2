using Microsoft.Win32;

namespace MiviRix.Core;

/// <summary>
/// Datos del sistema independientes de la arquitectura del programa.
///
/// Un ejecutable de 32 bits que corre en un Windows de 64 ve SysWOW64 en
/// Environment.GetFolderPath(System), la carpeta de programas de x86 y la vista de 32 bits
/// del registro. Aquí se obtienen las del sistema nativo.
/// </summary>
public static class NativeSystem
{
    /// <summary>Arquitectura de Windows distinta de la del proceso.</summary>
    public static bool IsWow64 { get; } =
        Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;

    /// <summary>La System32 del sistema nativo, no la del proceso.</summary>
    public static string System32 { get; } = IsWow64
        ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative")
        : Environment.GetFolderPath(Environment.SpecialFolder.System);

    /// <summary>Carpeta de programas de 64 bits. Un 32 bits ve la de x86 en SpecialFolder.</summary>
    public static string ProgramFiles { get; } = ProgramFiles64();

    static string ProgramFiles64()
    {
        string? p = Environment.GetEnvironmentVariable("ProgramW6432");
        return p is { Length: > 0 } ? p : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
    }

    /// <summary>
    /// HKLM de la vista nativa: la predeterminada en Windows de 32 bits, la de 64 en los demás.
    /// </summary>
    public static RegistryKey LocalMachine { get; } = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
        Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default);

    /// <summary>"64 bits" / "32 bits": la arquitectura del programa, para el panel Ayuda.</summary>
    public static string EditionText => Environment.Is64BitProcess ? "64 bits" : "32 bits";
}
