using System.IO;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;
using MiviRix.Core.Reports;
using MiviRix.Core.Settings;
using MiviRix.Core.Tools;
using Thickness = System.Windows.Thickness;

namespace MiviRix.App;

/// <summary>Almacén de ajustes de la aplicación; ajustes.txt, texto plano.</summary>
public static class AppSettings
{
    /// <summary>Ajustes guardados en la carpeta de datos.</summary>
    public static SettingsStore Store { get; } = new(Path.Combine(App.DataFolder, "ajustes.txt"));

    public static string Get(string key, string fallback = "") => Store.Get(key, fallback);
    /// <summary>
    /// Write failures are logged and not rethrown, so a caller cannot tell that a save failed.
    /// </summary>
    public static void Set(string key, string value) { try { Store.Set(key, value); } catch (Exception ex) { App.Log(ex); } }

    /// <summary>Opciones tipadas sobre el almacén anterior.</summary>
    public static Preferences Prefs { get; } = new(Store);
}

/// <summary>
/// Preferencias y tema: claro/oscuro, acento, densidad y escala. Cambiar reconstruye los pinceles
/// en caliente.
/// </summary>
public static class ThemeManager
{
    /// <summary>Escala de la interfaz (1.0 = 100 %); admite vista previa sin guardar.</summary>
    public static double UiScale { get; private set; } = 1.0;

    /// <summary>
    /// Holds the colors last painted, including an unsaved preview. OnWindowsPreferenceChanged
    /// compares against it to skip needless repaints.
    /// </summary>
    public static bool IsLight { get; private set; }

    /// <summary>Animaciones desactivadas por ajuste o por las animaciones de Windows.</summary>
    public static bool ReduceMotion { get; private set; }
    public static event Action? Applied;

    private static Preferences Prefs => AppSettings.Prefs;

    public static void LoadSaved()
    {
        Units.Temperature = Prefs.TemperatureUnit;
        ApplyAll();
        // Each call adds another handler, so this must run only once.
        Prefs.Changed += key =>
        {
            // Other keys do not touch the theme. Invoke runs synchronously on the UI thread
            // because ApplyAll writes application resources.
            if (key is "tema" or "acento" or "densidad" or "escala" or "animaciones" or "*")
                System.Windows.Application.Current?.Dispatcher.Invoke(ApplyAll);
        };
    }

    public static void Apply(bool light, bool save = true)
    {
        // Saving paints nothing here. The repaint comes from the Changed handler added in
        // LoadSaved, so without LoadSaved a saved change shows no effect.
        if (save) Prefs.Theme = light ? ThemeMode.Light : ThemeMode.Dark;
        else ApplyColors(light);   // vista previa sin guardar
    }
    /// <summary>
    /// Claro/oscuro que dicta Windows (AppsUseLightTheme).
    /// </summary>
    public static bool WindowsUsesLightTheme()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser
                .OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            // A missing key, a value that is not an int, or 0 all count as dark, and so does any
            // registry error.
            return key?.GetValue("AppsUseLightTheme") is int light && light == 1;
        }
        catch { return false; }
    }

    /// <summary>Reaplica el tema efectivo y la distribución, y avisa a los suscriptores.</summary>
    public static void ApplyAll()
    {
        var mode = Prefs.Theme;
        // Cambio de tema de Windows en caliente (ThemeMode.System).
        if (mode == ThemeMode.Auto && !_listening)
        {
            // _listening keeps this to a single subscription. SystemEvents is static and would
            // otherwise keep the handler alive, so Auto must unsubscribe when left and again in
            // Shutdown.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += OnWindowsPreferenceChanged;
            _listening = true;
        }
        else if (mode != ThemeMode.Auto && _listening)
        {
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= OnWindowsPreferenceChanged;
            _listening = false;
        }
        // In Auto mode the registry is read on every call, so the result follows Windows at the
        // moment of applying.
        ApplyColors(mode == ThemeMode.Light || (mode == ThemeMode.Auto && WindowsUsesLightTheme()));
        ApplyLayout();
        Applied?.Invoke();
    }

    private static bool _listening;

    private static void OnWindowsPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
    {
        // Only color and general preference changes can flip light/dark. Every other category is
        // ignored.
        if (e.Category is not (Microsoft.Win32.UserPreferenceCategory.Color
                               or Microsoft.Win32.UserPreferenceCategory.General)) return;
        // SystemEvents does not raise this on the UI thread. The mode is checked again inside
        // because it may change before the queued callback runs.
        System.Windows.Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
        {
            if (Prefs.Theme == ThemeMode.Auto && WindowsUsesLightTheme() != IsLight) ApplyAll();
        }));
    }

    /// <summary>Libera el listener del sistema al cerrar (fuga si quedase suscrito).</summary>
    public static void Shutdown()
    {
        if (!_listening) return;
        Microsoft.Win32.SystemEvents.UserPreferenceChanged -= OnWindowsPreferenceChanged;
        _listening = false;
    }

    private static System.Windows.Media.SolidColorBrush Brush(string hex, byte? alpha = null)
    {
        var c = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex)!;
        if (alpha is { } a) c.A = a;
        var b = new System.Windows.Media.SolidColorBrush(c);
        // Frozen brushes are immutable and can be shared between threads.
        b.Freeze();
        return b;
    }

    private static void ApplyColors(bool light)
    {
        string H(string m) => ThemePalette.Hex(m, light);
        IsLight = light;
        var res = System.Windows.Application.Current.Resources;
        // Each entry is ordered (dark, light). Keys filled here, such as Green, Card, Bg1 and
        // Line, are read again by the aliases below, so this loop must run first.
        foreach (var (key, (dark, claro)) in ThemePalette.Colors)
        {
            res[key] = Brush(light ? claro : dark);
        }

        // Acento guardado.
        var a = ThemePalette.Accent(Prefs.Accent);
        var accent = light ? a.Light : a.Dark;
        res["Accent"] = Brush(accent);
        // AccentSoft alpha is 26/255, about 10 %, in light mode and 36/255, about 14 %, in dark
        // mode.
        res["AccentSoft"] = Brush(accent, (byte)(light ? 26 : 36));
        res["AccentInk"] = Brush(ThemePalette.AccentInk(light));   // contenido sobre el acento
        // Interacción derivada del acento: hover casi opaco y anillo de foco del mismo tono.
        res["AccentHover"] = Brush(accent, 224);
        res["FocusRing"] = Brush(accent);

        byte soft = light ? (byte)24 : (byte)34;   // fondo suave para los botones coloreados
        res["GreenSoft"] = Brush(H("Green"), soft);
        res["AmberSoft"] = Brush(H("Amber"), soft);
        res["RedSoft"] = Brush(H("Red"), soft);
        res["BlueSoft"] = Brush(H("Blue"), soft);
        res["VioletSoft"] = Brush(H("Violet"), soft);

        // Alias de compatibilidad
        res["Cyan"] = res["Accent"];
        res["CyanSoft"] = res["AccentSoft"];
        res["Teal"] = res["Green"];
        res["TealSoft"] = res["GreenSoft"];

        // Superficies sólidas, sin sombra de tarjeta.
        res["AccentGradient"] = res["Accent"];
        res["CardGradient"] = res["Card"];
        res["SidebarBg"] = res["Bg1"];
        res["SectionEdge"] = res["Line"];
        // Stored as null rather than removed, so lookups of CardShadow find no shadow.
        res["CardShadow"] = null;

        // Capa bajo los diálogos modales.
        res["Overlay"] = Brush(light ? "#0F172A" : "#000000", (byte)(light ? 0x66 : 0xA6));

        // Logo con variante por tema.
        res["AiLogo"] = new System.Windows.Media.Imaging.BitmapImage(
            new Uri($"pack://application:,,,/Assets/brand_ai_{(light ? "claro" : "oscuro")}.png"));

        Converters.StateBrushes.Apply(light);
    }

    /// <summary>Previsualización de la escala sin guardar (deslizador en Ajustes).</summary>
    public static void PreviewScale(double scale)
    {
        // Prefs is not written here. The next ApplyAll resets UiScale from the saved value.
        UiScale = scale;
        Applied?.Invoke();
    }

    private static void ApplyLayout()
    {
        var res = System.Windows.Application.Current.Resources;
        // Densidad: márgenes y espaciados de las tarjetas (afecta a los estilos globales).
        bool compact = Prefs.Density == Density.Compact;
        res["CardPad"] = compact ? new Thickness(12) : new Thickness(18);
        res["CardGap"] = compact ? new Thickness(4) : new Thickness(6);
        res["NavItemPad"] = compact ? new Thickness(8, 2, 8, 2) : new Thickness(8, 5, 8, 5);
        res["ButtonPad"] = compact ? new Thickness(12, 5, 12, 5) : new Thickness(16, 8, 16, 8);
        res["NavIconSize"] = compact ? 26d : 30d;
        // Respeta las animaciones de Windows además del ajuste propio.
        ReduceMotion = Prefs.ReduceMotion || !System.Windows.SystemParameters.ClientAreaAnimation;
        // Animación de los popups.
        res["PopupAnim"] = ReduceMotion ? System.Windows.Controls.Primitives.PopupAnimation.None
                                        : System.Windows.Controls.Primitives.PopupAnimation.Fade;
        // Scale is stored as a percent, so 125 becomes 1.25.
        UiScale = Prefs.Scale / 100.0;
    }
}
