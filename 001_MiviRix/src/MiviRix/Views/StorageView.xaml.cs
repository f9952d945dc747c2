using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Discos: salud, SMART, capacidad y herramientas de Windows.</summary>
public partial class StorageView : UserControl
{
    public StorageView() => InitializeComponent();
}
