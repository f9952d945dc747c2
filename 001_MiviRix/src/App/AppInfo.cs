using System.Reflection;
using System.Security.Principal;

namespace MiviRix.App;

public static class AppInfo
{
    /// <summary>
    /// Identidad de la aplicación. Estos nombres no se traducen.
    /// </summary>
    public const string ProductName = "MiviRix";
    public const string Company = "GarriNor BCN";
    public const string Tagline = "Diagnóstico y telemetría de hardware";

    public static string Version { get; } =
        Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "1.0.0";

    /// <summary>
    /// Si MiviRix está abierto como administrador.
    /// </summary>
    public static bool IsElevated { get; } = new WindowsPrincipal(WindowsIdentity.GetCurrent())
        .IsInRole(WindowsBuiltInRole.Administrator);
}
