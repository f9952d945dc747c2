/*
 * Binds the appearance page to the shared preferences store. Each generated property's change hook
 * writes straight to Prefs unless _loading is set. Load copies Prefs back into the properties with
 * _loading raised, so the copy does not write back. The three theme flags act as a radio group,
 * and only a flag turning true calls SetTheme; a "tema" notification from Prefs re-syncs the flags
 * on the UI dispatcher. AccentChoice and DashboardBlockChoice items keep a reference to this
 * view-model and call back into SelectAccent and SaveBlocks, so their changes reach Prefs the same
 * way.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Localization;
using MiviRix.Core.Settings;
using ThemeMode = MiviRix.Core.Settings.ThemeMode;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Apariencia de la aplicación. Cada interruptor escribe al instante: no hay
/// "guardar".
/// </summary>
public sealed partial class PersonalizationViewModel : PageViewModel
{
    /// <summary>
    /// Raised while properties are filled from Prefs; every write-back path checks it, so syncing
    /// never echoes into Prefs or re-saves the blocks.
    /// </summary>
    private bool _loading;

    public override string Title => "Personalización";
    public override string Glyph => "\uE790";
    public override string Group => "APLICACIÓN";

    private static Preferences Prefs => AppSettings.Prefs;

    [ObservableProperty] private bool _isDark;
    [ObservableProperty] private bool _isLight;
    [ObservableProperty] private bool _isAuto;
    [ObservableProperty] private bool _isCompact;
    [ObservableProperty] private int _scale = 100;
    [ObservableProperty] private bool _reduceMotion;
    [ObservableProperty] private bool _showSecondarySensors;

    public ObservableCollection<DashboardBlockChoice> Blocks { get; } = new();

    public PersonalizationViewModel()
    {
        // Built before Load runs, because Load raises IsSelected on every accent.
        Accents = ThemePalette.Accents.Select(a => new AccentChoice(a, this)).ToList();
        Load();

        // When a theme is applied, the swatches and the automatic-mode hint are recomputed,
        // because both depend on the current light/dark state.
        ThemeManager.Applied += RefreshAccentSwatches;
        // Only the "tema" key is handled. The update is posted with BeginInvoke, so the bound
        // flags change on the UI thread whichever thread raises Changed, and nothing runs if there
        // is no Application. _loading keeps SetTheme from firing while the three flags are
        // reassigned.
        Prefs.Changed += key =>
        {
            if (key != "tema") return;
            Application.Current?.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                _loading = true;
                IsDark = Prefs.Theme == ThemeMode.Dark;
                IsLight = Prefs.Theme == ThemeMode.Light;
                IsAuto = Prefs.Theme == ThemeMode.Auto;
                _loading = false;
                OnPropertyChanged(nameof(AutoHint));
            }));
        };
    }

    private void SetTheme(ThemeMode mode)
    {
        // Skips the write while loading, and when the mode is already stored, so a repeated
        // selection does not rewrite Prefs.
        if (_loading || Prefs.Theme == mode) return;
        Prefs.Theme = mode;
        OnPropertyChanged(nameof(AutoHint));
    }

    partial void OnIsDarkChanged(bool value)
    {
        // Only the flag turning true acts. The flag turning false in the same radio switch is
        // ignored, so one click stores the theme once.
        if (value) SetTheme(ThemeMode.Dark);
    }

    partial void OnIsLightChanged(bool value)
    {
        if (value) SetTheme(ThemeMode.Light);
    }

    partial void OnIsAutoChanged(bool value)
    {
        if (value) SetTheme(ThemeMode.Auto);
    }

    partial void OnIsCompactChanged(bool value)
    {
        // Unchecking stores default(Density) rather than a named density.
        if (!_loading) Prefs.Density = value ? Density.Compact : default;
    }

    partial void OnScaleChanged(int value)
    {
        if (!_loading) Prefs.Scale = value;
    }

    partial void OnReduceMotionChanged(bool value)
    {
        if (!_loading) Prefs.ReduceMotion = value;
    }

    partial void OnShowSecondarySensorsChanged(bool value)
    {
        if (!_loading) Prefs.ShowSecondarySensors = value;
    }

    /// <summary>
    /// En «automático» la interfaz sigue a Windows; el texto indica qué modo
    /// usa Windows ahora mismo.
    /// </summary>
    public string AutoHint => Prefs.Theme == ThemeMode.Auto
        ? (ThemeManager.WindowsUsesLightTheme()
            ? "Ahora mismo Windows usa el modo claro."
            : "Ahora mismo Windows usa el modo oscuro.")
        : "Automático sigue el modo de color de las aplicaciones de Windows.";

    public IReadOnlyList<AccentChoice> Accents { get; }

    internal void SelectAccent(AccentChoice choice)
    {
        // After the key is stored, every accent raises IsSelected. IsSelected is read from Prefs
        // rather than kept per item, so the previous choice shows as off.
        if (_loading) return;
        Prefs.Accent = choice.Key;
        foreach (var accent in Accents) accent.NotifySelected();
    }

    internal bool IsAccentSelected(string key) => Prefs.Accent == key;

    private void RefreshAccentSwatches()
    {
        foreach (var accent in Accents) accent.RefreshBrush();
        OnPropertyChanged(nameof(AutoHint));
    }

    public IReadOnlyList<int> Scales => Preferences.Scales;

    /// <summary>Verdadero cuando Windows tiene desactivadas las animaciones
    /// del área de cliente.</summary>
    public bool WindowsReducesMotion => !SystemParameters.ClientAreaAnimation;

    [RelayCommand]
    private void MoveUp(DashboardBlockChoice block) => Move(block, -1);

    [RelayCommand]
    private void MoveDown(DashboardBlockChoice block) => Move(block, 1);

    /// <summary>
    /// The delta is -1 or +1. A block not in the list (index -1) or a move past either end is
    /// dropped without saving; for example, with 6 blocks, moving index 5 down gives target 6 ≥
    /// Count and returns.
    /// </summary>
    private void Move(DashboardBlockChoice? block, int delta)
    {
        if (block is null) return;
        var index = Blocks.IndexOf(block);
        var target = index + delta;
        if (index < 0 || target < 0 || target >= Blocks.Count) return;
        Blocks.Move(index, target);
        SaveBlocks();
    }

    /// <summary>Escribe el orden y los ocultos. Si se ocultan todos los bloques,
    /// el primero vuelve a mostrarse.</summary>
    internal void SaveBlocks()
    {
        if (_loading) return;
        // When the last visible block has just been hidden, the first one is turned back on
        // through SetVisibleSilently. That call skips the generated setter, so OnIsVisibleChanged
        // does not re-enter SaveBlocks.
        if (Blocks.All(b => !b.IsVisible)) Blocks[0].SetVisibleSilently(true);
        Prefs.DashboardOrder = Blocks.Select(b => b.Key).ToList();
        Prefs.DashboardHidden = Blocks.Where(b => !b.IsVisible).Select(b => b.Key).ToList();
        // Positions are renumbered after every save, so CanMoveUp and CanMoveDown follow the new
        // order.
        for (var i = 0; i < Blocks.Count; i++) Blocks[i].Position = i;
    }

    [RelayCommand]
    private void Reset()
    {
        // Nothing changes unless the user confirms with OK. After the reset, Load refreshes every
        // bound property from the reset preferences.
        if (MessageBox.Show(Tr.T("Se volverá al tema oscuro, acento cian, tamaño 100 % y el panel original. El resto de ajustes no cambia."),
                Tr.T("Restablecer apariencia"), MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK) return;
        Prefs.ResetVisual();
        Load();
    }

    private void Load()
    {
        // The try/finally makes sure _loading drops even if reading Prefs throws; otherwise every
        // later toggle would be ignored.
        _loading = true;
        try
        {
            var theme = Prefs.Theme;
            IsDark = theme == ThemeMode.Dark;
            IsLight = theme == ThemeMode.Light;
            IsAuto = theme == ThemeMode.Auto;
            IsCompact = Prefs.Density == Density.Compact;
            Scale = Prefs.Scale;
            ReduceMotion = Prefs.ReduceMotion;
            ShowSecondarySensors = Prefs.ShowSecondarySensors;
            foreach (var accent in Accents) accent.NotifySelected();

            // Blocks are rebuilt in the stored order. Each Position is taken from the current
            // count, so the blocks are numbered 0, 1, 2 and so on.
            Blocks.Clear();
            var hidden = Prefs.DashboardHidden;
            foreach (var key in Prefs.DashboardOrder)
                Blocks.Add(new DashboardBlockChoice(key, BlockName(key), !hidden.Contains(key), this) { Position = Blocks.Count });
        }
        finally
        {
            _loading = false;
        }
        OnPropertyChanged(nameof(AutoHint));
    }

    /// <summary>
    /// CanMoveDown compares against this count of known blocks, not against Blocks.Count.
    /// </summary>
    public int BlockCount => Preferences.DashboardBlocks.Length;

    /// <summary>
    /// A key without a mapping is shown as the key itself.
    /// </summary>
    public static string BlockName(string key) => key switch
    {
        "tarjetas" => "Resumen (CPU, GPU, RAM y disco)",
        "temperaturas" => "Temperaturas",
        "cpu" => "Procesador: gráfica y núcleos",
        "graficas" => "Gráfica, memoria y ventiladores",
        "bateria" => "Batería",
        "unidades" => "Unidades de almacenamiento",
        _ => key,
    };
}

/// <summary>Acento seleccionable; la muestra se colorea con la variante del tema
/// actual, re-resolviéndose sola cuando el tema cambia (vía ThemeManager.Applied).</summary>
public sealed class AccentChoice : ObservableObject
{
    private readonly AccentOption _option;
    private readonly PersonalizationViewModel _owner;

    public AccentChoice(AccentOption option, PersonalizationViewModel owner)
    {
        _option = option;
        _owner = owner;
    }

    public string Key => _option.Key;
    public string Name => _option.Name;

    /// <summary>Brush congelado (cross-thread safe) con el color del acento para
    /// el tema vigente; se regenera cuando RefreshBrush notifica cambio.</summary>
    public Brush Swatch
    {
        get
        {
            // Each read builds a new frozen brush from the light or dark hex of the option, as
            // ThemeManager.IsLight selects. RefreshBrush makes bindings read it again.
            var hex = ThemeManager.IsLight ? _option.Light : _option.Dark;
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            brush.Freeze();
            return brush;
        }
    }

    public bool IsSelected
    {
        get => _owner.IsAccentSelected(Key);
        // Setting false is ignored; an accent is deselected only by selecting another one.
        set { if (value) _owner.SelectAccent(this); }
    }

    internal void NotifySelected() => OnPropertyChanged(nameof(IsSelected));
    internal void RefreshBrush() => OnPropertyChanged(nameof(Swatch));
}

/// <summary>Un bloque del panel: su nombre, si está visible y su posición.</summary>
public sealed partial class DashboardBlockChoice : ObservableObject
{
    private readonly string _key;
    private readonly string _name;
    private readonly PersonalizationViewModel _owner;

    [ObservableProperty] private bool _isVisible;
    [ObservableProperty] private int _position;

    public DashboardBlockChoice(string key, string name, bool visible, PersonalizationViewModel owner)
    {
        _key = key;
        _name = name;
        _owner = owner;
        _isVisible = visible;
    }

    public string Key => _key;
    public string Name => _name;

    public bool CanMoveUp => Position > 0;
    public bool CanMoveDown => Position < _owner.BlockCount - 1;

    /// <summary>
    /// Writes the backing field directly, so the generated change hook, and with it SaveBlocks, is
    /// skipped; the explicit notification still updates the UI.
    /// </summary>
    internal void SetVisibleSilently(bool value)
    {
        _isVisible = value;
        OnPropertyChanged(nameof(IsVisible));
    }

    /// <summary>
    /// Any visibility toggle from the UI saves the whole order and the hidden set at once.
    /// </summary>
    partial void OnIsVisibleChanged(bool value) => _owner.SaveBlocks();

    partial void OnPositionChanged(int value)
    {
        OnPropertyChanged(nameof(CanMoveUp));
        OnPropertyChanged(nameof(CanMoveDown));
    }
}
