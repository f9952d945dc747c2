using MiviRix.Core.Reports;

namespace MiviRix.App.ViewModels;

/// <summary>Una revisión guardada en el histórico del equipo: su archivo, el texto de la lista y la ficha.</summary>
public sealed record HistoryItem(string Path, string Text, EquipmentRecord Record);
