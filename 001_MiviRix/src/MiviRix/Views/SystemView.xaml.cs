using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Windows, actualizaciones, programas instalados y Office.</summary>
public partial class SystemView : UserControl
{
    public SystemView() => InitializeComponent();
}
