using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Pruebas: CPU, disco, memoria, gráfica, pantalla, teclado, cámara, batería, frenado, audio y red.</summary>
public partial class TestsView : UserControl
{
    public TestsView() => InitializeComponent();
}
