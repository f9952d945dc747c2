using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Especificaciones del equipo: procesador, placa, memoria, gráficas y monitores.</summary>
public partial class SpecsView : UserControl
{
    public SpecsView() => InitializeComponent();
}
