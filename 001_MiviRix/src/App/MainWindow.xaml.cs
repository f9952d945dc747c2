using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MiviRix.App.ViewModels;
using MiviRix.Core.Settings;

namespace MiviRix.App;

/// <summary>Ventana principal. El contenido es de <see cref="MainViewModel"/>; aquí solo queda la escala
/// de la interfaz, el foco de la paleta y el cierre al área de notificación.</summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        ThemeManager.Applied += ApplyScale;
        ApplyScale();
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is MainViewModel old) old.PropertyChanged -= OnViewModelChanged;
            if (e.NewValue is MainViewModel vm) vm.PropertyChanged += OnViewModelChanged;
        };
    }

    /// <summary>Escala de la interfaz (Personalización), también en vista previa.</summary>
    private void ApplyScale() => Root.LayoutTransform = new ScaleTransform(ThemeManager.UiScale, ThemeManager.UiScale);

    // Al abrir la paleta se escribe directamente en la búsqueda.
    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainViewModel.IsPaletteOpen) && sender is MainViewModel { IsPaletteOpen: true })
            Dispatcher.BeginInvoke(() => PaletteBox.Focus(), DispatcherPriority.Input);
    }

    /// <summary>Con la preferencia de cerrar a la bandeja, la X solo esconde la ventana; Salir (icono de la
    /// bandeja) o el apagado de Windows cierran de verdad.</summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        if (!App.ExitRequested && AppSettings.Prefs.CloseBehavior != CloseBehavior.Exit)
        {
            e.Cancel = true;
            Hide();
            App.Tray?.ShowHint();
            return;
        }
        base.OnClosing(e);
    }
}
