namespace MiviRix.Core.Models;

/// <summary>Estado del acceso a los sensores de hardware.</summary>
public sealed record SensorAccess
{
    /// <summary>Indica si el proceso se ejecuta con privilegios de administrador.</summary>
    public bool IsElevated { get; init; }

    /// <summary>Indica si el driver del kernel está disponible.</summary>
    public bool KernelDriverAvailable { get; init; }

    /// <summary>Resumen textual del nivel de acceso.</summary>
    public string Summary =>
        IsElevated
            ? (KernelDriverAvailable ? "completos" : "parciales (sin driver)")
            : "limitados (sin admin)";
}
