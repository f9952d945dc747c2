/*
 * Turns raw event-log lines into user-facing issues. Group is the entry point, and each event goes
 * through Match against the static Patterns table. Events that hit no rule are dropped. The
 * matched events are grouped per rule, and each group becomes an EventIssue carrying the rule's
 * texts and fixes plus the event count, the newest time, a possibly raised severity, a technical
 * summary and up to three sample messages. The result is sorted by severity, then by count, both
 * descending.
 */
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;

namespace MiviRix.Core.Events;

/// <summary>One concrete action the user can take for an issue.</summary>
public sealed record FixAction(string Label, FixKind Kind, string Target);

/// <summary>
/// A grouped, translated event-log issue.
/// </summary>
public sealed record EventIssue(
    string Key,
    CheckSeverity Severity,
    string Title,
    string Category,
    int Count,
    DateTimeOffset Last,
    string Explanation,
    string WhatToDo,
    IReadOnlyList<FixAction> Fixes,
    string Technical,
    IReadOnlyList<string> Examples);

/// <summary>
/// Recognises the recurring faults in the Windows event logs and explains them: each rule
/// names the providers and event ids that make it up, how much it matters, what it means,
/// what to do and which fixes to offer. Events that match no rule don't count as a problem.
/// </summary>
public static class PatternEngine
{
    /// <summary>
    /// A rule. Empty <paramref name="Ids"/> = any event of the provider.
    /// <paramref name="EscalateFrom"/>: how many occurrences raise it one level (0 = never).
    /// </summary>
    private sealed record Pattern(string Key, string[] Providers, int[] Ids, CheckSeverity Severity, int EscalateFrom,
        string Title, string Category, string Explanation, string WhatToDo, FixAction[] Fixes);

    /// <summary>
    /// Shorthands that keep the Patterns table readable: Repair wraps a repair id and Page a
    /// view-model name (every page target in the table ends in ViewModel), both stored unchanged as
    /// FixAction.Target.
    /// </summary>
    private static FixAction Repair(string label, string id) => new(label, FixKind.Repair, id);
    private static FixAction Page(string label, string page) => new(label, FixKind.Page, page);

    /// <summary>
    /// The rule table. Match takes the first hit in array order, so a new rule sharing a provider
    /// and id with an earlier one would never fire. Rules with empty Ids (memory, gpu, time) catch
    /// every event of their providers, and an EscalateFrom of 0 keeps the severity fixed whatever
    /// the count. The dcom rule gives its events Ok severity, so they still come out as an issue
    /// marked harmless rather than being dropped as unmatched. Title, Explanation and WhatToDo are
    /// user text in Spanish, with the WhatToDo steps separated by \n.
    /// </summary>
    private static readonly Pattern[] Patterns =
    [
        new("bsod", ["Microsoft-Windows-WER-SystemErrorReporting", "BugCheck"], [1001], CheckSeverity.Critical, 0,
            "Pantallazos azules", "Sistema",
            "Windows se ha detenido con un error grave (pantalla azul) y se ha reiniciado. Casi siempre es un driver, la memoria RAM o el disco.",
            "Actualiza los drivers, sobre todo el de la gráfica y el del chipset.\nPrueba la memoria RAM con el Diagnóstico de memoria de Windows.\nSi sigue pasando, revisa la salud del disco.",
            [Repair("Probar la memoria RAM", "memory-test"), Page("Revisar los drivers", "DriversViewModel"), Repair("Comprobar archivos de Windows", "sfc")]),
        new("memory", ["Microsoft-Windows-MemoryDiagnostics-Results"], [], CheckSeverity.Critical, 0,
            "La prueba de memoria ha encontrado errores", "Memoria",
            "El Diagnóstico de memoria de Windows ha encontrado fallos en la RAM: provoca cierres, pantallazos y archivos dañados.",
            "Prueba los módulos de memoria uno a uno y sustituye el defectuoso.",
            [Repair("Ver el resultado", "memory-result")]),
        new("whea-fatal", ["Microsoft-Windows-WHEA-Logger"], [1, 18, 20, 46], CheckSeverity.Critical, 0,
            "Errores graves de hardware", "Hardware",
            "El procesador, la memoria o una ranura PCIe ha informado de un error que no se ha podido corregir.",
            "Quita el overclock o los perfiles XMP/EXPO si los hay.\nVigila las temperaturas.\nSi se repite, hay que revisar la pieza que indica el detalle.",
            [Page("Ver temperaturas", "DashboardViewModel"), Repair("Probar la memoria RAM", "memory-test")]),
        new("whea", ["Microsoft-Windows-WHEA-Logger"], [17, 19, 47], CheckSeverity.Warning, 20,
            "Errores de hardware corregidos", "Hardware",
            "El hardware ha tenido errores que él mismo ha corregido. Unos pocos no importan; muchos avisan de una pieza que empieza a fallar.",
            "Si son muchos, actualiza la BIOS y el driver del chipset, y quita el overclock si lo hay.",
            [Page("Revisar los drivers", "DriversViewModel")]),
        new("disk", ["Disk"], [7, 11], CheckSeverity.Critical, 0,
            "Errores del disco", "Disco",
            "Windows no ha podido leer o escribir en el disco (sectores dañados o errores del controlador). Es el aviso más serio de que el disco puede fallar.",
            "Haz una copia de tus archivos cuanto antes.\nComprueba la salud del disco y cámbialo si empeora.",
            [Repair("Comprobar disco", "chkdsk-scan"), Page("Hacer una copia", "BackupViewModel")]),
        new("disk-retry", ["Disk", "storahci", "stornvme", "iaStorAC", "iaStorA", "iaStorAVC"], [51, 129, 153], CheckSeverity.Warning, 20,
            "El disco tarda en responder", "Disco",
            "Windows ha tenido que repetir o reiniciar operaciones con el disco. Puede ser el cable, el puerto, el driver del controlador o el propio disco.",
            "Revisa la salud del disco.\nEn equipos de sobremesa, cambia el cable SATA o el puerto.\nActualiza el driver del controlador de almacenamiento.",
            [Repair("Comprobar disco", "chkdsk-scan"), Page("Revisar los drivers", "DriversViewModel")]),
        new("filesystem", ["Ntfs", "Microsoft-Windows-Ntfs"], [55, 98, 137], CheckSeverity.Warning, 3,
            "Sistema de archivos dañado", "Disco",
            "Windows ha encontrado datos dañados en la estructura del disco (no en el disco físico).",
            "Comprueba el disco y, si lo pide, repáralo al reiniciar.",
            [Repair("Comprobar disco", "chkdsk-scan"), Repair("Reparar al reiniciar", "chkdsk-boot")]),
        new("power", ["Microsoft-Windows-Kernel-Power", "EventLog"], [41, 6008], CheckSeverity.Warning, 5,
            "Apagados inesperados", "Energía",
            "El equipo se ha apagado o reiniciado sin cerrar Windows: un corte de luz, mantener pulsado el botón, la batería agotada, la fuente de alimentación o la temperatura.",
            "Si no fue un corte de luz ni el botón, vigila las temperaturas.\nEn sobremesa, revisa la fuente de alimentación; en portátiles, la batería y el cargador.",
            [Page("Ver temperaturas", "DashboardViewModel")]),
        new("gpu", ["Display", "nvlddmkm", "amdkmdag", "amdwddmg", "igfx", "igfxn"], [], CheckSeverity.Warning, 10,
            "La tarjeta gráfica deja de responder", "Gráfica",
            "El driver de la gráfica se ha bloqueado y Windows lo ha reiniciado (la pantalla parpadea o se queda negra unos segundos).",
            "Instala el driver de la gráfica desde la web de su fabricante.\nSi pasa jugando, vigila la temperatura de la gráfica.",
            [Repair("Web de drivers de la gráfica", "gpu-drivers"), Page("Revisar los drivers", "DriversViewModel")]),
        new("update", ["Microsoft-Windows-WindowsUpdateClient"], [20, 25, 31], CheckSeverity.Warning, 0,
            "Actualizaciones de Windows que fallan", "Windows Update",
            "Windows Update no ha podido instalar o descargar algunas actualizaciones.",
            "Reinicia Windows Update desde cero y vuelve a buscar actualizaciones.\nSi sigue fallando, repara la imagen de Windows.",
            [Repair("Reiniciar Windows Update", "wu-reset"), Repair("Reparar imagen de Windows", "dism-restore")]),
        new("driverload", ["Service Control Manager", "Microsoft-Windows-Kernel-PnP"], [7026, 219, 411], CheckSeverity.Warning, 0,
            "Drivers que no cargan", "Drivers",
            "Algún driver no se ha podido cargar al arrancar: el dispositivo puede no funcionar o funcionar a medias.",
            "Mira qué dispositivos tienen problemas y reinstala su driver.",
            [Repair("Dispositivos con problemas", "driver-problems"), Page("Revisar los drivers", "DriversViewModel")]),
        new("service", ["Service Control Manager"], [7000, 7001, 7009, 7011, 7022, 7023, 7024, 7031, 7034], CheckSeverity.Warning, 0,
            "Servicios que fallan", "Servicios",
            "Algún servicio de Windows o de un programa no ha arrancado o se ha detenido de golpe.",
            "Si el servicio es de un programa que ya no usas, desinstálalo.\nSi es de Windows, comprueba los archivos de Windows.",
            [Repair("Comprobar archivos de Windows", "sfc")]),
        new("network", ["Tcpip", "Microsoft-Windows-Dhcp-Client"], [4199, 1001], CheckSeverity.Warning, 0,
            "Problemas de conexión de red", "Red",
            "Hay otro equipo con la misma dirección IP o el router no ha dado dirección a este equipo.",
            "Renueva la IP; si se repite, reinicia el router o restablece la red.",
            [Repair("Renovar la IP", "ip-renew"), Repair("Restablecer la red", "network-reset")]),
        new("appcrash", ["Application Error", "Application Hang", ".NET Runtime"], [1000, 1002, 1026], CheckSeverity.Info, 10,
            "Programas que se cierran de golpe", "Programas",
            "Algún programa se ha cerrado solo o se ha quedado colgado. El detalle dice cuál.",
            "Actualiza el programa que falla; si es siempre el mismo, reinstálalo.",
            [Page("Actualizar programas", "AppsViewModel")]),
        new("dns", ["Microsoft-Windows-DNS-Client"], [1014], CheckSeverity.Info, 50,
            "Nombres de web que tardan en resolverse", "Red",
            "El servidor DNS ha tardado en contestar. Pasa de vez en cuando en cualquier red.",
            "Si las webs tardan en empezar a cargar, vacía la caché DNS o cambia los DNS del router.",
            [Repair("Vaciar la caché DNS", "dns-flush")]),
        new("time", ["Microsoft-Windows-Time-Service"], [], CheckSeverity.Info, 0,
            "La hora no se ha podido sincronizar", "Sistema",
            "Windows no ha podido poner en hora el reloj por internet. Lo vuelve a intentar solo.",
            "Solo importa si la hora del equipo está mal.",
            []),
        new("dcom", ["Microsoft-Windows-DistributedCOM"], [10010, 10016], CheckSeverity.Ok, 0,
            "Avisos de permisos DCOM", "Sistema",
            "Windows los anota continuamente y Microsoft indica que se pueden ignorar: no causan fallos.",
            "Nada.",
            []),
    ];

    /// <summary>
    /// The provider is compared case-insensitively and the id exactly. Example: a Display event
    /// with id 4101 matches gpu because its Ids are empty, while a Disk event with id 51 fails disk
    /// (7, 11) and lands on disk-retry.
    /// </summary>
    private static Pattern? Match(SoftwareInventory.EventLine e) => Patterns.FirstOrDefault(p =>
        p.Providers.Contains(e.Provider, StringComparer.OrdinalIgnoreCase) && (p.Ids.Length == 0 || p.Ids.Contains(e.Id)));

    /// <summary>
    /// Groups the events by rule: how many, the latest, sample messages and the severity
    /// (one level up when it repeats a lot). Most severe and most repeated first.
    /// </summary>
    public static IReadOnlyList<EventIssue> Group(IEnumerable<SoftwareInventory.EventLine> events) => events
        .Select(e => (Event: e, Pattern: Match(e)))
        .Where(x => x.Pattern != null)
        .GroupBy(x => x.Pattern!)
        .Select(g =>
        {
            // g.Key is the matched table entry itself, so every event in the group came from the
            // same rule.
            var p = g.Key;
            // Newest first, so list[0] is the latest event; the list is never empty because a
            // group exists only for events that matched.
            var list = g.Select(x => x.Event).OrderByDescending(e => e.Time).ToList();
            // Reaching the threshold raises the rule one step, Info to Warning and Warning to
            // Critical, while Critical and Ok stay as they are. Example: whea (Warning, 20) stays
            // Warning at 19 corrected errors and becomes Critical at 20, and dns (Info, 50) needs
            // 50 events to become Warning.
            var severity = p.EscalateFrom > 0 && list.Count >= p.EscalateFrom
                ? p.Severity switch { CheckSeverity.Info => CheckSeverity.Warning, CheckSeverity.Warning => CheckSeverity.Critical, var same => same }
                : p.Severity;
            // Distinct providers (case-insensitive), then the distinct ids in ascending order.
            // Example: Disk events with ids 153, 129, 153 give "Disk · evento 129, 153".
            var technical = string.Join(", ", list.Select(e => e.Provider).Distinct(StringComparer.OrdinalIgnoreCase))
                + " · evento " + string.Join(", ", list.Select(e => e.Id).Distinct().Order());
            // Up to three sample lines: only the first line of each message is kept and blank ones
            // are skipped. Because the list is newest first, DistinctBy keeps the latest time for
            // a repeated text. Each sample is the time as day/month/year hours:minutes, then " · "
            // and the text.
            var examples = list
                .Select(e => (e.Time, Text: e.Message.Split('\n')[0].Trim()))
                .Where(x => x.Text.Length > 0)
                .DistinctBy(x => x.Text)
                .Take(3)
                .Select(x => $"{x.Time:dd/MM/yyyy HH:mm} · {x.Text}")
                .ToList();
            // Count covers every matched event, not just the samples. new DateTimeOffset(DateTime)
            // takes its offset from the DateTime's Kind: zero for Utc, the local offset for Local
            // or Unspecified.
            return new EventIssue(p.Key, severity, p.Title, p.Category, list.Count, new DateTimeOffset(list[0].Time),
                p.Explanation, p.WhatToDo, p.Fixes, technical, examples);
        })
        .OrderByDescending(i => i.Severity)
        .ThenByDescending(i => i.Count)
        .ToList();
}
