/*
 * Backs the settings page: it loads saved preferences into bindable properties, writes each user
 * change back to the shared preferences, and exposes commands for data folders, export, history
 * and the error log. The constructor fills the properties while `_loading` is set, so the change
 * handlers skip their write-backs. Windows startup registration goes through asynchronous
 * `StartupTask` calls, and the toggle command is disabled while one is running. The Data and About
 * sections show computed texts. Some of them are re-announced only when the Data section opens or
 * after an action.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core;
using MiviRix.Core.Models;
using MiviRix.Core.Settings;

namespace MiviRix.App.ViewModels;

/// <summary>Ajustes y datos tal como en MiviRix: mismos datos y ajustes equivalentes.</summary>
public sealed partial class SettingsPageViewModel : ToolsPage
{
    /// <summary>
    /// Every access reads `AppSettings.Prefs` again, so each handler writes to whatever preferences
    /// object is current at that moment.
    /// </summary>
    private static Preferences Prefs => AppSettings.Prefs;
    private readonly HistoryViewModel _history;
    /// <summary>
    /// While true, the change handlers that check it do not persist anything, so values the code
    /// assigns itself are not treated as user edits.
    /// </summary>
    private bool _loading;

    /// <summary>
    /// These section flags are independent, and General starts visible.
    /// </summary>
    [ObservableProperty] public partial bool ShowGeneral { get; set; } = true;
    [ObservableProperty] public partial bool ShowMonitor { get; set; }
    [ObservableProperty] public partial bool ShowAlerts { get; set; }
    [ObservableProperty] public partial bool ShowData { get; set; }
    [ObservableProperty] public partial bool ShowAbout { get; set; }

    /// <summary>
    /// `HistorySummary` and `SettingsHealth` are computed properties with no change notification of
    /// their own, so they are refreshed when the Data section becomes visible; hiding it does
    /// nothing.
    /// </summary>
    partial void OnShowDataChanged(bool value)
    {
        if (!value) return;
        OnPropertyChanged(nameof(HistorySummary));
        OnPropertyChanged(nameof(SettingsHealth));
    }

    public SettingsPageViewModel(ToolsViewModel tools, HistoryViewModel history) : base(tools)
    {
        _history = history;
        // Without this guard, every assignment below would write the same value back to Prefs, and
        // `HistoryHours` would also call `_history.SetRetention`.
        _loading = true;
        CloseToTray = Prefs.CloseBehavior == CloseBehavior.Tray;
        IsFahrenheit = Prefs.TemperatureUnit == TemperatureUnit.Fahrenheit;
        HistoryHours = Prefs.HistoryHours;
        NotificationsEnabled = Prefs.NotificationsEnabled;
        CpuWarn = Prefs.CpuWarnC;
        GpuWarn = Prefs.GpuWarnC;
        AlertReadings = Prefs.AlertPersistenceReadings;
        AlertCooldown = Prefs.AlertCooldownMinutes;
        WeeklySummary = Prefs.WeeklySummaryEnabled;
        _loading = false;
    }

    public override string Title => "Configuración";
    public override string Glyph => "\uE713";
    public override string Group => "APLICACIÓN";

    /// <summary>Muestra la sección «Acerca de».</summary>
    public void OpenAbout() => ShowAbout = true;

    // ——— General ———

    // Se fija siempre que la página aparece, para que el toggle refleje el estado real vigente tras
    // instalar/desinstalar desde otro lado.
    public override void OnSpecs(SystemSpecs specs) => _ = RefreshStartupStateAsync();

    /// <summary>
    /// Registration needs a non-portable run and a known executable path, because that path is what
    /// `EnableAsync` registers.
    /// </summary>
    public bool CanStartWithWindows => !PortableMode.IsActive && Environment.ProcessPath is not null;

    public string StartupUnavailableText => PortableMode.IsActive
        ? "No disponible en modo pendrive: no se deja nada programado en el equipo."
        : "";

    [ObservableProperty] public partial string StartupStatus { get; set; } = "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ToggleStartupCommand))]
    public partial bool IsStartupBusy { get; set; }

    private async Task RefreshStartupStateAsync()
    {
        if (!CanStartWithWindows) return;
        // Reads the actual registration state, which may have been changed elsewhere since the
        // page was last shown.
        var enabled = await StartupTask.IsEnabledAsync();
        // Reflejar el real sin volver a disparar el cambio (no debe relanzar el comando).
        _loading = true;
        StartWithWindows = enabled;
        _loading = false;
    }

    /// <summary>
    /// `IsStartupBusy` re-evaluates `CanToggleStartup`, which keeps a second click from starting an
    /// overlapping enable or disable.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanToggleStartup))]
    private async Task ToggleStartupAsync()
    {
        if (!CanStartWithWindows) return;
        IsStartupBusy = true;
        StartupStatus = "Aplicando...";
        try
        {
            (bool ok, string msg) = !StartWithWindows
                ? await StartupTask.EnableAsync(Environment.ProcessPath!)
                : await StartupTask.DisableAsync();
            StartupStatus = msg;
            // Si se aplicó, el toggle pasa a reflejar el estado real.
            if (ok)
            {
                _loading = true;
                StartWithWindows = await StartupTask.IsEnabledAsync();
                _loading = false;
            }
        }
        finally
        {
            // The busy flag is cleared even when a startup call throws, so the command becomes
            // usable again.
            IsStartupBusy = false;
        }
    }

    private bool CanToggleStartup() => !IsStartupBusy && CanStartWithWindows;

    [ObservableProperty] public partial bool CloseToTray { get; set; }

    partial void OnCloseToTrayChanged(bool value)
    {
        // True maps to minimizing to the tray, and false maps to exiting.
        if (!_loading) Prefs.CloseBehavior = value ? CloseBehavior.Tray : CloseBehavior.Exit;
    }

    [ObservableProperty] public partial bool StartWithWindows { get; set; }

    [ObservableProperty] public partial bool IsFahrenheit { get; set; }

    partial void OnIsFahrenheitChanged(bool value)
    {
        if (!_loading) Prefs.TemperatureUnit = value ? TemperatureUnit.Fahrenheit : TemperatureUnit.Celsius;
    }

    [ObservableProperty] public partial int HistoryHours { get; set; }

    public IReadOnlyList<int> HistoryOptions => Preferences.HistoryOptions;

    partial void OnHistoryHoursChanged(int value)
    {
        if (_loading) return;
        // Retention is then set from the value stored in Prefs rather than from `value`.
        Prefs.HistoryHours = value;
        _history.SetRetention(Prefs.HistoryHours);
    }

    [ObservableProperty] public partial bool NotificationsEnabled { get; set; }

    partial void OnNotificationsEnabledChanged(bool value)
    {
        if (!_loading) Prefs.NotificationsEnabled = value;
    }

    // ——— Alertas ———

    private static readonly int[] BaseTempOptions = [70, 75, 80, 83, 85, 88, 90, 95];

    [ObservableProperty] public partial int CpuWarn { get; set; }

    partial void OnCpuWarnChanged(int value) { if (!_loading) Prefs.CpuWarnC = value; }

    [ObservableProperty] public partial int GpuWarn { get; set; }

    partial void OnGpuWarnChanged(int value) { if (!_loading) Prefs.GpuWarnC = value; }

    [ObservableProperty] public partial int AlertReadings { get; set; }

    partial void OnAlertReadingsChanged(int value) { if (!_loading) Prefs.AlertPersistenceReadings = value; }

    [ObservableProperty] public partial int AlertCooldown { get; set; }

    partial void OnAlertCooldownChanged(int value) { if (!_loading) Prefs.AlertCooldownMinutes = value; }

    [ObservableProperty] public partial bool WeeklySummary { get; set; }

    partial void OnWeeklySummaryChanged(bool value) { if (!_loading) Prefs.WeeklySummaryEnabled = value; }

    /// <summary>Avisos de fábrica (CPU 85 °C, GPU 83 °C, 5 lecturas, repetir cada 5 min);
    /// resúmenes semanales desactivados y notificaciones activadas.</summary>
    [RelayCommand]
    private void ResetAlerts()
    {
        // Assigning the properties, not Prefs, lets each change handler persist its value, since
        // `_loading` is false here.
        CpuWarn = 85; GpuWarn = 83; AlertReadings = 5; AlertCooldown = 5;
        WeeklySummary = false; NotificationsEnabled = true;
    }

    /// <summary>
    /// Each list adds the saved value, drops duplicates and sorts the result, so an unlisted
    /// setting still appears. For example, a saved CPU value of 87 gives 70, 75, 80, 83, 85, 87,
    /// 88, 90, 95. The lists read Prefs and are rebuilt on every get.
    /// </summary>
    public IReadOnlyList<int> CpuTempOptions => [.. BaseTempOptions.Append(Prefs.CpuWarnC).Distinct().Order()];
    public IReadOnlyList<int> GpuTempOptions => [.. BaseTempOptions.Append(Prefs.GpuWarnC).Distinct().Order()];
    public IReadOnlyList<int> ReadingOptions => [.. new[] { 3, 5, 10, 30 }.Append(Prefs.AlertPersistenceReadings).Distinct().Order()];
    public IReadOnlyList<int> CooldownOptions => [.. new[] { 5, 15, 30, 60 }.Append(Prefs.AlertCooldownMinutes).Distinct().Order()];

    // ——— Datos ———

    public string DataFolder => App.DataFolder;
    public string LocalFolder => App.LocalDataFolder;
    public string SettingsFile => AppSettings.Store.Path;

    /// <summary>
    /// A corrupt file is reported first, then a count of ignored lines, and only then a correct
    /// file.
    /// </summary>
    public string SettingsHealth => AppSettings.Store.WasCorrupt
        ? "El archivo de ajustes estaba danado: se aparto como ajustes.txt.danado y se usan valores seguros."
        : AppSettings.Store.IgnoredLines > 0
            ? $"Se ignoraron {AppSettings.Store.IgnoredLines} líneas no válidas del archivo de ajustes."
            : "Archivo de ajustes correcto.";

    [ObservableProperty] public partial string DataStatus { get; set; } = "";

    [RelayCommand]
    private void OpenDataFolder() => OpenFolder(App.DataFolder);

    [RelayCommand]
    private void OpenLocalFolder() => OpenFolder(App.LocalDataFolder);

    // ——— Errores de la aplicación ———

    public string ErrorLogText => File.Exists(App.ErrorLogPath)
        ? Core.Localization.Tr.F("{0} KB · último cambio {1}", Math.Max(1, new FileInfo(App.ErrorLogPath).Length / 1024), File.GetLastWriteTime(App.ErrorLogPath).ToString("dd/MM/yyyy HH:mm"))
        : Core.Localization.Tr.T("Sin errores registrados.");

    [RelayCommand]
    private void OpenErrorLog()
    {
        // If the log no longer exists, the displayed text is refreshed instead of launching
        // anything.
        if (!File.Exists(App.ErrorLogPath))
        {
            OnPropertyChanged(nameof(ErrorLogText));
            return;
        }
        try
        {
            // Notepad is started directly, without the shell, and the log path is passed as a
            // separate argument. A launch failure is logged rather than shown on the page.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                Core.Tools.SystemTools.Resolve("notepad.exe"))
            {
                ArgumentList = { App.ErrorLogPath },
                UseShellExecute = false
            });
        }
        catch (Exception ex)
        {
            App.Log(ex);
        }
    }

    private void OpenFolder(string folder)
    {
        try
        {
            // The folder is created first so that Explorer opens an existing folder even on a
            // fresh install.
            Directory.CreateDirectory(folder);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"))
            {
                ArgumentList = { folder },
                UseShellExecute = false
            });
        }
        catch (Exception ex)
        {
            // Any failure, whether creating the folder or starting Explorer, is shown in the Data
            // status line.
            DataStatus = "No se pudo abrir la carpeta: " + ex.Message;
        }
    }

    [RelayCommand]
    private void ExportPreferences()
    {
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            FileName = $"MiviRix_preferencias_{DateTime.Now:yyyyMMdd}.txt",
            Filter = "Texto (*.txt)|*.txt",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
        };
        // A cancelled or closed dialog leaves the status untouched.
        if (dialog.ShowDialog() != true) return;
        try
        {
            // Imagen del archivo de ajustes actual, sin las claves sensibles.
            var snapshot = AppSettings.Store.Snapshot(Preferences.SensitiveKeys);
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"# {AppInfo.ProductName} {AppInfo.Version} - preferencias exportadas {DateTime.Now:dd/MM/yyyy HH:mm}");
            sb.AppendLine("# Sin licencia, nombres ni rutas de este equipo.");
            foreach ((string key, string value) in snapshot.OrderBy(p => p.Key))
                sb.AppendLine($"{key}={value}");
            // The file is written as UTF-8 without a byte-order mark.
            File.WriteAllText(dialog.FileName, sb.ToString(), new System.Text.UTF8Encoding(false));
            DataStatus = $"Exportadas {snapshot.Count} preferencias en {dialog.FileName}";
        }
        catch (Exception ex)
        {
            DataStatus = "No se pudo exportar: " + ex.Message;
        }
    }

    public string HistorySummary => $"{_history.SampleCount} minutos guardados (se conservan {_history.Hours} h).";

    [RelayCommand]
    private void ClearHistory()
    {
        // History is cleared through the history view model's own command, so its clearing logic
        // stays in one place.
        _history.ClearCommand.Execute(null);
        OnPropertyChanged(nameof(HistorySummary));
        // The status reads "empty" only if the count actually reached zero; otherwise it is
        // blanked.
        DataStatus = _history.SampleCount == 0 ? "Historial vacío." : "";
    }

    public string RuntimeText =>
        $".NET {Environment.Version} · Windows {Environment.OSVersion.Version} · {(Environment.Is64BitProcess ? "64 bits" : "32 bits")}";

    private IReadOnlyList<string>? _dependencies;
    /// <summary>
    /// The list is built on first access and cached for the lifetime of the view model.
    /// </summary>
    public IReadOnlyList<string> Dependencies => _dependencies ??= DependencyList();

    /// <summary>
    /// Each name is loaded as an assembly and shown with major.minor.build. A null version shows
    /// just the name, and a load failure is marked as not included.
    /// </summary>
    private static List<string> DependencyList() =>
        new[] { "LibreHardwareMonitorLib", "DiskInfoToolkit", "QuestPDF", "CommunityToolkit.Mvvm",
                "HidSharp", "NAudio.Wasapi", "System.Management" }
        .Select(n => { try { var v = System.Reflection.Assembly.Load(new System.Reflection.AssemblyName(n)).GetName().Version; return v is null ? n : $"{n} {v.Major}.{v.Minor}.{v.Build}"; } catch { return n + " (no incluido)"; } })
        .ToList();
}
