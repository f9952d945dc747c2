/*
 * Builds a window for checking a keyboard and mouse: an on-screen Spanish keyboard layout, mouse
 * button tiles, a wheel counter and a drawing canvas. Window-level preview key and mouse handlers
 * recolour the matching tile, bright while held and the tested colour after release. Every pressed
 * key goes into a set, and the status line counts how many of the drawn keys that set contains.
 * Left-button drags on the canvas add points to a polyline, and the mouse is captured between
 * press and release.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Key = System.Windows.Input.Key;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MiviRix.App.Windows;

public sealed class InputTestWindow : Window
{
    /// <summary>
    /// Tile colours: idle, tested (after release) and held down; the held colour is also used for
    /// drawn strokes. Frozen brushes are immutable, so one static instance can serve every tile.
    /// </summary>
    private static readonly Brush KeyIdle = Frozen(Color.FromRgb(0x1A, 0x24, 0x38));
    private static readonly Brush KeyTested = Frozen(Color.FromRgb(0x0E, 0x5E, 0x4E));
    private static readonly Brush KeyDownBrush = Frozen(Color.FromRgb(0x00, 0xE5, 0xFF));
    private static readonly Brush Ink = Frozen(Color.FromRgb(0xE6, 0xF1, 0xFF));

    // Teclado español
    private static readonly (string Name, Key Key, double W)[][] Rows =
    [
        [("Esc", Key.Escape, 1), ("F1", Key.F1, 1), ("F2", Key.F2, 1), ("F3", Key.F3, 1), ("F4", Key.F4, 1),
         ("F5", Key.F5, 1), ("F6", Key.F6, 1), ("F7", Key.F7, 1), ("F8", Key.F8, 1), ("F9", Key.F9, 1),
         ("F10", Key.F10, 1), ("F11", Key.F11, 1), ("F12", Key.F12, 1), ("Supr", Key.Delete, 1.4)],
        [("º", Key.Oem5, 1), ("1", Key.D1, 1), ("2", Key.D2, 1), ("3", Key.D3, 1), ("4", Key.D4, 1),
         ("5", Key.D5, 1), ("6", Key.D6, 1), ("7", Key.D7, 1), ("8", Key.D8, 1), ("9", Key.D9, 1),
         ("0", Key.D0, 1), ("'", Key.Oem4, 1), ("¡", Key.Oem6, 1), ("Borrar", Key.Back, 2)],
        [("Tab", Key.Tab, 1.5), ("Q", Key.Q, 1), ("W", Key.W, 1), ("E", Key.E, 1), ("R", Key.R, 1),
         ("T", Key.T, 1), ("Y", Key.Y, 1), ("U", Key.U, 1), ("I", Key.I, 1), ("O", Key.O, 1), ("P", Key.P, 1),
         ("`", Key.Oem1, 1), ("+", Key.OemPlus, 1), ("Intro", Key.Enter, 1.5)],
        [("Bloq May", Key.CapsLock, 1.8), ("A", Key.A, 1), ("S", Key.S, 1), ("D", Key.D, 1), ("F", Key.F, 1),
         ("G", Key.G, 1), ("H", Key.H, 1), ("J", Key.J, 1), ("K", Key.K, 1), ("L", Key.L, 1),
         ("Ñ", Key.Oem3, 1), ("´", Key.Oem7, 1), ("Ç", Key.Oem2, 1), (" ", Key.None, 1.2)],
        [("Mayus", Key.LeftShift, 1.3), ("<", Key.Oem102, 1), ("Z", Key.Z, 1), ("X", Key.X, 1), ("C", Key.C, 1),
         ("V", Key.V, 1), ("B", Key.B, 1), ("N", Key.N, 1), ("M", Key.M, 1),
         (",", Key.OemComma, 1), (".", Key.OemPeriod, 1), ("-", Key.OemMinus, 1), ("Mayus", Key.RightShift, 2.7)],
        [("Ctrl", Key.LeftCtrl, 1.4), ("Win", Key.LWin, 1.2), ("Alt", Key.LeftAlt, 1.2), ("Espacio", Key.Space, 6.2),
         ("Alt Gr", Key.RightAlt, 1.2), ("Menu", Key.Apps, 1.2), ("Ctrl", Key.RightCtrl, 1.4),
         ("←", Key.Left, 1), ("↑", Key.Up, 1), ("↓", Key.Down, 1), ("→", Key.Right, 1)]
    ];

    /// <summary>
    /// Maps each drawn key to its tile. Spacer entries with Key.None get no entry, and TryAdd keeps
    /// the first tile if a key appears twice. Its count is the total in the status line.
    /// </summary>
    private readonly Dictionary<Key, Border> _keys = new();
    /// <summary>
    /// Holds every key pressed, including keys with no tile. Being a set, auto-repeat and repeated
    /// presses add nothing.
    /// </summary>
    private readonly HashSet<Key> _tested = [];
    private readonly Dictionary<MouseButton, Border> _buttons = new();
    private readonly TextBlock _status = new() { Foreground = Ink, FontSize = 13, Margin = new Thickness(0, 8, 0, 0) };
    private readonly TextBlock _wheel = new() { Foreground = Ink, FontSize = 13, VerticalAlignment = VerticalAlignment.Center };
    private readonly Canvas _canvas = new() { Background = Frozen(Color.FromRgb(0x0A, 0x10, 0x1E)), ClipToBounds = true };
    /// <summary>
    /// Stroke being drawn; non-null only between a left press and its release on the canvas.
    /// </summary>
    private Polyline? _stroke;
    /// <summary>
    /// Net wheel count: each event adds +1 or -1 whatever the size of its delta.
    /// </summary>
    private int _wheelTicks;

    public InputTestWindow()
    {
        Title = "MiviRix - Prueba de teclado y ratón";
        Width = 1100;
        Height = 720;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = Frozen(Color.FromRgb(0x05, 0x07, 0x0D));
        Foreground = Ink;

        var root = new DockPanel { Margin = new Thickness(18) };

        root.Children.Add(new TextBlock
        {
            Text = "Pulsa cada tecla: se ilumina al pulsarla y queda en verde cuando ya se ha probado. "
                 + "Abajo, prueba los botones del ratón, la rueda y dibuja para comprobar el movimiento.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = Ink,
            FontSize = 13,
            Margin = new Thickness(0, 0, 0, 10)
        });
        // [^1] is the intro text just added. Each top-docked child stacks under the previous one,
        // and the undocked canvas border added last fills what remains.
        DockPanel.SetDock(root.Children[^1], Dock.Top);

        // Teclado
        var keyboard = new StackPanel();
        foreach (var row in Rows)
        {
            var line = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
            foreach (var (name, key, width) in row)
            {
                // Width covers the units plus the 5-pixel gaps they span, so wide keys line up
                // with rows of single keys: width 2 gives 52*2+5*1 = 109, the same as two 52-wide
                // keys with one 5-pixel margin between them. Spacers are transparent.
                var border = new Border
                {
                    Width = 52 * width + 5 * (width - 1),
                    Height = 44,
                    Margin = new Thickness(0, 0, 5, 0),
                    CornerRadius = new CornerRadius(6),
                    Background = key == Key.None ? Brushes.Transparent : KeyIdle,
                    Child = new TextBlock
                    {
                        Text = name,
                        Foreground = Ink,
                        FontSize = 12,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                // Spacers are not registered, so they never light up and do not count toward the
                // total.
                if (key != Key.None)
                {
                    _keys.TryAdd(key, border);
                }
                line.Children.Add(border);
            }
            keyboard.Children.Add(line);
        }
        DockPanel.SetDock(keyboard, Dock.Top);
        root.Children.Add(keyboard);

        DockPanel.SetDock(_status, Dock.Top);
        root.Children.Add(_status);

        // Controles de ratón
        var mouseRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 8) };
        foreach (var (label, button) in new[]
        {
            ("Izquierdo", MouseButton.Left), ("Central", MouseButton.Middle), ("Derecho", MouseButton.Right),
            ("Lateral 1", MouseButton.XButton1), ("Lateral 2", MouseButton.XButton2)
        })
        {
            var border = new Border
            {
                Padding = new Thickness(14, 8, 14, 8), Margin = new Thickness(0, 0, 8, 0),
                CornerRadius = new CornerRadius(6), Background = KeyIdle,
                Child = new TextBlock { Text = label, Foreground = Ink, FontSize = 12 }
            };
            _buttons[button] = border;
            mouseRow.Children.Add(border);
        }
        mouseRow.Children.Add(_wheel);
        var clear = new Button { Content = "Borrar dibujo", Margin = new Thickness(16, 0, 0, 0), Padding = new Thickness(10, 4, 10, 4) };
        // Removes every stroke drawn so far.
        clear.Click += (_, _) => _canvas.Children.Clear();
        mouseRow.Children.Add(clear);
        DockPanel.SetDock(mouseRow, Dock.Top);
        root.Children.Add(mouseRow);

        // Added last and undocked, so it takes all the space left below the controls.
        root.Children.Add(new Border
        {
            CornerRadius = new CornerRadius(8),
            Child = _canvas,
            BorderBrush = KeyIdle,
            BorderThickness = new Thickness(1),
        });

        Content = root;

        // Teclado
        PreviewKeyDown += OnKeyDown;
        // Preview events tunnel from the window first, so keys are seen before any focused control
        // gets them.
        PreviewKeyUp += OnKeyUp;

        // Ratón
        PreviewMouseDown += (_, e) => SetButton(e.ChangedButton, true);
        // These handlers do not set Handled, so canvas drawing and the clear button still get
        // their clicks.
        PreviewMouseUp += (_, e) => SetButton(e.ChangedButton, false);
        PreviewMouseWheel += (_, e) =>
        {
            // Only the sign of the delta is used: a delta of 120 or 240 both add 1. The format
            // "+0;-0;0" shows, for example, +3, -2 or 0.
            _wheelTicks += Math.Sign(e.Delta);
            _wheel.Text = $"Rueda: {(e.Delta > 0 ? "arriba" : "abajo")} ({_wheelTicks:+0;-0;0})";
        };
        _canvas.MouseLeftButtonDown += (_, e) =>
        {
            _stroke = new Polyline { Stroke = KeyDownBrush, StrokeThickness = 2.5 };
            _stroke.Points.Add(e.GetPosition(_canvas));
            _canvas.Children.Add(_stroke);
            // Capture keeps move and release events coming to the canvas if the pointer leaves it
            // mid-drag, so the stroke is still ended on release.
            _canvas.CaptureMouse();
        };
        _canvas.MouseMove += (_, e) =>
        {
            // The button check ignores moves while the button is up, even if a stroke is still
            // set.
            if (_stroke is not null && e.LeftButton == MouseButtonState.Pressed)
            {
                _stroke.Points.Add(e.GetPosition(_canvas));
            }
        };
        _canvas.MouseLeftButtonUp += (_, _) =>
        {
            _stroke = null;
            _canvas.ReleaseMouseCapture();
        };

        _wheel.Text = "Rueda: muevela";
        UpdateStatus();
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Alt, Alt combinations and F10 arrive as Key.System with the real key in SystemKey:
        // pressing Alt reports SystemKey LeftAlt, which lights the Alt tile.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        // While an input method editor is active the key arrives as ImeProcessed, and the real key
        // is in ImeProcessedKey.
        if (key == Key.ImeProcessed)
        {
            key = e.ImeProcessedKey;
        }
        if (_keys.TryGetValue(key, out var border))
        {
            border.Background = KeyDownBrush;
        }
        // Recorded even when the key has no tile; it then shows as the last key but does not raise
        // the count.
        _tested.Add(key);
        UpdateStatus(key);
        // Marking the preview event handled stops the bubbling KeyDown, so focused controls such
        // as the clear button do not react to typed keys.
        e.Handled = true;
    }

    private void OnKeyUp(object sender, KeyEventArgs e)
    {
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (_keys.TryGetValue(key, out var border))
        {
            // After release the tile stays in the tested colour; it never goes back to idle.
            border.Background = KeyTested;
        }
        e.Handled = true;
    }

    private void SetButton(MouseButton button, bool down)
    {
        if (_buttons.TryGetValue(button, out var border))
        {
            border.Background = down ? KeyDownBrush : KeyTested;
        }
    }

    /// <summary>
    /// The count is the number of tile keys found in _tested. With no argument, as in the
    /// constructor, the last-key part is left off, and the key name is the enum name.
    /// </summary>
    private void UpdateStatus(Key? last = null)
        => _status.Text = $"Teclas probadas: {_keys.Keys.Count(_tested.Contains)} de {_keys.Count}"
            + (last is { } k ? $" · última: {k}" : "");

    /// <summary>
    /// Freezes the brush so it becomes read-only and can be shared by many elements.
    /// </summary>
    private static Brush Frozen(Color c)
    {
        var brush = new SolidColorBrush(c);
        brush.Freeze();
        return brush;
    }
}
