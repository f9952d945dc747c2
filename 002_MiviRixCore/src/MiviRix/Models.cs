using System;
using System.Collections.Generic;

namespace MiviRix.Core.Models;

/// <summary>Dispositivo con problema en el Administrador de dispositivos.</summary>
public sealed record ProblemDriver(string Name, int Code, string Description);

/// <summary>Un grupo limpiable con su tamaño.</summary>
public sealed record CleanupItem(string Name, string Path, double SizeMb, bool Approximate);

/// <summary>Historial de eventos leído del visor.</summary>
public sealed record EventSummary
{
    /// <summary>False si el visor de eventos no se pudo leer (falta privilegio o el servicio).</summary>
    public bool Available { get; init; }
    /// <summary>
    /// Defaults to 30 when the producer leaves it unset; init-only like the rest, so a summary is
    /// fixed once built.
    /// </summary>
    public int Days { get; init; } = 30;

    /// <summary>Pantallazos azules — el indicador de hardware más fuerte del registro.</summary>
    public int BlueScreens { get; init; }
    public DateTimeOffset? LastBlueScreen { get; init; }
    /// <summary>
    /// Defaults to an empty string rather than null, so readers of this record can use it without a
    /// null check even when no code was set.
    /// </summary>
    public string LastBlueScreenCode { get; init; } = "";

    /// <summary>Apagones bruscos (Event 41 / Kernel-Power) — el apagado no fue limpio.</summary>
    public int UnexpectedShutdowns { get; init; }
    public DateTimeOffset? LastUnexpectedShutdown { get; init; }

    /// <summary>Errores del controlador de almacenamiento (Event 7/11).</summary>
    public int DiskErrors { get; init; }
    public bool DiskErrorsCapped { get; init; }
    public DateTimeOffset? LastDiskError { get; init; }

    /// <summary>Errores de hardware genéricos.</summary>
    public int HardwareErrors { get; init; }

    /// <summary>Rutas de aplicación que más se colgaron, en orden descendente.</summary>
    public IReadOnlyList<(string Path, int Crashes)> AppCrashes { get; init; } = Array.Empty<(string, int)>();
}
