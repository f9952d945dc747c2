/*
 * Names three repair document kinds, valued zero to two in order.
 */
namespace MiviRix.Core.Reports;

public enum RepairDocKind { Entrada, Presupuesto, Entrega }
