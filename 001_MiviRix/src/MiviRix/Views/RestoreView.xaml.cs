using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Puntos de restauración: crear uno, el semanal y los existentes.</summary>
public partial class RestoreView : UserControl
{
    public RestoreView() => InitializeComponent();
}
