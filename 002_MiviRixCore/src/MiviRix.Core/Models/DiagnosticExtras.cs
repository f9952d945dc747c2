using MiviRix.Core.Hardware;

namespace MiviRix.Core.Models;

/// <summary>Datos extra para el scoring de salud, pasados aparte del motor.</summary>
/// <param name="Network">Estado de red.</param>
/// <param name="System">Informe del sistema.</param>
/// <param name="Office">Estado de Microsoft 365 / Office.</param>
/// <param name="Printers">Estado de impresoras (opcional).</param>
public sealed record HealthExtras(
    NetworkStatus Network,
    SystemReport System,
    OfficeStatus Office,
    PrinterStatus? Printers = null);
