using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Settings;

namespace MiviRix.App.ViewModels
{
    /// <summary>
    /// Historial para entender el equipo mientras se trabaja, en una ventana de
    /// las horas elegidas. Se registra mientras MiviRix está abierto y se
    /// guarda en disco, así que sobrevive a los reinicios. No conserva datos de
    /// días sin la aplicación.
    /// </summary>
    public sealed partial class HistoryViewModel : PageViewModel
    {
        public int Hours { get; private set; } = AppSettings.Prefs.HistoryHours;

        public override string Title => Hours == 24 ? "Historial 24 h" : $"Historial {Hours} h";
        public override string Glyph => "\uE81C";

        private int Minutes => Hours * 60;
        private TimeSpan Window => TimeSpan.FromHours(Hours);

        private readonly List<HistorySample> _samples = new();
        private readonly List<(double? CpuLoad, double? CpuTemp, double? GpuLoad, double? GpuTemp, double Ram)> _minute = new();
        private DateTime _minuteStart = DateTime.UtcNow;
        private DateTime _lastSave = DateTime.UtcNow;
        private static string FilePath
            => Path.Combine(App.LocalDataFolder, "historial24h.json");

        [ObservableProperty] private IReadOnlyList<double> _cpuLoad = System.Array.Empty<double>();
        [ObservableProperty] private IReadOnlyList<double> _cpuTemp = System.Array.Empty<double>();
        [ObservableProperty] private IReadOnlyList<double> _gpuLoad = System.Array.Empty<double>();
        [ObservableProperty] private IReadOnlyList<double> _gpuTemp = System.Array.Empty<double>();
        [ObservableProperty] private IReadOnlyList<double> _ram = System.Array.Empty<double>();
        [ObservableProperty] private string _rangeText = "Recogiendo datos: el primer punto aparece al cabo de un minuto.";
        [ObservableProperty] private string _cpuStats = "";
        [ObservableProperty] private string _gpuStats = "";
        [ObservableProperty] private string _ramStats = "";

        public HistoryViewModel()
        {
            // Repoblado desde disco, para que el historial cruce los reinicios
            // del programa en lugar de empezar de cero cada vez.
            try
            {
                if (File.Exists(FilePath))
                {
                    var loaded = JsonSerializer.Deserialize<List<HistorySample>>(File.ReadAllText(FilePath)) ?? new();
                    // Samples older than the current window are dropped on load, so a long absence
                    // yields an empty history.
                    _samples.AddRange(loaded.Where(s => DateTimeOffset.Now - s.T < Window));
                }
            }
            catch (Exception ex) { App.Log(ex); }
            // This runs even if loading failed, so the bindings and flags start consistent.
            Publish();
        }

        public override void OnSnapshot(HardwareSnapshot s)
        {
            // Mide también con la página en segundo plano: el historial solo
            // sirve si grafica lo que pasó mientras no se miraba.
            // La GPU de referencia es la dedicada, la que tiene la VRAM: en los
            // portátiles hay una integrada de uso ocasional que falsearía la media.
            var gpu = s.Gpus.OrderByDescending(g => g.MemoryTotalMb ?? 0).FirstOrDefault();
            _minute.Add((s.Cpu.TotalLoad, s.Cpu.PackageTemperature,
                         gpu?.CoreLoad, gpu?.Temperature, s.Memory.LoadPercent));

            // Readings only accumulate until a full minute has passed since _minuteStart, so the
            // first history point appears one minute after start.
            if (DateTime.UtcNow - _minuteStart < TimeSpan.FromMinutes(1)) return;

            double? Avg(IEnumerable<double?> v)
            {
                // Missing readings are skipped rather than counted as zero. A minute with no value
                // at all stays null, which leaves a gap instead of a false dip.
                var l = v.Where(n => n.HasValue).Select(n => n!.Value).ToList();
                return l.Count > 0 ? l.Average() : null;
            }
            // _minute always holds at least the reading just added, so averaging Ram cannot hit an
            // empty sequence.
            _samples.Add(new HistorySample(DateTimeOffset.Now,
                Avg(_minute.Select(m => m.CpuLoad)), Avg(_minute.Select(m => m.CpuTemp)),
                Avg(_minute.Select(m => m.GpuLoad)), Avg(_minute.Select(m => m.GpuTemp)),
                _minute.Average(m => m.Ram)));
            _minute.Clear();
            _minuteStart = DateTime.UtcNow;

            // Conserva solo la ventana elegida, por tiempo y por número de minutos.
            _samples.RemoveAll(x => DateTimeOffset.Now - x.T > Window);
            // At one sample per minute the window holds at most Hours * 60 entries, e.g. 1440 for
            // 24 h. This drops the oldest entries when more than that pile up inside the time
            // window.
            if (_samples.Count > Minutes) _samples.RemoveRange(0, _samples.Count - Minutes);

            // Samples keep accumulating while the page is hidden. Only the bound series wait until
            // it is active again.
            if (IsActive) Publish();

            // Ahorra ciclos y disco, pero no a costa de perder el día: guarda cada 10 min.
            if (DateTime.UtcNow - _lastSave > TimeSpan.FromMinutes(10)) Save();
        }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(App.LocalDataFolder);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(_samples));
                // The timestamp advances only after a successful write, so a failed save is
                // retried on the next completed minute.
                _lastSave = DateTime.UtcNow;
            }
            catch (Exception ex) { App.Log(ex); }
        }

        public void Publish()
        {
            // Nulls become NaN so every series keeps one entry per sample and stays index-aligned
            // with the others, with the gap still visible.
            double[] Series(IEnumerable<double?> v) => v.Select(x => x ?? double.NaN).ToArray();

            CpuLoad = Series(_samples.Select(s => s.CpuLoad));
            CpuTemp = Series(_samples.Select(s => s.CpuTemp));
            GpuLoad = Series(_samples.Select(s => s.GpuLoad));
            GpuTemp = Series(_samples.Select(s => s.GpuTemp));
            Ram = _samples.Select(s => s.Ram).ToArray();
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(HasData));

            // RangeText is left untouched when empty, so a message set just before or after
            // publishing is not overwritten.
            if (_samples.Count == 0)
            {
                CpuStats = GpuStats = RamStats = "";
                return;
            }
            RangeText = $"Desde {_samples[0].T:dd/MM HH:mm} hasta {_samples[^1].T:dd/MM HH:mm} · " +
                        $"{_samples.Count} minutos registrados (solo mientras MiviRix está abierto).";

            string Stats(IEnumerable<(DateTimeOffset T, double? V)> load, IEnumerable<(DateTimeOffset T, double? V)> temp)
            {
                var l = load.Where(x => x.V.HasValue).ToList();
                var t = temp.Where(x => x.V.HasValue).ToList();
                var parts = new List<string>();
                if (l.Count > 0) parts.Add($"Carga media {l.Average(x => x.V!.Value):0}%");
                if (t.Count > 0)
                {
                    var mx = t.MaxBy(x => x.V!.Value);
                    parts.Add($"temperatura máxima {Units.Temp(mx.V!.Value, null)} a las {mx.T:HH:mm}");
                }
                return parts.Count > 0 ? string.Join(" · ", parts) : "Sin datos";
            }

            CpuStats = Stats(_samples.Select(s => (s.T, s.CpuLoad)), _samples.Select(s => (s.T, s.CpuTemp)));
            GpuStats = Stats(_samples.Select(s => (s.T, s.GpuLoad)), _samples.Select(s => (s.T, s.GpuTemp)));
            // The list is non-empty past the check above, so MaxBy never returns null here.
            var peak = _samples.MaxBy(s => s.Ram)!;
            RamStats = $"Media {_samples.Average(s => s.Ram):0}% · máximo {peak.Ram:0}% a las {peak.T:HH:mm}";
        }

        /// <summary>Cambia la ventana guardada. Las muestras que quedan fuera
        /// de la nueva ventana se descartan.</summary>
        public void SetRetention(int hours)
        {
            if (hours == Hours) return;
            Hours = hours;
            // Only the time limit is applied here. The per-minute count cap takes effect on the
            // next completed minute.
            _samples.RemoveAll(x => DateTimeOffset.Now - x.T > Window);
            Save();
            Publish();
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Hours));
        }

        public int SampleCount => _samples.Count;

        /// <summary>Reduce las muestras a unas pocas centenas de puntos, para que el
        /// PDF lleve una curva y no miles de filas.</summary>
        public IReadOnlyList<TempPoint> TempPoints()
        {
            // Integer division picks a stride that yields about 360 points. For example, 1440
            // samples give a step of 4 and 360 points, while fewer than 720 samples give a step of
            // 1 and every point.
            int step = System.Math.Max(1, _samples.Count / 360);
            return _samples.Where((_, i) => i % step == 0)
                .Select(s => new TempPoint(s.T, s.CpuTemp, s.GpuTemp)).ToList();
        }

        public bool IsEmpty => _samples.Count == 0;
        public bool HasData => _samples.Count > 0;

        [RelayCommand]
        private void Clear()
        {
            if (_samples.Count == 0)
            {
                RangeText = "El historial ya está vacío.";
                return;
            }
            // Cancel is the default button, so pressing Enter does not erase the history.
            if (MessageBox.Show(
                    string.Format(Tr.T("Se borraran {0} minutos de historial de este equipo. No se puede deshacer."), _samples.Count),
                    Tr.T("Borrar historial"),
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) != MessageBoxResult.OK)
            {
                return;
            }
            ClearNow();
        }

        /// <summary>La parte de borrar sin diálogo, para que la prueba pueda ejercitarla.</summary>
        public void ClearNow()
        {
            _samples.Clear();
            Save();
            Publish();
            // This is set after Publish, which leaves RangeText alone when there are no samples.
            RangeText = "Historial borrado.";
        }
    }
}
