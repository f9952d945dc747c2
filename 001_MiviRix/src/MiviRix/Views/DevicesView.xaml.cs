/*
 * User control whose constructor does nothing but build its XAML-defined visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using MiviRix.App.ViewModels;
using MiviRix.Core;

namespace MiviRix.App.Views;

public partial class DevicesView : UserControl
{
    public DevicesView() { InitializeComponent(); }
}
