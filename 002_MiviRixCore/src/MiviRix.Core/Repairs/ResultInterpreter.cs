using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace MiviRix.Core.Repairs;

/// <summary>
/// Traduce la salida técnica de las herramientas de Windows (en español e inglés) a un
/// mensaje útil. El comando y su código van siempre al detalle.
/// </summary>
public static partial class ResultInterpreter
{
    /// <summary>
    /// Códigos conocidos de estas herramientas y su explicación. Un código que no esté
    /// aquí se muestra con su número.
    /// </summary>
    private static readonly Dictionary<uint, string> Known = new()
    {
        [0x800F081Fu] = "Windows no ha encontrado los archivos necesarios para completar la reparación.",
        [0x800F0906u] = "No se han podido descargar los archivos de reparación: comprueba la conexión a internet.",
        [0x800F0907u] = "Una directiva de la empresa impide descargar los archivos de reparación.",
        [0x800F0954u] = "No se ha podido contactar con Windows Update (directiva de empresa o servidor WSUS).",
        [0x800F0915u] = "La reparación necesita una imagen de Windows como origen.",
        [0x800F0922u] = "No se ha podido completar: falta espacio en la partición reservada del sistema o hay una VPN activa.",
        [0x8024402Cu] = "No se puede conectar con el servidor de actualizaciones (proxy o DNS).",
        [0x80070005u] = "Acceso denegado: hace falta ejecutar MiviRix como administrador.",
        [0x000002E4u] = "Hace falta ejecutar MiviRix como administrador.",
        [0x00000005u] = "Acceso denegado: hace falta ejecutar MiviRix como administrador.",
        [0x00000057u] = "Opción no compatible con esta versión de Windows.",
        [0x000005B4u] = "Tiempo de espera agotado.",
    };

    /// <summary>Texto del catálogo para un código, o <c>null</c> si no está en el catálogo.</summary>
    public static string? Explain(int code) =>
        Known.TryGetValue(unchecked((uint)code), out var text) ? text : null;

    /// <summary>
    /// "X8" prints a negative exit code as its unsigned bit pattern. For example, -1 is shown as
    /// 0xFFFFFFFF, matching the catalog keys.
    /// </summary>
    private static string Tech(CommandResult r) => $"{r.Command} {r.Arguments} · código {r.ExitCode} (0x{r.ExitCode:X8})";

    // Minúsculas y sin tildes, para comparar la salida igual en español y en inglés.
    internal static string Norm(string s)
    {
        // FormD splits an accented letter into its base letter plus a combining mark. Dropping the
        // marks turns "reparación" into "reparacion" and "dañados" into "danados". That is why
        // every pattern is written without accents.
        var d = s.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(d.Length);
        foreach (var c in d)
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                sb.Append(char.ToLowerInvariant(c));
        return sb.ToString();
    }

    /// <summary>
    /// Contains is an ordinal comparison, so patterns must already be lowercase and without
    /// accents.
    /// </summary>
    private static bool Has(string text, params string[] any) => any.Any(text.Contains);

    /// <summary>Interpretación por defecto según el estado y el código de salida.</summary>
    public static RepairOutcome Default(CommandResult r)
    {
        // Cancelled is checked before TimedOut and the exit code, because a stopped process still
        // reports an exit code.
        if (r.Cancelled) return new RepairOutcome(RepairStatus.Atencion, "Cancelado.", Tech(r));
        if (r.TimedOut) return new RepairOutcome(RepairStatus.Problema, "No ha terminado en el tiempo máximo y se ha detenido.", Tech(r));
        // Exit code 0 always counts as success, whatever the output says.
        if (r.ExitCode == 0)
            return new RepairOutcome(RepairStatus.Correcto, "Completado correctamente.", Tech(r));
        // An elevation message in the output overrides the catalog text for the exit code.
        if (NeedsAdmin(r)) return new RepairOutcome(RepairStatus.Problema, "Hace falta ejecutar MiviRix como administrador.", Tech(r));
        return new RepairOutcome(RepairStatus.Problema, Explain(r.ExitCode) ?? $"Ha terminado con el código {r.ExitCode}. Revisa el detalle.", Tech(r));
    }

    // Mensajes de consola que piden ejecutar como administrador.
    private static bool NeedsAdmin(CommandResult r)
    {
        var text = Norm(r.Output);
        return Has(text, "debe ser administrador", "must be an administrator", "privilegios elevados",
                        "elevated permissions", "acceso denegado", "access is denied",
                        "requiere elevacion", "requires elevation");
    }

    /// <summary>Resultado neutro: se enseña la salida intacta, no se juzga.</summary>
    public static RepairOutcome Info(CommandResult r) => r.ExitCode != 0 && r.StandardOutput.Length <= 0
        ? Default(r)
        : new RepairOutcome(RepairStatus.Info, "Resultado listo: lo tienes debajo.", Tech(r));

    /// <summary>
    /// sfc /scannow: estados en castellano y en inglés, comparados sin tildes. Tras una
    /// reparación conviene reiniciar (el archivo corregido puede estar cargado en memoria).
    /// </summary>
    public static RepairOutcome Sfc(CommandResult r)
    {
        // Text is matched before the exit code, so a recognised status wins even when sfc returns
        // a nonzero code.
        var t = Norm(r.Output);
        if (Has(t, "no encontro ninguna infraccion", "did not find any integrity violations"))
            return new RepairOutcome(RepairStatus.Correcto, "No se han encontrado archivos de Windows danados.", Tech(r));
        if (Has(t, "los reparo correctamente", "successfully repaired"))
            return new RepairOutcome(RepairStatus.Correcto, "Habia archivos de Windows danados y se han reparado. Conviene reiniciar.", Tech(r), RequiresRestart: true);
        if (Has(t, "no pudo corregir", "unable to fix"))
            return new RepairOutcome(RepairStatus.Problema, "Hay archivos danados que no se han podido reparar: ejecuta \"Reparar imagen de Windows\" y después vuelve a comprobar.", Tech(r));
        // The final argument means a restart is required.
        if (Has(t, "requiere reiniciar", "requires reboot", "reparacion del sistema pendiente", "repair pending"))
            return new RepairOutcome(RepairStatus.Atencion, "Hay una reparación pendiente: reinicia Windows y vuelve a ejecutar la comprobación.", Tech(r), true);
        if (Has(t, "no pudo realizar", "could not perform"))
            return new RepairOutcome(RepairStatus.Problema, "Windows no ha podido hacer la comprobación: reinicia y vuelve a probar, o ejecuta antes \"Reparar imagen de Windows\".", Tech(r));
        return r.ExitCode != 0 ? Default(r) : new RepairOutcome(RepairStatus.Correcto, "Comprobación terminada. Revisa el detalle.", Tech(r));
    }

    /// <summary>DISM (CheckHealth/RestoreHealth): "está dañada y se puede reparar" vs "está dañada y no se puede reparar".</summary>
    public static RepairOutcome Dism(CommandResult r)
    {
        var t = Norm(r.Output);
        // Unlike sfc, a nonzero exit code here ends the check before any text is read.
        if (r.ExitCode != 0) return Default(r);
        // "no se puede reparar" contains "se puede reparar", so the unrepairable case must be
        // tested before the repairable one.
        if (Has(t, "no se puede reparar", "not repairable"))
            return new RepairOutcome(RepairStatus.Critico, "La imagen de Windows esta danada y no se puede reparar: hará falta reparar Windows con una instalación en el sitio.", Tech(r));
        if (Has(t, "se puede reparar", "is repairable"))
            return new RepairOutcome(RepairStatus.Atencion, "La imagen de Windows tiene danos reparables: ejecuta \"Reparar imagen de Windows\".", Tech(r));
        if (Has(t, "no se detecto", "no component store corruption"))
            return new RepairOutcome(RepairStatus.Correcto, "La imagen de Windows esta sana.", Tech(r));
        if (Has(t, "restauracion se completo", "restore operation completed"))
            return new RepairOutcome(RepairStatus.Correcto, "Imagen de Windows reparada. Ahora vuelve a ejecutar \"Comprobar archivos de Windows\".", Tech(r));
        return new RepairOutcome(RepairStatus.Correcto, "Operación completada correctamente.", Tech(r));
    }

    /// <summary>chkdsk sin /f: 0=sano,1=corregido,2=limpieza,3=no corregible con Windows en marcha.</summary>
    public static RepairOutcome ChkdskScan(CommandResult r) => r.ExitCode switch
    {
        0 => new RepairOutcome(RepairStatus.Correcto, "Sin errores en el sistema de archivos.", Tech(r)),
        1 => new RepairOutcome(RepairStatus.Correcto, "Se han encontrado y corregido errores en línea.", Tech(r)),
        2 => new RepairOutcome(RepairStatus.Correcto, "Comprobación terminada: Windows ha hecho una pequeña limpieza.", Tech(r)),
        3 => new RepairOutcome(RepairStatus.Problema, "Hay errores que no se pueden corregir con Windows en marcha: usa \"Reparar sistema de archivos al reiniciar\".", Tech(r)),
        _ => Default(r),
    };

    /// <summary>"(X% perdidos)" (castellano) / "(X% loss)" (inglés).</summary>
    public static RepairOutcome Ping(CommandResult r)
    {
        // For example, "(25% perdidos)" and "(25% loss)" both give 25. At most three digits are
        // read, so int.Parse cannot overflow.
        var m = LossRegex().Match(r.StandardOutput);
        // With no loss figure in the output, exit code 0 is read as 0% loss and any other code as
        // 100%.
        var loss = m.Success ? int.Parse(m.Groups[1].Value) : (r.ExitCode == 0 ? 0 : 100);
        return loss switch
        {
            0 => new RepairOutcome(RepairStatus.Correcto, "Responde sin perdidas.", Tech(r)),
            100 => new RepairOutcome(RepairStatus.Problema, "No responde: sin conexión con ese destino, o bloquea el ping.", Tech(r)),
            _ => new RepairOutcome(RepairStatus.Atencion, $"Responde, pero se pierden el {loss}% de los paquetes: conexión inestable.", Tech(r)),
        };
    }

    /// <summary>Pasos cuyo efecto real necesita reiniciar Windows.</summary>
    public static RepairOutcome NeedsRestart(CommandResult r)
        => r.ExitCode != 0 ? Default(r) : new RepairOutcome(RepairStatus.Correcto, "Hecho. Reinicia Windows para que tenga efecto.", Tech(r), RequiresRestart: true);

    [GeneratedRegex(@"\((\d{1,3})\s?%")]
    private static partial Regex LossRegex();
}
