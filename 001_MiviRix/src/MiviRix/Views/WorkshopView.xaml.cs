using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Taller: fichas de reparación con cliente, equipo, diagnóstico, presupuesto, fotos y documentos.</summary>
public partial class WorkshopView : UserControl
{
    public WorkshopView() => InitializeComponent();
}
