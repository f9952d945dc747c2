/*
 * Turns one snapshot of diagnostic data into a scored health report without touching the machine.
 * Evaluate is the entry point: it creates one list of HealthCheck items and passes it to a chain
 * of private helpers, each of which only appends checks to that shared list. The helpers run in
 * this order: hardware, security, system, then the optional software, Office, network, printer and
 * care sections. Once all of them have run, the list is scored by subtracting a penalty per
 * warning and critical check, and it is returned sorted. PsuRails and TempCheck turn raw sensor
 * readings into checks, and AllSensors walks the sensor tree to find the voltage rails.
 */
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Health;

/// <summary>
/// Aplica los umbrales de cada pieza de hardware y produce el informe
/// de salud. Funciones puras: no acceden al sistema.
/// </summary>
public static class HealthEvaluator
{
    /// <summary>
    /// The result depends only on the arguments. A null extras, or a null member inside it, skips
    /// that section, so callers can pass whatever data they managed to collect. Hardware and
    /// SystemChecks always run.
    /// </summary>
    public static HealthReport Evaluate(HardwareSnapshot snap, SystemSpecs specs,
        SecurityStatus security, HealthExtras? extras = null)
    {
        // Shared accumulator that every helper appends to. No helper reads or removes what another
        // added, so the sections are independent of each other apart from their order in the list.
        var checks = new List<HealthCheck>();

        Hardware(snap, checks);
        // security is declared non-nullable but is guarded anyway. SystemChecks receives it too
        // and handles a null value on its own.
        if (security is not null) Security(security, checks);
        SystemChecks(snap, specs, security, checks);
        // extras.System feeds two sections: SoftwareChecks here and CareChecks at the end. LINQ
        // OrderBy is a stable sort, so this call order decides the final order of checks that
        // share both severity and category.
        if (extras?.System is { } sys) SoftwareChecks(sys, checks);
        if (extras?.Office is { } office) OfficeChecks(office, checks);
        if (extras?.Network is { } net) NetworkChecks(net, checks);
        if (extras?.Printers is { } printers) PrinterChecks(printers, checks);
        if (extras?.System is { } care) CareChecks(care, checks);

        // Scoring starts from 100 and subtracts 6 per Warning and 15 per Critical. Ok and Info
        // cost nothing. Example: two warnings and one critical give 100 − 12 − 15 = 73.
        int score = 100;
        foreach (var c in checks)
            score -= c.Severity switch
            {
                CheckSeverity.Warning => 6,
                CheckSeverity.Critical => 15,
                _ => 0
            };

        // The clamp matters only at the bottom: seven criticals give 100 − 105 = −5, which is
        // reported as 0. The score cannot exceed 100 because no penalty is negative. Checks are
        // ordered by descending numeric severity value, then by category, and ties keep their
        // insertion order.
        return new HealthReport
        {
            Score = Math.Clamp(score, 0, 100),
            Checks = checks
                .OrderByDescending(c => c.Severity)
                .ThenBy(c => c.Category)
                .ToList()
        };
    }

    /// <summary>Problemas de la cola de impresión y su estado.</summary>
    private static void PrinterChecks(PrinterStatus p, List<HealthCheck> checks)
    {
        // A stopped spooler is the only Critical printer check. It is added independently of the
        // stuck-job and default-printer checks, so all three can appear together.
        if (!p.SpoolerRunning)
            checks.Add(new HealthCheck
            {
                Id = "spooler", Category = CheckCategory.Sistema, Severity = CheckSeverity.Critical,
                Title = "Servicio de impresión detenido",
                Detail = "Con el servicio detenido no se puede imprimir con ninguna impresora.",
                Recommendation = "Pulsar \"Reparar\" en la pantalla Impresoras o reiniciar el equipo."
            });

        // Any positive StuckJobs count yields one Warning whose title embeds the number; for
        // example, 3 gives "3 trabajo(s)…".
        if (p.StuckJobs > 0)
            checks.Add(new HealthCheck
            {
                Id = "print-stuck", Category = CheckCategory.Sistema, Severity = CheckSeverity.Warning,
                Title = $"{p.StuckJobs} trabajo(s) de impresión atascado(s)",
                Detail = "Llevan más de 10 minutos en la cola: bloquean todo lo que se mande después.",
                Recommendation = "Pulsar \"Reparar\" en la pantalla Impresoras para vaciar la cola."
            });

        // The property pattern requires a default printer that is not virtual and is offline. A
        // missing or virtual default printer never produces this check. The captured def supplies
        // the name and connection shown in the message.
        if (p.Default is { IsVirtual: false, IsOffline: true } def)
            checks.Add(new HealthCheck
            {
                Id = "print-offline", Category = CheckCategory.Sistema, Severity = CheckSeverity.Warning,
                Title = "Impresora predeterminada desconectada",
                Detail = def.Name + " (" + def.Connection + ") no responde.",
                Recommendation = "Comprobar que está encendida y conectada; si es de red, que no haya cambiado de IP."
            });
    }

    /// <summary>Copias de seguridad y velocidad de arranque.</summary>
    private static void CareChecks(SystemReport r, List<HealthCheck> checks)
    {
        // A missing backup is enough for the warning. No Ok check exists for the backed-up case,
        // so a healthy result simply adds nothing.
        if (!r.Backup.HasAnyBackup)
            checks.Add(new HealthCheck
            {
                Id = "backup", Category = CheckCategory.Sistema, Severity = CheckSeverity.Warning,
                Title = "Sin copia de seguridad de tus archivos",
                Detail = "Ni OneDrive ni el Historial de archivos protegen el Escritorio y los Documentos.",
                Recommendation = "Activar la copia de carpetas de OneDrive o el Historial de archivos con un disco externo."
            });

        // A null boot time is skipped, and only values strictly above 120 seconds warn, so exactly
        // 120 s adds nothing. Example: 150.4 is shown as "150 s" through the "0" format.
        if (r.Boot.LastSeconds is { } boot && boot > 120)
            checks.Add(new HealthCheck
            {
                Id = "boot-slow", Category = CheckCategory.Sistema, Severity = CheckSeverity.Warning,
                Title = "Arranque de Windows lento",
                Detail = $"El último arranque tardo {boot:0} s.",
                Recommendation = "Quitar programas del inicio; si el disco es mecánico (HDD), cambiarlo por un SSD."
            });
    }

    /// <summary>
    /// Hardware section covering CPU and discrete GPU temperatures, PSU rails, RAM, each storage
    /// drive (health, temperature, free space on C:) and the battery. It reads only the snapshot.
    /// </summary>
    private static void Hardware(HardwareSnapshot s, List<HealthCheck> checks)
    {
        // When a CPU reading exists, TempCheck grades it. Without one, an Info check explains why,
        // testing causes in order: not elevated first, then no kernel driver, otherwise the
        // hardware exposes no sensor. So an elevated session that lacks the driver gets the driver
        // hint rather than the admin hint.
        if (s.Cpu.PackageTemperature is { } cpuT)
            checks.Add(TempCheck("cpu-temp", "Temperatura del procesador", cpuT, Thresholds.CpuWarn, Thresholds.CpuCrit,
                "Limpiar el polvo de disipador y ventiladores; si persiste, cambiar la pasta térmica."));
        else
            checks.Add(new HealthCheck
            {
                Id = "cpu-temp", Category = CheckCategory.Hardware, Severity = CheckSeverity.Info,
                Title = "Temperatura del procesador", Detail = "Sin lectura en este equipo.",
                Recommendation = !s.SensorAccess.IsElevated
                    ? "Abre MiviRix como administrador (aceptando el aviso de Windows) para leer la temperatura de la CPU."
                    : !s.SensorAccess.KernelDriverAvailable
                        ? "Instala el driver de sensores (Ajustes) para leer la temperatura de la CPU."
                        : "Este procesador o placa no expone el sensor de temperatura."
            });

        // Only discrete GPUs that have a core temperature are graded; integrated GPUs and discrete
        // ones without a reading add nothing. The id and title embed the GPU name.
        foreach (var g in s.Gpus.Where(x => x.IsDiscrete && x.Temperature is not null))
        {
            checks.Add(TempCheck("gpu-temp-" + g.Name, "Temperatura de " + g.Name,
                g.Temperature!.Value, Thresholds.GpuWarn, Thresholds.GpuCrit,
                "Revisar el flujo de aire de la caja y limpiar los ventiladores de la gráfica."));
            // The hot spot is reported only once it reaches its warning threshold, so, unlike the
            // core temperature, it never appears as an Ok check. TempCheck then chooses between
            // Warning and Critical.
            if (g.HotSpotTemperature is { } hot && hot >= Thresholds.GpuHotSpotWarn)
                checks.Add(TempCheck("gpu-hotspot-" + g.Name, "Punto caliente de " + g.Name, hot, Thresholds.GpuHotSpotWarn, Thresholds.GpuHotSpotCrit,
                    "Diferencia alta entre núcleo y punto caliente: posible pasta térmica seca."));
        }

        // Líneas de voltaje de la fuente: derivas altas indican una PSU floja.
        foreach (var (name, value, nominal) in PsuRails(s))
        {
            // Drift is the percentage deviation from nominal. Example: a 12 V rail reading 11.2 V
            // gives |11.2 − 12| / 12 × 100 ≈ 6.7 %, which is a Warning. A reading of 10.7 V gives
            // ≈ 10.8 %, which is Critical.
            var drift = Math.Abs(value - nominal) / nominal * 100;
            // Only drift strictly above 5 % is reported, matching the ±5 % band printed in Detail
            // (11.40–12.60 V for a 12 V rail). Inside the band no check is added at all, and above
            // 10 % the severity becomes Critical.
            if (drift > 5)
                checks.Add(new HealthCheck
                {
                    Id = "psu-" + nominal,
                    Category = CheckCategory.Hardware,
                    Severity = drift > 10 ? CheckSeverity.Critical : CheckSeverity.Warning,
                    Title = $"Línea {name} de la fuente fuera de rango",
                    Detail = $"{value:0.00} V (debería estar entre {nominal * .95:0.00} y {nominal * 1.05:0.00} V).",
                    Recommendation = "Revisar la fuente de alimentación: una fuente inestable provoca reinicios y cuelgues."
                });
        }

        // LoadPercent at or above RamWarn gives a Warning. Otherwise an Ok entry is added, so RAM
        // always appears in the report.
        if (s.Memory.LoadPercent >= Thresholds.RamWarn)
            checks.Add(new HealthCheck
            {
                Id = "ram", Category = CheckCategory.Hardware, Severity = CheckSeverity.Warning,
                Title = "Memoria RAM casi llena",
                Detail = $"En uso el {s.Memory.LoadPercent:0}% ({s.Memory.UsedGb:0.0} de {s.Memory.TotalGb:0.0} GB).",
                Recommendation = "Cerrar programas que no se usen o valorar una ampliación de memoria."
            });
        else
            checks.Add(Ok("ram", CheckCategory.Hardware, "Memoria RAM",
                $"En uso el {s.Memory.LoadPercent:0}% de {s.Memory.TotalGb:0} GB."));

        foreach (var d in s.Storage)
        {
            // A blank or whitespace model falls back to "Disco", so titles never start with an
            // empty name.
            string model = string.IsNullOrWhiteSpace(d.Model) ? "Disco" : d.Model;
            // Maps drive health to a severity and title. Any value other than Bad, Caution or Good
            // becomes Info, and the Recommendation switch below turns Info into a request to run
            // with admin rights so SMART can be read.
            var (sev, status) = d.Health switch
            {
                DriveHealth.Bad => (CheckSeverity.Critical, model + ": en mal estado"),
                DriveHealth.Caution => (CheckSeverity.Warning, model + ": precaución"),
                DriveHealth.Good => (CheckSeverity.Ok, model + ": buen estado"),
                _ => (CheckSeverity.Info, model + ": salud desconocida")
            };
            // Detail avoids printing remaining life twice. If HealthReason already contains "Vida
            // restante", or HealthPercent is null, the reason is used as is; otherwise a reason
            // "OK." with 87 becomes "OK. Vida restante: 87%.". The Recommendation for Ok is empty.
            checks.Add(new HealthCheck
            {
                Id = "disk-" + d.Serial + d.Model,
                Category = CheckCategory.Hardware,
                Severity = sev,
                Title = status,
                Detail = d.HealthReason.Contains("Vida restante") || d.HealthPercent is null
                    ? d.HealthReason
                    : $"{d.HealthReason} Vida restante: {d.HealthPercent:0}%.",
                Recommendation = sev switch
                {
                    CheckSeverity.Critical => "Copia de seguridad YA y sustituir la unidad.",
                    CheckSeverity.Warning => "Hacer copia de seguridad y planificar la sustitución.",
                    CheckSeverity.Info => "Ejecuta MiviRix como administrador para leer el SMART.",
                    _ => ""
                }
            });

            if (d.Temperature is { } dt)
            {
                // ForDisk supplies per-drive warn and crit limits. Temperatures below warn add
                // nothing, so a drive's temperature, like the GPU hot spot, appears only when it
                // is a problem.
                var (warn, crit) = Thresholds.ForDisk(d);
                if (dt >= warn)
                    checks.Add(TempCheck("disk-temp-" + d.Serial + d.Model, "Temperatura de " + model, dt, warn, crit,
                        "Mejorar la ventilación de la unidad; en NVMe, valorar un disipador."));
            }

            // Free space is checked only on drives whose letters include "C:" and that report a
            // used percentage. No other volume gets a free-space check.
            if (d.DriveLetters.Contains("C:") && d.UsedSpacePercent is { } used)
            {
                // Example: 93 % used leaves 7 % free. That value is compared with the warn
                // threshold and then with the critical threshold, and both comparisons are
                // inclusive (<=).
                double freePct = 100 - used;
                if (freePct <= Thresholds.SystemDriveFreeWarn)
                    checks.Add(new HealthCheck
                    {
                        Id = "c-free",
                        Category = CheckCategory.Sistema,
                        Severity = freePct <= Thresholds.SystemDriveFreeCrit ? CheckSeverity.Critical : CheckSeverity.Warning,
                        Title = "Disco del sistema (C:) casi lleno",
                        Detail = $"Solo queda un {freePct:0}% libre.",
                        Recommendation = "Liberar espacio (Liberador de espacio, descargas, temporales) o ampliar la unidad."
                    });
            }
        }

        // Battery checks run only when a battery is present. With a wear figure the check is
        // graded; without one, an Info check reports the current charge and asks for admin rights.
        if (s.Battery is { } b)
        {
            if (b.WearPercent is { } wear)
            {
                // The critical threshold is tested first so that the higher bound wins. Detail
                // shows the capacity that remains: wear 35 gives "Conserva el 65%", followed by
                // the cycle count when it is known.
                var sev = wear >= Thresholds.BatteryWearCrit ? CheckSeverity.Critical : wear >= Thresholds.BatteryWearWarn ? CheckSeverity.Warning : CheckSeverity.Ok;
                checks.Add(new HealthCheck
                {
                    Id = "battery", Category = CheckCategory.Hardware, Severity = sev,
                    Title = sev == CheckSeverity.Ok ? "Batería en buen estado" : "Batería desgastada",
                    Detail = $"Conserva el {100 - wear:0}% de su capacidad original" +
                             (b.CycleCount is { } cyc ? $" tras {cyc:0} ciclos." : "."),
                    Recommendation = sev == CheckSeverity.Ok ? "" :
                        "Valorar la sustitución de la batería: la autonomia será notablemente menor."
                });
            }
            else
                checks.Add(new HealthCheck
                {
                    Id = "battery", Category = CheckCategory.Hardware, Severity = CheckSeverity.Info,
                    Title = "Batería",
                    Detail = $"Carga actual {b.ChargePercent:0}%. Sin datos de desgaste.",
                    Recommendation = "Ejecuta MiviRix como administrador para leer la capacidad y los ciclos."
                });
        }
    }

    /// <summary>
    /// Security section covering the antivirus, firewall, Secure Boot, controlled folder access,
    /// UAC and the Windows license. Nullable flags are compared with == true or == false, so an
    /// unknown (null) value never raises those checks.
    /// </summary>
    private static void Security(SecurityStatus sec, List<HealthCheck> checks)
    {
        // El antivirus: los de terceros mandan; Defender en pasivo no cuenta como protección
        var thirdParty = sec.AntivirusProducts
            .Where(a => !a.Name.Contains("Defender", StringComparison.OrdinalIgnoreCase))
            .Where(a => a.Enabled)
            .ToList();

        // Any enabled product whose name lacks "Defender" counts as third-party and takes
        // precedence over Defender. Only the first such product in list order is reported, and its
        // signature freshness decides between Ok and Warning.
        if (thirdParty.Count > 0)
        {
            var av = thirdParty[0];
            checks.Add(new HealthCheck
            {
                Id = "av", Category = CheckCategory.Seguridad,
                Severity = av.UpToDate ? CheckSeverity.Ok : CheckSeverity.Warning,
                Title = av.UpToDate ? "Antivirus activo: " + av.Name : av.Name + ": firmas desactualizadas",
                Detail = "Microsoft Defender queda en modo pasivo, que es lo correcto con otro antivirus.",
                Recommendation = av.UpToDate ? "" : "Actualizar el antivirus o renovar su licencia."
            });
        }
        else if (sec.DefenderAvailable)
        {
            // off is true only when a flag is explicitly false; null values count as on. The
            // signature, tamper and scan checks below all require !off, so a disabled Defender
            // yields only the single Critical check.
            bool off = sec.DefenderEnabled == false || sec.RealTimeProtection == false;
            checks.Add(new HealthCheck
            {
                Id = "av", Category = CheckCategory.Seguridad,
                Severity = off ? CheckSeverity.Critical : CheckSeverity.Ok,
                Title = off ? "Microsoft Defender desactivado" : "Microsoft Defender activo",
                Detail = off ? "El equipo no tiene protección antivirus en tiempo real." : "Protección en tiempo real activada.",
                Recommendation = off ? "Activar la protección en tiempo real en Seguridad de Windows." : ""
            });

            // Signature age must strictly exceed SignatureAgeWarnDays. The scan-age check further
            // down uses a fixed limit of more than 30 days and is only Info.
            if (!off && sec.SignatureAgeDays is { } age && age > Thresholds.SignatureAgeWarnDays)
                checks.Add(new HealthCheck
                {
                    Id = "av-sig", Category = CheckCategory.Seguridad, Severity = CheckSeverity.Warning,
                    Title = "Firmas del antivirus antiguas",
                    Detail = $"Las definiciones de virus tienen {age} días.",
                    Recommendation = "Ejecutar Windows Update o actualizar las definiciones en Seguridad de Windows."
                });

            if (!off && sec.TamperProtection == false)
                checks.Add(new HealthCheck
                {
                    Id = "av-tamper", Category = CheckCategory.Seguridad, Severity = CheckSeverity.Warning,
                    Title = "Protección contra alteraciones desactivada",
                    Detail = "Un malware podría desactivar Defender sin que el usuario se entere.",
                    Recommendation = "Activarla en Seguridad de Windows > Protección antivirus > Administrar la configuración."
                });

            if (!off && sec.QuickScanAgeDays is { } scanAge && scanAge > 30)
                checks.Add(new HealthCheck
                {
                    Id = "av-scan", Category = CheckCategory.Seguridad, Severity = CheckSeverity.Info,
                    Title = "Sin análisis reciente",
                    Detail = $"El último análisis rápido fue hace {scanAge} días.",
                    Recommendation = "Lanzar un análisis rápido desde Seguridad de Windows."
                });
        }
        else
            checks.Add(new HealthCheck
            {
                Id = "av", Category = CheckCategory.Seguridad, Severity = CheckSeverity.Critical,
                Title = "No se detecta ningún antivirus",
                Detail = "Ni Microsoft Defender ni otro antivirus responden.",
                Recommendation = "Revisar Seguridad de Windows; puede estar desactivado por directiva o por malware."
            });

        // An empty profile collection produces no firewall check at all.
        if (sec.FirewallProfiles.Count > 0)
        {
            // Collects the names of disabled profiles. Any disabled profile gives a Warning, and
            // the severity rises to Critical when the list contains the literal key "Pública".
            // Detail lists every disabled profile, comma-separated.
            var off = sec.FirewallProfiles.Where(p => !p.Value).Select(p => p.Key).ToList();
            checks.Add(off.Count == 0
                ? Ok("firewall", CheckCategory.Seguridad, "Firewall de Windows activo", "Activado en todos los perfiles de red.")
                : new HealthCheck
                {
                    Id = "firewall", Category = CheckCategory.Seguridad,
                    Severity = off.Contains("Pública") ? CheckSeverity.Critical : CheckSeverity.Warning,
                    Title = "Firewall desactivado",
                    Detail = "Desactivado en: " + string.Join(", ", off) + ".",
                    Recommendation = "Activar el firewall en Seguridad de Windows > Firewall y protección de red."
                });
        }

        // SecureBoot is nullable: null adds nothing, true adds an Ok check and false adds a
        // Warning.
        if (sec.SecureBoot is { } sb)
            checks.Add(sb
                ? Ok("secureboot", CheckCategory.Seguridad, "Arranque seguro activo", "Secure Boot protege el arranque frente a rootkits.")
                : new HealthCheck
                {
                    Id = "secureboot", Category = CheckCategory.Seguridad, Severity = CheckSeverity.Warning,
                    Title = "Arranque seguro (Secure Boot) desactivado",
                    Detail = "El arranque no está protegido frente a malware de bajo nivel.",
                    Recommendation = "Activar Secure Boot en la BIOS/UEFI (requerido también por Windows 11)."
                });

        // Ransomware: si está activo, el SMART de discos SATA y el guardado en Documentos pueden quedar bloqueados
        if (sec.ControlledFolderAccess == true)
            checks.Add(new HealthCheck
            {
                Id = "cfa", Category = CheckCategory.Seguridad, Severity = CheckSeverity.Info,
                Title = "Protección contra ransomware activa",
                Detail = "El acceso controlado a carpetas de Defender está activado (bien para la seguridad). " +
                         "Puede impedir que MiviRix lea el SMART de discos SATA y guarde informes en Documentos.",
                Recommendation = "Para un diagnóstico completo: Seguridad de Windows > Protección antivirus > " +
                                 "Proteccion contra ransomware > Permitir una aplicacion > anadir MiviRix.exe."
            });

        // Only an explicit false adds the Critical check. Null or true add nothing, and UAC never
        // gets an Ok entry.
        if (sec.UacEnabled == false)
            checks.Add(new HealthCheck
            {
                Id = "uac", Category = CheckCategory.Seguridad, Severity = CheckSeverity.Critical,
                Title = "Control de cuentas (UAC) desactivado",
                Detail = "Cualquier programa puede hacer cambios de administrador sin preguntar.",
                Recommendation = "Reactivar el Control de cuentas de usuario."
            });

        // Although this check is produced in the security section, it is filed under Sistema, so
        // the final sort groups it with the system checks.
        if (sec.License is { } lic)
        {
            // A missing activation outranks the channel. An activated license on the exact channel
            // string "Volumen (KMS)" is Info, and any other activated license is Ok. The
            // Recommendation switch reuses this severity, so Ok gets empty text. Detail appends
            // the channel and the partial key only when those strings are non-empty.
            var sev = !lic.Activated ? CheckSeverity.Warning
                : lic.Channel == "Volumen (KMS)" ? CheckSeverity.Info
                : CheckSeverity.Ok;
            checks.Add(new HealthCheck
            {
                Id = "license", Category = CheckCategory.Sistema, Severity = sev,
                Title = lic.Activated ? "Windows activado" : "Windows sin activar",
                Detail = lic.Product + " · " + lic.StatusText +
                         (lic.Channel.Length > 0 ? " · licencia " + lic.Channel : "") +
                         (lic.PartialKey.Length > 0 ? " · clave ..." + lic.PartialKey : ""),
                Recommendation = sev switch
                {
                    CheckSeverity.Warning => "Activar Windows con una licencia válida (Configuración > Sistema > Activación).",
                    CheckSeverity.Info => "Activación por volumen (KMS): normal en empresas con servidor KMS; en un equipo doméstico conviene revisar el origen de la licencia.",
                    _ => ""
                }
            });
        }
    }

    /// <summary>
    /// Checks that need no extras: pending reboot, uptime and elevation. specs and sec may both be
    /// null, and each check is skipped when its source is missing.
    /// </summary>
    private static void SystemChecks(HardwareSnapshot s, SystemSpecs? specs, SecurityStatus? sec,
        List<HealthCheck> checks)
    {
        if (sec is not null && sec.RebootPending == true)
            checks.Add(new HealthCheck
            {
                Id = "reboot", Category = CheckCategory.Sistema, Severity = CheckSeverity.Warning,
                Title = "Reinicio pendiente",
                Detail = "Hay actualizaciones esperando un reinicio para terminar de instalarse.",
                Recommendation = "Reiniciar el equipo al terminar la jornada."
            });

        // Uptime is measured from LastBoot to the local current time. Days at or above
        // UptimeWarnDays give an Info check, and the day count is rounded by the "0" format (9.6
        // days shows as 10).
        if (specs?.Os.LastBoot is { } boot && (DateTimeOffset.Now - boot).TotalDays >= Thresholds.UptimeWarnDays)
            checks.Add(new HealthCheck
            {
                Id = "uptime", Category = CheckCategory.Sistema, Severity = CheckSeverity.Info,
                Title = "Equipo sin reiniciar desde hace tiempo",
                Detail = $"Encendido desde hace {(DateTimeOffset.Now - boot).TotalDays:0} días.",
                Recommendation = "Un reinicio semanal aplica parches y libera memoria."
            });

        // Lacking elevation adds this single Info check. The CPU, drive and battery checks above
        // also ask for admin rights in their own messages.
        if (!s.SensorAccess.IsElevated)
            checks.Add(new HealthCheck
            {
                Id = "elevation", Category = CheckCategory.Sistema, Severity = CheckSeverity.Info,
                Title = "Chequeo parcial",
                Detail = "MiviRix no tiene permisos de administrador: faltan SMART, batería y parte de los sensores.",
                Recommendation = "Cerrar y abrir MiviRix aceptando el aviso de Windows."
            });
    }

    /// <summary>
    /// Problemas del equipo: pantallazos azules, eventos del disco, drivers con
    /// error y estado de Windows Update.
    /// </summary>
    private static void SoftwareChecks(SystemReport r, List<HealthCheck> checks)
    {
        // The event-log checks run only when the event data is Available. The driver, update and
        // later checks below do not depend on it.
        var ev = r.Events;
        if (ev.Available)
        {
            // One or two blue screens give a Warning, and three or more give Critical. Zero yields
            // an Ok entry that names the lookback window in days. The stop code is appended only
            // when it is non-empty.
            if (ev.BlueScreens > 0)
                checks.Add(new HealthCheck
                {
                    Id = "bsod", Category = CheckCategory.Sistema,
                    Severity = ev.BlueScreens >= 3 ? CheckSeverity.Critical : CheckSeverity.Warning,
                    Title = $"{ev.BlueScreens} pantallazo(s) azul(es) en los últimos {ev.Days} días",
                    Detail = $"Último el {ev.LastBlueScreen:dd/MM/yyyy HH:mm}" +
                             (ev.LastBlueScreenCode.Length > 0 ? ", codigo " + ev.LastBlueScreenCode : "") + ".",
                    Recommendation = "Revisar drivers recientes, la memoria RAM (prueba de memoria) y temperaturas."
                });
            else
                checks.Add(Ok("bsod", CheckCategory.Sistema, "Sin pantallazos azules",
                    $"Ninguno en los últimos {ev.Days} días."));

            // Five or more disk errors make the check Critical. When DiskErrorsCapped is set, the
            // title adds "o más" after the count.
            if (ev.DiskErrors > 0)
                checks.Add(new HealthCheck
                {
                    Id = "disk-events", Category = CheckCategory.Hardware,
                    Severity = ev.DiskErrors >= 5 ? CheckSeverity.Critical : CheckSeverity.Warning,
                    Title = $"{ev.DiskErrors}{(ev.DiskErrorsCapped ? " o más" : "")} error(es) de disco en el registro de Windows",
                    Detail = $"Último el {ev.LastDiskError:dd/MM/yyyy HH:mm}. Pueden ser sectores defectuosos, cable SATA o fallo de alimentación.",
                    Recommendation = "Hacer copia de seguridad y revisar el SMART de las unidades y su cableado."
                });

            // One or two unexpected shutdowns are ignored; the Warning starts at three.
            if (ev.UnexpectedShutdowns >= 3)
                checks.Add(new HealthCheck
                {
                    Id = "shutdowns", Category = CheckCategory.Sistema, Severity = CheckSeverity.Warning,
                    Title = $"{ev.UnexpectedShutdowns} apagados inesperados",
                    Detail = $"El equipo se ha apagado sin cerrar Windows (último el {ev.LastUnexpectedShutdown:dd/MM/yyyy HH:mm}).",
                    Recommendation = "Comprobar fuente de alimentación, temperaturas y cortes de luz; en portátiles, la batería."
                });

            if (ev.HardwareErrors > 0)
                checks.Add(new HealthCheck
                {
                    Id = "whea", Category = CheckCategory.Hardware, Severity = CheckSeverity.Warning,
                    Title = $"{ev.HardwareErrors} error(es) de hardware notificados (WHEA)",
                    Detail = "El procesador, la memoria o el bus PCIe han informado de errores.",
                    Recommendation = "Quitar overclock/XMP si lo hay, probar la memoria y revisar temperaturas."
                });
        }

        // The title uses the full count, but Detail lists at most the first four devices: six
        // problem drivers show "6 dispositivo(s)" with only four names. With no problem drivers an
        // Ok entry is added instead.
        if (r.ProblemDrivers.Count > 0)
            checks.Add(new HealthCheck
            {
                Id = "drivers", Category = CheckCategory.Sistema, Severity = CheckSeverity.Warning,
                Title = $"{r.ProblemDrivers.Count} dispositivo(s) con error de driver",
                Detail = string.Join("; ", r.ProblemDrivers.Take(4).Select(p => p.Name + ": " + p.Description)),
                Recommendation = "Instalar o actualizar el driver desde la web del fabricante."
            });
        else
            checks.Add(Ok("drivers", CheckCategory.Sistema, "Drivers correctos",
                "Ningún dispositivo con error en el Administrador de dispositivos."));

        // A null LastUpdate adds no update check.
        if (r.LastUpdate is { } upd)
        {
            double days = (DateTimeOffset.Now - upd).TotalDays;
            // Up to 45 days since the last update is Ok, over 45 and up to 90 is a Warning, and
            // over 90 is Critical. Example: 60 days gives a Warning.
            checks.Add(days <= 45
                ? Ok("updates", CheckCategory.Seguridad, "Windows actualizado", $"Última actualización hace {days:0} días.")
                : new HealthCheck
                {
                    Id = "updates", Category = CheckCategory.Seguridad,
                    Severity = days > 90 ? CheckSeverity.Critical : CheckSeverity.Warning,
                    Title = "Windows sin actualizar",
                    Detail = $"La última actualización se instalo hace {days:0} días ({upd:dd/MM/yyyy}).",
                    Recommendation = "Abrir Configuración > Windows Update y buscar actualizaciones."
                });
        }

        // Relational pattern on a nullable count, so null or 0 add nothing. Detail shows at most
        // three update titles.
        if (r.PendingUpdates is > 0)
            checks.Add(new HealthCheck
            {
                Id = "updates-pending", Category = CheckCategory.Seguridad, Severity = CheckSeverity.Warning,
                Title = $"{r.PendingUpdates} actualizacion(es) pendiente(s)",
                Detail = string.Join("; ", r.PendingUpdateTitles.Take(3)),
                Recommendation = "Instalarlas desde Windows Update."
            });

        // Constant pattern: only an explicit 0 adds the check, and a null count adds nothing.
        if (r.RestorePoints is 0)
            checks.Add(new HealthCheck
            {
                Id = "restore", Category = CheckCategory.Sistema, Severity = CheckSeverity.Info,
                Title = "Sin puntos de restauración",
                Detail = "Si algo falla tras una actualización o un driver no se podrá volver atrás fácilmente.",
                Recommendation = "Activar Protección del sistema en la unidad C: y crear un punto de restauración."
            });

        // CleanupTotalMb is in megabytes, and the threshold is 10 × 1024 = 10240 MB. Example:
        // 15360 MB is shown as "15 GB" after dividing by 1024.0.
        if (r.CleanupTotalMb >= 10 * 1024)
            checks.Add(new HealthCheck
            {
                Id = "cleanup", Category = CheckCategory.Sistema, Severity = CheckSeverity.Info,
                Title = "Mucho espacio ocupado por temporales",
                Detail = $"Se pueden liberar unos {r.CleanupTotalMb / 1024.0:0} GB (temporales, cache de actualizaciones, papelera).",
                Recommendation = "Usar Liberador de espacio en disco o Configuración > Sistema > Almacenamiento."
            });

        // The title carries the full count, while Detail names at most five programs.
        if (r.SuspiciousPrograms.Count > 0)
            checks.Add(new HealthCheck
            {
                Id = "pup", Category = CheckCategory.Seguridad, Severity = CheckSeverity.Warning,
                Title = $"{r.SuspiciousPrograms.Count} programa(s) sospechoso(s)",
                Detail = string.Join(", ", r.SuspiciousPrograms.Take(5)),
                Recommendation = "Desinstalarlos desde Programas instalados: suelen mostrar anuncios, cambiar el navegador o pedir pagos."
            });

        // Cuentas de administrador sin contraseña: cualquiera con acceso físico tiene control total
        foreach (var a in r.Accounts.Where(a => a.Enabled && a.IsAdmin && !a.PasswordRequired))
            checks.Add(new HealthCheck
            {
                Id = "account-" + a.Name, Category = CheckCategory.Seguridad, Severity = CheckSeverity.Warning,
                Title = "Administrador sin contraseña obligatoria: " + a.Name,
                Detail = "Una cuenta de administrador sin contraseña permite a cualquiera tomar el control del equipo.",
                Recommendation = "Poner una contraseña (o PIN de Windows Hello) a la cuenta."
            });

        // BitLocker en la unidad del sistema: en portátiles es la única defensa real si lo roban
        var systemVol = r.BitLocker.FirstOrDefault(v => v.Drive.StartsWith("C", StringComparison.OrdinalIgnoreCase));
        // Only the first volume whose drive name starts with "C" is considered. Protected is
        // nullable: false gives Info and true gives Ok. Null, or no matching volume, adds nothing.
        if (systemVol is not null && systemVol.Protected == false)
            checks.Add(new HealthCheck
            {
                Id = "bitlocker", Category = CheckCategory.Seguridad, Severity = CheckSeverity.Info,
                Title = "Disco del sistema sin cifrar",
                Detail = "Si el equipo se pierde o lo roban, se pueden leer sus datos sacando el disco.",
                Recommendation = "En portátiles, activar BitLocker o el cifrado de dispositivo (guardando la clave de recuperación)."
            });
        else if (systemVol?.Protected == true)
            checks.Add(Ok("bitlocker", CheckCategory.Seguridad, "Disco del sistema cifrado", "BitLocker protege la unidad C:."));

        // Arranque: programas al inicio de más
        if (r.StartupEnabled >= 15)
            checks.Add(new HealthCheck
            {
                Id = "startup", Category = CheckCategory.Sistema, Severity = CheckSeverity.Info,
                Title = $"{r.StartupEnabled} programas arrancan con Windows",
                Detail = "Muchos programas al inicio hacen que el equipo tarde en arrancar y vaya lento.",
                Recommendation = "Desactivar los que no hagan falta en Administrador de tareas > Aplicaciones de arranque."
            });
    }

    private static void OfficeChecks(OfficeStatus o, List<HealthCheck> checks)
    {
        // When Office is not installed, no Office check is added at all.
        if (!o.Installed) return;
        // With no license entries, an Info check whose Detail is just the version string is added,
        // and the method returns before any license is read.
        if (o.Licenses.Count == 0)
        {
            checks.Add(new HealthCheck
            {
                Id = "office", Category = CheckCategory.Sistema, Severity = CheckSeverity.Info,
                Title = "Licencia de Office no determinada",
                Detail = o.Version,
                Recommendation = "Abrir Word > Archivo > Cuenta para ver el estado de la licencia."
            });
            return;
        }

        // If any license is activated, the check is Ok and shows the first activated license.
        // Otherwise it is a Warning built from the first license in the list. Detail keeps only
        // the non-empty parts joined by " · ", and the key is shown as "clave ..." plus the
        // partial key.
        bool any = o.Licenses.Any(l => l.Activated);
        var lic = o.Licenses.FirstOrDefault(l => l.Activated) ?? o.Licenses[0];
        checks.Add(new HealthCheck
        {
            Id = "office", Category = CheckCategory.Sistema,
            Severity = any ? CheckSeverity.Ok : CheckSeverity.Warning,
            Title = any ? "Office activado" : "Office sin activar",
            Detail = string.Join(" · ", new[] { lic.Product, lic.StatusText, lic.Channel,
                lic.PartialKey.Length > 0 ? "clave ..." + lic.PartialKey : "" }.Where(x => x.Length > 0)),
            Recommendation = any ? "" : "Activar Office con una licencia válida o iniciar sesión con la cuenta de Microsoft 365."
        });
    }

    private static void NetworkChecks(NetworkStatus n, List<HealthCheck> checks)
    {
        // Active adapters are the connected ones, excluding Bluetooth. The Ethernet speed check
        // and the fallback "net" Ok entry use only these.
        var active = n.Adapters.Where(a => a.Connected && a.Kind != "Bluetooth").ToList();
        // With no active adapter, a single Warning is added and the method returns, so speed-test,
        // Wi-Fi and ping results are ignored in that case.
        if (active.Count == 0)
        {
            checks.Add(new HealthCheck
            {
                Id = "net", Category = CheckCategory.Red, Severity = CheckSeverity.Warning,
                Title = "Sin conexión de red", Detail = "Ninguna tarjeta de red está conectada.",
                Recommendation = "Revisar el cable o la conexión Wi-Fi."
            });
            return;
        }

        // Cable pillado a 100 Mbps: el fallo de red más infravalorado en una oficina
        foreach (var eth in active.Where(a => a.Kind == "Ethernet"
                                              && a.LinkSpeedMbps is < 1000
                                              && a.Description.Contains("Gb", StringComparison.OrdinalIgnoreCase)))
            checks.Add(new HealthCheck
            {
                Id = "net-speed-" + eth.Mac, Category = CheckCategory.Red, Severity = CheckSeverity.Warning,
                Title = "Cable de red funcionando a baja velocidad",
                Detail = $"{eth.Description} está conectada a {eth.LinkSpeedMbps:0} Mbps pudiendo ir a 1 Gbps.",
                Recommendation = "Cambiar el cable por uno Cat5e/Cat6 o probar otro puerto del router."
            });

        // A download speed of at least 10 Mbps is Ok, otherwise a Warning. SpeedTest is non-null
        // inside because down was read from it. The Ok detail rounds to whole units, while the
        // warning shows one decimal.
        if (n.SpeedTest?.DownloadMbps is { } down)
            checks.Add(down >= 10
                ? Ok("speed", CheckCategory.Red, "Velocidad de internet correcta",
                    $"Bajada {down:0} Mbps, subida {n.SpeedTest.UploadMbps:0} Mbps, ping {n.SpeedTest.PingAvgMs:0} ms.")
                : new HealthCheck
                {
                    Id = "speed", Category = CheckCategory.Red, Severity = CheckSeverity.Warning,
                    Title = "Conexión a internet lenta",
                    Detail = $"Bajada {down:0.0} Mbps, subida {n.SpeedTest.UploadMbps:0.0} Mbps.",
                    Recommendation = "Probar por cable y reiniciar el router; si sigue igual, revisar la tarifa con el proveedor."
                });

        // Requires a connected Wi-Fi and a known signal strictly below 40 %; a signal of exactly
        // 40 passes.
        if (n.Wifi.Connected && n.Wifi.SignalPercent is { } sig && sig < 40)
            checks.Add(new HealthCheck
            {
                Id = "wifi-signal", Category = CheckCategory.Red, Severity = CheckSeverity.Warning,
                Title = "Señal Wi-Fi débil",
                Detail = $"Señal del {n.Wifi.SignalPercent}% en la red {n.Wifi.Ssid}.",
                Recommendation = "Acercar el equipo al router, usar la banda de 5 GHz o un repetidor/mesh."
            });

        // Internet = pings a referencias de internet (DNS públicos), no a la puerta de enlace local
        var inet = n.Pings.Where(p => p.Target == "1.1.1.1" || p.Target == "8.8.8.8").ToList();
        // Without any reference pings, the internet check is replaced by a plain "net" Ok entry
        // listing each active adapter and, when known, its link speed.
        if (inet.Count > 0)
        {
            // If no reference target received any reply, the check is Critical. Otherwise, any
            // target with loss of 25 % or more, or an average above 150 ms, makes it a Warning; 20
            // % loss at 160 ms still warns because of latency. Anything else is Ok and lists each
            // latency.
            if (inet.All(p => p.Received == 0))
            {
                checks.Add(new HealthCheck
                {
                    Id = "internet", Category = CheckCategory.Red, Severity = CheckSeverity.Critical,
                    Title = "Sin acceso a internet",
                    Detail = "No hay respuesta de los servidores de prueba.",
                    Recommendation = "Reiniciar el router y comprobar la conexión con el proveedor."
                });
            }
            else if (inet.Any(p => p.LossPercent >= 25 || p.AverageMs > 150))
            {
                checks.Add(new HealthCheck
                {
                    Id = "internet", Category = CheckCategory.Red, Severity = CheckSeverity.Warning,
                    Title = "Conexión a internet inestable o lenta",
                    Detail = string.Join("; ", inet.Select(p => $"{p.Label}: {p.AverageMs:0} ms, {p.LossPercent:0}% perdidos")),
                    Recommendation = "Probar por cable; si persiste, contactar con el proveedor de internet."
                });
            }
            else
                checks.Add(Ok("internet", CheckCategory.Red, "Conexión a internet correcta",
                    string.Join("; ", inet.Select(p => $"{p.Label}: {p.AverageMs:0} ms"))));
        }
        else
            checks.Add(Ok("net", CheckCategory.Red, "Red conectada",
                string.Join("; ", active.Select(a => a.Kind + ": " + a.Description +
                    (a.LinkSpeedMbps is { } ls ? $" a {ls:0} Mbps" : "")))));
    }

    /// <summary>
    /// Yields (display name, reading, nominal) for voltage sensors recognised as the 12 V, 5 V or
    /// 3.3 V rails, which Hardware then compares against their nominal values.
    /// </summary>
    private static IEnumerable<(string Name, double Value, double Nominal)> PsuRails(HardwareSnapshot s)
    {
        // Voltage readings must be above 0.5 V, which drops null and near-zero values before the
        // name is classified.
        foreach (var v in AllSensors(s.SensorTree)
                     .Where(x => x.Type == "Voltage" && x.Value is > 0.5))
        {
            // Spaces are removed only for matching, so "+12 V" and "+12V" both match. The yielded
            // name is the original one, trimmed.
            string n = v.Name.Replace(" ", "");
            // Tests run in this order: 12 V (contains "+12V" or equals "12V"), 5 V (contains "+5V"
            // but not "Standby"), then 3.3 V (either decimal separator). Anything else gets 0 and
            // is dropped. Example: "+5V Standby" becomes "+5VStandby" and is excluded.
            double nominal = n.Contains("+12V", StringComparison.OrdinalIgnoreCase) || n.Equals("12V", StringComparison.OrdinalIgnoreCase) ? 12 :
                n.Contains("+5V", StringComparison.OrdinalIgnoreCase) && !n.Contains("Standby", StringComparison.OrdinalIgnoreCase) ? 5 :
                n.Contains("+3.3V", StringComparison.OrdinalIgnoreCase) || n.Contains("+3,3V", StringComparison.OrdinalIgnoreCase) ? 3.3 : 0;
            if (nominal > 0) yield return (v.Name.Trim(), v.Value!.Value, nominal);
        }
    }

    /// <summary>
    /// Grades a temperature against inclusive limits. With warn 80 and crit 90: 79 gives Ok, 85
    /// gives Warning and 90 gives Critical. The fix text is returned only for non-Ok results, and
    /// Detail quotes the limit that was reached.
    /// </summary>
    private static HealthCheck TempCheck(string id, string title, double value, double warn, double crit, string fix)
    {
        var sev = value >= crit ? CheckSeverity.Critical : value >= warn ? CheckSeverity.Warning : CheckSeverity.Ok;
        return new HealthCheck
        {
            Id = id,
            Category = CheckCategory.Hardware,
            Severity = sev,
            Title = title,
            Detail = sev switch
            {
                CheckSeverity.Warning => $"{value:0} °C: más alta de lo recomendable (aviso a partir de {warn:0} °C).",
                CheckSeverity.Critical => $"{value:0} °C: temperatura crítica (limite {crit:0} °C).",
                _ => $"{value:0} °C: correcta."
            },
            Recommendation = sev == CheckSeverity.Ok ? "" : fix
        };
    }

    /// <summary>
    /// Shorthand for an Ok check. Recommendation is left unset.
    /// </summary>
    private static HealthCheck Ok(string id, CheckCategory cat, string title, string detail) =>
        new() { Id = id, Category = cat, Severity = CheckSeverity.Ok, Title = title, Detail = detail };

    /// <summary>
    /// Recursively flattens the sensor tree. Only SuperIO and Motherboard groups contribute their
    /// own sensors, but the children of every group are still searched. So a SuperIO group nested
    /// under any parent is found, while sensors of other hardware types are never returned.
    /// </summary>
    internal static IEnumerable<SensorReading> AllSensors(IEnumerable<SensorGroup> groups) =>
        groups.SelectMany(g =>
            g.HardwareType is "SuperIO" or "Motherboard"
                ? g.Sensors.Concat(AllSensors(g.Children))
                : AllSensors(g.Children));
}
