using Microsoft.Win32;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Repairs;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Hardware;

/// <summary>
/// El driver de sensores PawnIO: sin él no se leen las temperaturas ni las frecuencias del
/// procesador. Se instala desde el catálogo oficial de winget, que lo descarga de su autor.
/// </summary>
public static class DriverSupport
{
    private static readonly WingetApp PawnIo = new("namazso.PawnIO", "PawnIO", "Drivers",
        "Driver firmado para leer los sensores del procesador y de la placa.", "pawnio.eu");

    private const string Website = "https://pawnio.eu";

    /// <summary>Si MiviRix está abierto como administrador (los sensores y las herramientas de disco lo necesitan).</summary>
    public static bool IsElevated() => ActionLog.IsElevated;

    /// <summary>¿Está el servicio del driver registrado en Windows?</summary>
    public static bool IsPawnIoInstalled()
    {
        try
        {
            using var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey(@"SYSTEM\CurrentControlSet\Services\PawnIO");
            return key is not null;
        }
        catch (Exception ex) when (ex is PlatformNotSupportedException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            return false;
        }
    }

    /// <summary>Instala PawnIO con winget. Devuelve si ha quedado instalado y qué decir al usuario.</summary>
    public static async Task<(bool ok, string message)> InstallPawnIoAsync(CancellationToken ct = default)
    {
        if (IsPawnIoInstalled())
            return (true, "El driver de sensores ya está instalado.");
        if (!WingetManager.IsAvailable)
            return (false, "Para instalarlo hace falta winget (el Instalador de aplicaciones de Microsoft). Instálalo desde la web de PawnIO.");

        var r = await WingetManager.InstallAsync(PawnIo, null, ct);
        ActionLog.Note("Driver de sensores PawnIO: " + WingetManager.Describe(r));
        return IsPawnIoInstalled()
            ? (true, "Driver de sensores instalado. Cierra y vuelve a abrir MiviRix para leer las temperaturas.")
            : (false, "No se ha podido instalar el driver de sensores: " + WingetManager.Describe(r));
    }

    /// <summary>Abre la web de PawnIO, con la descarga y las instrucciones.</summary>
    public static void OpenPawnIoWebsite()
    {
        if (ShellLauncher.Open(Website, ActionLog.IsElevated) is { } error)
            Diagnostics.Report("web de PawnIO", new InvalidOperationException(error));
    }
}
