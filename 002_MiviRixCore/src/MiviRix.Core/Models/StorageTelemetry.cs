namespace MiviRix.Core.Models;

/// <summary>Uma unidade de armazenamento: capacidade, uso de espaço, temperatura, saúde SMART (% e/ou
/// atributos crus) e taxa de I/O em tempo real.</summary>
public sealed record StorageTelemetry
{
    public string Name { get; init; } = "";
    public string Model { get; init; } = "";
    public string Serial { get; init; } = "";
    public string Firmware { get; init; } = "";
    public string Interface { get; init; } = "";
    public string MediaType { get; init; } = "";
    public double? CapacityGb { get; init; }
    public double? Temperature { get; init; }
    public double? UsedSpacePercent { get; init; }
    public double? HealthPercent { get; init; }
    public double? PowerOnHours { get; init; }
    public double? PowerCycles { get; init; }
    public double? DataReadGb { get; init; }
    public double? DataWrittenGb { get; init; }
    public double? ReadRateMbs { get; init; }
    public double? WriteRateMbs { get; init; }

    /// <summary>Índice físico do disco.</summary>
    public int? DiskNumber { get; init; }
    public int? RotationRpm { get; init; }
    public string TransferMode { get; init; } = "";
    public bool? TrimSupported { get; init; }
    public DriveHealth Health { get; init; }
    public string HealthReason { get; init; } = "";
    public IReadOnlyList<SmartAttribute> SmartAttributes { get; init; } = Array.Empty<SmartAttribute>();

    /// <summary>Letras de unidade (sem ':') em volumes desta unidade física.</summary>
    public IReadOnlyList<string> DriveLetters { get; init; } = Array.Empty<string>();
}
