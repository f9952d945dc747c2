/*
 * Code-behind limited to building the XAML-declared element tree on construction.
 */
using System.Windows.Controls;

namespace MiviRix.App.Views;

public partial class HelpView : UserControl
{
    public HelpView() { InitializeComponent(); }
}
