using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MiviRix.App.Views;

/// <summary>
/// El latido de una diligencia larga — la pauta del manual: el recorrido vive, pero no
/// se superpone a lo que está leyendo. Un halo que gira y el detalle de la fase.
/// </summary>
public partial class ProgressPanel : UserControl
{
    private readonly DoubleAnimation _spin = new(0, 360, TimeSpan.FromSeconds(1.4))
    {
        RepeatBehavior = RepeatBehavior.Forever
    };

    public ProgressPanel()
    {
        InitializeComponent();
        IsVisibleChanged += (_, _) => UpdateSpin();
        Loaded += (_, _) =>
        {
            // Subscribed on Loaded and removed on Unloaded, so the static event never holds an
            // unloaded panel.
            ThemeManager.Applied += UpdateSpin;
            UpdateSpin();
        };
        Unloaded += (_, _) =>
        {
            ThemeManager.Applied -= UpdateSpin;
            // Clears the endless rotation while the panel is unloaded.
            Spin.BeginAnimation(RotateTransform.AngleProperty, null);
        };
    }

    /// <summary>El halo gira solo mientras esté a la vista y haya movimiento permitido.</summary>
    private void UpdateSpin()
    {
        bool on = IsVisible && !ThemeManager.ReduceMotion;
        Spin.BeginAnimation(RotateTransform.AngleProperty, on ? _spin : null);
        // Removing the animation leaves the base value, so 0 rests the halo upright.
        if (!on) Spin.Angle = 0;
    }
}
