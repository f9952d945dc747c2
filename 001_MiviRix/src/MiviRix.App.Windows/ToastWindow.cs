using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;

namespace MiviRix.App.Windows;

/// <summary>
/// Aviso propio en la esquina inferior derecha, encima de todo y sin robar el foco: color según la
/// gravedad, título, detalle, botón Ver (abre MiviRix en lo que avisa) y cierre. Se va solo a los
/// pocos segundos; si hay varios, se apilan hacia arriba.
/// </summary>
public sealed class ToastWindow : Window
{
    private static readonly List<ToastWindow> Open = [];
    private static readonly TimeSpan Lifetime = TimeSpan.FromSeconds(10);

    private readonly DispatcherTimer _timer = new() { Interval = Lifetime };

    public static void Show(CheckSeverity severity, string title, string detail, Action? onView)
    {
        var toast = new ToastWindow(severity, title, detail, onView);
        Open.Add(toast);
        toast.Closed += (_, _) => { Open.Remove(toast); Reflow(); };
        toast.Show();
        Reflow();
    }

    private ToastWindow(CheckSeverity severity, string title, string detail, Action? onView)
    {
        Title = "MiviRix";
        Width = 360;
        SizeToContent = SizeToContent.Height;
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        ShowActivated = false;
        Topmost = true;

        var accent = Frozen(severity switch
        {
            CheckSeverity.Critical => Color.FromRgb(0xFB, 0x71, 0x85),
            CheckSeverity.Warning => Color.FromRgb(0xFB, 0xBF, 0x24),
            CheckSeverity.Info => Color.FromRgb(0x60, 0xA5, 0xFA),
            _ => Color.FromRgb(0x34, 0xD3, 0x99),
        });
        var ink = Frozen(Color.FromRgb(0xE6, 0xF1, 0xFF));

        var close = new Button
        {
            Content = "\uE711", FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets"),
            Foreground = ink, Background = Brushes.Transparent, BorderThickness = new Thickness(0),
            Padding = new Thickness(6, 2, 6, 2), VerticalAlignment = VerticalAlignment.Top, ToolTip = Tr.T("Cerrar"),
        };
        close.Click += (_, _) => Close();

        var header = new DockPanel();
        DockPanel.SetDock(close, Dock.Right);
        header.Children.Add(close);
        header.Children.Add(new TextBlock
        {
            Text = title, Foreground = ink, FontSize = 14, FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center,
        });

        var body = new StackPanel { Margin = new Thickness(14, 10, 8, 12) };
        body.Children.Add(header);
        if (detail.Length > 0)
            body.Children.Add(new TextBlock
            {
                Text = detail, Foreground = Frozen(Color.FromRgb(0xA3, 0xB3, 0xCB)), FontSize = 12.5,
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 6, 0),
            });
        if (onView is not null)
        {
            var view = new Button
            {
                Content = Tr.T("Ver"), Foreground = ink, Background = Frozen(Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF)),
                BorderThickness = new Thickness(0), Padding = new Thickness(16, 5, 16, 5),
                Margin = new Thickness(0, 10, 6, 0), HorizontalAlignment = HorizontalAlignment.Right,
            };
            view.Click += (_, _) => { Close(); onView(); };
            body.Children.Add(view);
        }

        var strip = new Border { Width = 5, Background = accent, CornerRadius = new CornerRadius(8, 0, 0, 8) };
        var layout = new DockPanel();
        DockPanel.SetDock(strip, Dock.Left);
        layout.Children.Add(strip);
        layout.Children.Add(body);
        Content = new Border
        {
            Background = Frozen(Color.FromRgb(0x12, 0x1A, 0x2B)),
            BorderBrush = Frozen(Color.FromRgb(0x2A, 0x36, 0x4D)), BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8), Margin = new Thickness(8),
            Child = layout,
        };

        // Con el ratón encima no se va: da tiempo a leerlo.
        MouseEnter += (_, _) => _timer.Stop();
        MouseLeave += (_, _) => _timer.Start();
        _timer.Tick += (_, _) => Close();
        Loaded += (_, _) => _timer.Start();
        Closed += (_, _) => _timer.Stop();
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };
    }

    /// <summary>Coloca los avisos abiertos en la esquina, del más reciente (abajo) al más antiguo.</summary>
    private static void Reflow()
    {
        var area = SystemParameters.WorkArea;
        double bottom = area.Bottom;
        for (int i = Open.Count - 1; i >= 0; i--)
        {
            var toast = Open[i];
            toast.UpdateLayout();
            double height = toast.ActualHeight > 0 ? toast.ActualHeight : 120;
            toast.Left = area.Right - toast.Width;
            toast.Top = bottom - height;
            bottom -= height;
        }
    }

    private static SolidColorBrush Frozen(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }
}
