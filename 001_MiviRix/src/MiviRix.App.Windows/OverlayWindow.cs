using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MiviRix.App.ViewModels;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;

namespace MiviRix.App.Windows;

/// <summary>
/// Superposición de sensores: una ventanita siempre encima (para jugar o probar un programa a pantalla
/// completa) con la carga y la temperatura de la CPU y la gráfica y el uso de la memoria, al segundo.
/// Se arrastra con el ratón y se cierra con doble clic o con Esc.
/// </summary>
public sealed class OverlayWindow : Window
{
    private readonly Func<HardwareSnapshot?> _latest;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly TextBlock _text = new()
    {
        Foreground = Brushes.White, FontSize = 13, Margin = new Thickness(12, 8, 12, 8),
        FontFamily = new FontFamily("Bahnschrift, Segoe UI"),
    };

    public OverlayWindow(Func<HardwareSnapshot?> latest)
    {
        _latest = latest;
        Title = "MiviRix - Sensores";
        SizeToContent = SizeToContent.WidthAndHeight;
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        ShowActivated = false;
        Topmost = true;
        Content = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(176, 0, 0, 0)),
            CornerRadius = new CornerRadius(8),
            Child = _text,
            ToolTip = Tr.T("Arrastra para moverla. Doble clic o Esc para cerrarla."),
        };
        var area = SystemParameters.WorkArea;
        Left = area.Right - 260;
        Top = area.Top + 16;

        MouseLeftButtonDown += (_, e) =>
        {
            if (e.ClickCount == 2) Close();
            else DragMove();
        };
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };
        _timer.Tick += (_, _) => Refresh();
        Loaded += (_, _) => { Refresh(); _timer.Start(); };
        Closed += (_, _) => _timer.Stop();
    }

    private void Refresh()
    {
        var s = _latest();
        if (s is null)
        {
            _text.Text = Tr.T("Leyendo sensores...");
            return;
        }
        var gpu = s.Gpus.OrderByDescending(g => g.IsDiscrete).ThenByDescending(g => g.MemoryTotalMb ?? 0).FirstOrDefault();
        var lines = new List<string>
        {
            $"CPU  {Fmt.Pct(s.Cpu.TotalLoad)}  ·  {Fmt.Temp(s.Cpu.PackageTemperature)}",
        };
        if (gpu is not null)
            lines.Add($"GPU  {Fmt.Pct(gpu.CoreLoad)}  ·  {Fmt.Temp(gpu.Temperature)}");
        lines.Add($"RAM  {Fmt.Pct(s.Memory.LoadPercent)}  ·  {Fmt.Gb(s.Memory.UsedGb)} / {Fmt.Gb(s.Memory.TotalGb)}");
        _text.Text = string.Join("\n", lines);
    }
}
