using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Localization;
using System.Windows.Threading;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Estado de progreso para la UI de análisis: fase actual, tiempo transcurrido, porcentaje y
/// tiempo restante estimado. El porcentaje combina el progreso dentro de la etapa actual
/// (granular) con la fracción de etapas completadas (avance global).
/// </summary>
public sealed partial class ProgressTracker : ObservableObject
{
    private readonly DispatcherTimer _timer;
    private readonly Stopwatch _clock = new();
    private double? _smoothedRemaining;

    public ProgressTracker()
    {
        // Creep and the time text refresh twice a second, even when no events arrive.
        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        _timer.Tick += (_, _) => { Creep(); UpdateTime(); };
    }

    [ObservableProperty]
    private bool _isActive;

    [ObservableProperty]
    private double _percent;

    [ObservableProperty]
    private bool _hasPercent;

    [ObservableProperty]
    private string _step = "";

    [ObservableProperty]
    private string _timeText = "";

    [ObservableProperty]
    private string _percentText = "";

    /// <summary>
    /// Línea de detalle en vivo (la salida que el motor reporta: qué test o fase va corriendo).
    /// Se limpia de caracteres de control y se acota a una línea.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDetail))]
    private string _detail = "";

    /// <summary>Hay detalle en vivo que mostrar (mantiene colapsado el bloque vacío).</summary>
    public bool HasDetail => Detail.Length > 0;

    // Avance visual continuo entre eventos reales (si no, la barra salta de etapa en etapa):
    // _stepFloor/_stepCeil = el rango de porcentaje [inicio, fin] de la etapa actual; si no
    // llegan eventos reales, el timer avanza dentro del rango según el tiempo transcurrido en
    // la etapa, con tope asintótico al 90 % del tramo (nunca llega al final). Una etapa nueva
    // reinicia su cronómetro.
    private double _stepFloor;
    private double _stepCeil;
    private readonly Stopwatch _stepClock = new();
    private DateTime _lastReal = DateTime.MinValue;

    private void Creep()
    {
        // Creep stays out of the way for 1.5 s after a real percentage, and also when there is no
        // step range (floor equals ceil after Start or when total is 0).
        if (!IsActive || _stepCeil <= _stepFloor || (DateTime.UtcNow - _lastReal).TotalSeconds < 1.5)
        {
            return;
        }

        // f(0) = 0 y f → 0.9 del rango: el tope nunca se rebasa.
        var t = _stepClock.Elapsed.TotalSeconds;
        // Example: with range 20–40 at t = 40 s, the bar shows 20 + 20·0.9·(1−e⁻¹) ≈ 31.4 %.
        var projected = _stepFloor + ((_stepCeil - _stepFloor) * 0.9 * (1 - Math.Exp(-t / 40.0)));
        if (projected > Percent)
        {
            Percent = projected;
            HasPercent = true;
            PercentText = $"{Percent:0} %";
        }
    }

    /// <summary>Duración típica de la prueba en curso (p. ej. "~3 min").</summary>
    public string TypicalDuration { get; set; } = "";

    public void Start(string step = "", string typicalDuration = "")
        => OnUi(() =>
        {
            TypicalDuration = typicalDuration;
            // This resets the smoothing, so the estimate from a previous run does not carry into
            // the new one.
            _smoothedRemaining = null;
            Percent = 0;
            HasPercent = false;
            PercentText = "";
            Detail = "";
            _stepFloor = _stepCeil = 0;
            Step = step;
            IsActive = true;
            _clock.Restart();
            _timer.Start();
            UpdateTime();
        });

    /// <param name="percent">Porcentaje absoluto 0–100, o null si el motor no lo conoce (solo etapa).</param>
    public void Report(double? percent, string? step = null)
        => OnUi(() =>
        {
            if (!IsActive)
            {
                return;   // tardío tras Stop(): no lo resucites
            }

            if (percent is { } p)
            {
                p = Math.Clamp(p, 0, 100);
                _lastReal = DateTime.UtcNow;
                // Creep also sets HasPercent, so a real percentage below the crept value is
                // ignored and the bar never moves backwards.
                if (!HasPercent || p >= Percent)
                {
                    Percent = p;   // no retroceder
                }

                HasPercent = true;
                PercentText = $"{Percent:0} %";
            }
            if (!string.IsNullOrWhiteSpace(step))
            {
                var s = step.Trim();
                Step = s.Length > 140 ? s[..140] + "…" : s;
            }
            UpdateTime();
        });

    /// <summary>Línea de detalle en vivo (la salida del motor: qué test o fase va corriendo ahora).</summary>
    public void ReportDetail(string line)
    {
        // Limpia caracteres de control y de barras de progreso de la salida bruta y acota a una línea.
        var clean = new string(line.Where(c => !char.IsControl(c) && c is not ('█' or '░' or '▒' or '▓')).ToArray()).Trim();
        // A line made only of control or bar characters keeps the previous detail.
        if (clean.Length == 0)
        {
            return;
        }

        OnUi(() => Detail = clean.Length > 120 ? clean[..120] + "…" : clean);
    }

    /// <summary>
    /// Etapa <paramref name="index"/> de <paramref name="total"/>, con 0–100 % de avance dentro.
    /// El rango de porcentaje de la etapa queda registrado y el timer lo recorre solo
    /// (ver <see cref="Creep"/>), así que el reparto por etapas es estático y parejo.
    /// </summary>
    public void ReportStep(int index, int total, string step, double within = 0)
    {
        // If total is 0 or less, no range is recorded and only the step text is reported.
        if (total > 0)
        {
            // Example: index 1 of 4 gives the range 25–50. Adding within 0.5 reports 37.5 %.
            var floor = index * 100.0 / total;
            var ceil = (index + 1) * 100.0 / total;
            // Both OnUi calls queue in order, so the range is set before the Report below.
            OnUi(() =>
            {
                // Una etapa nueva reinicia su cronómetro: vuelve a moverse desde cero en su
                // tramo. Las llamadas repetidas de la misma etapa dejan el cronómetro quieto,
                // así que no pierde su posición.
                if (floor != _stepFloor || ceil != _stepCeil)
                {
                    _stepFloor = floor;
                    _stepCeil = ceil;
                    _stepClock.Restart();
                }
            });
        }

        Report(total > 0 ? (index + Math.Clamp(within, 0.0, 1.0)) * 100.0 / total : null, step);
    }

    public void Stop()
        => OnUi(() =>
        {
            _timer.Stop();
            // Stopping the clock freezes the elapsed time. Percent and texts stay visible until
            // the next Start.
            _clock.Stop();
            IsActive = false;
        });

    private void UpdateTime()
    {
        var elapsed = _clock.Elapsed;
        var parts = new List<string> { Tr.F("{0} transcurrido", Format(elapsed)) };
        // Below 2 % or before 3 s the ratio is unreliable. Percent ≥ 2 also avoids dividing by
        // zero.
        if (HasPercent && Percent >= 2 && elapsed.TotalSeconds >= 3 && Percent < 100)
        {
            // Example: 30 s elapsed at 25 % gives 30·75/25 = 90 s remaining.
            var remainingSeconds = elapsed.TotalSeconds * (100 - Percent) / Percent;
            // Exponential smoothing: a previous value of 90 and a new one of 60 give 81, which
            // damps jumps.
            _smoothedRemaining = _smoothedRemaining is { } prev ? prev * 0.7 + remainingSeconds * 0.3 : remainingSeconds;
            parts.Add(Remaining(_smoothedRemaining.Value));
        }
        else if (TypicalDuration.Length > 0)
        {
            parts.Add(Tr.F("suele tardar {0}", TypicalDuration));
        }
        else if (!HasPercent)
        {
            parts.Add(Tr.T("calculando cuanto falta..."));
        }

        TimeText = string.Join(" · ", parts);
    }

    private static string Format(TimeSpan t)
        => t.TotalHours >= 1 ? t.ToString(@"h\:mm\:ss") : t.ToString(@"m\:ss");

    /// <summary>
    /// Seconds round up to multiples of 5, so 42 becomes 45. An input of 3700 shows as 1 h 1 min.
    /// </summary>
    private static string Remaining(double seconds) => seconds switch
    {
        < 10 => Tr.T("casi listo"),
        < 60 => Tr.F("quedan ~{0} s", Math.Ceiling(seconds / 5) * 5),
        < 3600 => Tr.F("quedan ~{0} min", Math.Ceiling(seconds / 60)),
        _ => Tr.F("quedan ~{0} h {1} min", (int)(seconds / 3600), (int)((seconds % 3600) / 60)),
    };

    /// <summary>Ejecuta en el hilo de UI (los eventos llegan desde el hilo del proceso o del analizador).</summary>
    private static void OnUi(Action a)
    {
        // With no WPF Application (for example, outside the app) or when already on the UI thread,
        // the action runs inline. Otherwise it is queued and the caller does not wait.
        var d = System.Windows.Application.Current?.Dispatcher;
        if (d is null || d.CheckAccess())
        {
            a();
        }
        else
        {
            d.BeginInvoke(a);
        }
    }
}
