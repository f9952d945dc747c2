/*
 * User control whose code-behind only instantiates its XAML-defined content when created.
 */
using System.Windows;
using System.Windows.Controls;
using MiviRix.Core;

namespace MiviRix.App.Views;

public partial class NetworkView : UserControl
{
    public NetworkView() { InitializeComponent(); }
}
