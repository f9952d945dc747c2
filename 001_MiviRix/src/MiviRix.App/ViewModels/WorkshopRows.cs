using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Localization;
using MiviRix.Core.Workshop;

namespace MiviRix.App.ViewModels;

/// <summary>Una ficha en la lista del taller. Refresh() repinta la fila cuando se edita la ficha.</summary>
public sealed partial class OrderRow(RepairOrder order) : ObservableObject
{
    public RepairOrder Order { get; } = order;
    public string StatusText => Tr.T(RepairOrder.StatusText(Order.Status));
    public Brush StatusBrush => WorkshopViewModel.BrushFor(Order.Status);

    [ObservableProperty] private bool _isSelected;

    public void Refresh() => OnPropertyChanged(string.Empty);
}

/// <summary>Una foto de la ficha: el nombre dentro de fotos\ y la ruta completa.</summary>
public sealed record PhotoItem(string Name, string Path);

/// <summary>Una línea del presupuesto editable; avisa al cambiar para recalcular el total y guardar.</summary>
public sealed class WorkLineItem(WorkLine line, Action onChanged)
{
    public WorkLine Line { get; } = line;
    public string Concept { get => Line.Concept; set { Line.Concept = value; onChanged(); } }
    public decimal Price { get => Line.Price; set { Line.Price = value; onChanged(); } }
    public int WarrantyMonths { get => Line.WarrantyMonths; set { Line.WarrantyMonths = value; onChanged(); } }
}

/// <summary>Un hallazgo del diagnóstico tal como se muestra en la ficha.</summary>
public sealed record FindingRow(DiagFinding Finding);

/// <summary>Un estado del selector visual: texto, color y si es el actual.</summary>
public sealed record StatusOption(WorkStatus Status, string Text, Brush Brush, bool IsCurrent);
