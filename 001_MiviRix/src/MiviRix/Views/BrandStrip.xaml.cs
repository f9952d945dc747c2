using System.Windows;
using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>Banda del desarrollador — siempre visible pero nunca en competencia
/// visual con el producto: enlaza al sitio informativo y al servicio de PC por IA.</summary>
public partial class BrandStrip : UserControl
{
    public BrandStrip() { InitializeComponent(); }

    /// <summary>
    /// Both handlers only pass a fixed address to ReportSender.OpenUrl; the strip keeps no state.
    /// </summary>
    private void OpenInfo(object sender, RoutedEventArgs e) => ReportSender.OpenUrl("https://brand-info.example");
    private void OpenAi(object sender, RoutedEventArgs e) => ReportSender.OpenUrl("https://brand-ai.example");
}
