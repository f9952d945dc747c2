namespace MiviRix.Core.Models;

/// <summary>Registro inmutable de una lectura completa del hardware en un instante.</summary>
public sealed record HardwareSnapshot
{
    /// <summary>Marca de tiempo local de la lectura.</summary>
    public DateTimeOffset Timestamp { get; init; } = DateTimeOffset.Now;

    /// <summary>Nivel de acceso a sensores con el que se obtuvo la lectura.</summary>
    public SensorAccess SensorAccess { get; init; } = new();

    /// <summary>Telemetría de la CPU.</summary>
    public CpuTelemetry Cpu { get; init; } = new();

    /// <summary>Telemetría de RAM y memoria virtual.</summary>
    public MemoryTelemetry Memory { get; init; } = new();

    /// <summary>GPUs detectadas (integrada y/o dedicada).</summary>
    public IReadOnlyList<GpuTelemetry> Gpus { get; init; } = [];

    /// <summary>Discos físicos con temperatura e historial de salud.</summary>
    public IReadOnlyList<StorageTelemetry> Storage { get; init; } = [];

    /// <summary>Árbol completo de todos los sensores reportados por LibreHardwareMonitor.</summary>
    public IReadOnlyList<SensorGroup> SensorTree { get; init; } = [];

    /// <summary>Estado de la batería (<see langword="null"/> en equipos de sobremesa sin batería).</summary>
    public BatteryTelemetry? Battery { get; init; }
}
