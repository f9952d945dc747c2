using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MiviRix.App.Views;

/// <summary>Se viste a esta PC: presets de tema que comandan la paleta y los aires.</summary>
public partial class PersonalizationView : UserControl
{
    /// <summary>
    /// Constructor only loads the XAML; no code-behind logic runs here.
    /// </summary>
    public PersonalizationView() { InitializeComponent(); }
}
