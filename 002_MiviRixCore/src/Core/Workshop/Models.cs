/*
 * Defines seven work statuses; Recibido is zero and the default.
 */
namespace MiviRix.Core.Workshop;

public enum WorkStatus
{
    Recibido, Diagnostico, EsperandoAprobacion, Reparando, Listo, Entregado, Cancelado
}
