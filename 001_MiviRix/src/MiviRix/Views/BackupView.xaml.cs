using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Copias de seguridad programadas y exportación de datos del usuario.</summary>
public partial class BackupView : UserControl
{
    public BackupView() => InitializeComponent();
}
