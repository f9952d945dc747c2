using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Las herramientas que decide el oficio: venta sana, pieza y respaldo.</summary>
public partial class ProToolsView : UserControl
{
    /// <summary>
    /// Only initializes the XAML; the view has no code-behind behaviour.
    /// </summary>
    public ProToolsView() { InitializeComponent(); }
}
