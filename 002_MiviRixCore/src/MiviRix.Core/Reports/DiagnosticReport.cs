using MiviRix.Core.Events;
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Reports;

/// <summary>Todo lo que entra al reporte PDF: el modelo de datos del reporte.</summary>
public sealed record DiagnosticReport
{
    public string Product { get; init; } = "MiviRix";

    /// <summary>Versión de la app que lo generó. La inyecta quien construye el reporte.</summary>
    public string ProductVersion { get; init; } = "";

    /// <summary>
    /// The default is captured when the record is built; a `with` copy keeps the original timestamp
    /// instead of taking a new one.
    /// </summary>
    public DateTimeOffset GeneratedAt { get; init; } = DateTimeOffset.Now;

    public string Technician { get; init; } = "";

    public string Customer { get; init; } = "";

    public string Notes { get; init; } = "";

    /// <summary>
    /// Specs and Snapshot start as empty instances, so a report built without them still holds an
    /// object there.
    /// </summary>
    public SystemSpecs Specs { get; init; } = new();

    public HardwareSnapshot Snapshot { get; init; } = new();

    /// <summary>
    /// A null here means the stress test section is absent from the report.
    /// </summary>
    public StressTestResult? StressTest { get; init; }

    public SecurityStatus? Security { get; init; }

    /// <summary>Diagnóstico de salud (chequeos de seguridad) para el reporte.</summary>
    public HealthReport? Health { get; init; }

    /// <summary>Por qué se detuvo un test, si no terminó solo ("Test detenido por calor
    /// excesivo"). Vacío en las corridas que sí terminaron.</summary>
    public string Reason { get; init; } = "";

    /// <summary>Señales anormales que el motor vio en vivo durante esta sesión (se pueden
    /// llamar aunque el asunto ya se haya enfriado).</summary>
    public IReadOnlyList<LiveAlert> ActiveAlerts { get; init; } = [];

    /// <summary>Periféricos conectados al disparar el reporte — un reporte sin esto deja
    /// el inventario del cliente a medias.</summary>
    public IReadOnlyList<DeviceCategory> Devices { get; init; } = [];

    /// <summary>Red y latencia al momento de generar.</summary>
    public NetworkStatus? Network { get; init; }

    /// <summary>Sistema operativo y actualizaciones pendientes al momento del reporte.</summary>
    public SystemReport? System { get; init; }

    /// <summary>Microsoft Office instalado y su activación.</summary>
    public OfficeStatus? Office { get; init; }

    /// <summary>Velocidad de lectura/escritura del disco medida en la máquina.</summary>
    public DiskBenchmarkResult? DiskBenchmark { get; init; }

    /// <summary>Prueba de memoria RAM con errores detectables.</summary>
    public MemoryTestResult? MemoryTest { get; init; }

    /// <summary>Prueba de estrangulamiento: el CPU mantiene su velocidad bajo carga máxima
    /// sostenida.</summary>
    public ThrottleResult? Throttle { get; init; }

    /// <summary>Eventos del registro de Windows (bugchecks, fallas de disco) de la corrida.</summary>
    public EventReport? WindowsErrors { get; init; }

    /// <summary>Antes vs. después de una reparación (temperaturas).</summary>
    public InfoSection? Comparison { get; init; }

    /// <summary>Prueba de la tarjeta de video bajo carga (3D o cómputo).</summary>
    public InfoSection? GpuStress { get; init; }

    /// <summary>Acciones de reparación ejecutadas: entran al PDF aunque el técnico no haya
    /// tocado los checks del diagnóstico.</summary>
    public IReadOnlyList<ReportAction> Repairs { get; init; } = [];

    /// <summary>Serie de temperaturas de la corrida, para la gráfica del PDF.</summary>
    public IReadOnlyList<TempPoint> TempHistory { get; init; } = [];

    /// <summary>Informe técnico (con todas las secciones).</summary>
    public bool Technical { get; init; } = true;

    /// <summary>Informe básico: solo lo esencial del computador del cliente.</summary>
    public bool Basic { get; init; }

    /// <summary>Red, Office y sistema del reporte, sin impresora.</summary>
    public HealthExtras Extras => new(Network, System, Office);

    /// <summary>Secciones de los datos opcionales — compartido con el informe en vivo.</summary>
    public IReadOnlyList<InfoSection> ExtraSections()
    {
        // The order of these adds is the order in which the sections appear: comparison, network,
        // Office, system, disk, GPU, then memory.
        var sections = new List<InfoSection>();
        if (Comparison is not null) sections.Add(Comparison);
        // Network and System go in through AddRange, so they may add any number of sections,
        // unlike Office, which adds exactly one when present.
        sections.AddRange(InfoSections.Network(Network));
        if (Office is not null) sections.Add(InfoSections.Office(Office));
        sections.AddRange(InfoSections.System(System));
        // Sequential speeds are rounded to whole MB/s, while random 4K shows one decimal. For
        // example, 512.46 becomes "512" and 38.27 becomes "38.3". The disk verdict row carries no
        // severity.
        if (DiskBenchmark is { } disk)
            sections.Add(new InfoSection
            {
                Title = "PRUEBA DE VELOCIDAD DE DISCO",
                Subtitle = $"Unidad {disk.Drive} · archivo de {disk.FileSizeMb} MB",
                Rows =
                [
                    new InfoRow("Lectura secuencial", $"{disk.SequentialReadMBs:0} MB/s"),
                    new InfoRow("Escritura secuencial", $"{disk.SequentialWriteMBs:0} MB/s"),
                    new InfoRow("Lectura aleatoria 4K", $"{disk.Random4KReadMBs:0.0} MB/s ({disk.Random4KReadIops:0} IOPS)"),
                    new InfoRow("Escritura aleatoria 4K", $"{disk.Random4KWriteMBs:0.0} MB/s"),
                    new InfoRow("Resultado", disk.Verdict),
                ],
            });
        if (GpuStress is not null) sections.Add(GpuStress);
        // Any nonzero error count marks both the Errors row and the Result row as Critical,
        // whatever Verdict says. Only zero gives Ok.
        if (MemoryTest is { } mem)
            sections.Add(new InfoSection
            {
                Title = "PRUEBA DE MEMORIA RAM",
                Subtitle = $"{mem.TestedGb:0.0} GB probados · {mem.Passes} pasada(s)",
                Rows =
                [
                    new InfoRow("Errores", mem.Errors == 0 ? "Ninguno" : mem.Errors.ToString("N0"),
                        mem.Errors == 0 ? CheckSeverity.Ok : CheckSeverity.Critical),
                    new InfoRow("Velocidad (escritura / lectura / copia)",
                        $"{mem.WriteGBs:0.0} / {mem.ReadGBs:0.0} / {mem.CopyGBs:0.0} GB/s"),
                    new InfoRow("Resultado", mem.Verdict,
                        mem.Errors == 0 ? CheckSeverity.Ok : CheckSeverity.Critical),
                ],
            });
        // If every optional field is null, the result is an empty list.
        return sections;
    }
}

/// <summary>Un punto de la gráfica de temperaturas del informe (CPU y gráfica, °C).</summary>
public sealed record TempPoint(DateTimeOffset T, double? Cpu, double? Gpu);
