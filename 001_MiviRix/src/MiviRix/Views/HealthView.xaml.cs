using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Monitoreo continuo de la salud de los discos.</summary>
public partial class HealthView : UserControl
{
    public HealthView()
    {
        // Only the XAML is initialized; the view adds no code-behind behaviour.
        InitializeComponent();
    }
}
