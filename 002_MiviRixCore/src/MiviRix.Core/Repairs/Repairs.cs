namespace MiviRix.Core.Repairs;

/// <summary>
/// Resultado de una reparación: estado, mensaje para el usuario, detalle técnico y si
/// hace falta reiniciar para completarla.
/// </summary>
public sealed record RepairOutcome(
    RepairStatus Status, string Message, string Technical = "", bool RequiresRestart = false);
