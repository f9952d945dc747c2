using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Programas que arrancan con Windows: activarlos o desactivarlos.</summary>
public partial class StartupView : UserControl
{
    public StartupView() => InitializeComponent();
}
