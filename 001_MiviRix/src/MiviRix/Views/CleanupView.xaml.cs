/*
 * Code-behind whose constructor only loads the control's XAML-declared layout.
 */
using System.Windows.Controls;

namespace MiviRix.App.Views;

public partial class CleanupView : UserControl
{
    public CleanupView() { InitializeComponent(); }
}
