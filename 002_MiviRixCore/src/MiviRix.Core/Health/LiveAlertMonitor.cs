using MiviRix.Core.Models;
using MiviRix.Core.Settings;

namespace MiviRix.Core.Health;

/// <summary>
/// Estado entre ciclos para el monitoreo en vivo: exige persistencia de las
/// condiciones (no dispara por un pico) y aplica histéresis al desactivar
/// (evita parpadeo), y recuerda por serie si la salud ya se avisó.
/// </summary>
public sealed class LiveAlertMonitor
{
    /// <summary>
    /// Counts consecutive readings at or above the warning level for each alert id. It resets only
    /// when that id is cleared.
    /// </summary>
    private readonly Dictionary<string, int> _streak = new();
    private readonly Dictionary<string, LiveAlert> _active = new();

    /// <summary>Ciclos consecutivos por encima del umbral antes de avisar.</summary>
    public int TriggerReadings { get; set; } = 5;
    /// <summary>Desactivar al bajar de umbral − <see cref="HysteresisC"/>.</summary>
    public const double HysteresisC = 3.0;

    public double CpuWarn { get; set; } = 85.0;
    /// <summary>El crítico queda al menos 5 °C sobre el aviso (mínimo 95).</summary>
    public double CpuCrit => Math.Max(95.0, CpuWarn + 5.0);
    public double GpuWarn { get; set; } = 83.0;
    public double GpuCrit => Math.Max(92.0, GpuWarn + 5.0);

    public IReadOnlyCollection<LiveAlert> Active => _active.Values;
    public DriveHealthMemory? HealthMemory { get; set; }

    /// <summary>
    /// Evalúa un snapshot y devuelve las alertas NUEVAS a mostrar (toast).
    /// </summary>
    public IReadOnlyList<LiveAlert> Update(HardwareSnapshot s)
    {
        var raised = new List<LiveAlert>();
        // Collects every id evaluated this cycle. Active alerts and streaks for ids missing from
        // this set are cleared before returning.
        var seen = new HashSet<string>();

        void Temp(string id, string label, double? value, double warn, double crit)
        {
            seen.Add(id);
            // A missing reading clears the alert and restarts its streak.
            if (value is not { } t) { Clear(id); return; }

            bool wasActive = _active.TryGetValue(id, out _);
            // With warn 85, an active alert stays until the reading is 82 or lower.
            double clearAt = warn - HysteresisC;
            CheckSeverity level = t >= crit ? CheckSeverity.Critical
                                : t >= warn ? CheckSeverity.Warning
                                : CheckSeverity.Ok;

            if (level == CheckSeverity.Ok)
            {
                // Histéresis: si estaba activa, se mantiene hasta bajar de aviso − 3.
                if (wasActive && t > clearAt) return;
                Clear(id);
                return;
            }

            _streak[id] = _streak.GetValueOrDefault(id) + 1;
            // Once an alert is active it is rebuilt every cycle with the current level, even
            // without a full streak.
            if (_streak[id] < TriggerReadings && !wasActive) return;

            var alert = new LiveAlert
            {
                Id = id,
                Severity = level,
                Title = level == CheckSeverity.Critical
                    ? $"{label}: temperatura CRÍTICA"
                    : $"{label}: temperatura alta",
                Detail = $"{Units.Temp(t, null)} (aviso {Units.Temp(warn, null)} · crítico {Units.Temp(crit, null)})"
            };

            // Only new or escalated alerts are returned. A drop from Critical to Warning updates
            // the alert silently.
            if (!wasActive || _active[id].Severity < level)
                raised.Add(alert); // nuevo o escaló: notificar

            _active[id] = alert;
        }

        Temp("cpu", "Procesador", s.Cpu.PackageTemperature, CpuWarn, CpuCrit);
        foreach (var g in s.Gpus)
        {
            Temp("gpu-" + g.Name, g.Name, g.Temperature, GpuWarn, GpuCrit);
            Temp("gpuhs-" + g.Name, g.Name + " (punto caliente)",
                 g.HotSpotTemperature, Thresholds.GpuHotSpotWarn, Thresholds.GpuHotSpotCrit);
        }

        foreach (var d in s.Storage)
        {
            var (warn, crit) = Thresholds.ForDisk(d);
            // The key joins serial and model, so drives that share both map to the same alert.
            Temp("disk-" + d.Serial + d.Model, d.Model, d.Temperature, warn, crit);
        }

        // Salud del disco: Caution y Bad notifican sin esperar persistencia.
        // Solo se avisa si no hay ya una alerta activa de igual o mayor gravedad
        // y si empeora respecto a lo recordado en HealthMemory.
        foreach (var d in s.Storage)
        {
            var id = "health-" + d.Serial + d.Model;
            seen.Add(id);
            if (d.Health is DriveHealth.Bad or DriveHealth.Caution)
            {
                var lvl = d.Health == DriveHealth.Bad
                    ? CheckSeverity.Critical : CheckSeverity.Warning;
                var alert = new LiveAlert
                {
                    Id = id, Severity = lvl,
                    Title = lvl == CheckSeverity.Critical
                        ? $"{d.Model}: disco en MAL estado"
                        : $"{d.Model}: precaución",
                    Detail = d.HealthReason
                };
                // Notificar salvo que ya haya alerta activa de igual o mayor
                // gravedad, o que la memoria ya tenga ese nivel o uno mayor.
                bool raiseNow = !(_active.TryGetValue(id, out var prevAlert)
                                  && prevAlert.Severity >= lvl)
                                && (HealthMemory?.Get(id) is not { } known || lvl > known);
                if (raiseNow) raised.Add(alert);
                _active[id] = alert;
                // The remembered level is updated even when nothing is raised. The same level seen
                // again later stays silent unless it worsens.
                HealthMemory?.Set(id, lvl);
            }
            else
            {
                Clear(id); // Good o Unknown: se retira la alerta; solo Good se recuerda como correcto
                // Unknown leaves the remembered level unchanged.
                if (d.Health == DriveHealth.Good) HealthMemory?.Set(id, CheckSeverity.Ok);
            }
        }

        // Lo que ya no se reporta (disco desconectado, sensor ausente).
        foreach (var k in _active.Keys.Concat(_streak.Keys).Where(k => !seen.Contains(k)).ToList())
            Clear(k);

        return raised;
    }

    private void Clear(string id)
    {
        _streak.Remove(id);
        _active.Remove(id);
    }
}
