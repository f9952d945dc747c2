using System.Windows;
using System.Windows.Controls;
using MiviRix.Core;

namespace MiviRix.App.Views;

/// <summary>Chequeo remoto en directo: la PC del cliente transmite, el técnico ve y orienta.</summary>
public partial class RemoteSupportView : UserControl
{
    /// <summary>
    /// Constructor only loads the XAML; no code-behind logic lives here.
    /// </summary>
    public RemoteSupportView() { InitializeComponent(); }
}
