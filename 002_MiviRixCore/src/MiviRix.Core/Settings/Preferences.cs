/*
 * Exposes typed preferences on top of a SettingsStore by turning enums, numbers, lists and flags
 * into the Spanish text values kept in the store, and back. Every getter reads through the store
 * on each access, so nothing is cached here. Unknown or out-of-range stored text always ends up as
 * a default or as one of the listed options. Setters write a normalized value, then raise Changed.
 */
using System.Globalization;

namespace MiviRix.Core.Settings;

public sealed class Preferences
{
    public Preferences(SettingsStore store) => Store = store;

    public SettingsStore Store { get; }

    /// <summary>
    /// Carries a group name rather than always the stored key. "animaciones", "panel" and "avisos"
    /// stand for several keys, and "*" follows a reset. It fires even when the store skipped the
    /// write because the value was unchanged.
    /// </summary>
    public event Action<string>? Changed;

    private void Raise(string key) => Changed?.Invoke(key);

    // --- Apariencia ----------------------------------------------------
    public ThemeMode Theme
    {
        // GetChoice returns the fallback "oscuro" for a missing or unrecognized value, so anything
        // other than "claro" or "auto" reads as Dark.
        get => Store.GetChoice("tema", "oscuro", "oscuro", "claro", "auto") switch
        {
            "claro" => ThemeMode.Light,
            "auto" => ThemeMode.Auto,
            _ => ThemeMode.Dark
        };
        set
        {
            Store.Set("tema", value switch
            {
                ThemeMode.Light => "claro",
                ThemeMode.Auto => "auto",
                _ => "oscuro"
            });
            Raise("tema");
        }
    }

    public string Accent
    {
        // Normalizes through ThemePalette.Accent, so an unknown key, whether stored or set,
        // resolves to the first accent. Setting "rojo" stores "windows".
        get => ThemePalette.Accent(Store.Get("acento", ThemePalette.DefaultAccent)).Key;
        set
        {
            Store.Set("acento", ThemePalette.Accent(value).Key);
            Raise("acento");
        }
    }

    public Density Density
    {
        get => Store.GetChoice("densidad", "comoda", "comoda", "compacta") == "compacta"
            ? Density.Compact
            : Density.Comfortable;
        set
        {
            Store.Set("densidad", value == Density.Compact ? "compacta" : "comoda");
            Raise("densidad");
        }
    }

    public static readonly int[] Scales = [90, 100, 110, 125];

    public int Scale
    {
        get
        {
            // GetInt first rejects anything outside 50–300, and then only the listed scales pass.
            // For example, a stored 115 is in range but not listed, so 100 is returned.
            var v = Store.GetInt("escala", 100, 50, 300);
            return Scales.Contains(v) ? v : 100;
        }
        set
        {
            Store.Set("escala", (Scales.Contains(value) ? value : 100).ToString());
            Raise("escala");
        }
    }

    public bool ReduceMotion
    {
        get => Store.GetBool("animaciones_reducidas", false);
        set
        {
            Store.SetBool("animaciones_reducidas", value);
            // The event name is "animaciones", not the stored key, and it matches the entry in
            // VisualKeys.
            Raise("animaciones");
        }
    }

    // --- Panel ---------------------------------------------------------
    public static readonly string[] DashboardBlocks =
        ["tarjetas", "temperaturas", "cpu", "graficas", "bateria", "unidades"];

    public IReadOnlyList<string> DashboardOrder
    {
        get
        {
            // GetList keeps only known block names, once each, and Concat then appends the missing
            // ones in default order. A stored "cpu,basura,cpu,graficas" gives cpu, graficas,
            // tarjetas, temperaturas, bateria, unidades. An empty value gives the default order.
            var order = Store.GetList("panel_orden", DashboardBlocks);
            return order.Concat(DashboardBlocks.Except(order)).ToList();
        }
        set
        {
            Store.Set("panel_orden", string.Join(",", value));
            Raise("panel");
        }
    }

    public IReadOnlyList<string> DashboardHidden
    {
        // Unlike DashboardOrder, no missing blocks are appended, so an absent value means nothing
        // is hidden.
        get => Store.GetList("panel_ocultos", DashboardBlocks);
        set
        {
            Store.Set("panel_ocultos", string.Join(",", value));
            Raise("panel");
        }
    }

    public bool ShowSecondarySensors
    {
        get => Store.GetBool("sensores_secundarios", true);
        set
        {
            Store.SetBool("sensores_secundarios", value);
            Raise("sensores_secundarios");
        }
    }

    public static readonly string[] VisualKeys =
        ["tema", "acento", "densidad", "escala", "animaciones", "panel_orden", "panel_ocultos", "sensores_secundarios"];

    // --- Monitorización -----------------------------------------------
    public CloseBehavior CloseBehavior
    {
        get => Store.GetChoice("al_cerrar", "salir", "salir", "bandeja") == "bandeja"
            ? CloseBehavior.Tray
            : CloseBehavior.Exit;
        set
        {
            Store.Set("al_cerrar", value == CloseBehavior.Tray ? "bandeja" : "salir");
            Raise("al_cerrar");
        }
    }

    public static readonly int[] RefreshOptions = [500, 1000, 2000, 5000];

    public int RefreshMs
    {
        get
        {
            // Values from 250 to 60000 pass GetInt, but only 500, 1000, 2000 or 5000 are kept.
            // Anything else, including a missing value, becomes 500.
            var v = Store.GetInt("refresco", 500, 250, 60000);
            return RefreshOptions.Contains(v) ? v : 500;
        }
        set
        {
            Store.Set("refresco", (RefreshOptions.Contains(value) ? value : 500).ToString());
            Raise("refresco");
        }
    }

    public TemperatureUnit TemperatureUnit
    {
        get => Store.GetChoice("unidad_temp", "c", "c", "f") == "f"
            ? TemperatureUnit.Fahrenheit
            : TemperatureUnit.Celsius;
        set
        {
            Store.Set("unidad_temp", value == TemperatureUnit.Fahrenheit ? "f" : "c");
            // Keeps the static formatter in step with the saved unit. The getter does not touch
            // Units, so Units.Temperature only changes here.
            Units.Temperature = value;
            Raise("unidad_temp");
        }
    }

    public static readonly int[] HistoryOptions = [24, 48, 72];

    public int HistoryHours
    {
        get
        {
            // Only 24, 48 or 72 survive, so a stored 36 passes the range check but reads as 24.
            var v = Store.GetInt("historial_horas", 24, 1, 1000);
            return HistoryOptions.Contains(v) ? v : 24;
        }
        set
        {
            Store.Set("historial_horas", (HistoryOptions.Contains(value) ? value : 24).ToString());
            Raise("historial_horas");
        }
    }

    // --- Avisos --------------------------------------------------------
    public bool NotificationsEnabled
    {
        get => Store.GetBool("avisos", true);
        set
        {
            Store.SetBool("avisos", value);
            Raise("avisos");
        }
    }

    public int CpuWarnC
    {
        // Reading and writing differ. A stored 120 is out of range and reads as the default 85,
        // while setting 120 is clamped and stores "100".
        get => Store.GetInt("aviso_cpu", 85, 60, 100);
        set
        {
            Store.Set("aviso_cpu", Math.Clamp(value, 60, 100).ToString());
            Raise("avisos");
        }
    }

    public int GpuWarnC
    {
        get => Store.GetInt("aviso_gpu", 83, 60, 100);
        set
        {
            Store.Set("aviso_gpu", Math.Clamp(value, 60, 100).ToString());
            Raise("avisos");
        }
    }

    public int AlertPersistenceReadings
    {
        get => Store.GetInt("aviso_lecturas", 5, 2, 60);
        set
        {
            Store.Set("aviso_lecturas", Math.Clamp(value, 2, 60).ToString());
            Raise("avisos");
        }
    }

    public int AlertCooldownMinutes
    {
        get => Store.GetInt("aviso_repetir_min", 5, 1, 240);
        set
        {
            Store.Set("aviso_repetir_min", Math.Clamp(value, 1, 240).ToString());
            Raise("avisos");
        }
    }

    public bool WeeklySummaryEnabled
    {
        get => Store.GetBool("resumen_semanal", false);
        set
        {
            Store.SetBool("resumen_semanal", value);
            Raise("avisos");
        }
    }

    public DateOnly? WeeklySummaryLast
    {
        get
        {
            // Only an exact invariant yyyy-MM-dd string parses. A missing value, an empty value or
            // any other format yields null.
            return DateOnly.TryParseExact(Store.Get("resumen_ultimo"), "yyyy-MM-dd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                    ? d : null;
        }
        // Null is stored as an empty string, which the getter reads back as null. No Changed event
        // is raised for this value.
        set => Store.Set("resumen_ultimo",
            value?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "");
    }

    // --- Restablecer ---------------------------------------------------
    public void ResetVisual()
    {
        // Removing the keys makes every visual getter fall back to its default. The "*" event
        // fires even when none of the keys was stored.
        Store.Remove("tema", "acento", "densidad", "escala", "animaciones_reducidas",
            "panel_orden", "panel_ocultos", "sensores_secundarios");
        Raise("*");
    }

    // --- Datos sensibles: el diagnóstico nunca sale con esto destapado -
    public static readonly string[] SensitiveKeys =
        ["licencia", "tecnico", "taller_carpeta", "sdio", "legal_fecha", "fijados"];
}
