using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Configuración: general, monitorización, avisos, datos y acerca de (actualizaciones y licencia).</summary>
public partial class SettingsView : UserControl
{
    public SettingsView() => InitializeComponent();
}
