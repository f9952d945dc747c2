using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MiviRix.Core.Localization;

namespace MiviRix.App.Windows;

/// <summary>
/// Prueba de pantalla: la pantalla entera de un solo color, uno tras otro (negro, blanco, rojo, verde,
/// azul, gris). Sobre un color liso se ven los píxeles muertos (siempre negros), atascados (siempre de
/// un color), las manchas y las fugas de luz. Clic, espacio o flechas cambian de color; Esc sale.
/// </summary>
public sealed class ScreenTestWindow : Window
{
    private static readonly Color[] Palette =
    [
        Color.FromRgb(0, 0, 0), Color.FromRgb(255, 255, 255), Color.FromRgb(255, 0, 0),
        Color.FromRgb(0, 255, 0), Color.FromRgb(0, 0, 255), Color.FromRgb(128, 128, 128),
    ];

    private readonly TextBlock _hint = new()
    {
        FontSize = 16, Padding = new Thickness(18, 10, 18, 10), TextAlignment = TextAlignment.Center,
        Foreground = Brushes.White, Background = new SolidColorBrush(Color.FromArgb(190, 0, 0, 0)),
        HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
    };
    private int _index;

    public ScreenTestWindow()
    {
        Title = "MiviRix - Prueba de pantalla";
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        WindowState = WindowState.Maximized;
        Topmost = true;
        Cursor = Cursors.None;
        Content = new Grid { Children = { _hint } };
        _hint.Text = Tr.T("Prueba de píxeles: clic, espacio o flechas para cambiar de color. Esc para salir.")
                     + "\n" + Tr.T("En negro se ven los puntos encendidos y las fugas de luz; en blanco, los píxeles muertos y las manchas.");
        ShowColor(0, first: true);

        MouseLeftButtonUp += (_, _) => ShowColor(_index + 1);
        MouseRightButtonUp += (_, _) => ShowColor(_index - 1);
        KeyDown += (_, e) =>
        {
            switch (e.Key)
            {
                case Key.Escape: Close(); break;
                case Key.Space or Key.Right or Key.Down or Key.Enter: ShowColor(_index + 1); break;
                case Key.Left or Key.Up or Key.Back: ShowColor(_index - 1); break;
            }
        };
    }

    private void ShowColor(int index, bool first = false)
    {
        _index = (index % Palette.Length + Palette.Length) % Palette.Length;
        Background = new SolidColorBrush(Palette[_index]);
        // La ayuda solo al principio: después taparía justo lo que se está mirando.
        if (!first) _hint.Visibility = Visibility.Collapsed;
    }
}
