/*
 * Turns already-collected status objects into InfoSection lists, each with a title, an optional
 * subtitle and label/value rows carrying a CheckSeverity, so screens and the report share the same
 * wording and thresholds. Network builds one section per non-Bluetooth adapter and then puts the
 * Wi-Fi antenna section in front of them. It appends Bluetooth, and adds the speed test and
 * connection test only when that data exists. System emits a fixed sequence of sections from a
 * SystemReport, and Office returns a single section. Small helpers turn numbers into text, and
 * every call builds fresh lists with no shared state.
 */
using System.Globalization;
using MiviRix.Core.Hardware;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;

namespace MiviRix.Core.Reports;

/// <summary>
/// Lo mismo que muestran las pantallas, pero ya traducido a filas de titulo
/// y valor, para llevarlo al informe sin duplicar el calculo.
/// </summary>
public static class InfoSections
{
    /// <summary>
    /// Read from Tr.Culture on every access, so a later culture change in Tr applies to later
    /// calls; here it only formats the WHEA count, while the interpolated strings use the thread's
    /// current culture.
    /// </summary>
    private static CultureInfo Es => Tr.Culture;
    /// <summary>
    /// Red, Wi-Fi y conexiones: un bloque por adaptador (sin los Bluetooth),
    /// con la ANTENA WI-FI delante y detras BLUETOOTH, TEST DE VELOCIDAD y
    /// PRUEBA DE CONEXIÓN.
    /// </summary>
    public static IReadOnlyList<InfoSection> Network(NetworkStatus n)
    {
        // A null status yields no sections at all, not even the Wi-Fi one.
        if (n is null) return Array.Empty<InfoSection>();

        var sections = new List<InfoSection>();

        // Bluetooth adapters are skipped because Bluetooth gets its own section from n.Bluetooth
        // below; any Kind other than "Wi-Fi" is labelled as a cable card.
        foreach (var a in n.Adapters.Where(h => h.Kind != "Bluetooth"))
        {
            var rows = new List<InfoRow>
            {
                new("Tipo", a.Kind == "Wi-Fi" ? "Wi-Fi (inalámbrica)" : "Ethernet (cable)"),
                new("Marca / modelo", a.Description),
                new("Estado", a.Connected ? "Conectada" : "Desconectada",
                    a.Connected ? CheckSeverity.Ok : CheckSeverity.Info),
            };
            // The slow check needs all four conditions: Ethernet, under 1000 Mbps, "Gb" in the
            // description and no "Fast". For example, "Ethernet 2.5GbE" at 100 Mbps becomes a
            // Warning, while "Fast Ethernet" at 100 Mbps stays Ok.
            if (a.LinkSpeedMbps is double mbps)
            {
                // Una tarjeta Gigabit por debajo de 1000 Mbps suele ser el cable o el conector.
                bool slow = a.Kind == "Ethernet" && mbps < 1000
                    && a.Description.Contains("Gb", StringComparison.OrdinalIgnoreCase)
                    && !a.Description.Contains("Fast", StringComparison.OrdinalIgnoreCase);
                // Speed picks the unit, so 2500 is shown as "2.5 Gbps" and 100 as "100 Mbps".
                rows.Add(new("Velocidad del enlace",
                             Speed(mbps) + (slow ? "  (tarjeta Gigabit funcionando a menos: revisar cable o router)" : ""),
                             slow ? CheckSeverity.Warning : CheckSeverity.Ok));
            }
            // The MAC row is always added here; if the value is empty it is dropped by the filter
            // applied when the section is built.
            rows.Add(new("Dirección MAC", a.Mac));
            if (a.IpAddresses.Length > 0) rows.Add(new("Dirección IP", a.IpAddresses));
            if (a.Gateway.Length > 0) rows.Add(new("Puerta de enlace (router)", a.Gateway));
            if (a.Dns.Length > 0) rows.Add(new("Servidores DNS", a.Dns));
            // The DHCP row needs both a known DHCP flag and an active connection, so a
            // disconnected adapter never shows how it would be addressed.
            if (a.Dhcp is bool dhcp && a.Connected) rows.Add(new("Configuración IP", dhcp ? "Automática (DHCP)" : "Manual (IP fija)"));
            // The driver date is appended in parentheses only when it is non-empty, and a missing
            // version hides the date too.
            if (a.DriverVersion.Length > 0) rows.Add(new("Driver", a.DriverVersion + (a.DriverDate.Length > 0 ? $" ({a.DriverDate})" : "")));

            // The subtitle joins brand and name with " · " and skips empty parts. Rows with an
            // empty Value are removed so unknown fields never show as blank lines.
            sections.Add(new InfoSection
            {
                Title = a.Kind == "Wi-Fi" ? "TARJETA WI-FI" : "TARJETA DE RED",
                Subtitle = string.Join(" · ", new[] { a.Brand, a.Name }.Where(x => x.Length > 0)),
                Rows = rows.Where(r => r.Value.Length > 0).ToList(),
            });
        }

        // The Wi-Fi block is built even when no adapters were listed, and n.Wifi is used without a
        // null check.
        var w = n.Wifi;
        var wifi = new List<InfoRow>();
        // With no Wi-Fi card the antenna section carries only this informational row.
        if (!w.HasAdapter)
        {
            wifi.Add(new("Antena Wi-Fi", "No se detecta ninguna tarjeta Wi-Fi en este equipo", CheckSeverity.Info));
        }
        else
        {
            wifi.Add(new("Tarjeta", w.AdapterName));
            if (w.Generation.Length > 0) wifi.Add(new("Generación soportada", w.Generation));
            if (w.SupportedStandards.Length > 0) wifi.Add(new("Estandares soportados", w.SupportedStandards));
            if (w.Connected)
            {
                wifi.Add(new("Red conectada", w.Ssid));
                // Signal severity is Warning below 40, Info from 40 to 59 and Ok from 60. For
                // example, 55 gives "55% (regular)" with Info, and 70 gives "70% (buena)" with Ok.
                if (w.SignalPercent is int pct)
                    wifi.Add(new("Intensidad de señal", $"{pct}% ({SignalText(pct)})",
                        pct < 40 ? CheckSeverity.Warning : pct < 60 ? CheckSeverity.Info : CheckSeverity.Ok));
                // The standard in use is followed by its generation, as in "802.11ax (Wi-Fi 6)".
                // Any string that Generation does not match exactly is shown as "antiguo".
                if (w.RadioType.Length > 0) wifi.Add(new("Estandar en uso", $"{w.RadioType} ({Generation(w.RadioType)})"));
                if (w.Band.Length > 0) wifi.Add(new("Banda / canal", w.Band + (w.Channel is int ch ? $" · canal {ch}" : "")));
                // When TransmitMbps is null the receive figure is reused, so rx 300 with no
                // transmit value reads "300 / 300 Mbps".
                if (w.ReceiveMbps is double rx)
                    wifi.Add(new("Velocidad (recepción / envio)", $"{rx:0} / {w.TransmitMbps ?? rx:0} Mbps"));
                // The prefix checks ignore case, and "Abiert" catches the Spanish form of open
                // networks. WEP or open networks are a Warning and everything else is Ok.
                if (w.Authentication.Length > 0)
                    wifi.Add(new("Seguridad", w.Authentication,
                        w.Authentication.StartsWith("WEP", StringComparison.OrdinalIgnoreCase)
                        || w.Authentication.StartsWith("Open", StringComparison.OrdinalIgnoreCase)
                        || w.Authentication.StartsWith("Abiert", StringComparison.OrdinalIgnoreCase)
                            ? CheckSeverity.Warning : CheckSeverity.Ok));
                if (w.Bssid.Length > 0) wifi.Add(new("Punto de acceso (BSSID)", w.Bssid));
            }
            else
            {
                wifi.Add(new("Estado", "No conectada a ninguna red Wi-Fi", CheckSeverity.Info));
            }
        }
        // Inserting at index 0 after the adapter loop puts the antenna section first however many
        // adapters exist; the SSID is used as the subtitle only while connected.
        sections.Insert(0, new InfoSection
        {
            Title = "ANTENA WI-FI",
            Subtitle = w.Connected ? w.Ssid : "",
            Rows = wifi.Where(r => r.Value.Length > 0).ToList()
        });

        // The Bluetooth section is always added. Each string becomes one row, and a case-sensitive
        // match on "problemas" marks it as a Warning; an empty list gives a single Info row.
        sections.Add(new InfoSection
        {
            Title = "BLUETOOTH",
            Rows = n.Bluetooth.Count > 0
                ? n.Bluetooth.Select(b => new InfoRow("Adaptador", b,
                    b.Contains("problemas") ? CheckSeverity.Warning : CheckSeverity.Ok)).ToList()
                : new List<InfoRow> { new("Adaptador", "No se detecta Bluetooth", CheckSeverity.Info) },
        });

        // This section is added only when a speed test result exists. An error row comes first,
        // and loss and server rows are added even when no speed was measured.
        if (n.SpeedTest is { } speed)
        {
            var rows = new List<InfoRow>();
            if (speed.Error.Length > 0) rows.Add(new("Resultado", speed.Error, CheckSeverity.Warning));
            // Speed test thresholds: download under 10 Mbps, upload under 3 Mbps, average ping
            // over 100 ms, jitter over 30 ms and loss of 5% or more each give a Warning.
            if (speed.DownloadMbps is double down)
                rows.Add(new("Velocidad de bajada", $"{down:0.0} Mbps",
                    down < 10 ? CheckSeverity.Warning : CheckSeverity.Ok));
            if (speed.UploadMbps is double up)
                rows.Add(new("Velocidad de subida", $"{up:0.0} Mbps",
                    up < 3 ? CheckSeverity.Warning : CheckSeverity.Ok));
            if (speed.PingAvgMs is double ping)
                rows.Add(new("Latencia (ping)", $"{ping:0} ms (min {speed.PingMinMs:0} / max {speed.PingMaxMs:0})",
                    ping > 100 ? CheckSeverity.Warning : CheckSeverity.Ok));
            if (speed.JitterMs is double jitter)
                rows.Add(new("Variación (jitter)", $"{jitter:0.0} ms",
                    jitter > 30 ? CheckSeverity.Warning : CheckSeverity.Ok));
            rows.Add(new("Paquetes perdidos", $"{speed.LossPercent:0}%",
                    speed.LossPercent >= 5 ? CheckSeverity.Warning : CheckSeverity.Ok));
            rows.Add(new("Servidor", speed.Server));
            sections.Add(new InfoSection
            {
                Title = "TEST DE VELOCIDAD",
                Subtitle = $"Medido a las {speed.Date:HH:mm}",
                Rows = rows
            });
        }

        // Every ping target becomes one row, and the section is added only when at least one ping
        // was recorded.
        if (n.Pings.Count > 0)
        {
            sections.Add(new InfoSection
            {
                Title = "PRUEBA DE CONEXIÓN",
                Subtitle = $"Medida a las {n.CollectedAt:HH:mm}",
                Rows = n.Pings.Select(p =>
                {
                    // No replies is Critical whatever the other figures. Otherwise, 25% loss or
                    // more, or an average over 150 ms, is a Warning; for example 200 ms with 0%
                    // loss is a Warning.
                    string value = p.Received == 0
                        ? "Sin respuesta"
                        : $"{p.AverageMs:0} ms · {p.LossPercent:0}% perdidos";
                    var severity = p.Received == 0
                        ? CheckSeverity.Critical
                        : p.LossPercent >= 25 || p.AverageMs > 150
                            ? CheckSeverity.Warning
                            : CheckSeverity.Ok;
                    return new InfoRow(p.Label, value, severity);
                }).ToList(),
            });
        }

        return sections;
    }

    /// <summary>
    /// From 1000 upward the value is shown in Gbps with at most one decimal, so 1000 gives "1
    /// Gbps"; below that it is rounded to whole Mbps.
    /// </summary>
    private static string Speed(double mbps) => mbps >= 1000 ? $"{mbps / 1000:0.#} Gbps" : $"{mbps:0} Mbps";

    /// <summary>
    /// The 40 and 60 bounds match the severity bands used for the signal row in Network, so
    /// "regular" always pairs with Info.
    /// </summary>
    private static string SignalText(int s) =>
        s < 40 ? "debil" : s < 60 ? "regular" : s < 80 ? "buena" : "excelente";

    /// <summary>802.11n por 4, ac por 5, ax por 6 y be por 7.</summary>
    private static string Generation(string radio) => radio switch
    {
        "802.11be" => "Wi-Fi 7",
        "802.11ax" => "Wi-Fi 6",
        "802.11ac" => "Wi-Fi 5",
        "802.11n" => "Wi-Fi 4",
        _ => "antiguo",
    };

    /// <summary>
    /// A null status means the check has not finished, so a neutral "Comprobando..." row is shown.
    /// Unlike Network, these rows are not filtered for empty values.
    /// </summary>
    public static InfoSection Office(OfficeStatus? o)
    {
        var rows = new List<InfoRow>();
        if (o is null) rows.Add(new("Office", "Comprobando..."));
        else if (!o.Installed) rows.Add(new("Office", "No hay Microsoft Office instalado", CheckSeverity.Info));
        else
        {
            if (o.Version.Length > 0) rows.Add(new("Instalado", o.Version));
            if (o.Licenses.Count == 0)
                rows.Add(new("Licencia", "No se ha podido leer la licencia de Office", CheckSeverity.Info));
            // Each licence becomes one row whose value joins status, channel and partial key while
            // skipping empty parts, for example "Activa · Retail · clave ...X1Y2Z". A licence that
            // is not activated is a Warning.
            foreach (var lic in o.Licenses)
                rows.Add(new(lic.Product.Length > 0 ? lic.Product : "Licencia",
                    string.Join(" · ", new[]
                    {
                        lic.StatusText,
                        lic.Channel,
                        lic.PartialKey.Length > 0 ? "clave ..." + lic.PartialKey : ""
                    }.Where(x => x.Length > 0)),
                    lic.Activated ? CheckSeverity.Ok : CheckSeverity.Warning));
        }
        return new InfoSection { Title = "MICROSOFT OFFICE", Rows = rows };
    }

    /// <summary>
    /// Errores de Windows y actualizaciones: lo que un tecnico mira antes de
    /// devolver un equipo o instalarle nada.
    /// </summary>
    public static IReadOnlyList<InfoSection> System(SystemReport r)
    {
        // A null report yields no sections.
        if (r is null) return Array.Empty<InfoSection>();

        var sections = new List<InfoSection>();

        var ev = r.Events;
        var events = new List<InfoRow>();
        // Unreadable events still produce the section, with ev.Days in its subtitle and a single
        // hint to run as administrator.
        if (!ev.Available)
            events.Add(new("Registro de eventos", "No se ha podido leer (abre MiviRix como administrador)", CheckSeverity.Info));
        else
        {
            // Blue screens are Ok at 0, Warning at 1 or 2 and Critical at 3 or more. The last date
            // and the stop code appear only when the count is above zero.
            events.Add(new("Pantallazos azules", ev.BlueScreens == 0 ? "Ninguno" :
                $"{ev.BlueScreens} · último el {ev.LastBlueScreen:dd/MM/yyyy HH:mm}" +
                (ev.LastBlueScreenCode.Length > 0 ? $" (codigo {ev.LastBlueScreenCode})" : ""),
                ev.BlueScreens == 0 ? CheckSeverity.Ok : ev.BlueScreens >= 3 ? CheckSeverity.Critical : CheckSeverity.Warning));
            // Unexpected shutdowns are graded more softly: 1 or 2 is Info and 3 or more is a
            // Warning.
            events.Add(new("Apagados inesperados", ev.UnexpectedShutdowns == 0 ? "Ninguno" :
                $"{ev.UnexpectedShutdowns} · último el {ev.LastUnexpectedShutdown:dd/MM/yyyy HH:mm}",
                ev.UnexpectedShutdowns == 0 ? CheckSeverity.Ok : ev.UnexpectedShutdowns >= 3 ? CheckSeverity.Warning : CheckSeverity.Info));
            // Disk errors are a Warning from 1 to 4 and Critical from 5. When the count was
            // capped, "o más" is added, as in "50 o más".
            events.Add(new("Errores de disco", ev.DiskErrors == 0 ? "Ninguno" :
                $"{ev.DiskErrors}{(ev.DiskErrorsCapped ? " o más" : "")} · último el {ev.LastDiskError:dd/MM/yyyy HH:mm}",
                ev.DiskErrors == 0 ? CheckSeverity.Ok : ev.DiskErrors >= 5 ? CheckSeverity.Critical : CheckSeverity.Warning));
            events.Add(new("Errores de hardware (WHEA)", ev.HardwareErrors == 0 ? "Ninguno" : ev.HardwareErrors.ToString(Es),
                ev.HardwareErrors == 0 ? CheckSeverity.Ok : CheckSeverity.Warning));
            // All crashing programs are folded into one Info row, written as "path (count)" and
            // separated by commas.
            if (ev.AppCrashes.Count > 0)
                events.Add(new("Programas que se cierran solos", string.Join(", ",
                    ev.AppCrashes.Select(c => $"{c.Path} ({c.Crashes})")), CheckSeverity.Info));
        }
        sections.Add(new InfoSection { Title = "ERRORES RECIENTES DE WINDOWS", Subtitle = $"Últimos {ev.Days} días", Rows = events });

        var updates = new List<InfoRow>();
        if (r.LastUpdate is { } last)
        {
            // Age is measured from local now, and the display rounds while the comparison does
            // not. For example, 45.3 days shows "hace 45 días" but is a Warning, because it is
            // over 45; anything over 90 days is Critical.
            double days = (DateTimeOffset.Now - last).TotalDays;
            updates.Add(new("Última actualización instalada", $"{last:dd/MM/yyyy} ({r.LastUpdateTitle}) · hace {days:0} días",
                days > 90 ? CheckSeverity.Critical : days > 45 ? CheckSeverity.Warning : CheckSeverity.Ok));
        }
        // A null pending count adds no row. Otherwise at most the first 4 titles are listed after
        // the count.
        if (r.PendingUpdates is int pending)
            updates.Add(new("Actualizaciones pendientes", pending == 0 ? "Ninguna, el equipo esta al día" :
                $"{pending}: {string.Join("; ", r.PendingUpdateTitles.Take(4))}",
                pending == 0 ? CheckSeverity.Ok : CheckSeverity.Warning));
        // No row is added when the count is unknown. Zero restore points is a Warning and any
        // positive count is Ok.
        if (r.RestorePoints is not null)
            updates.Add(new("Puntos de restauración",
                r.RestorePoints is > 0 ? $"{r.RestorePoints} · último el {r.LastRestorePoint:dd/MM/yyyy}" :
                "Ninguno (protección del sistema desactivada o sin puntos)",
                r.RestorePoints is > 0 ? CheckSeverity.Ok : CheckSeverity.Warning));
        sections.Add(new InfoSection { Title = "ACTUALIZACIONES Y RESTAURACIÓN", Rows = updates });

        var backup = r.Backup;
        // OneDrive is Ok only when it protects Desktop and Documents. Being signed in without that
        // protection is only Info.
        var safety = new List<InfoRow>
        {
            new("OneDrive", !backup.OneDriveSignedIn ? "Sin sesión iniciada"
                : backup.OneDriveProtectsFolders ? "Escritorio y Documentos se copian a la nube"
                : "Sesión iniciada, pero Escritorio y Documentos no se copian",
                backup.OneDriveProtectsFolders ? CheckSeverity.Ok : CheckSeverity.Info),
            new("Historial de archivos", backup.FileHistoryOn
                ? $"Activado · última copia el {backup.FileHistoryLast:dd/MM/yyyy}" : "Desactivado",
                backup.FileHistoryOn ? CheckSeverity.Ok : CheckSeverity.Info),
        };
        // The missing-backup Warning is driven by HasAnyBackup, not by the two rows above.
        if (!backup.HasAnyBackup)
            safety.Add(new("Copia de tus archivos", "Ninguna: si falla el disco se pierden fotos y documentos", CheckSeverity.Warning));
        // A last boot over 120 seconds is a Warning. The average and sample count are shown
        // exactly as the report provides them.
        if (r.Boot.LastSeconds is double boot)
            safety.Add(new("Tiempo de arranque", $"{boot:0} s el último · media {r.Boot.AverageSeconds:0} s ({r.Boot.Samples} arranques)",
                boot > 120 ? CheckSeverity.Warning : CheckSeverity.Ok));
        sections.Add(new InfoSection { Title = "COPIAS DE SEGURIDAD Y ARRANQUE", Rows = safety });

        var drivers = new List<InfoRow>();
        // The Ok "Ninguno" row appears only when the list is empty. Codes 10, 28 and 43 are a
        // Warning, and any other code is Info.
        if (r.ProblemDrivers.Count == 0)
            drivers.Add(new("Dispositivos con error", "Ninguno", CheckSeverity.Ok));
        foreach (var d in r.ProblemDrivers)
        {
            bool bad = d.Code is 10 or 28 or 43;
            drivers.Add(new(d.Name, d.Description, bad ? CheckSeverity.Warning : CheckSeverity.Info));
        }
        // Only the first 5 unsigned driver names are listed after the total.
        drivers.Add(new("Drivers sin firmar", r.UnsignedDrivers == 0 ? "Ninguno"
            : $"{r.UnsignedDrivers}: {string.Join(", ", r.UnsignedDriverNames.Take(5))}",
            r.UnsignedDrivers == 0 ? CheckSeverity.Ok : CheckSeverity.Info));
        sections.Add(new InfoSection { Title = "ESTADO DE LOS DRIVERS", Rows = drivers });

        var security = new List<InfoRow>();
        // An empty BitLocker list is read as a failure to query, not as unencrypted drives. A
        // volume counts as protected only when Protected is exactly true.
        if (r.BitLocker.Count == 0)
            security.Add(new("Cifrado BitLocker", "No se ha podido leer (abre MiviRix como administrador)", CheckSeverity.Info));
        foreach (var v in r.BitLocker)
            security.Add(new($"BitLocker {v.Drive}", v.Protected == true ? $"Protegida · {v.Status}"
                : v.Status.Length > 0 ? v.Status : "Sin proteger",
                v.Protected == true ? CheckSeverity.Ok : CheckSeverity.Info));
        // Disabled accounts are skipped. An administrator without a required password is the only
        // account case marked as a Warning.
        foreach (var a in r.Accounts.Where(a => a.Enabled))
            security.Add(new($"Cuenta {a.Name}",
                (a.IsAdmin ? "Administrador" : "Usuario estandar") + (a.PasswordRequired ? "" : " · sin contraseña obligatoria"),
                a.IsAdmin && !a.PasswordRequired ? CheckSeverity.Warning : CheckSeverity.Ok));
        // More than 2 enabled administrators adds an extra Info row with their count.
        if (r.Accounts.Count(a => a.Enabled && a.IsAdmin) > 2)
            security.Add(new("Cuentas de administrador", $"{r.Accounts.Count(a => a.Enabled && a.IsAdmin)} activas", CheckSeverity.Info));
        sections.Add(new InfoSection { Title = "CIFRADO Y CUENTAS", Rows = security });

        // Each suspicious program name becomes its own Warning row; when none are found a single
        // Ok row is shown instead.
        sections.Add(new InfoSection
        {
            Title = "PROGRAMAS SOSPECHOSOS",
            Subtitle = r.SuspiciousPrograms.Count == 0 ? "Ninguno de la lista de adware y optimizadores conocidos"
                : "Adware, barras de herramientas u optimizadores que suelen pedir pagar",
            Rows = r.SuspiciousPrograms.Count == 0
                ? new() { new("Resultado", "Ninguno", CheckSeverity.Ok) }
                : r.SuspiciousPrograms.Select(p => new InfoRow(p, "Valorar desinstalarlo", CheckSeverity.Warning)).ToList()
        });

        // The subtitle takes r.StartupEnabled as reported rather than counting Enabled entries in
        // r.Startup.
        sections.Add(new InfoSection
        {
            Title = "PROGRAMAS QUE ARRANCAN CON WINDOWS",
            Subtitle = $"{r.StartupEnabled} activos de {r.Startup.Count}",
            Rows = r.Startup.Select(s => new InfoRow(s.Name, (s.Enabled ? "Activo" : "Desactivado") + " · " + s.Location,
                s.Enabled ? CheckSeverity.Ok : CheckSeverity.Info)).ToList(),
            ReportMaxRows = 25,
        });

        // Items of 5000 MB or more are a Warning. Size switches to GB at 1024, so 5000 shows as
        // "4.9 GB" and 1023 as "1023 MB".
        sections.Add(new InfoSection
        {
            Title = "ESPACIO QUE SE PUEDE LIBERAR",
            Subtitle = "Total aproximado: " + Size(r.CleanupTotalMb) + " (MiviRix solo informa, no borra nada)",
            Rows = r.Cleanup.Select(c => new InfoRow(c.Name, (c.Approximate ? "más de " : "") + Size(c.SizeMb),
                c.SizeMb >= 5000 ? CheckSeverity.Warning : CheckSeverity.Ok)).ToList(),
        });

        // Version, publisher, install date and size are joined with " · " and empty parts are
        // skipped; a missing size contributes nothing.
        sections.Add(new InfoSection
        {
            Title = "PROGRAMAS INSTALADOS",
            Subtitle = $"{r.Programs.Count} programas",
            Rows = r.Programs.Select(p => new InfoRow(p.Name,
                string.Join(" · ", new[] { p.Version, p.Publisher, p.InstallDate, p.SizeMb is double mb ? Size(mb) : "" }
                    .Where(x => x.Length > 0)))).ToList(),
            Collapsed = true,
            ReportMaxRows = 60,
        });

        return sections;
    }

    /// <summary>Megas pasados a gigas a partir de 1024.</summary>
    public static string Size(double mb) => mb >= 1024 ? $"{mb / 1024:0.0} GB" : $"{mb:0} MB";
}
