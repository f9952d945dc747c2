/*
 * Constructing this control builds its XAML-declared layout; nothing else happens here.
 */
using System.Windows.Controls;

namespace MiviRix.App.Views;

public partial class RepairsView : UserControl
{
    public RepairsView() { InitializeComponent(); }
}
