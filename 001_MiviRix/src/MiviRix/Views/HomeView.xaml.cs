using System.Windows;
using System.Windows.Controls;
using MiviRix.App.ViewModels;
using MiviRix.Core;

namespace MiviRix.App.Views;

/// <summary>
/// El recorrido: las tarjetas se reparten en cuatro, dos o una columna según el ancho disponible.
/// </summary>
public partial class HomeView : UserControl
{
    /// <summary>
    /// Defaults to 4 columns until the first SizeChanged sets it from the width.
    /// </summary>
    public static readonly DependencyProperty TileColumnsProperty =
        DependencyProperty.Register(nameof(TileColumns), typeof(int), typeof(HomeView), new PropertyMetadata(4));

    public int TileColumns
    {
        get => (int)GetValue(TileColumnsProperty);
        set => SetValue(TileColumnsProperty, value);
    }

    public HomeView()
    {
        InitializeComponent();

        // 1040 and wider gives 4, 640–1039 gives 2, narrower gives 1; e.g. 800 px gives 2.
        SizeChanged += (_, e) =>
            TileColumns = e.NewSize.Width >= 1040 ? 4 : e.NewSize.Width >= 640 ? 2 : 1;
    }
}
