using LibreHardwareMonitor.Hardware;
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;

namespace MiviRix.Core.Tools;

/// <summary>Resultado de la prueba de throttling.</summary>
public sealed record ThrottleResult
{
    /// <summary>Frecuencia nominal de la CPU en MHz.</summary>
    public required double BaseMhz { get; init; }
    /// <summary>Frecuencia en reposo, en MHz.</summary>
    public required double IdleMhz { get; init; }
    /// <summary>Frecuencia bajo carga, en MHz.</summary>
    public required double LoadMhz { get; init; }
    /// <summary>Frecuencia mínima observada durante la carga, en MHz.</summary>
    public required double MinLoadMhz { get; init; }
    /// <summary>Límite de rendimiento del plan activo, en porcentaje.</summary>
    public required double PerformanceLimitPercent { get; init; }
    /// <summary>Temperatura de la CPU en °C, si se conoce.</summary>
    public double? Temperature { get; init; }
    /// <summary>Plan de energía activo.</summary>
    public string PowerPlan { get; init; } = "";
    /// <summary>
    /// Not required, so it stays false unless the initializer sets it.
    /// </summary>
    public bool OnBattery { get; init; }
    /// <summary>Severidad del resultado.</summary>
    public required CheckSeverity Severity { get; init; }
    /// <summary>
    /// Verdict, Causes and Steps default to an empty string and empty lists, so a result built
    /// without them holds no null.
    /// </summary>
    public string Verdict { get; init; } = "";
    public IReadOnlyList<string> Causes { get; init; } = [];
    public IReadOnlyList<string> Steps { get; init; } = [];

    /// <summary>Frecuencia bajo carga en porcentaje de la frecuencia base.</summary>
    public double LoadPercentOfBase => BaseMhz > 0 ? LoadMhz / BaseMhz * 100 : 0;
}
