/*
 * Runs a guided sequence of checks by handing each enabled step to the shared tool, network and
 * system view models, then asks the health view model for a score and a summary. StartAsync walks
 * the enabled steps in collection order and awaits each one through RunStepAsync. RunStepAsync
 * dispatches on the step key, sets the tool's parameters, runs its command and maps the tool's
 * last result to a severity and a result text. A failure other than cancellation is logged and
 * marked critical, and the run continues. Cancel signals the run's token source and also calls
 * each tool's own cancel command.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Revisión completa guiada: recorre las pruebas marcadas en orden —sistema, red, estrés de CPU y de la
/// gráfica, disco, memoria— y al terminar saca la nota y genera el informe.
/// La CPU, la gráfica, el disco y la memoria reutilizan los comandos de las pruebas rápidas.
/// </summary>
public sealed partial class FullCheckViewModel : PageViewModel
{
    /// <summary>
    /// The check writes parameters into these view models and reads back their last results after
    /// each command.
    /// </summary>
    private readonly ToolsViewModel _tools;
    private readonly NetworkViewModel _network;
    private readonly SystemViewModel _system;
    private readonly HealthViewModel _health;
    /// <summary>
    /// Exists only while StartAsync runs and is null otherwise, so Cancel skips it when no check is
    /// running.
    /// </summary>
    private CancellationTokenSource? _cts;

    public FullCheckViewModel(ToolsViewModel tools, NetworkViewModel network, SystemViewModel system, HealthViewModel health)
    {
        _tools = tools;
        _network = network;
        _system = system;
        _health = health;
    }

    public override string Title => "Revisión completa";
    public override string Glyph => "\uE9F5";
    public override string Group => "DIAGNÓSTICO";

    /// <summary>
    /// Each key must match a case in RunStepAsync. A key with no matching case runs nothing but is
    /// still marked done and counted in progress.
    /// </summary>
    public ObservableCollection<CheckStepViewModel> Steps { get; } =
    [
        new("system", "Análisis del sistema", "Windows, drivers, errores recientes, programas y licencia de Office.", 1, "\uE770", "#3B82F6"),
        new("network", "Red e internet", "Ping, velocidad de bajada y de subida.", 1, "\uE701", "#06B6D4"),
        new("cpu", "Estrés de CPU", "60 segundos a plena carga vigilando temperatura y frecuencia.", 1, "\uE950", "#F97316"),
        new("gpu", "Estrés de la gráfica", "60 segundos de escena 3D vigilando temperatura de la GPU.", 1, "\uE7F4", "#A855F7"),
        new("disk", "Velocidad del disco del sistema", "Lectura y escritura secuencial y aleatoria en C: (1 GB).", 1, "\uEDA2", "#10B981"),
        new("ram", "Prueba de memoria RAM", "Patrones de escritura y lectura sobre la memoria libre.", 1, "\uE964", "#EC4899"),
        new("report", "Informe final", "Genera el PDF con todo y guarda la ficha en el historial.", 1, "\uE9F9", "#6366F1"),
    ];

    /// <summary>
    /// Makes StartCommand re-query CanStart whenever IsRunning changes, so Start is disabled during
    /// a run.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(StartCommand))]
    private bool _isRunning;

    [ObservableProperty]
    private double _progress; // 0-100

    [ObservableProperty]
    private string _status = "Marca las pruebas que quieras y pulsa Empezar. El equipo puede ir lento mientras dura.";

    [ObservableProperty]
    private string _elapsedText = "";

    /// <summary>
    /// Reset at every start and set only when the health view model yields a report.
    /// </summary>
    [ObservableProperty]
    private int _score = -1; // -1 = sin calcular

    [ObservableProperty]
    private string _summary = "";

    /// <summary>Duración estimada con las pruebas marcadas (para la UI).</summary>
    public string EstimateText => $"Duración aproximada: {Steps.Where(s => s.IsEnabled).Sum(s => s.Minutes) + 1} minutos";

    [RelayCommand(CanExecute = nameof(CanStart))]
    private async Task StartAsync()
    {
        // Set before the first await so Start is disabled at once and a second concurrent run
        // can't begin.
        IsRunning = true;
        Score = -1;
        Summary = "";
        _cts = new CancellationTokenSource();

        // Resets every step, including disabled ones, so results from an earlier run don't linger.
        foreach (var s in Steps) s.Reset();

        var clock = Stopwatch.StartNew();
        // Updates the elapsed text once per second, for example "01:15" after 75 seconds.
        var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        timer.Tick += (_, _) => ElapsedText = $"{clock.Elapsed:mm\\:ss}";
        timer.Start();

        // A snapshot taken at start, so toggling steps during a run changes neither which steps
        // run nor the progress denominator.
        var enabled = Steps.Where(s => s.IsEnabled).ToList();
        var done = 0;
        try
        {
            foreach (var step in enabled)
            {
                // Cancellation is checked only between steps; a step already in progress stops
                // only through the tool cancels issued in Cancel.
                _cts.Token.ThrowIfCancellationRequested();
                step.IsRunning = true;
                Status = step.Title + "...";
                try
                {
                    await RunStepAsync(step);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so that the outer handler ends the whole run instead of the step
                    // being marked critical.
                    throw;
                }
                catch (Exception ex)
                {
                    App.Log(ex);
                    // Any other error is logged and shown on the step as Critical with its
                    // message, and the loop moves on to the next step.
                    step.Severity = MiviRix.Core.Models.CheckSeverity.Critical;
                    step.Result = ex.Message;
                }
                step.IsRunning = false;
                step.IsDone = true;
                // With 7 enabled steps, finishing the third gives 300 / 7 ≈ 42.9. With no enabled
                // steps the loop never runs, so there is no division by zero.
                Progress = 100.0 * ++done / enabled.Count;
            }

            // Scoring runs even if some steps failed. If Report is null, Score stays -1 and
            // Summary stays empty.
            _health.Evaluate();
            var report = _health.Report;
            if (report is not null)
            {
                Score = report.Score;
                // Critical problems take precedence, and warnings are mentioned only alongside
                // them or on their own.
                Summary = report.Critical > 0
                    ? $"{report.Critical} problema(s) critico(s) y {report.Warnings} aviso(s): revisa el informe."
                    : report.Warnings > 0
                        ? $"{report.Warnings} aviso(s): revisa el informe."
                        : "Todo correcto: el equipo está en buen estado.";
            }
            Status = $"Revisión terminada en {clock.Elapsed:mm\\:ss}.";
        }
        catch (OperationCanceledException)
        {
            Status = "Revisión cancelada.";
            // Only the step still marked running is labelled cancelled. Finished steps keep their
            // results and later ones stay reset.
            foreach (var s in Steps.Where(s => s.IsRunning)) { s.IsRunning = false; s.Result = "Cancelado."; }
        }
        finally
        {
            // Runs on success, failure and cancellation alike: it clears IsRunning to re-enable
            // Start and disposes and nulls the token source.
            timer.Stop();
            IsRunning = false;
            _cts.Dispose();
            _cts = null;
        }
    }

    private bool CanStart() => !IsRunning;

    [RelayCommand]
    private void Cancel()
    {
        // The token isn't passed to the tool commands, so each running tool is also stopped
        // through its own cancel command.
        _cts?.Cancel();
        _tools.CancelStressCommand.Execute(null);
        _tools.CancelDiskTestCommand.Execute(null);
        _tools.CancelMemoryTestCommand.Execute(null);
        _network.CancelSpeedTestCommand.Execute(null);
    }

    private async Task RunStepAsync(CheckStepViewModel step)
    {
        switch (step.Key)
        {
            case "system":
                await _system.LoadAsync();
                var ev = _system.Latest?.Events;
                // Warning if the event summary shows any blue screen or disk error. A null result
                // or null event summary fails the pattern and yields Ok.
                step.Severity = ev is { BlueScreens: > 0 } or { DiskErrors: > 0 }
                    ? MiviRix.Core.Models.CheckSeverity.Warning
                    : MiviRix.Core.Models.CheckSeverity.Ok;
                step.Result = _system.Summary;
                break;

            case "network":
                await _network.SpeedTestCommand.ExecuteAsync(null);
                // A null speed also fails the pattern, so a missing result and 9.5 Mbps both give
                // Warning.
                step.Severity = _network.Latest?.SpeedTest?.DownloadMbps is >= 10
                    ? MiviRix.Core.Models.CheckSeverity.Ok
                    : MiviRix.Core.Models.CheckSeverity.Warning;
                step.Result = $"{_network.PingText} · {_network.DownText} / {_network.UpText}";
                break;

            case "cpu":
                _tools.StressSeconds = 60;
                await _tools.StartStressCommand.ExecuteAsync(null);
                var sr = _tools.LastStressResult;
                // No result gives Warning, throttling or a peak of 90 °C or more gives Warning, an
                // unknown temperature gives Info, and anything else gives Ok. The checks run in
                // that order, so throttling with an unknown temperature is still Warning.
                step.Severity = sr is null ? MiviRix.Core.Models.CheckSeverity.Warning
                    : sr.ThermalThrottlingSuspected || sr.MaxTemperature is >= 90 ? MiviRix.Core.Models.CheckSeverity.Warning
                    : sr.MaxTemperature is null ? MiviRix.Core.Models.CheckSeverity.Info
                    : MiviRix.Core.Models.CheckSeverity.Ok;
                step.Result = _tools.StressStatus;
                break;

            case "gpu":
                _tools.GpuTestSeconds = 60;
                await _tools.RunGpuTestAsync();
                // A missing GPU section falls back to Info rather than Warning.
                step.Severity = _tools.LastGpuSection?.Severity ?? MiviRix.Core.Models.CheckSeverity.Info;
                step.Result = _tools.GpuTestStatus;
                break;

            case "disk":
                _tools.LoadDrives();
                // Prefers a drive whose name starts with "C:", otherwise the first drive, or null
                // if the list is empty.
                _tools.SelectedDrive = _tools.Drives.FirstOrDefault(d => d.StartsWith("C:")) ?? _tools.Drives.FirstOrDefault();
                _tools.DiskTestSizeMb = 1024;
                await _tools.StartDiskTestCommand.ExecuteAsync(null);
                // Any result counts as Ok whatever its Verdict; only a missing result is a
                // Warning.
                step.Severity = _tools.LastDiskResult is null ? MiviRix.Core.Models.CheckSeverity.Warning : MiviRix.Core.Models.CheckSeverity.Ok;
                step.Result = _tools.LastDiskResult is { } d
                    ? $"{d.SequentialReadMBs:0} / {d.SequentialWriteMBs:0} MB/s · {d.Verdict}"
                    : _tools.DiskTestStatus;
                break;

            case "ram":
                _tools.MemoryTestMode = "normal";
                await _tools.StartMemoryTestCommand.ExecuteAsync(null);
                // Zero errors gives Ok, no result gives Warning, and one or more errors gives
                // Critical.
                step.Severity = _tools.LastMemoryResult is { Errors: 0 }
                    ? MiviRix.Core.Models.CheckSeverity.Ok
                    : _tools.LastMemoryResult is null ? MiviRix.Core.Models.CheckSeverity.Warning
                    : MiviRix.Core.Models.CheckSeverity.Critical;
                step.Result = _tools.MemoryTestStatus;
                break;

            case "report":
                // Listed last, so the report is built after the other enabled steps have stored
                // their results. It is marked Ok unless an exception is thrown.
                await _tools.SaveReportAsync("Revisión completa", false, ToolsViewModel.ReportKind.Segun);
                step.Severity = MiviRix.Core.Models.CheckSeverity.Ok;
                step.Result = _tools.ReportStatus;
                break;
        }
    }

    /// <summary>
    /// The step argument is unused; the binding only needs EstimateText to be re-read.
    /// </summary>
    [RelayCommand]
    private void ToggleStep(CheckStepViewModel step)
    {
        // Solo refresca la estimación mostrada.
        OnPropertyChanged(nameof(EstimateText));
    }
}
