using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Todos los sensores del equipo, por componente, con filtro por nombre y por tipo.</summary>
public partial class SensorsView : UserControl
{
    public SensorsView() => InitializeComponent();
}
