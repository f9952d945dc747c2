using System.Windows;
using System.Windows.Controls;
using MiviRix.App.Models;
using MiviRix.Core;

namespace MiviRix.App.Views;

public partial class PrintersView : UserControl
{
    public PrintersView() { InitializeComponent(); }
}
