using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Herramientas del equipo: uso del disco, Wi-Fi, cortes de conexión, ficha, USB y cargador.</summary>
public partial class ToolboxView : UserControl
{
    public ToolboxView() => InitializeComponent();
}
