/*
 * Turns a raw DiagnosticReport into the ReportDocument shown to the reader. Compose first obtains
 * a health result, then builds the fault list from it and from active alerts. It counts those
 * faults to set the overall state, and it delegates the per-part cards to Components. Inside
 * Components, every value goes through Add, which silently drops empty or placeholder values, so
 * missing sensors leave no row behind. Most cards take their state from their worst row through
 * Component; disks and network set their state directly. Numbers formatted through C follow
 * whatever culture Tr holds at that moment.
 */
using System.Globalization;
using MiviRix.Core.Health;
using MiviRix.Core.Hardware;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Reports;

/// <summary>
/// De las medidas crudas a un informe de personal no técnico. Cada medida se
/// pasa por la lengua del lector, los sustitutos se callan y los componentes se
/// evalúan cada uno por lo suyo.
/// </summary>
public static class ReportComposer
{
    /// <summary>
    /// This property is read on every use, so a culture change between two reports is picked up
    /// without rebuilding anything.
    /// </summary>
    private static CultureInfo C => Tr.Culture;

    public static ReportDocument Compose(DiagnosticReport r)
    {
        var specs = r.Specs;
        var snap = r.Snapshot;

        // The report's precomputed health result is used when present; otherwise it is evaluated
        // here. The same result then feeds the faults, the score, the ok count, AllChecks and
        // UpgradeAdvisor, so these all agree with each other.
        var health = r.Health ?? HealthEvaluator.Evaluate(snap, specs, r.Security, r.Extras);

        // Only Critical and Warning checks become faults, and the sort depends on the numeric
        // order of CheckSeverity. Alerts added afterwards are compared by title,
        // case-insensitively, against this list, which by then includes alerts already inserted. A
        // second alert with the same title is therefore dropped. Because each alert goes to
        // position 0, several alerts end up in reverse order.
        List<ReportFinding> faults =
        [
            .. health.Checks
                .Where(k => k.Severity is CheckSeverity.Critical or CheckSeverity.Warning)
                .OrderByDescending(k => k.Severity)
                .Select(k => new ReportFinding(k.Severity, k.Title, k.Detail, k.Recommendation)),
        ];

        // Lo que a esta hora ya está gritando (máquina, CPU caliente) entra el
        // primero: es lo primero que hay que mirar, antes que un aviso de disco.
        foreach (var a in r.ActiveAlerts.Where(a => faults.All(f =>
            !f.Title.Equals(a.Title, StringComparison.OrdinalIgnoreCase))))
            faults.Insert(0, new ReportFinding(a.Severity, a.Title, a.Detail, ""));

        // The counting happens after the alerts are merged, so an alert alone can set the outcome.
        // For example, one Critical alert with no failing checks gives crit = 1, an overall state
        // of Critical and the verdict "Requiere atención".
        var crit = faults.Count(f => f.Severity == CheckSeverity.Critical);
        var warn = faults.Count(f => f.Severity == CheckSeverity.Warning);
        var overall = crit > 0 ? CheckSeverity.Critical : warn > 0 ? CheckSeverity.Warning : CheckSeverity.Ok;

        // KindLabel prefers the laptop flag, then the upper-cased chassis type, then the generic
        // word. The "correctos" figure counts Ok checks in the health result and ignores alerts.
        // The annex is built only for technical reports; otherwise it is an empty list.
        return new ReportDocument
        {
            KindLabel = specs.IsLaptop ? "PORTÁTIL" : specs.ChassisType.Length > 0 ? specs.ChassisType.ToUpperInvariant() : "EQUIPO",
            DisplayName = specs.DisplayName,
            Identity = Identity(specs),
            Service = Rows(("Cliente", r.Customer), ("Técnico", r.Technician), ("Notas", r.Notes)),
            Reason = r.Reason,
            Score = health.Score,
            Overall = overall,
            Verdict = crit > 0 ? "Requiere atención" : warn > 0 ? "Hay aspectos a revisar" : "Equipo en buen estado",
            Counts = $"{crit} críticos  ·  {warn} avisos  ·  {health.Checks.Count(k => k.Severity == CheckSeverity.Ok)} correctos",
            Components = Components(r),
            Faults = faults,
            Repairs = r.Repairs,
            Improvements = UpgradeAdvisor.Advise(specs, snap, health),
            Comparison = r.Comparison,
            Technical = r.Technical,
            AllChecks = health.Checks,
            Annex = r.Technical ? Annex(r) : [],
        };
    }

    // ---------------------------------------------------------------------
    // Identificación

    private static IReadOnlyList<ReportRow> Identity(SystemSpecs s) => Rows(
        ("Marca", VendorNames.Short(s.SystemManufacturer)),
        ("Modelo", s.SystemFamily.Length > 0 ? $"{s.SystemFamily} ({s.SystemModel})" : s.SystemModel),
        ("N.º de serie", s.SystemSerial),
        ("Nombre del equipo", s.ComputerName),
        ("Sistema operativo", $"{s.Os.Name} ({s.Os.Architecture}) build {s.Os.Build}"),
        ("Windows instalado el", s.Os.InstallDate?.ToString("dd/MM/yyyy", C)));

    // ---------------------------------------------------------------------
    // Componentes

    private static IReadOnlyList<ReportComponent> Components(DiagnosticReport r)
    {
        // Cards are added in a fixed order: CPU, memory, each GPU, each disk, battery, board, each
        // monitor, and network. That order is the order the document shows.
        var s = r.Specs;
        var snap = r.Snapshot;
        var components = new List<ReportComponent>();

        // --- CPU: térmica en carga + prueba de estrés (si se ejecutó) ---
        var cpu = new List<ReportRow>();
        // When the sensor gives no reading, Temp returns null, so Add drops the row, and Level
        // returns Ok.
        Add(cpu, "Temperatura ahora", Temp(snap.Cpu.PackageTemperature),
            Level(snap.Cpu.PackageTemperature, Thresholds.CpuWarn, Thresholds.CpuCrit));
        // Num returns "-" for a missing value, and Add discards that, so missing readings leave no
        // row.
        Add(cpu, "Carga ahora", Num(snap.Cpu.TotalLoad, "%"));
        Add(cpu, "Frecuencia ahora", Num(snap.Cpu.AverageClockMhz, " MHz", "0"));
        Add(cpu, "Consumo", Num(snap.Cpu.PackagePower, " W"));

        if (r.StressTest is { } st)
        {
            // The verdict row turns Warning only when throttling is suspected. Heat during the
            // test is graded separately by the maximum-temperature row.
            var stressSeverity = st.ThermalThrottlingSuspected ? CheckSeverity.Warning : CheckSeverity.Ok;
            Add(cpu, "Prueba de estrés", st.Verdict, stressSeverity);
            Add(cpu, "Temperatura máxima en la prueba", Temp(st.MaxTemperature),
                Level(st.MaxTemperature, Thresholds.CpuWarn, Thresholds.CpuCrit));
            // If both clocks are missing, the text is "- / -", which Add also drops.
            Add(cpu, "Frecuencia media / mínima en carga",
                Num(st.AverageClockMhz, " MHz", "0") + " / " + Num(st.MinClockUnderLoadMhz, " MHz", "0"));
            Add(cpu, "Puntuación", $"{st.Score:0.0} Mops/s ({st.ScorePerThread:0.00} por hilo)");
        }

        var proc = s.Cpu;
        // For example, MaxClockMhz 4750 renders as 4.75 GHz under "0.0#", and L3CacheKb 12288
        // renders as 12 MB. Either part is omitted when its value is zero or less.
        components.Add(Component("Procesador", proc.Name,
            $"{proc.PhysicalCores} núcleos / {proc.LogicalProcessors} hilos" +
            (proc.MaxClockMhz > 0 ? $" · hasta {proc.MaxClockMhz / 1000.0:0.0#} GHz" : "") +
            (proc.L3CacheKb > 0 ? $" · L3 {proc.L3CacheKb / 1024.0:0.#} MB" : ""),
            cpu));

        // --- Memoria: módulos físicos + dónde está la RAM + prueba ---
        var mem = new List<ReportRow>();
        // A module with no slot name is labelled "Módulo". Trim only removes spaces at the ends of
        // the text.
        foreach (var m in s.Memory.Modules)
            Add(mem, m.Slot.Length > 0 ? m.Slot : "Módulo",
                $"{VendorNames.Short(m.Manufacturer)} {m.PartNumber} · {m.CapacityGb:0.#} GB · {m.ConfiguredSpeedMts} MT/s".Trim());
        // Usage at or above 90 % marks the row, and through it the memory card, as Warning.
        Add(mem, "En uso ahora", $"{snap.Memory.UsedGb:0.0} de {snap.Memory.TotalGb:0.0} GB ({snap.Memory.LoadPercent:0}%)",
            snap.Memory.LoadPercent >= 90 ? CheckSeverity.Warning : CheckSeverity.Ok);
        if (r.MemoryTest is { } mt)
        {
            // Any error at all makes both test rows Critical, and so the memory card too.
            var memSeverity = mt.Errors == 0 ? CheckSeverity.Ok : CheckSeverity.Critical;
            Add(mem, "Prueba de memoria", mt.Verdict, memSeverity);
            Add(mem, "Probado", $"{mt.TestedGb:0.0} GB · {mt.Passes} pasada(s) · {mt.Errors:N0} errores", memSeverity);
        }
        components.Add(Component("Memoria RAM", $"{s.Memory.TotalGb:0.#} GB {s.Memory.Type}".Trim(),
            $"{s.Memory.SlotsUsed} de {s.Memory.SlotsTotal} ranuras ocupadas" +
            (s.Memory.Channels.Length > 0 ? " · " + s.Memory.Channels : ""),
            mem));

        // --- Gráfica(s): versión de driver + temperatura en carga + prueba de estrés ---
        foreach (var g in s.Gpus)
        {
            // The live sensor entry is matched by case-insensitive containment in either
            // direction, and the first match wins. Two cards with the same name therefore show the
            // same reading. With no match, live is null and the temperature and load rows
            // disappear.
            var live = snap.Gpus.FirstOrDefault(x => x.Name.Contains(g.Name, StringComparison.OrdinalIgnoreCase)
                                                     || g.Name.Contains(x.Name, StringComparison.OrdinalIgnoreCase));
            var rows = new List<ReportRow>();
            Add(rows, "Driver", g.DriverVersion + (g.DriverDate is { } d ? $" ({d:dd/MM/yyyy})" : ""));
            Add(rows, "Temperatura ahora", Temp(live?.Temperature),
                Level(live?.Temperature, Thresholds.GpuWarn, Thresholds.GpuCrit));
            Add(rows, "Carga ahora", Num(live?.CoreLoad, "%"));

            // Prueba de estrés, si se ejecutó: solo se vuelca cuando el equipo
            // tiene una única gráfica.
            if (r.GpuStress is { } gfx && s.Gpus.Count == 1)
                rows.AddRange(gfx.Rows.Select(x => new ReportRow(x.Label, x.Value, x.Severity)));

            // When the card has no board partner, the subtitle uses the short vendor name.
            var card = g.BoardPartner.Length > 0 ? g.BoardPartner : VendorNames.Short(g.Vendor);
            // Trimming '·' and spaces removes a leading separator when the card text is empty. For
            // example, "" plus " · 8 GB" becomes "8 GB".
            components.Add(Component("Gráfica", g.Name,
                $"{card}{(g.MemoryGb is { } vram ? $" · {vram:0.#} GB" : "")}".Trim('·', ' '),
                rows));
        }

        // --- Discos: salud SMART + temperatura + horas y datos + resultado de lectura ---
        foreach (var d in r.Snapshot.Storage)
        {
            var rows = new List<ReportRow>();

            // Any health value other than Bad, Caution or Good maps to Info. Because disk cards
            // bypass Component, that Info state is kept as the card state.
            var state = d.Health switch
            {
                DriveHealth.Bad => CheckSeverity.Critical,
                DriveHealth.Caution => CheckSeverity.Warning,
                DriveHealth.Good => CheckSeverity.Ok,
                _ => CheckSeverity.Info,
            };
            Add(rows, "Salud", d.HealthReason, state);
            // Remaining life of 5 % or less is Critical and 6–20 % is Warning, so 20 is Warning
            // and 21 is Ok.
            if (d.HealthPercent is { } hp)
                Add(rows, "Vida restante", $"{hp:0}%",
                    hp <= 5 ? CheckSeverity.Critical :
                    hp <= 20 ? CheckSeverity.Warning : CheckSeverity.Ok);

            // El aviso llega con la temperatura en la ficha: una NVMe justa de
            // refrigeración no es lo mismo que una bien ventilada.
            var (diskWarn, diskCrit) = Thresholds.ForDisk(d);
            // The limits come from the drive itself, so the same temperature can grade differently
            // on two disks.
            Add(rows, "Temperatura ahora", Temp(d.Temperature),
                Level(d.Temperature, diskWarn, diskCrit));
            // Hours are formatted with the report culture and group separators, for example
            // "12,345 h" in a culture whose group separator is a comma.
            Add(rows, "Horas encendido", d.PowerOnHours is { } hours ? hours.ToString("N0", C) + " h" : null);
            // Data written is converted to decimal terabytes: 15300 GB becomes "15.3 TB".
            Add(rows, "Datos escritos", d.DataWrittenGb is { } w ? $"{w / 1000d:0.0} TB" : null);
            // A missing percentage compares false with 90, so it stays Ok, and its "-" row is
            // dropped anyway.
            Add(rows, "Espacio ocupado", Num(d.UsedSpacePercent, "%", "0"),
                d.UsedSpacePercent >= 90 ? CheckSeverity.Warning : CheckSeverity.Ok);
            Add(rows, "N.º de serie", d.Serial);

            // El resultado de la medición entra en la ficha del propio disco:
            // el número solo sin el disco delante no dice nada.
            if (r.DiskBenchmark is { } bench && d.DriveLetters.Any(l => bench.Drive.StartsWith(l.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)))
            {
                // These rows appear only on the disk whose letter, with its trailing backslash
                // removed, starts the benchmarked drive path. For example, "C:\" becomes "C:" and
                // matches a drive of "C:\".
                Add(rows, "Velocidad secuencial (lectura / escritura)",
                    $"{bench.SequentialReadMBs:0} / {bench.SequentialWriteMBs:0} MB/s");
                Add(rows, "Velocidad 4K (lectura / escritura)",
                    $"{bench.Random4KReadMBs:0.0} / {bench.Random4KWriteMBs:0.0} MB/s");
                Add(rows, "Prueba de velocidad", bench.Verdict);
            }

            // The verdict text follows the SMART state alone.
            var verdict = state switch
            {
                CheckSeverity.Critical => "Malo",
                CheckSeverity.Warning => "Precaución",
                CheckSeverity.Ok => "Bueno",
                _ => "Sin datos de salud",
            };
            // The card state is the SMART state and not the worst row. A hot or nearly full disk
            // can therefore still show "Bueno".
            components.Add(new ReportComponent(
                "Disco",
                d.Model,
                $"{Capacity(d.CapacityGb)} · {d.Interface} {d.MediaType}{(d.DriveLetters.Count > 0 ? " · " + string.Join(" ", d.DriveLetters) : "")}".Trim('·', ' '),
                state,
                verdict,
                rows));
        }

        // --- Batería (portátil) ---
        if (snap.Battery is { } b)
        {
            var rows = new List<ReportRow>();
            // Battery health of 50 % or less is Critical and 51–70 % is Warning.
            if (b.HealthPercent is { } health)
                Add(rows, "Salud", $"{health:0}% de la capacidad original",
                    health <= 50 ? CheckSeverity.Critical :
                    health <= 70 ? CheckSeverity.Warning : CheckSeverity.Ok);
            // The capacity row is skipped only when the design capacity is missing. A missing
            // full-charge value still prints as "-" after the slash.
            Add(rows, "Capacidad (diseño / real)", b.DesignCapacityMwh is null ? null :
                $"{Num(b.DesignCapacityMwh, " mWh", "N0")} / {Num(b.FullChargeCapacityMwh, " mWh", "N0")}");
            Add(rows, "Ciclos de carga", Num(b.CycleCount, "", "0"));
            Add(rows, "Carga ahora", Num(b.ChargePercent, "%", "0"));
            Add(rows, "Tipo", b.Chemistry);
            Add(rows, "N.º de serie", b.Serial);
            // Blank manufacturer or model parts are skipped; if both are blank, the device name is
            // used.
            var batteryName = string.Join(" ", new[] { b.Manufacturer, b.Model }.Where(x => !string.IsNullOrWhiteSpace(x)));
            components.Add(Component("Batería", batteryName.Length > 0 ? batteryName : b.Name, "", rows));
        }

        // --- Placa base, BIOS y monitor(es) ---
        var mb = s.Motherboard;
        var board = new List<ReportRow>();
        Add(board, "BIOS / UEFI", $"{VendorNames.Short(mb.BiosVendor)} {mb.BiosVersion}" +
            (mb.BiosDate is { } bd ? $" ({bd:dd/MM/yyyy})" : ""));
        Add(board, "N.º de serie", mb.Serial);
        Add(board, "Virtualización", s.Cpu.VirtualizationEnabled ? "Activada" : "Desactivada");
        // A board version of "Default string" is treated as no version, so the subtitle stays
        // empty.
        components.Add(Component("Placa base", $"{VendorNames.Short(mb.Manufacturer)} {mb.Model}".Trim(),
            mb.Version.Length > 0 && mb.Version != "Default string" ? "rev. " + mb.Version : "", board));

        foreach (var m in s.Monitors)
        {
            var rows = new List<ReportRow>();
            // The current resolution is preferred, and the native one is shown only when no
            // current value exists.
            Add(rows, "Resolución", m.CurrentResolution.Length > 0 ? m.CurrentResolution : m.NativeResolution);
            // The maximum refresh rate is appended only when it differs from the current one. If
            // the current rate is unknown, the whole row is dropped.
            Add(rows, "Frecuencia", m.CurrentRefreshHz is { } cur ? $"{cur} Hz" +
                (m.MaxRefreshHz is { } max && max != cur ? $" (max. {max} Hz)" : "") : null);
            Add(rows, "Conexión", m.Connection);
            Add(rows, "Fabricado", m.Year?.ToString(C));
            Add(rows, "N.º de serie", m.Serial);
            components.Add(Component("Pantalla", $"{m.Manufacturer} {m.Name}".Trim(),
                m.DiagonalInches is { } diag ? $"{diag:0.#}\"" : "", rows));
        }

        // --- Red e internet ---
        if (r.Network is { } net)
        {
            var rows = new List<ReportRow>();
            foreach (var a in net.Adapters)
                Add(rows, $"{a.Kind} · {a.Description}",
                    a.Connected ? $"Conectado{(a.LinkSpeedMbps is { } v ? $" a {v:0} Mbps" : "")}" +
                                  (a.IpAddresses.Length > 0 ? $" · IP {a.IpAddresses}" : "")
                                : "Desconectado");

            // Signal below 40 % is a Warning; a missing signal is treated as Ok.
            if (net.Wifi.Connected)
                Add(rows, "Wi-Fi",
                    $"{net.Wifi.Ssid} · señal {net.Wifi.SignalPercent}% · {net.Wifi.Band} · {net.Wifi.Generation}".Trim('·', ' '),
                    net.Wifi.SignalPercent is { } pct && pct < 40 ? CheckSeverity.Warning : CheckSeverity.Ok);

            // Upload and ping are shown only alongside a measured download speed.
            if (net.SpeedTest is { } speed && speed.DownloadMbps is not null)
                Add(rows, "Velocidad de internet", $"bajada {speed.DownloadMbps:0} Mbps · subida {speed.UploadMbps:0} Mbps · ping {speed.PingAvgMs:0} ms");

            // The network card's state depends only on whether any adapter is up. A weak Wi-Fi row
            // does not change it.
            var anyUp = net.Adapters.Any(a => a.Connected);
            components.Add(new ReportComponent(
                "Red",
                "Red e internet",
                net.Adapters.FirstOrDefault(a => a.Connected) is { } act ? (act.Kind + " · " + act.Brand).Trim('·', ' ') : "",
                anyUp ? CheckSeverity.Ok : CheckSeverity.Warning,
                anyUp ? "Correcto" : "Sin conexión",
                rows));
        }

        return components;
    }

    private static ReportComponent Component(string kind, string title, string subtitle, List<ReportRow> rows)
    {
        // "Info" significa "solo guardamos el valor": no cuenta para el estado
        // de la pieza.
        var worst = rows.Count == 0 ? CheckSeverity.Ok : rows.Max(x => x.Severity == CheckSeverity.Info ? CheckSeverity.Ok : x.Severity);
        var label = worst switch
        {
            CheckSeverity.Warning => "Revisar",
            CheckSeverity.Critical => "Crítico",
            _ => "Correcto",
        };
        return new ReportComponent(kind, title, subtitle, worst, label, rows);
    }

    // ---------------------------------------------------------------------
    // Anexo técnico: todas las medidas, para quien lo lea en pantalla.

    private static IReadOnlyList<InfoSection> Annex(DiagnosticReport r)
    {
        // Annex sections come in this order: network, Office when present, system, and then one
        // S.M.A.R.T. table for each disk that reports attributes.
        var sections = new List<InfoSection>();

        sections.AddRange(InfoSections.Network(r.Network));
        if (r.Office is not null) sections.Add(InfoSections.Office(r.Office));
        sections.AddRange(InfoSections.System(r.System));

        // Cuando el equipo da fallos hay que ver los atributos en bruto: nº de
        // reasignaciones, sectores pendientes…
        foreach (var d in r.Snapshot.Storage.Where(d => d.SmartAttributes.Count > 0))
            sections.Add(new InfoSection
            {
                Title = "ATRIBUTOS S.M.A.R.T.",
                Subtitle = d.Model,
                Rows = d.SmartAttributes.Select(a => new InfoRow(
                        $"{a.Id} {a.Name}",
                        $"{a.RawValue}" + (a.Current is { } cur ? $"  (actual {cur:0} / peor {a.Worst:0} / umbral {a.Threshold:0})" : ""),
                        a.IsCritical ? CheckSeverity.Warning : CheckSeverity.Ok))
                    .ToList(),
            });

        return sections;
    }

    // ---------------------------------------------------------------------

    private static void Add(List<ReportRow> rows, string label, string? value, CheckSeverity sev = CheckSeverity.Ok)
    {
        // Add drops null or blank values and the "-" and "- / -" placeholders that Num produces
        // for missing data. It also trims what it keeps.
        if (string.IsNullOrWhiteSpace(value) || value.Trim() is "-" or "- / -") return;
        rows.Add(new ReportRow(label, value.Trim(), sev));
    }

    /// <summary>
    /// Rows is used for the identity and service lists. Blank values are dropped, and every kept
    /// row is Ok.
    /// </summary>
    private static IReadOnlyList<ReportRow> Rows(params (string, string?)[] items)
        => items.Where(i => !string.IsNullOrWhiteSpace(i.Item2))
                .Select(i => new ReportRow(i.Item1, i.Item2!.Trim(), CheckSeverity.Ok))
                .ToList();

    /// <summary>
    /// Both limits are inclusive. For example, with warn 85 and crit 95, a reading of 95 is
    /// Critical, 85 is Warning and 84.9 is Ok.
    /// </summary>
    private static CheckSeverity Level(double? v, double warn, double crit)
        => v is null ? CheckSeverity.Ok : v >= crit ? CheckSeverity.Critical : v >= warn ? CheckSeverity.Warning : CheckSeverity.Ok;

    private static string? Temp(double? v) => v is null ? null : $"{v:0} °C";

    /// <summary>
    /// The "-" returned for a missing value is the placeholder that Add recognises and drops.
    /// </summary>
    private static string Num(double? v, string unit, string format = "0.#")
        => v is null ? "-" : v.Value.ToString(format, C) + unit;

    /// <summary>
    /// At 1000 GB or more, the value switches to decimal terabytes: 1000 becomes "1.0 TB" and 931
    /// becomes "931 GB". A missing capacity returns an empty string.
    /// </summary>
    private static string Capacity(double? gb)
        => gb is null ? "" : gb >= 1000 ? $"{gb.Value / 1000.0:0.0} TB" : $"{gb.Value:0} GB";
}
