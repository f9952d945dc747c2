using System.Windows;
using System.Windows.Controls;

namespace MiviRix.App;

/// <summary>
/// Distribución de dos columnas que se apila al estrecharse la ventana, conservando columnas y
/// filas personalizadas. Se engancha a un Grid con la propiedad StackBelow (anchura útil mínima).
/// </summary>
public static class Responsive
{
    /// <summary>
    /// With the default of 0 the grid never stacks, because any width that gets past the zero check
    /// is at least 0.
    /// </summary>
    public static readonly DependencyProperty StackBelowProperty = DependencyProperty.RegisterAttached(
        "StackBelow", typeof(double), typeof(Responsive), new PropertyMetadata(0.0, OnChanged));

    public static double GetStackBelow(DependencyObject d) => (double)d.GetValue(StackBelowProperty);
    public static void SetStackBelow(DependencyObject d, double value) => d.SetValue(StackBelowProperty, value);

    // Cada elemento guarda la columna, la fila y el margen del diseño original para poder recomponer.
    private sealed class Layout
    {
        public bool? Stacked;
        public List<GridLength> Columns = [];
        public readonly Dictionary<UIElement, (int Col, int Row, Thickness Margin)> Children = [];
    }

    /// <summary>
    /// The weak table keeps no grid alive once it is removed from the UI.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Grid, Layout> State = [];

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Grid grid) return;
        // Removing first means setting StackBelow again never attaches the handlers twice.
        grid.SizeChanged -= OnSizeChanged;
        grid.SizeChanged += OnSizeChanged;
        grid.Loaded -= OnLoaded;
        grid.Loaded += OnLoaded;
    }

    private static void OnLoaded(object sender, RoutedEventArgs e) => Apply((Grid)sender);

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (e.WidthChanged) Apply((Grid)sender);
    }

    private static void Apply(Grid grid)
    {
        // Grids con filas propias definidas que aún no se han registrado: no se redistribuyen.
        if (grid.ActualWidth <= 0 || (grid.RowDefinitions.Count > 0 && !State.TryGetValue(grid, out _))) return;
        var layout = State.GetValue(grid, _ => new Layout());
        bool stacked = grid.ActualWidth < GetStackBelow(grid);
        // The first call always proceeds because Stacked starts as null.
        if (layout.Stacked == stacked) return;

        if (!layout.Stacked.HasValue)
        {
            // Columns, positions and margins are captured only on the first apply. Children added
            // later are never moved.
            layout.Columns = grid.ColumnDefinitions.Select(c => c.Width).ToList();
            foreach (UIElement child in grid.Children)
                layout.Children[child] = (Grid.GetColumn(child), Grid.GetRow(child),
                    child is FrameworkElement fe ? fe.Margin : default);
        }
        layout.Stacked = stacked;

        if (stacked)
        {
            // Columna única: la primera a 1* y el resto a 0; los hijos pasan a filas.
            for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
                grid.ColumnDefinitions[i].Width = i == 0 ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

            // Children removed since capture are dropped. Order is by original column, then row,
            // so the first column's items come first.
            var ordered = layout.Children
                .Where(c => grid.Children.Contains(c.Key))
                .OrderBy(c => c.Value.Col).ThenBy(c => c.Value.Row).ToList();
            // Earlier rows are cleared because stacking rebuilds one Auto row per child.
            grid.RowDefinitions.Clear();
            for (int i = 0; i < ordered.Count; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                UIElement el = ordered[i].Key;
                var m = ordered[i].Value.Margin;
                // En vertical se anulan los márgenes laterales positivos y cada fila, salvo la
                // primera, lleva al menos 12 de separación superior.
                Grid.SetColumn(el, 0);
                Grid.SetRow(el, i);
                if (el is FrameworkElement fe)
                    fe.Margin = new Thickness(Math.Min(m.Left, 0), i == 0 ? m.Top : Math.Max(m.Top, 12), Math.Min(m.Right, 0), m.Bottom);
            }
        }
        else
        {
            // The rows generated by stacking are removed. The guard above means a registered grid
            // had no rows of its own.
            grid.RowDefinitions.Clear();
            // Bounded by both counts in case columns changed since capture.
            for (int i = 0; i < grid.ColumnDefinitions.Count && i < layout.Columns.Count; i++)
                grid.ColumnDefinitions[i].Width = layout.Columns[i];
            foreach (var (el, (col, row, m)) in layout.Children)
            {
                Grid.SetColumn(el, col);
                Grid.SetRow(el, row);
                if (el is FrameworkElement fe) fe.Margin = m;
            }
        }
    }
}
