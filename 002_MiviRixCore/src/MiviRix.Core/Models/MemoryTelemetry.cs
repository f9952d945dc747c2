namespace MiviRix.Core.Models;

/// <summary>Telemetría de memoria física y virtual.</summary>
public sealed record MemoryTelemetry
{
    /// <summary>Memoria física total en GB.</summary>
    public double TotalGb { get; init; }

    /// <summary>Memoria física usada en GB.</summary>
    public double UsedGb { get; init; }

    /// <summary>Memoria física disponible en GB.</summary>
    public double AvailableGb { get; init; }

    /// <summary>Porcentaje de uso de la memoria física (0–100).</summary>
    public double LoadPercent { get; init; }

    /// <summary>Memoria virtual utilizada en GB, o <see langword="null"/> si no disponible.</summary>
    public double? VirtualUsedGb { get; init; }

    /// <summary>Memoria virtual total en GB, o <see langword="null"/> si no disponible.</summary>
    public double? VirtualTotalGb { get; init; }
}
