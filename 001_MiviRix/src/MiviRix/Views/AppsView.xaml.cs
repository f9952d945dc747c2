using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Programas: actualizaciones con winget e instalación de un pack de programas.</summary>
public partial class AppsView : UserControl
{
    public AppsView() => InitializeComponent();
}
