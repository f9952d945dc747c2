/*
 * Builds the customer-facing version of a diagnostic report from a DiagnosticReport. It reuses the
 * technical composer's output for identity, service, annex and comparison. It filters the health
 * checks down to warnings and criticals to get the counts, the overall severity and the verdict
 * texts. It then widens the problem list with CPU speed limiting, Windows-logged errors and live
 * alerts. Sections builds one explanatory block per hardware or system area and looks up the same
 * health checks through its local HasIssue/HealthOf helpers. Cards, Usage and Summary add the spec
 * tiles, usage bars and summary paragraph, and the small helpers at the end format every value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MiviRix.Core.Health;
using MiviRix.Core.Models;

namespace MiviRix.Core.Reports;

/// <summary>
/// Compone el informe de CLIENTE: sin jerga, con mediciones, avisos con
/// explicacion didactica y recomendaciones.
/// </summary>
public static class ClientReportComposer
{
    /// <summary>
    /// Culture used where a value is formatted explicitly with C, such as hour counts, dates and
    /// years. It is an expression-bodied property, so it reads Tr.Culture again on each access and
    /// follows any change to it.
    /// </summary>
    private static System.Globalization.CultureInfo C => MiviRix.Core.Localization.Tr.Culture;
    /// <summary>
    /// Assembles the whole client document. Sections are built before the problem list, and the
    /// "working" list is later derived from those sections, so this order matters. Verdict,
    /// priority and counts depend only on health checks.
    /// </summary>
    public static ClientReportDocument Compose(DiagnosticReport r)
    {
        SystemSpecs specs = r.Specs;
        HardwareSnapshot snap = r.Snapshot;
        // A health report already attached to the diagnostic is reused; only when it is null is it
        // recomputed from the snapshot, specs, security and extras.
        HealthReport health = r.Health ?? HealthEvaluator.Evaluate(snap, specs, r.Security, r.Extras);

        // Reutilizamos lo que ya calcula el compositor tecnico.
        ReportDocument basis = ReportComposer.Compose(r);

        // Only Warning and Critical checks count as problems. They are sorted by descending
        // Severity value, so they are grouped by severity before being turned into ClientProblem
        // entries.
        List<HealthCheck> bad = health.Checks
            .Where(k => k.Severity is CheckSeverity.Warning or CheckSeverity.Critical)
            .OrderByDescending(k => k.Severity)
            .ToList();

        // Example: 5 flagged checks of which 2 are Critical give critical = 2 and warnings = 3.
        int critical = bad.Count(k => k.Severity == CheckSeverity.Critical);
        // Every flagged check that is not Critical is a warning, because the filter above admits
        // only those two severities.
        int warnings = bad.Count - critical;

        // Any critical makes the whole device Critical; otherwise any warning makes it Warning;
        // with none it is Ok. The extra throttle, Windows and alert problems added below do not
        // change this value.
        CheckSeverity overall = critical > 0 ? CheckSeverity.Critical
            : warnings > 0 ? CheckSeverity.Warning
            : CheckSeverity.Ok;

        // Sections must exist before worksOk is computed from their devices.
        IReadOnlyList<ClientSection> sections = Sections(r, health);

        // Lista plana de problemas (para la portada y el resumen).
        List<ClientProblem> problems = bad.Select(Problem).ToList();

        // El limite de velocidad del procesador solo aparece si degrada el equipo.
        if (r.Throttle is { Severity: not CheckSeverity.Ok } th)
            problems.Insert(0, new ClientProblem(th.Severity, "Procesador limitado", "Procesador",
                $"{th.Verdict} {string.Join(" ", th.Causes)}",
                "El equipo va muy lento aunque el resto de piezas este bien.",
                "Repetir el diagnóstico con el cargador original conectado.",
                string.Join(" ", th.Steps.Take(2)),
                th.Severity == CheckSeverity.Critical ? "Alta" : "Media"));

        // Errores que Windows ha registrado: graficos, actualizaciones,
        // carga de controladores, servicios y red.
        if (r.WindowsErrors is { Available: true } ev)
            foreach (var i in ev.Issues.Where(i => i.Severity is CheckSeverity.Warning or CheckSeverity.Critical
                && i.Key is "gpu" or "update" or "driverload" or "service" or "network"))
                problems.Add(new ClientProblem(i.Severity, i.Title, "Windows",
                    MiviRix.Core.Localization.Tr.F("Windows lo ha registrado {0} veces en los últimos {1} días.", i.Count, ev.Days) + " " + MiviRix.Core.Localization.Tr.T(i.Explanation),
                    "Si se repite puede causar fallos, lentitud o que algo deje de funcionar.",
                    "",
                    i.WhatToDo.Split('\n')[0],
                    i.Severity == CheckSeverity.Critical ? "Alta" : "Media"));

        // Avisos vivos: si el equipo esta caliente AHORA no lo diran ni los
        // medidores diferidos ni la lista de eventos.
        foreach (var a in r.ActiveAlerts.Where(a => problems.All(p => !p.Title.Equals(a.Title, StringComparison.OrdinalIgnoreCase))))
            problems.Insert(0, new ClientProblem(a.Severity, a.Title, "Temperatura", a.Detail,
                "Si el equipo trabaja demasiado caliente se vuelve lento y sus piezas se desgastan antes.",
                "", "Limpiar el polvo y revisar la ventilación.",
                a.Severity == CheckSeverity.Critical ? "Alta" : "Media"));

        // Collects every device in every section whose status is Ok, labelled "Section title:
        // device name". Devices marked Info (no data) or with issues are left out.
        var worksOk = sections.SelectMany(x => x.Devices
            .Where(d => d.Status == CheckSeverity.Ok)
            .Select(d => $"{x.Title}: {d.Name}")).ToList();

        // Action list taken from the problems in list order, so entries inserted at index 0 (live
        // alerts, then throttle) come first. Empty recommendations are skipped, duplicates
        // collapse, and at most 6 are kept.
        var actions = problems
            .Where(p => p.Recommendation.Length > 0)
            .Select(p => p.Recommendation)
            .Distinct()
            .Take(6)
            .ToList();

        // Identity fields come from the technical composer so both reports name the device the
        // same way. Correct counts Ok checks across all health checks, not just flagged ones.
        return new ClientReportDocument
        {
            KindLabel = basis.KindLabel,
            DisplayName = basis.DisplayName,
            Identity = basis.Identity,

            Score = health.Score,
            Overall = overall,
            Critical = critical,
            Warnings = warnings,
            Correct = health.Checks.Count(k => k.Severity == CheckSeverity.Ok),
            Verdict = critical > 0 ? "Requiere atención" : warnings > 0 ? "Hay aspectos a revisar" : "Equipo en buen estado",
            VerdictText = critical > 0
                ? "El equipo funciona, pero se ha detectado algún problema importante que conviene atender cuanto antes."
                : warnings > 0
                    ? "El equipo funciona, pero se han detectado algunos puntos que conviene revisar."
                    : "No se ha detectado ningún problema en las comprobaciones realizadas.",

            Cards = Cards(specs, snap, r.Network),
            Usage = Usage(snap),

            Summary = Summary(overall, problems),

            Sections = sections,

            Problems = problems,

            Repairs = r.Repairs,
            WorkingOk = worksOk,
            Actions = actions,

            Priority = critical > 0
                ? "Alta: conviene atender los problemas críticos cuanto antes."
                : warnings > 0
                    ? "Media: no es urgente, pero conviene revisarlo en las próximas semanas."
                    : "Ninguna: basta con el mantenimiento habitual.",

            TechNotes = r.Notes,

            Reason = r.Reason,
            Service = basis.Service,

            Technical = r.Technical && !r.Basic,
            Basic = r.Basic,

            AllChecks = health.Checks,
            Annex = basis.Annex,
            Comparison = basis.Comparison
        };
    }

    // ---------------------------------------------------------------
    // Cards de specs del usuario (icono + titulo + 2 lineas).
    // ---------------------------------------------------------------
    private static IReadOnlyList<SpecCard> Cards(SystemSpecs s, HardwareSnapshot snap, NetworkStatus? net)
    {
        // Spec cards start with CPU and RAM, which are always present. The clock part is dropped
        // when MaxClockMhz is 0; 4700 MHz shows as "4.7 GHz". Trim removes the trailing space when
        // the memory type is empty. The speed shown comes from the first module only, and only if
        // it reports more than 0 MT/s.
        var cards = new List<SpecCard>
        {
            new("cpu", "Procesador", s.Cpu.Name, $"{s.Cpu.PhysicalCores} núcleos / {s.Cpu.LogicalProcessors} hilos" +
                (s.Cpu.MaxClockMhz > 0 ? $" · {s.Cpu.MaxClockMhz / 1000.0:0.0#} GHz" : "")),
            new("ram", "Memoria RAM", $"{s.Memory.TotalGb:0.#} GB {s.Memory.Type}".Trim(),
                $"{s.Memory.SlotsUsed} modulo(s)" +
                (s.Memory.Modules.FirstOrDefault() is { ConfiguredSpeedMts: > 0 } firstModule ? $" · {firstModule.ConfiguredSpeedMts} MT/s" : ""))
        };

        // One card per GPU; the second line is empty when the video memory size is unknown.
        foreach (var g in s.Gpus)
            cards.Add(new SpecCard("gpu", "Gráfica", g.Name,
                g.MemoryGb is { } gg ? $"{gg:0.#} GB" : ""));

        // One card per physical disk. Trimming spaces and the middle dot cleans up empty parts:
        // with no capacity, " · SSD NVMe" becomes "SSD NVMe"; with no type or interface, "512 GB ·
        // " becomes "512 GB".
        foreach (var disk in snap.Storage)
            cards.Add(new SpecCard("disk", "Almacenamiento",
                disk.Model,
                $"{Cap(disk.CapacityGb)} · {disk.MediaType} {disk.Interface}".Trim(' ', '·')));

        // The board card shows the shortened vendor name plus the model, and the BIOS version on
        // the second line.
        cards.Add(new SpecCard("board", "Placa base", $"{MiviRix.Core.Hardware.VendorNames.Short(s.Motherboard.Manufacturer)} {s.Motherboard.Model}".Trim(),
            "BIOS " + s.Motherboard.BiosVersion));

        // One card per monitor. The current resolution is preferred and the native one is used
        // only when the current one is empty; refresh rate and diagonal are appended only when
        // known.
        foreach (var m in s.Monitors)
            cards.Add(new SpecCard("screen", "Pantalla", $"{m.Manufacturer} {m.Name}".Trim(),
                $"{(m.CurrentResolution.Length > 0 ? m.CurrentResolution : m.NativeResolution)}" +
                (m.CurrentRefreshHz is { } hz ? $" · {hz} Hz" : "") +
                (m.DiagonalInches is { } dd ? $" · {dd:0.#}\"" : "")));

        // The network card appears only when network status was collected.
        if (net is not null)
        {
            // The first connected adapter decides the headline. Its kind is followed by the link
            // speed, so 1000 Mbps reads "1 Gbps"; with none connected the card says "Sin
            // conexión".
            var act = net.Adapters.FirstOrDefault(a => a.Connected);
            // The Wi-Fi line appears only when an adapter exists, falling back to "si" when the
            // Wi-Fi generation string is empty.
            cards.Add(new SpecCard("net", "Red", act is null ? "Sin conexión" : act.Kind + (act.LinkSpeedMbps is { } v ? " " + Speed(v) : ""),
                net.Wifi.HasAdapter ? "Wi-Fi: " + (net.Wifi.Generation.Length > 0 ? net.Wifi.Generation : "si") : ""));
        }

        // Battery card only when a battery was detected. Health shows as a rounded percentage,
        // otherwise "Detectada"; design capacity is divided by 1000 to show Wh.
        if (snap.Battery is { } b)
            cards.Add(new SpecCard("battery", "Batería",
                b.HealthPercent is { } h ? $"{h:0}% de salud" : "Detectada",
                b.DesignCapacityMwh is { } fab ? $"{fab / 1000:0.#} Wh de fabrica" : ""));

        // The OS card strips the "Microsoft " prefix from the OS name to keep the tile short.
        cards.Add(new SpecCard("windows", "Sistema", s.Os.Name.Replace("Microsoft ", ""), "build " + s.Os.Build));
        // Card order is CPU, RAM, GPUs, disks, board, monitors, network, battery, OS.
        return cards;
    }

    // ---------------------------------------------------------------
    // Barras de uso (RAM y discos).
    // ---------------------------------------------------------------
    private static IReadOnlyList<UsageBar> Usage(HardwareSnapshot snap)
    {
        // The RAM bar always comes first and uses the live memory load percentage.
        var bars = new List<UsageBar>
        {
            new("Memoria RAM", snap.Memory.LoadPercent, $"{snap.Memory.UsedGb:0.0} GB en uso · {snap.Memory.AvailableGb:0.0} GB libres")
        };

        // Disks without a known used-space percentage get no bar. The label joins media type and
        // drive letters, trimmed when either is empty, and the non-null check in the filter makes
        // the forced Value read valid.
        foreach (var d in snap.Storage.Where(d => d.UsedSpacePercent is not null))
            bars.Add(new UsageBar((d.MediaType + " " + string.Join(" ", d.DriveLetters)).Trim(), d.UsedSpacePercent!.Value,
                $"{Cap(d.CapacityGb)} · {d.UsedSpacePercent:0}% ocupado"));

        // Returns the bars in the order RAM first, then disks in snapshot order.
        return bars;
    }

    /// <summary>
    /// Writes the summary paragraph. It branches on the overall severity from health checks, not on
    /// whether the problem list is empty.
    /// </summary>
    private static string Summary(CheckSeverity overall, List<ClientProblem> problems)
    {
        // With an Ok overall the fixed "all fine" text is returned, even if throttle, Windows or
        // alert entries were added to the problem list.
        if (overall == CheckSeverity.Ok)
            return "El equipo funciona correctamente y no se ha detectado ningún problema en las comprobaciones realizadas. " +
                   "Basta con mantenerlo limpio y actualizado.";

        // Up to 3 distinct areas are taken in problem-list order. Example: areas Procesador,
        // Procesador, Windows, Red become "procesador", "windows", "red". Each area is lowercased
        // before translation and then lowercased again in the translation culture.
        var areas = problems.Select(p => p.Area.ToLowerInvariant()).Distinct().Take(3).ToList();
        // The point count is the full problem count, not the number of areas named, so 5 problems
        // over 2 areas still reads "5 punto(s)".
        return MiviRix.Core.Localization.Tr.F("En general el equipo funciona, pero se han detectado {0} punto(s) que conviene revisar, relacionados con: {1}.", problems.Count, string.Join(", ", areas.Select(a => MiviRix.Core.Localization.Tr.T(a).ToLower(MiviRix.Core.Localization.Tr.Culture))))
               + " " + MiviRix.Core.Localization.Tr.T("Atenderlos ayudará a mejorar la estabilidad, la seguridad de tus datos y la vida útil del equipo.");
    }

    // ---------------------------------------------------------------
    // Secciones didacticas.
    // ---------------------------------------------------------------
    private static IReadOnlyList<ClientSection> Sections(DiagnosticReport r, HealthReport health)
    {
        // Builds the explanatory sections in a fixed order: CPU, RAM, optional GPU, disks, board,
        // optional screens, optional network, Windows, security, optional battery. The local
        // helpers at the end read the health checks captured from the enclosing call.
        SystemSpecs s = r.Specs;
        HardwareSnapshot snap = r.Snapshot;
        var sections = new List<ClientSection>();

        // --- CPU ---
        var cpu = s.Cpu;
        // Rows drops null or blank values, so a 0 clock or 0 L3 cache simply removes that row.
        // Example: base 2500 and max 4700 MHz give "2.5 - 4.7 GHz", and 12288 KB of L3 gives "12
        // MB".
        var cpuRows = Rows(
            ("Modelo", cpu.Name),
            ("Fabricante", cpu.Vendor),
            ("Núcleos / hilos", $"{cpu.PhysicalCores} / {cpu.LogicalProcessors}"),
            ("Velocidad", cpu.MaxClockMhz > 0 ? $"{cpu.BaseClockMhz / 1000.0:0.0#} - {cpu.MaxClockMhz / 1000.0:0.0#} GHz" : null),
            ("Cache L3", cpu.L3CacheKb > 0 ? $"{cpu.L3CacheKb / 1024.0:0.#} MB" : null),
            ("Temperatura ahora", Temp(snap.Cpu.PackageTemperature)),
            ("Uso ahora", Pct(snap.Cpu.TotalLoad))
        );

        // Extras de la prueba de esfuerzo: solo si se ha hecho.
        double? thermal = snap.Cpu.PackageTemperature;
        // Stress-test rows are appended only when a stress test result exists.
        if (r.StressTest is { } st)
        {
            cpuRows.AddRange(Rows(
                ("Prueba de esfuerzo", st.Verdict),
                ("Temperatura máxima en la prueba", Temp(st.MaxTemperature))));
        }

        // Velocidad del procesador en carga: solo se anade cuando se ha medido.
        if (r.Throttle is { } th)
            cpuRows.Add(new ReportRow("Velocidad en carga", $"{th.LoadMhz / 1000.0:0.00} GHz ({th.LoadPercentOfBase:0}% de la base)", th.Severity));

        // CPU severity comes from the first check whose Id starts with "cpu-temp", when any such
        // check is flagged. Otherwise a stress test that suspected thermal throttling gives
        // Warning, and in every other case the result is Ok.
        var cpuSev = HasIssue("cpu-temp") ? HealthOf("cpu-temp")!.Severity
            : r.StressTest?.ThermalThrottlingSuspected == true ? CheckSeverity.Warning
            : CheckSeverity.Ok;

        // Both strings are assigned on every path below before use.
        string cpuMeaning, cpuRec;

        // The explanation rates the live package temperature against the CPU critical and warning
        // thresholds, checking critical first.
        if (thermal is { } temp)
        {
            cpuMeaning = $"El procesador estaba a {temp:0} °C con un uso del {snap.Cpu.TotalLoad:0}% durante la revisión. " +
                (temp >= Thresholds.CpuCrit ? "Es una temperatura demasiado alta." : temp >= Thresholds.CpuWarn ? "Es una temperatura algo elevada." : "Es una temperatura normal.");
        }
        else
        {
            // With no readable temperature the text says the heat cannot be judged, instead of
            // claiming it is fine.
            cpuMeaning = "No se ha podido leer la temperatura del procesador en este equipo, por lo que no se puede valorar si se calienta en exceso.";
        }

        // The stress-test outcome is appended to the temperature sentence whenever a stress test
        // ran.
        if (r.StressTest is not null)
        {
            cpuMeaning += r.StressTest.ThermalThrottlingSuspected
                ? " En la prueba de esfuerzo bajo su velocidad para no calentarse: señal de refrigeración insuficiente."
                : " En la prueba de esfuerzo se mantuvo estable.";
        }

        // Cleaning is recommended only when the CPU severity is Warning or Critical.
        cpuRec = cpuSev is CheckSeverity.Warning or CheckSeverity.Critical
            ? "Limpiar el polvo del disipador y los ventiladores; si persiste, cambiar la pasta térmica."
            : "No se ha detectado ningún problema: no hace falta hacer nada.";

        // A non-Ok throttle result can only raise the CPU severity, never lower it. Its verdict
        // and first cause are appended, and its first step replaces the recommendation when there
        // is one.
        if (r.Throttle is { Severity: not CheckSeverity.Ok } th2)
        {
            cpuSev = th2.Severity > cpuSev ? th2.Severity : cpuSev;
            cpuMeaning += " " + th2.Verdict + (th2.Causes is { Count: > 0 } ? " " + th2.Causes[0] : "");
            cpuRec = th2.Steps.FirstOrDefault() ?? cpuRec;
        }

        // The CPU section always holds exactly one device.
        sections.Add(new ClientSection("cpu", "Procesador (CPU)",
            "Es el cerebro del ordenador: ejecuta los programas y hace los cálculos. Si se calienta demasiado, el equipo se vuelve lento o se apaga.",
            new[] { Device(cpu.Name, $"{cpu.PhysicalCores} núcleos", cpuSev, cpuRows, cpuMeaning, cpuRec) }));

        // --- RAM ---
        var mem = s.Memory;
        // Base memory rows. The slot count reads "used of total"; mode and type rows vanish when
        // their strings are blank.
        var memRows = Rows(
            ("Capacidad total", $"{mem.TotalGb:0.#} GB"),
            ("Tipo", mem.Type),
            ("Módulos instalados", $"{mem.SlotsUsed} de {mem.SlotsTotal} ranuras"),
            ("Modo", mem.Channels),
            ("En uso ahora", $"{snap.Memory.UsedGb:0.0} GB ({snap.Memory.LoadPercent:0}%)")
        );

        // One row per module, labelled with its slot or "Módulo" when the slot name is empty.
        foreach (var m in mem.Modules)
            memRows.Add(new ReportRow(m.Slot.Length > 0 ? m.Slot : "Módulo",
                $"{MiviRix.Core.Hardware.VendorNames.Short(m.Manufacturer)} · {m.CapacityGb:0.#} GB · {m.ConfiguredSpeedMts} MT/s", CheckSeverity.Ok));

        // The memory test verdict row is added only when a memory test ran.
        if (r.MemoryTest is { } mt)
            memRows.AddRange(Rows(("Prueba de memoria", mt.Verdict)));

        // Memory test errors force Critical. Otherwise any flagged check whose Id starts with
        // "ram" gives Warning, even if that check itself is Critical.
        var ramSev = r.MemoryTest is { Errors: > 0 } ? CheckSeverity.Critical : HasIssue("ram") ? CheckSeverity.Warning : CheckSeverity.Ok;
        // A load of 90% or more adds the "almost full" sentence; lower loads get a neutral
        // sentence.
        var ramMeaning = $"Tu memoria tiene {mem.TotalGb:0.#} GB y estaba usando el {snap.Memory.LoadPercent:0}% durante la revisión. " +
            (snap.Memory.LoadPercent >= 90 ? "Esta casi llena: el equipo puede ir lento con varios programas abiertos." : "La cantidad en uso no indica por si sola ningún problema.");

        // The test result sentence reports zero errors or the error count.
        if (r.MemoryTest is not null)
            ramMeaning += r.MemoryTest.Errors == 0 ? " La prueba de memoria no encontro errores." : $" La prueba de memoria encontro {r.MemoryTest.Errors} errores.";

        // Recommendation priority: a failing test, then a small total (below 7.5 GB, so 4 GB
        // qualifies but 7.9 GB does not), then a warning, then nothing to do. A total of 0 skips
        // the upgrade advice.
        var ramRec = ramSev == CheckSeverity.Critical ? "Probar los módulos uno a uno y sustituir el defectuoso."
            : mem.TotalGb > 0 && mem.TotalGb < 7.5 ? "Ampliar la memoria a 16 GB mejoraria la fluidez."
            : ramSev == CheckSeverity.Warning ? "Cerrar programas que no se usen o ampliar la memoria."
            : "No se ha detectado ningún problema: no hace falta hacer nada.";

        // The RAM device title trims the trailing space when the memory type is empty.
        sections.Add(new ClientSection("ram", "Memoria RAM",
            "La memoria RAM permite que el ordenador mantenga varios programas abiertos y funcionando al mismo tiempo.",
            new[] { Device($"{mem.TotalGb:0.#} GB {mem.Type}".Trim(), mem.Channels, ramSev, memRows, ramMeaning, ramRec) }));

        // --- GPU(s) ---
        if (s.Gpus.Count > 0)
        {
            // Devices for the GPU section; the whole section is skipped when no GPU is listed.
            var gpus = new List<ClientDevice>();
            // Each listed GPU becomes one device, paired with live telemetry when a name matches.
            foreach (var g in s.Gpus)
            {
                // Telemetry is matched by case-insensitive containment in either direction, so a
                // short sensor name inside the full model name still matches. The first match
                // wins, and a null result removes the temperature and load rows.
                var telemetry = snap.Gpus.FirstOrDefault(x => x.Name.Contains(g.Name, StringComparison.OrdinalIgnoreCase)
                    || g.Name.Contains(x.Name, StringComparison.OrdinalIgnoreCase));

                // The board partner is preferred over the shortened chip vendor. The driver date
                // is appended in dd/MM/yyyy when known.
                var gr = Rows(
                    ("Modelo", g.Name),
                    ("Fabricante de la tarjeta", g.BoardPartner.Length > 0 ? g.BoardPartner : MiviRix.Core.Hardware.VendorNames.Short(g.Vendor)),
                    ("Memoria de video", g.MemoryGb is { } gm ? $"{gm:0.#} GB" : null),
                    ("Driver", g.DriverVersion + (g.DriverDate is { } dd ? $" ({dd:dd/MM/yyyy})" : "")),
                    ("Temperatura ahora", Temp(telemetry?.Temperature)),
                    ("Uso ahora", Pct(telemetry?.CoreLoad))
                );

                // Live GPU temperature, null when no telemetry matched.
                double? gt = telemetry?.Temperature;
                // Critical is tested before Warning. A null temperature fails both patterns and
                // yields Ok.
                var gpuSev = gt is >= Thresholds.GpuCrit ? CheckSeverity.Critical : gt is >= Thresholds.GpuWarn ? CheckSeverity.Warning : CheckSeverity.Ok;
                // Without a temperature the message only confirms Windows recognises the card.
                var gpuMsg = gt is null ? "La tarjeta gráfica funciona y Windows la reconoce correctamente."
                    : $"La gráfica estaba a {gt:0} °C. " + (gpuSev == CheckSeverity.Ok ? "Es una temperatura normal." : "Es una temperatura elevada.");

                // The subtitle is the video memory size, or empty when it is unknown.
                gpus.Add(Device(g.Name, g.MemoryGb is { } gmm ? $"{gmm:0.#} GB" : "", gpuSev, gr, gpuMsg,
                    gpuSev == CheckSeverity.Ok ? "No se ha detectado ningún problema: no hace falta hacer nada." : "Limpiar los ventiladores de la gráfica y mejorar la ventilación de la caja."));
            }

            // All GPUs share one section.
            sections.Add(new ClientSection("gpu", "Tarjetas gráficas (GPU)",
                "Es la pieza que dibuja la imagen en la pantalla. Es clave en juegos, video y diseño.", gpus));
        }

        // --- Discos (SSD / HDD) ---
        {
            // The disk section is always added, even with no drives, so it can be an empty list.
            var drives = new List<ClientDevice>();
            // One device per physical disk in the hardware snapshot.
            foreach (var d in snap.Storage)
            {
                // Warning and hot temperature limits come per disk from Thresholds.ForDisk, so
                // they can differ between disk types.
                var (warn, hot) = MiviRix.Core.Health.Thresholds.ForDisk(d);

                // Hours use thousands separators in culture C. Written data is GB divided by 1000,
                // so 12500 GB shows "12.5 TB". Critical SMART attributes are then appended as
                // Warning rows, but they do not change the disk severity.
                var dr = Rows(
                    ("Modelo", d.Model),
                    ("Tipo", (d.MediaType + " " + d.Interface).Trim()),
                    ("Capacidad", Cap(d.CapacityGb)),
                    ("Unidad en Windows", d.DriveLetters.Count > 0 ? string.Join(" ", d.DriveLetters) : "Sin letra"),
                    ("Espacio ocupado", d.UsedSpacePercent is { } u ? $"{u:0}%" : null),
                    ("Temperatura", Temp(d.Temperature)),
                    ("Horas de uso", d.PowerOnHours is { } hu ? hu.ToString("N0", C) + " h" : null),
                    ("Vida restante", d.HealthPercent is { } hp ? $"{hp:0}%" : null),
                    ("Datos escritos", d.DataWrittenGb is { } w ? $"{w / 1000.0:0.0} TB" : null),
                    ("N.º de serie", d.Serial)
                );

                // SMART: las claves que indican fallo inminente.
                foreach (var sa in d.SmartAttributes.Where(a => a.IsCritical))
                    dr.Add(new ReportRow("SMART: " + sa.Name, sa.RawValue, CheckSeverity.Warning));

                // Bad and Caution decide the severity whatever the temperature. A Good disk is
                // graded further by temperature, with the hot limit tested before the warn limit.
                // Any other health value, such as an unknown state, becomes Info.
                var sev = d.Health switch
                {
                    DriveHealth.Bad => CheckSeverity.Critical,
                    DriveHealth.Caution => CheckSeverity.Warning,
                    DriveHealth.Good when d.Temperature is { } t2 && t2 >= hot => CheckSeverity.Critical,
                    DriveHealth.Good when d.Temperature is { } t3 && t3 >= warn => CheckSeverity.Warning,
                    DriveHealth.Good => CheckSeverity.Ok,
                    _ => CheckSeverity.Info
                };

                // Ningún medidor leído (p.ej. un disco USB) NO es un disco
                // enfermo: no se puede dar por bueno, pero tampoco acusar.
                var meaning = sev switch
                {
                    CheckSeverity.Ok => "Disco sin problemas detectados: los datos de salud que ofrece son correctos.",
                    CheckSeverity.Warning => "Disco con indicios de desgaste o errores: " + d.HealthReason,
                    CheckSeverity.Critical => "Disco con un problema serio: " + d.HealthReason + " Hay riesgo de perder datos.",
                    _ => "No hay información suficiente para conocer su estado (habitual en discos USB o con controladora RAID). Esto NO significa que este averiado."
                };

                // Info advises checking the disk directly or running as administrator. For an Ok
                // disk, 90% or more used space turns the recommendation into freeing space.
                var rec = sev switch
                {
                    CheckSeverity.Critical => "Hacer copia de seguridad YA y sustituir el disco.",
                    CheckSeverity.Warning => "Hacer copia de seguridad y vigilarlo; planificar su sustitución.",
                    CheckSeverity.Info => "Si es importante, comprobarlo conectado directamente al equipo o abriendo MiviRix como administrador.",
                    _ => d.UsedSpacePercent is >= 90 ? "Liberar espacio: esta casi lleno." : "No se ha detectado ningún problema: no hace falta hacer nada."
                };

                // The subtitle is capacity plus media type, for example "1 TB · SSD".
                drives.Add(Device(d.Model, Cap(d.CapacityGb) + " · " + d.MediaType, sev, dr, meaning, rec));
            }

            // The section description explains SSD versus HDD for the customer.
            sections.Add(new ClientSection("disk", "Discos SSD y HDD",
                "Es donde se guardan Windows, los programas y tus archivos (fotos, documentos...). Los SSD son rápidos y silenciosos; los HDD son mecánicos y más lentos.", drives));
        }

        // --- Placa base / BIOS ---
        {
            // The board section always has one device, and its status is always Ok.
            var board = s.Motherboard;
            // The BIOS date uses culture C. The secure boot row is omitted when no security data
            // exists; otherwise it shows "Activado" only when the first check whose Id starts with
            // "secureboot" is Ok, and "Desactivado" in every other case, including when no such
            // check exists.
            var br = Rows(
                ("Fabricante", MiviRix.Core.Hardware.VendorNames.Short(board.Manufacturer)),
                ("Modelo", board.Model),
                ("BIOS / UEFI", (MiviRix.Core.Hardware.VendorNames.Short(board.BiosVendor) + " " + board.BiosVersion).Trim()),
                ("Fecha de la BIOS", board.BiosDate?.ToString("dd/MM/yyyy", C)),
                ("Virtualización", s.Cpu.VirtualizationEnabled ? "Activada" : "Desactivada"),
                ("Arranque seguro", r.Security is null ? null : (HealthOf("secureboot") is { Severity: CheckSeverity.Ok } ? "Activado" : "Desactivado"))
            );

            // The BIOS counts as old when its date is more than 365 × 5 = 1825 days before now; an
            // unknown date is never old.
            bool biosIsOld = board.BiosDate is { } bd && (DateTimeOffset.Now - bd) > TimeSpan.FromDays(365 * 5);

            // An old BIOS changes only the text and recommendation, not the Ok status.
            sections.Add(new ClientSection("board", "Placa base y BIOS",
                "La placa base conecta todas las piezas entre si. La BIOS es el programa que la pone en marcha al encender.",
                new[] { Device($"{MiviRix.Core.Hardware.VendorNames.Short(board.Manufacturer)} {board.Model}".Trim(), "", CheckSeverity.Ok, br,
                    biosIsOld ? $"La BIOS es de {board.BiosDate:yyyy}: es antigua, pero funciona." : "La placa base funciona y Windows la reconoce correctamente.",
                    biosIsOld ? "Valorar actualizar la BIOS desde la web del fabricante (solo lo hace un técnico)."
                         : "No se ha detectado ningún problema: no hace falta hacer nada.") }));
        }

        // --- Pantallas ---
        if (s.Monitors.Count > 0)
        {
            // One device per monitor, all with status Ok; the section is skipped when no monitor
            // is listed.
            sections.Add(new ClientSection("screen", "Pantallas y conexiones de video",
                "Son los monitores o la pantalla del portátil y el cable con el que se conectan.",
                s.Monitors.Select(mon =>
                {
                    // Manufacturer and name are trimmed so a missing manufacturer leaves no
                    // leading space.
                    var name = $"{mon.Manufacturer} {mon.Name}".Trim();
                    // The diagonal becomes the subtitle, for example 27 inches shows 27".
                    var size = mon.DiagonalInches is { } d ? $"{d:0.#}\"" : "";

                    // Rows with no value are dropped by Rows, including a blank connection or
                    // serial.
                    var mr = Rows(
                        ("Resolución actual", mon.CurrentResolution),
                        ("Resolución nativa", mon.NativeResolution),
                        ("Frecuencia", mon.CurrentRefreshHz is { } hz ? $"{hz} Hz" : null),
                        ("Frecuencia máxima", mon.MaxRefreshHz is { } hm ? hm.ToString(C) + " Hz" : null),
                        ("Conexión", mon.Connection),
                        ("Fabricada", mon.Year is { } y ? y.ToString(C) : null),
                        ("N.º de serie", mon.Serial)
                    );

                    // The resolution mismatch message takes priority over the refresh message.
                    string msg;
                    // Both resolutions must be known and differ; for example a 2560x1440 panel
                    // shown at 1920x1080 gets the blurry-image message.
                    if (mon.NativeResolution.Length > 0 && mon.CurrentResolution.Length > 0
                        && mon.NativeResolution != mon.CurrentResolution)
                        msg = "La pantalla no está usando su resolución nativa: la imagen puede verse borrosa.";
                    else if (mon.MaxRefreshHz is { } maxHz && mon.CurrentRefreshHz is { } curHz && curHz < maxHz)
                        msg = $"La pantalla admite {maxHz} Hz pero funciona a {curHz} Hz.";
                    else
                        msg = "La pantalla funciona a su resolución y frecuencia correctas.";

                    // Only a refresh rate below the maximum produces advice; for example 60 Hz on
                    // a 144 Hz panel suggests raising it.
                    var mrec = mon.MaxRefreshHz is { } mh && mon.CurrentRefreshHz is { } mc && mc < mh
                        ? "Subir la frecuencia en Configuración > Pantalla > Pantalla avanzada (se ve más fluido)."
                        : "No se ha detectado ningún problema: no hace falta hacer nada.";

                    // Monitor issues are reported as text only; the status stays Ok.
                    return Device(name, size, CheckSeverity.Ok, mr, msg, mrec);
                }).ToList()));
        }

        // --- Red ---
        if (r.Network is { } net)
        {
            // The network section is built only when network status exists.
            var nd = new List<ClientDevice>();
            // One device per adapter, connected or not.
            foreach (var a in net.Adapters)
            {
                // Link speed goes through Speed, so 1000 Mbps reads "1 Gbps".
                var ar = Rows(
                    ("Tipo", a.Kind),
                    ("Modelo", a.Description),
                    ("Estado", a.Connected ? "Conectado" : "Desconectado"),
                    ("Velocidad del enlace", a.LinkSpeedMbps is { } vv ? Speed(vv) : null)
                );

                // Wi-Fi details come from the single shared Wi-Fi status and are attached to every
                // adapter whose kind contains "Wi" while Wi-Fi is connected.
                if (a.Kind.Contains("Wi", StringComparison.OrdinalIgnoreCase) && net.Wifi.Connected)
                {
                    ar.AddRange(Rows(
                        ("Red Wi-Fi", net.Wifi.Ssid),
                        ("Señal", net.Wifi.SignalPercent is { } sg ? $"{sg}%" : null),
                        ("Banda", net.Wifi.Band),
                        ("Estandar", net.Wifi.Generation)
                    ));
                }

                // A Wi-Fi-type adapter counts as weak when the shared signal percentage is below
                // 40; an unknown signal never counts as weak.
                var wifiWeak = a.Kind.Contains("Wi", StringComparison.OrdinalIgnoreCase) && net.Wifi.SignalPercent is { } sig0 && sig0 < 40;
                // A disconnected adapter is Info and described as "not in use" instead of a fault.
                // A connected adapter is Warning on weak signal and Ok otherwise.
                nd.Add(Device(a.Description, a.Kind,
                    !a.Connected ? CheckSeverity.Info : (wifiWeak ? CheckSeverity.Warning : CheckSeverity.Ok), ar,
                    !a.Connected ? "No está en uso ahora mismo (no es un fallo)."
                        : wifiWeak ? "La señal Wi-Fi es débil: la conexión puede ir lenta o cortarse."
                                   : "Conectado y funcionando correctamente.",
                    wifiWeak ? "Acercar el equipo al router o usar un repetidor; mejor aun, conectarlo por cable."
                             : "No se ha detectado ningún problema: no hace falta hacer nada."));
            }

            // The internet speed device appears only when a download speed was measured. It is
            // Warning when any check whose Id starts with "speed" is flagged.
            if (net.SpeedTest is { DownloadMbps: not null } spd)
                nd.Add(Device("Conexión a internet", "", HasIssue("speed") ? CheckSeverity.Warning : CheckSeverity.Ok,
                    Rows(("Bajada", $"{spd.DownloadMbps:0} Mbps"), ("Subida", $"{spd.UploadMbps:0} Mbps"), ("Latencia (ping)", $"{spd.PingAvgMs:0} ms")),
                    $"Internet descarga a {spd.DownloadMbps:0} Mbps y sube a {spd.UploadMbps:0} Mbps.",
                    HasIssue("speed") ? "Revisar el router o la tarifa con el proveedor." : "No se ha detectado ningún problema: no hace falta hacer nada."));

            // Adapters and the optional speed test share the network section.
            sections.Add(new ClientSection("net", "Red e Internet",
                "Son las tarjetas que conectan el ordenador a internet, por cable o por Wi-Fi.", nd));
        }

        // --- Windows ---
        {
            // The Windows section is fed by Sistema-category checks, excluding Ids starting with
            // "print" or "disk". Install and boot dates use culture C and disappear when unknown.
            sections.Add(FromChecks("windows", "Sistema operativo Windows",
                "Windows es el programa principal que hace funcionar el ordenador. Debe estar actualizado y sin errores.",
                s.Os.Name + " (" + s.Os.Architecture + ")", "build " + s.Os.Build,
                Rows(("Version", s.Os.Name + " build " + s.Os.Build),
                     ("Instalado el", s.Os.InstallDate?.ToString("dd/MM/yyyy", C)),
                     ("Último arranque", s.Os.LastBoot?.ToString("dd/MM/yyyy HH:mm", C))),
                health.Checks.Where(k => k.Category is CheckCategory.Sistema && !k.Id.StartsWith("print") && !k.Id.StartsWith("disk")).ToList()));

            // Seguridad
            sections.Add(FromChecks("shield", "Seguridad y protección",
                "Antivirus, cortafuegos y otras protecciones que evitan virus y robos de datos.",
                "Protecciones de Windows", "", new(),
                health.Checks.Where(k => k.Category is CheckCategory.Seguridad).ToList()));
        }

        // --- Batería ---
        if (snap.Battery is { } bt)
        {
            // Capacities use thousands separators; cycles use culture C; each row disappears when
            // its value is unknown.
            var br = Rows(
                ("Fabricante / modelo", $"{bt.Manufacturer} {bt.Model}".Trim()),
                ("Capacidad de fabrica", bt.DesignCapacityMwh is { } fab ? $"{fab:N0} mWh" : null),
                ("Capacidad actual", bt.FullChargeCapacityMwh is { } full ? $"{full:N0} mWh" : null),
                ("Salud", bt.HealthPercent is { } hh ? $"{hh:0}%" : null),
                ("Ciclos de carga", bt.CycleCount is { } cyc ? cyc.ToString("0", C) : null),
                ("Carga ahora", Pct(bt.ChargePercent)),
                ("Tipo", bt.Chemistry)
            );

            // An unknown health gives Info; 50% or less gives Critical, 51 to 70% Warning, and
            // above 70% Ok. For example, 65% gives Warning.
            var bsev = bt.HealthPercent is null ? CheckSeverity.Info
                : bt.HealthPercent <= 50 ? CheckSeverity.Critical
                : bt.HealthPercent <= 70 ? CheckSeverity.Warning
                : CheckSeverity.Ok;

            // The device name uses the model and falls back to the battery name when the model is
            // empty.
            sections.Add(new ClientSection("battery", "Batería y alimentación",
                "La batería permite usar el portátil sin enchufe. Con el uso pierde capacidad poco a poco.",
                new[] { Device(bt.Model.Length > 0 ? bt.Model : bt.Name, "", bsev, br,
                    bt.HealthPercent is null ? "No se ha podido leer el desgaste de la batería (hace falta abrir MiviRix como administrador)." :
                        $"La batería conserva el {bt.HealthPercent:0}% de su capacidad original. " + (bsev == CheckSeverity.Ok ? "Está en buen estado." : "La autonomia será bastante menor que cuando era nueva."),
                    bsev is CheckSeverity.Warning or CheckSeverity.Critical ? "Valorar sustituir la batería." : "No se ha detectado ningún problema: no hace falta hacer nada.") }));
        }

        // HasIssue and HealthOf below are local functions, so they can be declared after the
        // return and still capture health.
        return sections;

        // Hay alguna comprobacion con ese prefijo que necesita atencion.
        bool HasIssue(string id) =>
            health.Checks.Any(k => k.Id.StartsWith(id) && k.Severity is CheckSeverity.Warning or CheckSeverity.Critical);

        // Primera comprobacion con ese prefijo.
        HealthCheck? HealthOf(string id) =>
            health.Checks.FirstOrDefault(k => k.Id.StartsWith(id));
    }

    /// <summary>Seccion sin hardware propio: se crea a partir de comprobaciones.</summary>
    private static ClientSection FromChecks(string icon, string title, string whatIs, string name, string sub,
        List<ReportRow> rows, List<HealthCheck> checks)
    {
        // Appends to the rows list that was passed in. Info checks are skipped; Ok checks show
        // "Correcto" and the others show their detail with their own severity.
        foreach (var check in checks.Where(k => k.Severity != CheckSeverity.Info))
            rows.Add(new ReportRow(check.Title, check.Severity == CheckSeverity.Ok ? "Correcto" : check.Detail, check.Severity));

        // Only Warning and Critical checks drive the device status and text.
        var issues = checks.Where(k => k.Severity is CheckSeverity.Warning or CheckSeverity.Critical).ToList();
        // Section status is the highest severity among the issues, or Ok when there are none.
        var sev = issues.Count == 0 ? CheckSeverity.Ok : issues.Max(k => k.Severity);

        // At most the first 3 issue titles are named, but the count covers all issues.
        var meaning = issues.Count == 0 ? "Todas las comprobaciones son correctas."
            : $"{issues.Count} comprobacion(es) necesitan atención: {string.Join("; ", issues.Take(3).Select(b => b.Title))}.";

        // The recommendation is that of the first issue in the order the checks were given.
        var rec = issues.Count == 0 ? "No se ha detectado ningún problema: no hace falta hacer nada."
            : issues[0].Recommendation;

        // Every check-based section holds a single device.
        return new ClientSection(icon, title, whatIs, new[] { Device(name, sub, sev, rows, meaning, rec) });
    }

    // ---------------------------------------------------------------
    // Helpers
    // ---------------------------------------------------------------


    private static ClientProblem Problem(HealthCheck k)
    {
        // Traduce la categoria tecnica del hallazgo a un dispositivo o
        // concepto que el cliente reconoce.
        var (area, consequence, pendingTests) = k.Id switch
        {
            "cpu-temp" => ("Procesador", "El equipo puede volverse lento, hacer ruido o apagarse solo por el calor.", "Prueba de esfuerzo del procesador para ver la temperatura en carga."),
            "ram" => ("Memoria RAM", "El equipo puede ir lento con varios programas abiertos.", "Prueba de memoria RAM."),
            var i when i.StartsWith("psu") => ("Fuente de alimentación", "Una fuente inestable provoca reinicios y puede danar piezas.", "Medir los voltajes en carga con una prueba de esfuerzo."),
            var i when i.StartsWith("disk") || i is "c-free" or "cleanup" => ("Almacenamiento", "Si un disco empeora puede perderse información o el equipo puede ir lento o no arrancar.", "Revisar el estado SMART de cada disco y su cable; prueba de velocidad del disco."),
            "battery" => ("Batería", "La autonomia es menor y el portátil puede apagarse de golpe.", ""),
            "bsod" or "whea" or "shutdowns" => ("Estabilidad del sistema", "Puede haber reinicios o pantallazos azules y perderse trabajo sin guardar.", "Prueba de memoria, prueba de esfuerzo y revisión de la fuente de alimentación."),
            var i when i.StartsWith("net") || i is "internet" or "wifi-signal" or "speed" => ("Red e Internet", "Internet puede ir lento o cortarse.", "Test de velocidad por cable para descartar el Wi-Fi."),
            "backup" or "restore" => ("Copias de seguridad", "Si falla el disco o hay un virus, se pueden perder fotos y documentos para siempre.", ""),
            var i when i.StartsWith("print") || i == "spooler" => ("Impresoras", "No se podrá imprimir hasta solucionarlo.", ""),
            "drivers" => ("Controladores", "Algún dispositivo puede no funcionar o fallar.", ""),
            _ when k.Category == CheckCategory.Seguridad => ("Seguridad", "El equipo queda más expuesto a virus y robos de datos.", ""),
            _ => ("Windows", "Windows puede ir más lento o dar errores.", "")
        };

        // The area is picked by the first matching case, top to bottom, so a Seguridad check with
        // Id "backup" lands in Copias de seguridad, not Seguridad. Priority is "Alta" for Critical
        // and "Media" for anything else.
        return new ClientProblem(k.Severity, k.Title, area, k.Detail, consequence, pendingTests, k.Recommendation,
            k.Severity == CheckSeverity.Critical ? "Alta" : "Media");
    }

    /// <summary>
    /// Maps status to the customer label. Critical reads "Problema", Warning "Atención" and Info
    /// "Sin datos suficientes"; any other value, including Ok, reads "Correcto".
    /// </summary>
    private static ClientDevice Device(string name, string sub, CheckSeverity status, List<ReportRow> rows, string meaning, string rec) =>
        new(name, sub, status,
            status switch { CheckSeverity.Critical => "Problema", CheckSeverity.Warning => "Atención", CheckSeverity.Info => "Sin datos suficientes", _ => "Correcto" },
            rows, meaning, rec);

    /// <summary>
    /// Filas de una ficha de cliente: se omiten las que no tienen valor y
    /// las que solo dicen "Hz" (frecuencia sin dato).
    /// </summary>
    private static List<ReportRow> Rows(params (string label, string? value)[] items) =>
        items.Where(i => !string.IsNullOrWhiteSpace(i.value) && i.value.Trim() != "Hz")
             .Select(i => new ReportRow(i.label, i.value!.Trim(), CheckSeverity.Ok))
             .ToList();

    /// <summary>
    /// Rounds to whole degrees, so 71.6 gives "72 °C"; null becomes null so Rows drops the row.
    /// </summary>
    private static string? Temp(double? v) => v is null ? null : $"{v:0} °C";

    /// <summary>
    /// Rounds to a whole percent; null becomes null so the row disappears.
    /// </summary>
    private static string? Pct(double? v) => v is null ? null : $"{v:0}%";
    /// <summary>
    /// Uses decimal units: 2000 GB gives "2 TB", 512 gives "512 GB", and null gives an empty
    /// string.
    /// </summary>
    private static string Cap(double? gb) => gb is null ? "" : gb >= 1000 ? $"{gb / 1000.0:0.#} TB" : $"{gb:0} GB";
    /// <summary>
    /// 1000 Mbps and above switches to Gbps, so 2500 gives "2.5 Gbps" and 866.7 gives "867 Mbps".
    /// </summary>
    private static string Speed(double mbps) => mbps >= 1000 ? $"{mbps / 1000.0:0.#} Gbps" : $"{mbps:0} Mbps";
}
