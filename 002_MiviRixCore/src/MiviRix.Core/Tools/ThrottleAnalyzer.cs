/*
 * Measures whether the processor reaches its base clock under full load. It reads the Windows
 * processor performance counters once while idle, then starts one busy-loop task per logical
 * processor, waits 1.5 s and takes 13 samples 500 ms apart. It then stops the load and reads the
 * active power plan name from powercfg. Interpret turns the averaged load frequency into a
 * severity against the base frequency and, only when limited, adds causes and steps from
 * temperature, battery, plan and firmware limit.
 */
using System.Management;
using Microsoft.Win32;
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;

namespace MiviRix.Core.Tools;

/// <summary>
/// Detecta por qué el procesador no alcanza su velocidad: carga del procesador + su frecuencia
/// real + temperatura + si funciona con batería → veredicto con causa y consejo concreto.
/// </summary>
public static class ThrottleAnalyzer
{
    private static (double freqMhz, double perfPercent, double limitPercent) Sample()
    {
        // Reads the _Total instance, so the values cover all processors together rather than one
        // core.
        ManagementBaseObject o = SystemInventory.QueryFirst(
            "SELECT ProcessorFrequency, PercentProcessorPerformance, PercentPerformanceLimit " +
            "FROM Win32_PerfFormattedData_Counters_ProcessorInformation WHERE Name='_Total'", "root\\CIMV2");
        return (SystemInventory.Int(o, "ProcessorFrequency"),
                SystemInventory.Int(o, "PercentProcessorPerformance"),
                SystemInventory.Int(o, "PercentPerformanceLimit"));
    }

    public static async Task<ThrottleResult> RunAsync(HardwareSnapshot? snap, IProgress<double> progress, CancellationToken ct)
    {
        (double freqMhz, double perfPercent, double limitPercent) idleS = Sample();
        // If the counter gives no frequency (zero or less), the base falls back to MaxClockSpeed
        // from Win32_Processor.
        double baseMhz = idleS.freqMhz > 0
            ? idleS.freqMhz
            : SystemInventory.Int(SystemInventory.QueryFirst("SELECT MaxClockSpeed FROM Win32_Processor", "root\\CIMV2"), "MaxClockSpeed");
        // Estimated idle speed is the base scaled by the performance percentage, e.g. 3000 MHz ×
        // 40% = 1200 MHz.
        double idleMhz = baseMhz * idleS.perfPercent / 100.0;

        // Linked to the caller's token, so either the caller's cancellation or the Cancel in the
        // finally block ends the workers.
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // One CPU-bound task per logical processor keeps every core busy while the samples are
        // taken.
        Task<double>[] workers = Enumerable.Range(0, Environment.ProcessorCount).Select(_ => Task.Run(() =>
        {
            double x = 1.0001;
            // The stop flag is checked only between batches of 100000 square roots, so each worker
            // ends after finishing its current batch.
            while (!stop.IsCancellationRequested)
            {
                for (int i = 0; i < 100000; i++) x = Math.Sqrt(x * 1.0000001 + i);
            }
            return x;
        })).ToArray();

        var loads = new List<(double mhz, double limit)>();
        try
        {
            // The 1.5 s wait lets clocks settle under load before the first sample is taken.
            await Task.Delay(1500, ct);
            // 13 samples 500 ms apart span about 6.5 s; progress goes from 1/13 ≈ 0.08 to exactly
            // 1.0.
            for (int i = 0; i < 13; i++)
            {
                var s = Sample();
                // Load speed is the base scaled by the sample's performance percentage, e.g. 3000
                // MHz × 110% = 3300 MHz, which is above base.
                loads.Add((baseMhz * s.perfPercent / 100.0, s.limitPercent));
                progress?.Report((i + 1) / 13.0);
                await Task.Delay(500, ct);
            }
        }
        finally
        {
            // Runs even when the delays throw on cancellation, so the busy loops never outlive the
            // measurement; awaiting them ensures they have ended before returning.
            stop.Cancel();
            await Task.WhenAll(workers);
        }

        // With no samples, speeds fall back to 0 and the limit to 100.
        double loadMhz = loads.Count > 0 ? loads.Average(l => l.mhz) : 0;
        double minLoad = loads.Count > 0 ? loads.Min(l => l.mhz) : 0;
        double limit = loads.Count > 0 ? loads.Average(l => l.limit) : 100;

        string plan = "";
        // Any failure running powercfg or parsing its output leaves the plan empty, so the plan
        // check cannot match.
        try
        {
            CommandResult r = await CommandRunner.RunAsync(
                new CommandSpec("powercfg", new[] { "/getactivescheme" }, TimeSpan.FromSeconds(10), OutputKind.Oem), null, ct);
            // The plan name is taken between the first '(' and the last ')' of the output.
            int open = r.StandardOutput.IndexOf('('), close = r.StandardOutput.LastIndexOf(')');
            if (open >= 0 && close > open) plan = r.StandardOutput[(open + 1)..close];
        }
        catch { }

        return Interpret(baseMhz, idleMhz, loadMhz, minLoad, limit, plan, snap);
    }

    /// <summary>Veredicto según velocidad en carga con respecto a la base, temperatura, batería y plan.</summary>
    public static ThrottleResult Interpret(double baseMhz, double idleMhz, double loadMhz, double minLoad,
        double limit, string plan, HardwareSnapshot? snap)
    {
        double? temp = snap?.Cpu.PackageTemperature;
        BatteryTelemetry? bat = snap?.Battery;
        // Only an explicit false counts as on battery; a missing snapshot or an unknown power
        // state does not.
        bool onBattery = bat?.PowerOnline == false;
        // A base of 0 gives a ratio of 100, which rates as Ok; e.g. 2400 MHz under load on a 3000
        // MHz base gives 80, a Warning.
        double ratio = baseMhz > 0 ? loadMhz / baseMhz * 100.0 : 100;

        // Below 50% is Critical, 50–85% is Warning, and 85% or more is Ok.
        CheckSeverity sev = ratio < 50 ? CheckSeverity.Critical : ratio < 85 ? CheckSeverity.Warning : CheckSeverity.Ok;
        string verdict = sev switch
        {
            CheckSeverity.Critical => $"Rendimiento gravemente limitado: en carga funciona a {loadMhz / 1000:0.00} GHz, cuando su velocidad base es {baseMhz / 1000:0.00} GHz.",
            CheckSeverity.Warning  => $"Rendimiento algo limitado: en carga funciona a {loadMhz / 1000:0.00} GHz ({ratio:0}% de su velocidad base).",
            _ => $"Sin limitación: en carga funciona a {loadMhz / 1000:0.00} GHz ({ratio:0}% de su velocidad base{(ratio > 105 ? ", usando el turbo" : "")}).",
        };

        var causes = new List<string>();
        var steps = new List<string>();

        // When the severity is Ok, Causes and Steps stay empty.
        if (sev != CheckSeverity.Ok)
        {
            // A null temperature makes the comparison false.
            if (temp >= 85)
            {
                causes.Add($"Temperatura alta ({temp:0} °C): el procesador baja su velocidad para no sobrecalentarse.");
                steps.Add("Limpiar el polvo de ventiladores y rejillas y cambiar la pasta térmica.");
            }
            // If not on battery, the else branch flags a charger that is connected but not
            // charging below 95%; a null charge percentage fails that pattern.
            if (onBattery)
            {
                causes.Add("Está funcionando con batería: Windows y el fabricante reducen la velocidad para ahorrar.");
                steps.Add("Conectar el cargador original y repetir la prueba.");
            }
            else if (bat?.PowerOnline == true && bat.Charging == false && bat.ChargePercent is < 95)
            {
                causes.Add("El cargador está conectado pero la batería no carga: el equipo puede no reconocer el cargador (no original, de menos vatios o defectuoso).");
                steps.Add("Probar con el cargador original del fabricante y revisar el conector de carga.");
            }
            if (bat?.HealthPercent is <= 50)
            {
                causes.Add($"Batería muy desgastada ({bat.HealthPercent:0}% de salud): algunos fabricantes limitan el procesador con una batería en mal estado.");
                steps.Add("Revisar o sustituir la batería.");
            }
            // Matches plan names containing either "ahorro" or "saver".
            if (plan.Contains("ahorro", StringComparison.OrdinalIgnoreCase) || plan.Contains("saver", StringComparison.OrdinalIgnoreCase))
            {
                causes.Add($"El plan de energía activo es \"{plan}\".");
                steps.Add("Cambiar a \"Equilibrado\" o \"Alto rendimiento\" en Opciones de energía.");
            }
            // Limitado sin un motivo evidente detectable (no es temperatura ni es la energía / plan):
            // apuntar al cargador o la batería y, sobre todo, a la placa (PROCHOT).
            if (limit < 95 && !(temp >= 80) && !onBattery)
            {
                // The temperature cutoff here is 80 °C, so temperatures of 80–84 °C suppress this
                // cause without triggering the temperature cause; a null temperature does not
                // suppress it.
                causes.Add("Windows indica que el firmware limita el rendimiento (limite al " + limit.ToString("0") + "%) sin que la temperatura lo explique: " +
                           "suele deberse al cargador, la batería o el circuito de alimentación de la placa (señal PROCHOT).");
                steps.Add("Descartar primero cargador y batería (probar con otros originales); si persiste, revisar la placa en el taller.");
            }
            if (causes.Count == 0)
            {
                causes.Add("No se ha podido identificar la causa con los datos disponibles.");
                steps.Add("Revisar temperaturas, cargador, batería y BIOS en el taller.");
            }
            // Appended whenever the result is not Ok, so a limited result always has at least two
            // steps.
            steps.Add("No forzar el procesador con programas que quitan los limites (como ThrottleStop) sin haber descartado antes la causa física: puede danar la batería o la placa.");
        }

        return new ThrottleResult
        {
            BaseMhz = baseMhz,
            IdleMhz = idleMhz,
            LoadMhz = loadMhz,
            MinLoadMhz = minLoad,
            PerformanceLimitPercent = limit,
            Temperature = temp,
            PowerPlan = plan,
            OnBattery = onBattery,
            Severity = sev,
            Verdict = verdict,
            Causes = causes,
            Steps = steps,
        };
    }
}
