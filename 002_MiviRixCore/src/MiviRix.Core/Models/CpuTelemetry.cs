namespace MiviRix.Core.Models;

/// <summary>Telemetría de la CPU recopilada.</summary>
public sealed record CpuTelemetry
{
    /// <summary>Nombre comercial del procesador.</summary>
    public string Name { get; init; } = "";

    /// <summary>Carga total de la CPU en porcentaje (0–100), o <see langword="null"/> si no disponible.</summary>
    public double? TotalLoad { get; init; }

    /// <summary>Temperatura del paquete del procesador en °C, o <see langword="null"/> si no disponible.</summary>
    public double? PackageTemperature { get; init; }

    /// <summary>Origen del sensor de temperatura del paquete.</summary>
    public string TemperatureSource { get; init; } = "";

    /// <summary>Potencia total del paquete en vatios, o <see langword="null"/> si no disponible.</summary>
    public double? PackagePower { get; init; }

    /// <summary>Voltaje del núcleo en voltios, o <see langword="null"/> si no disponible.</summary>
    public double? CoreVoltage { get; init; }

    /// <summary>Frecuencia media de los núcleos en MHz, o <see langword="null"/> si no disponible.</summary>
    public double? AverageClockMhz { get; init; }

    /// <summary>Frecuencia máxima registrada en un núcleo en MHz, o <see langword="null"/> si no disponible.</summary>
    public double? MaxClockMhz { get; init; }

    /// <summary>Lecturas por núcleo.</summary>
    public IReadOnlyList<CoreReading> Cores { get; init; } = [];
}

/// <summary>Lectura de temperatura, carga y frecuencia de un núcleo de la CPU.</summary>
public sealed record CoreReading
{
    /// <summary>Posición del núcleo dentro de la lista.</summary>
    public int Index { get; init; }

    /// <summary>Nombre del sensor del núcleo.</summary>
    public string Name { get; init; } = "";

    /// <summary>Carga del núcleo en porcentaje (0–100), o <see langword="null"/> si no disponible.</summary>
    public double? Load { get; init; }

    /// <summary>Temperatura del núcleo en °C, o <see langword="null"/> si no disponible.</summary>
    public double? Temperature { get; init; }

    /// <summary>Frecuencia actual del núcleo en MHz, o <see langword="null"/> si no disponible.</summary>
    public double? ClockMhz { get; init; }
}
