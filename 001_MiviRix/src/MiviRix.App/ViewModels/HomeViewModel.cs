/*
 * The view model behind the home page turns a health report into one status, a headline, a score
 * and a short problem list by listening for Report changes on the health view model. It also fills
 * eight hardware tiles: OnSpecs sets the fixed facts, and OnSnapshot refreshes live readings at
 * most every three seconds while the page is active, giving each tile a severity from fixed
 * thresholds. Once StartRebootCheck is called, a reboot notice is evaluated right away and then
 * hourly. The notice can be snoozed until the end of the local day, and a 60-second restart can be
 * scheduled or aborted with the shutdown command. Navigation commands hand pages to the navigate
 * callback given to the constructor.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;
using MiviRix.Core.Tools;
using MiviRix.Core.Maintenance;

namespace MiviRix.App.ViewModels;

/// <summary>Lo que ve una persona mayor al abrir la app: "¿mi PC está bien?".</summary>
public sealed partial class HomeViewModel : PageViewModel
{
    public override string Title => "Inicio";
    public override string Glyph => "\uE80F";
    public override string Group => "INICIO";

    /// <summary>
    /// Stays Info until the first report arrives; after that OnHealthChanged only ever sets
    /// Critical, Warning or Ok.
    /// </summary>
    [ObservableProperty] private CheckSeverity _status = CheckSeverity.Info;
    [ObservableProperty] private string _headline = "Analizando tu equipo...";
    [ObservableProperty] private string _subline = "Tarda unos segundos.";
    [ObservableProperty] private int _score;
    [ObservableProperty] private IReadOnlyList<HomeProblem> _problems = Array.Empty<HomeProblem>();
    [ObservableProperty] private bool _hasProblems;
    [ObservableProperty] private string _backupAlert = "";   // aviso si no hay copias de seguridad
    /// <summary>
    /// An empty string means there is no alert; the change hook below raises this property's
    /// notification because it is computed.
    /// </summary>
    public bool HasBackupAlert => BackupAlert.Length > 0;
    partial void OnBackupAlertChanged(string value) => OnPropertyChanged(nameof(HasBackupAlert));
    public PageViewModel? BackupPage { get; set; }
    /// <summary>
    /// Does nothing if BackupPage was never assigned.
    /// </summary>
    [RelayCommand] private void GoBackup() { if (BackupPage is not null) _navigate(BackupPage); }

    /// <summary>La puntuación que se ve, que cuenta hasta <see cref="Score"/>.</summary>
    [ObservableProperty] private int _displayScore;
    private DispatcherTimer? _countTimer;

    /// <summary>
    /// Counts DisplayScore from its current value up or down to the new score over 700 ms. Any
    /// running count is stopped first so that two timers never write to DisplayScore at once. With
    /// reduced motion, or with no WPF Application, the value is set directly.
    /// </summary>
    partial void OnScoreChanged(int value)
    {
        _countTimer?.Stop();
        if (ThemeManager.ReduceMotion || System.Windows.Application.Current is null) { DisplayScore = value; return; }
        int from = DisplayScore;
        var start = DateTime.UtcNow;
        // A 16 ms interval gives roughly sixty updates a second.
        _countTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
        _countTimer.Tick += (_, _) =>
        {
            // Progress comes from wall-clock time rather than the tick count, so late ticks still
            // land on the right point, and clamping at 1 makes the last tick show exactly the
            // target.
            double progress = Math.Min(1, (DateTime.UtcNow - start).TotalMilliseconds / 700);
            // This is a cubic ease-out. At 350 ms progress is 0.5 and eased is 0.875, so a count
            // from 0 to 80 shows 70 at that point.
            double eased = 1 - Math.Pow(1 - progress, 3);
            DisplayScore = (int)Math.Round(from + (value - from) * eased);
            if (progress >= 1) _countTimer?.Stop();
        };
        _countTimer.Start();
    }

    /// <summary>Las cosas más importantes por su nombre.</summary>
    [ObservableProperty] private IReadOnlyList<string> _topIssues = Array.Empty<string>();
    public bool HasTopIssues => TopIssues.Count > 0;
    partial void OnTopIssuesChanged(IReadOnlyList<string> value) => OnPropertyChanged(nameof(HasTopIssues));

    /// <summary>
    /// Tile() looks tiles up by these keys, so the strings used in OnSpecs, OnSnapshot and
    /// UpdateDisk must match them.
    /// </summary>
    public IReadOnlyList<HomeTile> Tiles { get; } = new HomeTile[]
    {
        new("os", "\uE7F8", "Windows"),
        new("cpu", "\uE950", "Procesador"),
        new("ram", "\uE964", "Memoria RAM"),
        new("disk", "\uEDA2", "Disco del sistema"),
        new("pc", "\uE977", "Equipo"),
        new("net", "\uE701", "Conexión"),
        new("temp", "\uE9CA", "Temperatura del procesador"),
        new("uptime", "\uE823", "Encendido"),
    };

    /// <summary>
    /// fullCheck, repairs and support are factories called on each click. The health view model
    /// itself is the details page.
    /// </summary>
    public HomeViewModel(HealthViewModel health, Action<PageViewModel> navigate,
        Func<PageViewModel> fullCheck, Func<PageViewModel> repairs, Func<PageViewModel> support)
    {
        _health = health; _navigate = navigate;
        _fullCheck = fullCheck; _repairs = repairs; _support = support;
        health.PropertyChanged += OnHealthChanged;
    }

    private readonly HealthViewModel _health;
    private readonly Action<PageViewModel> _navigate;
    private readonly Func<PageViewModel> _fullCheck, _repairs, _support;

    private void OnHealthChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Ignores other properties and a null report, since the type pattern fails on null.
        if (e.PropertyName != nameof(HealthViewModel.Report)
            || _health.Report is not HealthReport report) return;

        // Keeps warnings and criticals, ordered by descending Severity value and capped at five
        // for the list.
        var problems = report.Checks.Where(c => c.Severity is CheckSeverity.Warning or CheckSeverity.Critical)
            .OrderByDescending(c => c.Severity).Take(5)
            .Select(c => new HomeProblem(c.Severity, c.Title, c.Recommendation)).ToList();
        // Counts every warning and critical, not only the five listed. With eight such checks, the
        // headline says 8 while five are shown.
        int toReview = report.Checks.Count(c => c.Severity is CheckSeverity.Warning or CheckSeverity.Critical);
        Score = report.Score;
        Problems = problems;
        TopIssues = problems.Take(3).Select(p => p.Title).ToList();
        HasProblems = problems.Count > 0;
        // Any critical check wins; otherwise any warning gives Warning; otherwise Ok.
        Status = report.Checks.Any(c => c.Severity == CheckSeverity.Critical) ? CheckSeverity.Critical
            : toReview > 0 ? CheckSeverity.Warning : CheckSeverity.Ok;

        Headline = Status switch
        {
            CheckSeverity.Warning => toReview == 1 ? "Hay 1 cosa que revisar" : $"Hay {toReview} cosas que revisar",
            CheckSeverity.Critical => "Tu equipo necesita atención",
            _ => "Tu equipo está bien",
        };
        Subline = Status == CheckSeverity.Ok
            ? "No hemos encontrado ningún problema. Puedes hacer una revisión completa cuando quieras."
            : "Abajo tienes lo más importante y qué hacer. Si no sabes cómo, pide ayuda a GarriNor.";
    }

    [RelayCommand] private void Check() => _navigate(_fullCheck());
    [RelayCommand] private void Fix() => _navigate(_repairs());
    [RelayCommand] private void Help() => _navigate(_support());
    [RelayCommand] private void Details() => _navigate(_health);

    /// <summary>Comprueba ahora si conviene reiniciar y luego cada hora.</summary>
    public void StartRebootCheck()
    {
        CheckReboot();
        _rebootTimer = new DispatcherTimer { Interval = TimeSpan.FromHours(1) };
        _rebootTimer.Tick += (_, _) => CheckReboot();
        _rebootTimer.Start();
    }

    private void CheckReboot()
    {
        try
        {
            var advice = RebootCheck.Evaluate();
            // The snooze is stored as a local yyyy-MM-dd date, so it lapses at local midnight. The
            // empty default never equals a date.
            bool snoozed = AppSettings.Get(RebootSnoozeKey, "") == DateTime.Now.ToString("yyyy-MM-dd");
            HasReboot = advice.Recommended && !snoozed;
            RebootTitle = Tr.T(advice.Title);
            RebootText = Tr.T(advice.Text);
        }
        catch (Exception e) { App.Log(e); }
    }

    /// <summary>Muestra el aviso con un uptime ficticio (release-check).</summary>
    public void ShowRebootDemo()
    {
        // Evaluates with a fixed 12-day uptime and forces the notice visible, ignoring any snooze.
        var advice = RebootCheck.Evaluate(TimeSpan.FromDays(12), false);
        HasReboot = true;
        RebootTitle = Tr.T(advice.Title);
        RebootText = Tr.T(advice.Text);
    }

    /// <summary>"Más tarde": una vez al día.</summary>
    private const string RebootSnoozeKey = "reinicio_pospuesto";
    [RelayCommand]
    private void SnoozeReboot()
    {
        // When IsDevSnapshot is true nothing is saved, so the notice is only hidden until the next
        // check.
        if (!App.IsDevSnapshot) AppSettings.Set(RebootSnoozeKey, DateTime.Now.ToString("yyyy-MM-dd"));
        HasReboot = false;
    }

    /// <summary>Reiniciar: pedimos confirmación y programamos un reinicio en 1 minuto (reversible).</summary>
    [RelayCommand]
    private async Task RebootNowAsync()
    {
        // Any answer other than Yes, including closing the box, leaves things unchanged.
        if (MessageBox.Show(Tr.T("El equipo se reiniciará en 1 minuto. Guarda antes lo que tengas abierto (documentos, correos...). ¿Reiniciar?"),
            Tr.T("Reiniciar el equipo"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
        try
        {
            // /r restarts, /t 60 waits 60 seconds, and /c shows the message. RebootScheduled is
            // set only if the command returns without throwing; otherwise the exception text
            // replaces the notice.
            await CommandRunner.RunAsync(new CommandSpec("shutdown", new[] { "/r", "/t", "60", "/c", Tr.T("MiviRix: el equipo se reiniciará en 1 minuto.") }));
            ActionLog.Note("Reinicio pedido desde Inicio (en 1 minuto).");
            RebootText = Tr.T("El equipo se reiniciará en 1 minuto. Para cancelarlo, pulsa Cancelar reinicio.");
            RebootScheduled = true;
        }
        catch (Exception e) { App.Log(e); RebootText = e.Message; }
    }

    [ObservableProperty] private bool _rebootScheduled;

    /// <summary>Cancela un reinicio programado desde Inicio (shutdown /a).</summary>
    [RelayCommand]
    private async Task CancelRebootAsync()
    {
        try
        {
            // /a aborts a pending shutdown. The flag is cleared only when the command does not
            // throw.
            await CommandRunner.RunAsync(new CommandSpec("shutdown", new[] { "/a" }));
            RebootScheduled = false;
            RebootText = Tr.T("Reinicio cancelado.");
        }
        catch (Exception e) { App.Log(e); }
    }

    // ── Nota opcional de si hay que reiniciar (solo avisa cuando hay motivo) ──
    [ObservableProperty] private bool _hasReboot;
    [ObservableProperty] private string _rebootTitle = "";
    [ObservableProperty] private string _rebootText = "";
    private DispatcherTimer? _rebootTimer;
    /// <summary>
    /// Comes from OnSpecs and is used only for the uptime tile's detail line.
    /// </summary>
    private DateTimeOffset? _lastBoot;

    /// <summary>
    /// First throws if no tile has the key.
    /// </summary>
    private HomeTile Tile(string key) => Tiles.First(t => t.Key == key);
    /// <summary>
    /// MinValue lets the first snapshot pass the three-second throttle.
    /// </summary>
    private System.DateTime _lastTiles = System.DateTime.MinValue;

    public override void OnSpecs(SystemSpecs specs)
    {
        var c = Tr.Culture;
        var os = Tile("os"); os.Value = specs.Os.Name.Replace("Microsoft ", "");
        os.Detail = Tr.F("Compilación {0} · {1}", specs.Os.Build, WingetManager.ArchText);
        var cpu = Tile("cpu"); cpu.Value = MiviRix.Core.Hardware.VendorNames.CpuShortName(specs.Cpu.Name);
        cpu.Detail = Tr.F("{0} núcleos · {1} hilos", specs.Cpu.PhysicalCores, specs.Cpu.LogicalProcessors);
        var pc = Tile("pc");
        // Uses the manufacturer's short name unless it is empty or a firmware "To be filled"
        // placeholder; otherwise it shows the translated home-built label.
        pc.Value = MiviRix.Core.Hardware.VendorNames.Short(specs.SystemManufacturer) is { Length: > 0 } m && !m.Contains("To be filled", System.StringComparison.OrdinalIgnoreCase) ? m : Tr.T("PC montado");
        // Joins family and model, dropping blanks, placeholders and duplicates, so family
        // "ThinkPad" with model "ThinkPad" gives "ThinkPad". If nothing is left, motherboard maker
        // and model are used.
        pc.Detail = string.Join(" ", new[] { specs.SystemFamily, specs.SystemModel }.Where(s => !string.IsNullOrWhiteSpace(s) && !s.Contains("To be filled", System.StringComparison.OrdinalIgnoreCase)).Distinct());
        if (pc.Detail.Length == 0) pc.Detail = $"{MiviRix.Core.Hardware.VendorNames.Short(specs.Motherboard.Manufacturer)} {specs.Motherboard.Model}".Trim();
        pc.Severity = CheckSeverity.Info;
        _lastBoot = specs.Os.LastBoot;
        // Only the detail is set here; the free-memory value comes from snapshots.
        Tile("ram").Detail = Tr.F("{0} GB instalados", specs.Memory.TotalGb.ToString("0.#", c));
        UpdateDisk();
    }

    public override void OnSnapshot(HardwareSnapshot s)
    {
        if (!IsActive) return;                        // Inicio no está en pantalla: no refrescar, ni CPU
        // Readings arriving within three seconds of the last refresh are dropped.
        if (System.DateTime.UtcNow - _lastTiles < System.TimeSpan.FromSeconds(3)) return;   // las azulejos se refrescan cada 3 s
        _lastTiles = System.DateTime.UtcNow;
        var c = Tr.Culture;
        var ram = Tile("ram");
        ram.Value = Tr.F("{0} GB libres", s.Memory.AvailableGb.ToString("0.#", c));
        ram.Detail = Tr.F("{0} % en uso de {1} GB", s.Memory.LoadPercent.ToString("0", c), s.Memory.TotalGb.ToString("0.#", c));
        // Memory load of 92 % or more is critical, 80–91 % is a warning, and anything below is Ok.
        ram.Severity = s.Memory.LoadPercent >= 92 ? CheckSeverity.Critical : s.Memory.LoadPercent >= 80 ? CheckSeverity.Warning : CheckSeverity.Ok;

        var temp = Tile("temp");
        // A null package temperature means no reading. The hint then depends on whether the
        // process is elevated.
        if (s.Cpu.PackageTemperature is double v)
        {
            temp.Value = Fmt.Temp(v);
            temp.Detail = s.Cpu.TotalLoad is double load ? Tr.F("Carga {0} %", load.ToString("0", c)) : "";
            temp.Severity = v >= 90 ? CheckSeverity.Critical : v >= 80 ? CheckSeverity.Warning : CheckSeverity.Ok;
        }
        else
        {
            temp.Value = Tr.T("Sin lectura");
            temp.Detail = s.SensorAccess.IsElevated ? Tr.T("Falta el driver de sensores") : Tr.T("Abre MiviRix como administrador");
            temp.Severity = CheckSeverity.Info;
        }

        var net = Tile("net");
        bool up = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        net.Value = up ? Tr.T("Conectado") : Tr.T("Sin conexión");
        net.Detail = up ? Tr.T("Red disponible") : Tr.T("Revisa el Wi-Fi o el cable");
        net.Severity = up ? CheckSeverity.Ok : CheckSeverity.Warning;

        var uptime = Tile("uptime");
        // TickCount64 counts milliseconds since system start. 27.5 hours shows "1 d 3 h" and 5.25
        // hours shows "5 h 15 min". A warning starts at seven days.
        var span = System.TimeSpan.FromMilliseconds(System.Environment.TickCount64);
        uptime.Value = span.TotalDays >= 1 ? Tr.F("{0} d {1} h", (int)span.TotalDays, span.Hours) : Tr.F("{0} h {1} min", (int)span.TotalHours, span.Minutes);
        uptime.Detail = _lastBoot is { } b ? Tr.F("Desde el {0}", b.LocalDateTime.ToString("dd/MM HH:mm", c)) : "";
        uptime.Severity = span.TotalDays >= 7 ? CheckSeverity.Warning : CheckSeverity.Ok;

        UpdateDisk();
    }

    private void UpdateDisk()
    {
        try
        {
            var c = Tr.Culture;
            // The root of the system directory gives the system drive, for example C:\, which
            // shows as "C:" after trimming.
            var sys = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.Environment.SystemDirectory)!);
            // Dividing bytes by 2^30 gives GiB, shown with no decimal at 100 or more.
            double freeGb = sys.AvailableFreeSpace / 1073741824.0, totalGb = sys.TotalSize / 1073741824.0;
            var disk = Tile("disk");
            disk.Value = Tr.F("{0} GB libres", freeGb.ToString(freeGb >= 100 ? "0" : "0.#", c));
            disk.Detail = Tr.F("de {0} GB · unidad {1}", totalGb.ToString("0", c), sys.Name.TrimEnd('\\'));
            double free = freeGb / totalGb;
            // Free fraction under 5 % is critical and under 15 % is a warning; 20 GB free of 250
            // is 8 %, a warning.
            disk.Severity = free < 0.05 ? CheckSeverity.Critical : free < 0.15 ? CheckSeverity.Warning : CheckSeverity.Ok;
        }
        catch { }
    }

    [RelayCommand]
    private void Reanalyze()
    {
        // Resetting the throttle lets the next snapshot refresh every tile straight away.
        _lastTiles = System.DateTime.MinValue;   // refrescar las tiles sin esperar a la próxima vuelta
        _health.Evaluate();
        UpdateDisk();
    }

}
