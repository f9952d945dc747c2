using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MiviRix.App.Views;

/// <summary>El tablero de control: bloques cuyo orden y visibilidad vienen de las preferencias.</summary>
public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
        ApplyBlocks();
        // Orden y visibilidad consultados de Preferencias; Reordenar mueve los bloques
        // en vivo.
        AppSettings.Prefs.Changed += OnPrefsChanged;
        // Prefs is static, so an unloaded view detaches here or the event would keep it alive.
        Unloaded += (_, _) => AppSettings.Prefs.Changed -= OnPrefsChanged;
        // Narrower than 980 pixels, the summary cards drop from four columns to two.
        SizeChanged += (_, _) => SummaryCards.Columns = ActualWidth < 980 ? 2 : 4;

        Loaded += (_, _) =>
        {
            // Remove before adding so a Loaded after Unloaded leaves exactly one subscription.
            AppSettings.Prefs.Changed -= OnPrefsChanged;
            AppSettings.Prefs.Changed += OnPrefsChanged;
            ApplyBlocks();
        };
    }

    private void OnPrefsChanged(string key)
    {
        // "*" means every preference changed; the rebuild is queued on the dispatcher.
        if (key == "panel" || key == "*")
            Dispatcher.BeginInvoke(ApplyBlocks);
    }

    /// <summary>Aplica el orden y la visibilidad de los bloques guardados en preferencias.</summary>
    private void ApplyBlocks()
    {
        // Reordenar: los bloques con Tag se mueven según el orden guardado (sin animar —
        // al entrar a la sección se coloca, no se escenifica).
        var tagged = Blocks.Children.OfType<FrameworkElement>()
            .Where(e => e.Tag is string)
            .ToDictionary(e => (string)e.Tag!);
        var hidden = AppSettings.Prefs.DashboardHidden;
        int index = 0;
        foreach (var key in AppSettings.Prefs.DashboardOrder)
        {
            // Unknown keys are skipped without advancing index, so placed blocks stay contiguous
            // from position 0.
            if (!tagged.TryGetValue(key, out var el))
                continue;
            int current = Blocks.Children.IndexOf(el);
            if (current != index)
            {
                Blocks.Children.RemoveAt(current);
                Blocks.Children.Insert(index, el);
            }
            el.Visibility = hidden.Contains(key) ? Visibility.Collapsed : Visibility.Visible;
            index++;
        }
    }
}
