using System.Runtime.InteropServices;
using MiviRix.Core.Repairs;

namespace MiviRix.Core.Maintenance;

/// <summary>winget (el gestor de paquetes de Windows): si está y para qué arquitectura instala.</summary>
public static partial class WingetManager
{
    /// <summary>¿Está winget instalado para este usuario?</summary>
    public static bool IsAvailable => CommandRunner.IsAvailable("winget");

    public static bool IsArm => RuntimeInformation.OSArchitecture == Architecture.Arm64;

    public static bool Is64Bit => Environment.Is64BitOperatingSystem;

    /// <summary>Arquitectura del Windows, como la muestra winget.</summary>
    public static string ArchText => IsArm ? "ARM64" : Is64Bit ? "x64" : "x86";
}
