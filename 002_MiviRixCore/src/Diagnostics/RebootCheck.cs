using Microsoft.Win32;
using MiviRix.Core.Localization;

namespace MiviRix.Core.Tools;

/// <summary>Resultado de la comprobación de reinicio.</summary>
public sealed record RebootAdvice(bool Recommended, int DaysUp, bool UpdatesPending, string Title, string Text);

/// <summary>
/// El tiempo encendido es una de las causas más baratas y más olvidadas de los fallos fantasma.
/// Apagar NO vale: Windows usa el inicio rápido y en realidad hiberna, así que apagar y volver
/// a encender reaplica la misma sesión. Hay que reiniciar de verdad.
/// </summary>
public static class RebootCheck
{
    /// <summary>Días encendido a partir de los cuales se avisa.</summary>
    public const int DaysThreshold = 7;

    public static RebootAdvice Evaluate(TimeSpan uptime, bool updatesPending)
    {
        // The cast truncates, so 6.9 days counts as 6 and gives no warning. The threshold is
        // reached only after seven full days.
        var days = (int)uptime.TotalDays;

        // Un update instalado y a medias (reinicio pendiente) pesa más que los días.
        if (updatesPending)
            return new RebootAdvice(
                Recommended: true, DaysUp: days, UpdatesPending: true,
                Title: "Windows necesita reiniciar",
                Text: "Hay actualizaciones instaladas que no se aplican hasta reiniciar. Guarda lo que tengas abierto y reinicia cuando puedas.");

        if (days >= DaysThreshold)
            return new RebootAdvice(
                Recommended: true, DaysUp: days, UpdatesPending: false,
                Title: string.Format(Tr.T("Llevas {0} días sin reiniciar"), days),
                Text: "Apagar no cuenta: Windows guarda la sesión con el inicio rápido. Reinicia de vez en cuando para que el equipo vaya fino.");

        // Title and Text are empty only here, when no reboot is recommended.
        return new RebootAdvice(false, days, false, "", "");
    }

    /// <summary>Comprueba el equipo de verdad: tiempo encendido y actualizaciones a medias.</summary>
    public static RebootAdvice Evaluate()
        => Evaluate(TimeSpan.FromMilliseconds(Environment.TickCount64), UpdatesPending());

    /// <summary>True si Windows Update ha dejado algo a medias y pide reinicio.</summary>
    public static bool UpdatesPending()
    {
        // Any exception while opening the keys, such as missing access, makes this report no
        // pending updates.
        try
        {
            // The 64-bit view is forced so that a 32-bit process reads the real keys rather than
            // the redirected ones.
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

            using var wu = baseKey.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");
            // Only the existence of the key matters; its values are never read.
            if (wu is not null) return true;

            using var cbs = baseKey.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending");
            return cbs is not null;
        }
        catch
        {
            return false; // si no se puede leer, mejor no avisar de más
        }
    }
}
