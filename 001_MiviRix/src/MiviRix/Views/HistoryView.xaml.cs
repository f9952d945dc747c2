/*
 * The constructor only runs InitializeComponent, creating the elements declared in XAML.
 */
using System.Windows.Controls;

namespace MiviRix.App.Views;

public partial class HistoryView : UserControl
{
    public HistoryView() { InitializeComponent(); }
}
