using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Hardware;
using MiviRix.Core.Health;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;
using MiviRix.Core.Reports;
using MiviRix.Core.Settings;
using MiviRix.Core.Tools;

namespace MiviRix.App.ViewModels;

/// <summary>
/// La ventana principal: crea todas las páginas, el menú y la paleta de Ctrl+K, y reparte a las
/// páginas las lecturas de los sensores, los datos del equipo y el estado de seguridad.
/// </summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    private readonly TelemetryService _telemetry;
    private readonly Dispatcher _dispatcher;
    private readonly DispatcherTimer _staleTimer;
    private readonly LiveAlertMonitor _alerts;
    private readonly WeeklySummary _weekly;
    private SystemSpecs? _specs;
    private SecurityStatus? _security;
    private bool _securityLoading;
    private int _snapshotQueued;
    private DateTime _lastSnapshotAt;
    private bool _readFailed;
    private bool _readFailureLogged;
    private DateTime _nextSummaryCheck;
    private DateTime _nextTrayStatus;

    /// <summary>Avisos de temperatura y de salud de los discos (al icono de la bandeja).</summary>
    public event Action<LiveAlert>? AlertRaised;

    /// <summary>Avisos informativos (título, texto): el resumen semanal.</summary>
    public event Action<string, string>? InfoNotification;

    // ---------- Páginas ----------

    public HomeViewModel Home { get; }
    public HelpViewModel Help { get; }
    public DashboardViewModel Dashboard { get; }
    public HistoryViewModel History { get; }
    public StorageViewModel Storage { get; }
    public SensorsViewModel Sensors { get; }
    public NetworkViewModel Network { get; }
    public DevicesViewModel Devices { get; }
    public SpecsViewModel Specs { get; }
    public PrintersViewModel Printers { get; }
    public SystemViewModel SystemPage { get; }
    public ToolboxViewModel Toolbox { get; }
    public HealthViewModel Health { get; }
    public FullCheckViewModel FullCheck { get; }
    public EventDoctorViewModel EventDoctor { get; }
    public TestsPageViewModel Tests { get; }
    public RepairsViewModel Repairs { get; }
    public DriversViewModel Drivers { get; }
    public AppsViewModel Apps { get; }
    public CleanupViewModel Cleanup { get; }
    public StartupViewModel Startup { get; }
    public RestoreViewModel Restore { get; }
    public BackupViewModel Backup { get; }
    public ProToolsViewModel ProTools { get; }
    public RemoteSupportViewModel RemoteSupport { get; }
    public WorkshopViewModel Workshop { get; }
    public PersonalizationViewModel Personalization { get; }
    public SettingsPageViewModel Settings { get; }

    /// <summary>Contexto compartido de Pruebas, Soporte e informes y Configuración (no sale en el menú).</summary>
    public ToolsViewModel Tools { get; }

    public AudioTestViewModel Audio { get; }

    public GuideViewModel Guide { get; }

    /// <summary>Las páginas del menú, en su orden.</summary>
    public IReadOnlyList<PageViewModel> Pages { get; }

    /// <summary>Todas las que reciben lecturas y datos del equipo: las del menú y Herramientas.</summary>
    private readonly IReadOnlyList<PageViewModel> _allPages;

    // ---------- Menú ----------

    public IReadOnlyList<NavSection> Sections { get; }

    /// <summary>Páginas fijadas arriba del menú (ajuste "fijados").</summary>
    public ObservableCollection<NavItem> Pinned { get; } = [];

    public bool HasPinned => Pinned.Count > 0;

    [ObservableProperty] private PageViewModel _currentPage;

    /// <summary>Modo técnico: todas las herramientas. Modo cliente: lo esencial.</summary>
    [ObservableProperty] private bool _isTechnicianMode;

    public IReadOnlyList<LanguageOption> Languages { get; }

    [ObservableProperty] private LanguageOption? _selectedLanguage;

    // ---------- Paleta (Ctrl+K) ----------

    public IReadOnlyList<PaletteItem> PaletteItems { get; }

    [ObservableProperty] private bool _isPaletteOpen;
    [ObservableProperty] private string _paletteQuery = "";
    [ObservableProperty] private IReadOnlyList<PaletteItem> _paletteResults;

    public MainViewModel(TelemetryService telemetry)
    {
        _telemetry = telemetry;
        _dispatcher = Dispatcher.CurrentDispatcher;

        // Avisos en vivo y resumen semanal, con los umbrales de las preferencias.
        _alerts = new LiveAlertMonitor
        {
            HealthMemory = new DriveHealthMemory(Path.Combine(App.DataFolder, "salud_discos.txt")),
        };
        ApplyAlertPrefs();
        _weekly = new WeeklySummary(Path.Combine(App.DataFolder, "resumen_semanal.txt"));
        AppSettings.Prefs.Changed += OnPrefsChanged;

        // Contexto compartido y páginas sin dependencias.
        Tools = new ToolsViewModel(() => _telemetry.Latest, () => _specs,
            interval => _telemetry.Interval = interval, () => _security);
        Dashboard = new DashboardViewModel();
        History = new HistoryViewModel();
        Storage = new StorageViewModel();
        Sensors = new SensorsViewModel();
        Network = new NetworkViewModel();
        Devices = new DevicesViewModel();
        Specs = new SpecsViewModel();
        Printers = new PrintersViewModel();
        SystemPage = new SystemViewModel();
        Toolbox = new ToolboxViewModel(() => _security?.License ?? new WindowsLicense());
        Repairs = new RepairsViewModel();
        Drivers = new DriversViewModel();
        Apps = new AppsViewModel();
        Cleanup = new CleanupViewModel();
        Startup = new StartupViewModel();
        Restore = new RestoreViewModel();
        Backup = new BackupViewModel();
        ProTools = new ProToolsViewModel();
        Personalization = new PersonalizationViewModel();
        Audio = new AudioTestViewModel();

        // Las que dependen de otras.
        Health = new HealthViewModel(() => _security, () => _ = RefreshSecurityAsync(), BuildExtras);
        FullCheck = new FullCheckViewModel(Tools, Network, SystemPage, Health);
        EventDoctor = new EventDoctorViewModel(PageByKey, Navigate, Repairs);
        Tests = new TestsPageViewModel(Tools, Network, Audio, () => Navigate(FullCheck), () => Navigate(Printers));
        RemoteSupport = new RemoteSupportViewModel(Tools);
        Workshop = new WorkshopViewModel(Health, SystemPage, FullCheck);
        Settings = new SettingsPageViewModel(Tools, History);
        Home = new HomeViewModel(Health, Navigate, () => FullCheck, () => Repairs, () => RemoteSupport)
        {
            BackupPage = Backup,
        };
        Guide = new GuideViewModel(NavigateByName)
        {
            OpenSensorSetup = OpenAbout,
            NeedsSensorDriver = () => !DriverSupport.IsPawnIoInstalled(),
        };
        Help = new HelpViewModel(Guide);

        Pages =
        [
            Home, Help,
            Dashboard, History, Storage, Sensors, Network,
            Devices, Specs, Printers, SystemPage,
            Toolbox,
            Health, FullCheck, EventDoctor, Tests,
            Repairs, Drivers,
            Apps, Cleanup, Startup, Restore, Backup,
            ProTools, RemoteSupport,
            Workshop,
            Personalization, Settings,
        ];
        _allPages = [.. Pages, Tools];

        // Lo que Herramientas pone en el informe y la ficha.
        Tools.ActiveAlerts = () => [.. _alerts.Active];
        Tools.Extras = BuildExtras;
        Tools.RepairsForReport = () => [.. Repairs.Done.Where(r => r.IncludeInReport)
            .Select(r => new ReportAction(r.Name, r.Command, r.When, SeverityOf(r.Status), r.Message))];
        Tools.TempHistorySource = History.TempPoints;

        // Salud se rehace cuando llegan la red, el sistema o las impresoras.
        Network.Updated += _ => Health.Evaluate();
        SystemPage.Updated += Health.Evaluate;
        Printers.Updated += Health.Evaluate;

        Sections = BuildNavigation();
        _isTechnicianMode = AppSettings.Get("modo", "cliente") == "tecnico";
        ApplyMode();
        Health.PropertyChanged += OnHealthChanged;

        Languages = [.. Tr.Available.Select(l => new LanguageOption(l, LanguageName(l)))];
        _selectedLanguage = Languages.FirstOrDefault(l => l.Language == Tr.Language);

        PaletteItems = BuildPalette();
        _paletteResults = PaletteItems;

        LoadSavedState();

        _currentPage = Home;
        Home.IsActive = true;
        MarkCurrent();

        _telemetry.SnapshotAvailable += OnSnapshotAvailable;
        _telemetry.ReadFailed += OnReadFailed;
        _staleTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        _staleTimer.Tick += (_, _) => CheckStale();
        _staleTimer.Start();

        // Lo que se hace al arrancar, una vez la ventana ya está pintada.
        _dispatcher.BeginInvoke(StartUp, DispatcherPriority.ApplicationIdle);
    }

    // ======================================================================
    //  Arranque
    // ======================================================================

    /// <summary>Lo que las páginas guardan en los ajustes y nadie más vuelve a leer.</summary>
    private void LoadSavedState()
    {
        if (int.TryParse(AppSettings.Get("refresco", ""), out _))
        {
            Tools.RefreshMs = AppSettings.Prefs.RefreshMs;
            Tools.ApplySavedRefresh();
        }
        Tools.TechnicalReport = AppSettings.Get("informe_tecnico", "no") == "si";
        Tools.CheckUpdatesOnStart = AppSettings.Get("actualizaciones", "si") == "si";
        Tools.SaveToDesktop = ReportSender.Destination == ReportDestination.Escritorio;
        Tools.LicenseStatus = ToolsViewModel.LicenseText(Core.Licensing.License.Verify(AppSettings.Get("licencia", "")));
        Tools.IsElevated = AppInfo.IsElevated;
        Tools.DriverInstalled = DriverSupport.IsPawnIoInstalled();

        foreach (var key in AppSettings.Get("fijados", "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var item = NavItems.FirstOrDefault(i => i.Page.GetType().Name == key);
            if (item is null || item.IsPinned) continue;
            item.IsPinned = true;
            Pinned.Add(item);
        }
    }

    private void StartUp()
    {
        Home.StartRebootCheck();
        _ = Restore.AutoRestoreOnStartAsync();
        _ = RemoteSupport.LoadContactIconsAsync();
    }

    /// <summary>Lee las piezas del equipo (una vez, tarda unos segundos) y se las pasa a todas las páginas.</summary>
    public async Task LoadSpecsAsync()
    {
        try
        {
            var specs = await Task.Run(SystemInventory.Collect);
            _specs = specs;
            foreach (var page in _allPages) Safe(page, p => p.OnSpecs(specs));
        }
        catch (Exception ex) { App.Log(ex); }
    }

    /// <summary>Antivirus, firewall y licencia de Windows en segundo plano; luego se rehace Salud.</summary>
    public async Task RefreshSecurityAsync()
    {
        if (_securityLoading) return;
        _securityLoading = true;
        try
        {
            _security = await Task.Run(SecurityInventory.Collect);
        }
        catch (Exception ex) { App.Log(ex); }
        finally { _securityLoading = false; }
        Health.Evaluate();
    }

    private HealthExtras BuildExtras() => new(Network.Latest!, SystemPage.Latest!, SystemPage.Office!, Printers.Latest);

    private static CheckSeverity SeverityOf(RepairStatus status) => status switch
    {
        RepairStatus.Correcto => CheckSeverity.Ok,
        RepairStatus.Atencion => CheckSeverity.Warning,
        RepairStatus.Problema or RepairStatus.Critico => CheckSeverity.Critical,
        _ => CheckSeverity.Info,
    };

    // ======================================================================
    //  Sensores
    // ======================================================================

    // Llega desde el hilo de los sensores. Si la ventana todavía no ha procesado la anterior,
    // no se encola otra: al procesarse se toma la última.
    private void OnSnapshotAvailable(object? sender, HardwareSnapshot snapshot)
    {
        if (Interlocked.Exchange(ref _snapshotQueued, 1) == 1) return;
        _dispatcher.BeginInvoke(() =>
        {
            Volatile.Write(ref _snapshotQueued, 0);
            if (_telemetry.Latest is { } latest) Feed(latest);
        });
    }

    private void OnReadFailed(object? sender, Exception ex)
    {
        _dispatcher.BeginInvoke(() =>
        {
            _readFailed = true;
            if (!_readFailureLogged) { _readFailureLogged = true; App.Log(ex); }
            Dashboard.SetDataState(LiveDataState.Error);
        });
    }

    private void Feed(HardwareSnapshot s)
    {
        var now = DateTime.Now;
        _lastSnapshotAt = DateTime.UtcNow;
        _readFailed = false;
        Dashboard.SetDataState(LiveDataState.Live);

        foreach (var page in _allPages) Safe(page, p => p.OnSnapshot(s));

        foreach (var alert in _alerts.Update(s))
        {
            _weekly.CountAlert(now);
            AlertRaised?.Invoke(alert);
        }

        _weekly.Record(s, now);
        if (now >= _nextSummaryCheck)
        {
            _nextSummaryCheck = now.AddMinutes(10);
            var prefs = AppSettings.Prefs;
            if (prefs.WeeklySummaryEnabled
                && _weekly.BuildIfDue(now, prefs.WeeklySummaryLast, prefs.CpuWarnC, prefs.GpuWarnC) is { } summary)
            {
                prefs.WeeklySummaryLast = DateOnly.FromDateTime(now);
                InfoNotification?.Invoke(summary.Title, summary.Body);
            }
        }

        if (now >= _nextTrayStatus)
        {
            _nextTrayStatus = now.AddSeconds(5);
            App.Tray?.SetStatus($"MiviRix · CPU {Fmt.Pct(s.Cpu.TotalLoad)} · {Fmt.Temp(s.Cpu.PackageTemperature)}");
        }
    }

    /// <summary>Sin lecturas durante un rato: los datos que se ven son antiguos.</summary>
    private void CheckStale()
    {
        if (_readFailed || _lastSnapshotAt == default) return;
        var limit = TimeSpan.FromTicks(Math.Max(TimeSpan.FromSeconds(5).Ticks, _telemetry.Interval.Ticks * 3));
        if (DateTime.UtcNow - _lastSnapshotAt > limit)
            Dashboard.SetDataState(LiveDataState.Stale);
    }

    /// <summary>Una página que falla no deja sin datos a las demás.</summary>
    private static void Safe(PageViewModel page, Action<PageViewModel> action)
    {
        try { action(page); }
        catch (Exception ex) { App.Log(ex); }
    }

    private void OnPrefsChanged(string key)
    {
        if (key is "avisos" or "*") _dispatcher.BeginInvoke(ApplyAlertPrefs);
    }

    private void ApplyAlertPrefs()
    {
        var prefs = AppSettings.Prefs;
        _alerts.CpuWarn = prefs.CpuWarnC;
        _alerts.GpuWarn = prefs.GpuWarnC;
        _alerts.TriggerReadings = prefs.AlertPersistenceReadings;
    }

    /// <summary>Al pulsar un aviso: la página donde se ve lo avisado.</summary>
    public void OpenForAlert(LiveAlert alert)
    {
        Navigate(alert.Id.StartsWith("disk-") || alert.Id.StartsWith("health-") ? Storage : Dashboard);
    }

    // ======================================================================
    //  Navegación
    // ======================================================================

    private IEnumerable<NavItem> NavItems => Sections.SelectMany(s => s.Items);

    // Colores de las secciones, los mismos que las páginas de la guía.
    private static readonly Dictionary<string, string> SectionColors = new()
    {
        ["INICIO"] = "#22D3EE",
        ["MONITORIZACIÓN"] = "#38BDF8",
        ["EQUIPO"] = "#818CF8",
        ["MI EQUIPO"] = "#60A5FA",
        ["DIAGNÓSTICO"] = "#F59E0B",
        ["REPARACIÓN"] = "#10B981",
        ["MANTENIMIENTO"] = "#14B8A6",
        ["SERVICIO TÉCNICO"] = "#F472B6",
        ["TALLER"] = "#FB923C",
        ["APLICACIÓN"] = "#A78BFA",
    };

    /// <summary>Solo en modo técnico.</summary>
    private bool IsTechnicianOnly(PageViewModel page) =>
        page == Storage || page == Sensors || page == Devices || page == Specs || page == SystemPage
        || page == ProTools || page == Workshop;

    private List<NavSection> BuildNavigation()
    {
        var sections = new List<NavSection>();
        foreach (var page in Pages)
        {
            var section = sections.FirstOrDefault(s => s.Title == page.Group);
            if (section is null)
            {
                section = new NavSection(SectionKey(page.Group), page.Group,
                    SectionColors.GetValueOrDefault(page.Group, "#94A3B8"));
                sections.Add(section);
            }
            section.Items.Add(new NavItem(page, section, !IsTechnicianOnly(page)));
        }
        return sections;
    }

    /// <summary>"SERVICIO TÉCNICO" ⇒ "servicio_tecnico".</summary>
    private static string SectionKey(string group)
    {
        var plain = new string(group.Normalize(NormalizationForm.FormD)
            .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
        return plain.ToLowerInvariant().Replace(' ', '_');
    }

    partial void OnIsTechnicianModeChanged(bool value)
    {
        AppSettings.Set("modo", value ? "tecnico" : "cliente");
        ApplyMode();
    }

    private void ApplyMode()
    {
        foreach (var section in Sections)
        {
            foreach (var item in section.Items)
                item.IsVisible = IsTechnicianMode || item.ForClients;
            section.IsVisible = section.Items.Any(i => i.IsVisible);
        }
    }

    partial void OnCurrentPageChanged(PageViewModel? oldValue, PageViewModel newValue)
    {
        if (oldValue is not null) oldValue.IsActive = false;
        newValue.IsActive = true;
        MarkCurrent();
        Safe(newValue, Activated);
    }

    private void MarkCurrent()
    {
        foreach (var item in NavItems) item.IsCurrent = item.Page == CurrentPage;
    }

    /// <summary>Al entrar en una página: lo que se refresca solo mientras está a la vista.</summary>
    private void Activated(PageViewModel page)
    {
        switch (page)
        {
            case DashboardViewModel d: d.PublishHistory(); break;
            case HistoryViewModel h: h.Publish(); break;
            case HealthViewModel h: h.Evaluate(); break;
            case RemoteSupportViewModel r: r.Refresh(); break;
            case TestsPageViewModel t: t.Audio.Refresh(); break;
        }
    }

    public void Navigate(PageViewModel page) => CurrentPage = page;

    /// <summary>Por nombre de la clase del view-model ("DriversViewModel"), como en la guía.</summary>
    public void NavigateByName(string viewModelName)
    {
        if (PageByKey(viewModelName) is { } page) Navigate(page);
    }

    /// <summary>Página por el nombre de su clase ("DriversViewModel"), como la guía y Errores del equipo.</summary>
    public PageViewModel? PageByKey(string key) => _allPages.FirstOrDefault(p => p.GetType().Name == key);

    /// <summary>Una entrada del menú.</summary>
    [RelayCommand]
    private void NavigateTo(NavItem? item)
    {
        if (item is not null) Navigate(item.Page);
    }

    [RelayCommand]
    private void ToggleSection(NavSection? section)
    {
        if (section is not null) section.IsExpanded = !section.IsExpanded;
    }

    [RelayCommand]
    private void TogglePin(NavItem? item)
    {
        if (item is null) return;
        item.IsPinned = !item.IsPinned;
        if (item.IsPinned) Pinned.Add(item);
        else Pinned.Remove(item);
        AppSettings.Set("fijados", string.Join(",", Pinned.Select(i => i.Page.GetType().Name)));
        OnPropertyChanged(nameof(HasPinned));
    }

    /// <summary>Configuración > Acerca de (driver de sensores, versión y actualizaciones).</summary>
    [RelayCommand]
    private void OpenAbout()
    {
        Navigate(Settings);
        Settings.OpenAbout();
    }

    // Insignia de Salud en el menú: lo que hay que revisar.
    private void OnHealthChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is not (nameof(HealthViewModel.CriticalCount) or nameof(HealthViewModel.WarningCount))) return;
        var item = NavItems.First(i => i.Page == Health);
        int count = Health.CriticalCount + Health.WarningCount;
        item.Badge = count > 0 ? count.ToString() : "";
        item.BadgeSeverity = Health.CriticalCount > 0 ? CheckSeverity.Critical : CheckSeverity.Warning;
        item.Section.SummaryBadge = item.Section.Items.FirstOrDefault(i => i.HasBadge)?.Badge ?? "";
    }

    // ======================================================================
    //  Idioma
    // ======================================================================

    private static string LanguageName(AppLanguage language) => language switch
    {
        AppLanguage.En => "English",
        AppLanguage.It => "Italiano",
        AppLanguage.Fr => "Français",
        AppLanguage.Pt => "Português",
        AppLanguage.Ca => "Català",
        _ => "Español",
    };

    partial void OnSelectedLanguageChanged(LanguageOption? value)
    {
        if (value is null) return;
        Tr.SetLanguage(value.Language);
        AppSettings.Set("idioma", Tr.Code);
    }

    // ======================================================================
    //  Paleta de comandos (Ctrl+K)
    // ======================================================================

    // Palabras con las que también se encuentra una página.
    private static readonly Dictionary<string, string[]> ExtraWords = new()
    {
        [nameof(CleanupViewModel)] = ["limpiar", "espacio", "temporales", "basura"],
        [nameof(BackupViewModel)] = ["copia", "respaldo", "usb"],
        [nameof(NetworkViewModel)] = ["internet", "wifi", "velocidad", "ping"],
        [nameof(RepairsViewModel)] = ["arreglar", "reparar", "sfc", "dism"],
        [nameof(DriversViewModel)] = ["controladores", "actualizar"],
        [nameof(AppsViewModel)] = ["instalar", "winget", "aplicaciones"],
        [nameof(StartupViewModel)] = ["inicio de windows", "lento", "encendido"],
        [nameof(DashboardViewModel)] = ["temperatura", "cpu", "gpu", "ram"],
        [nameof(RemoteSupportViewModel)] = ["ayuda", "anydesk", "whatsapp", "informe"],
        [nameof(SettingsPageViewModel)] = ["ajustes", "idioma", "avisos", "licencia"],
        [nameof(PersonalizationViewModel)] = ["tema", "color", "oscuro", "claro"],
    };

    private System.Windows.Media.Brush AccentOf(PageViewModel page) => NavItems.First(i => i.Page == page).Accent;

    private List<PaletteItem> BuildPalette()
    {
        static Func<Task> Run(Action action) => () => { action(); return Task.CompletedTask; };

        var items = NavItems.Select(i => new PaletteItem(i.Page.Glyph, i.Page.Title, i.Section.Title,
            [i.Page.GetType().Name, .. ExtraWords.GetValueOrDefault(i.Page.GetType().Name, [])],
            Run(() => Navigate(i.Page)), i.Accent)).ToList();

        items.AddRange(
        [
            new PaletteItem("\uE95B", "Pedir ayuda", "Informe básico y WhatsApp a GarriNor", ["ayuda", "soporte", "whatsapp"],
                () => RemoteSupport.AskForHelpCommand.ExecuteAsync(null), AccentOf(RemoteSupport)),
            new PaletteItem("\uE81C", "Crear punto de restauración", "Mantenimiento", ["punto", "restaurar", "copia"],
                () => { Navigate(Restore); return Restore.CreateRestoreCommand.ExecuteAsync(null); }, AccentOf(Restore)),
            new PaletteItem("\uE701", "Vaciar la caché DNS", "Red y Wi-Fi", ["dns", "internet", "red"],
                () => { Navigate(Network); return Network.FlushDnsCommand.ExecuteAsync(null); }, AccentOf(Network)),
            new PaletteItem("\uE9F9", "Generar informe PDF", "Informe del equipo", ["informe", "pdf"],
                () => Tools.GeneratePdfCommand.ExecuteAsync(null), AccentOf(RemoteSupport)),
            new PaletteItem("\uE895", "Buscar actualizaciones de MiviRix", "Configuración > Acerca de", ["actualizar", "version"],
                () => { OpenAbout(); return Tools.CheckUpdatesCommand.ExecuteAsync(null); }, AccentOf(Settings)),
            new PaletteItem("\uE897", "Ver la guía rápida", "Inicio", ["guia", "ayuda", "tutorial"],
                Run(() => Guide.ShowFullCommand.Execute(null)), AccentOf(Help)),
        ]);
        return items;
    }

    partial void OnPaletteQueryChanged(string value) => PaletteResults = FilterPalette(PaletteItems, value);

    /// <summary>Las entradas que contienen todas las palabras buscadas, sin mirar mayúsculas ni tildes,
    /// en español o en el idioma elegido.</summary>
    private static IReadOnlyList<PaletteItem> FilterPalette(IReadOnlyList<PaletteItem> items, string query)
    {
        var words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return items;
        var compare = CultureInfo.InvariantCulture.CompareInfo;
        const CompareOptions options = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace;
        return [.. items.Where(item =>
        {
            var text = string.Join(" ", new[] { item.Title, Tr.T(item.Title), item.Subtitle, Tr.T(item.Subtitle) }.Concat(item.Words));
            return words.All(w => compare.IndexOf(text, w, options) >= 0);
        })];
    }

    [RelayCommand]
    private void OpenPalette()
    {
        PaletteQuery = "";
        PaletteResults = PaletteItems;
        IsPaletteOpen = true;
    }

    [RelayCommand]
    private void ClosePalette() => IsPaletteOpen = false;

    /// <summary>Ejecuta la entrada pulsada, o la primera de la lista (Intro).</summary>
    [RelayCommand]
    private async Task RunPaletteItemAsync(PaletteItem? item)
    {
        item ??= PaletteResults.FirstOrDefault();
        if (item is null) return;
        IsPaletteOpen = false;
        try { await item.Run(); }
        catch (Exception ex) { App.Log(ex); }
    }

    // ======================================================================
    //  Cierre
    // ======================================================================

    public void Dispose()
    {
        _telemetry.SnapshotAvailable -= OnSnapshotAvailable;
        _telemetry.ReadFailed -= OnReadFailed;
        AppSettings.Prefs.Changed -= OnPrefsChanged;
        _staleTimer.Stop();
        History.Save();
        Workshop.Flush();
        _weekly.Flush(DateTime.Now);
        Toolbox.Dispose();
        Audio.Dispose();
    }
}

/// <summary>Entrada del menú: la página que está en pantalla.</summary>
public sealed partial class NavItem
{
    [ObservableProperty]
    private bool _isCurrent;
}
