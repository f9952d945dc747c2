using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MiviRix.Core;

namespace MiviRix.App.Views;

/// <summary>
/// Diagnóstico completo y predictivo.
/// </summary>
public partial class FullCheckView : UserControl
{
    public FullCheckView()
    {
        // Only the XAML is initialized here; no code-behind logic follows.
        InitializeComponent();
    }
}
