using System.Globalization;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Settings;

namespace MiviRix.Core.Health;

/// <summary>
/// Temperatura máxima por día de los últimos meses + conteo de avisos emitidos. Permite dos cosas sin
/// necesidad de Pro ni de subir nada: (1) un resumen semanal de bandeja ("esta semana tu PC estuvo
/// al normal con picos de X ºC") al final de cada ciclo de 7 días, (2) atender las preguntas de
/// soporte con datos reales ("¿vienen calentando?" → "esta semana 82 ºC, hace 5 meses 88 ºC") y no
/// solo con lo que hay ahora mismo, que casi siempre parece mal o se evalúa fuera de contexto.
/// Solo máximos, no medias: son los picos los que indican problema de refrigeración; una media ocultaría
/// los PC que arrancan en frío o que la IA tuvo activa un rato.
/// </summary>
public sealed class WeeklySummary {
	private readonly string? _file;
	private readonly SortedDictionary<DateOnly, Day> _days = [];
	private readonly object _gate = new();
	private DateTime _lastSave = DateTime.MinValue;
	private bool _dirty;

	public WeeklySummary(string? file = null) {
		_file = file;
		if (file == null || !System.IO.File.Exists(file)) {
			return;
		}

		try {
			foreach (var line in System.IO.File.ReadLines(file).Take(200)) {
				var p = line.Split(';');
				if (p.Length == 4 && DateOnly.TryParseExact(p[0], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) {
					// Temperatures outside 0–150 load as null, and alerts are clamped to 0–100000.
					_days[d] = new Day(d, Num(p[1]), Num(p[2]), int.TryParse(p[3], out var a) ? Math.Clamp(a, 0, 100000) : 0);
				}
			}
		} catch (Exception ex) {
			Diagnostics.Report("resumen-semanal", ex);
		}
	}

	private static double? Num(string s)
		=> double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && d > 0 && d < 150 ? d : null;

	public IReadOnlyList<Day> Days { get { lock (_gate) return [.. _days.Values]; } }

	public void Record(HardwareSnapshot s, DateTime now) {
		var cpu = s.Cpu.PackageTemperature;
		// With no GPU or no readings, Max over the nullable values gives null.
		var gpu = s.Gpus.Select(g => g.Temperature).Where(t => t.HasValue).Max();

		lock (_gate) {
			var key = DateOnly.FromDateTime(now);
			var day = _days.GetValueOrDefault(key) ?? new Day(key, null, null, 0);
			var newDay = day with { CpuMax = Max(day.CpuMax, cpu), GpuMax = Max(day.GpuMax, gpu) };
			// Only a higher maximum marks the day dirty, so repeated equal readings cause no
			// writes.
			if (newDay != day) {
				_days[key] = newDay;
				_dirty = true;
			}
			SaveIfDue(now);
		}
	}

	public void CountAlert(DateTime now) {
		lock (_gate) {
			var key = DateOnly.FromDateTime(now);
			var day = _days.GetValueOrDefault(key) ?? new Day(key, null, null, 0);
			_days[key] = day with { Alerts = day.Alerts + 1 };
			_dirty = true;
			SaveIfDue(now);
		}
	}

	private static double? Max(double? a, double? b) => a is null ? b : b is null ? a : Math.Max(a.Value, b.Value);

	/// <summary>Título y línea corta del resumen semanal, si toca (al menos 7 días desde el anterior y
	/// con datos de al menos 3 días). Null si no o si no hay nada que resumir del último ciclo.</summary>
	public (string Title, string Body)? BuildIfDue(DateTime now, DateOnly? lastShown, double cpuWarn, double gpuWarn) {
		var today = DateOnly.FromDateTime(now);
		// For example, shown on day 100 and today is day 107 gives 7, so the summary is built.
		if (lastShown is { } prev && today.DayNumber - prev.DayNumber < 7) {
			return null;
		}

		List<Day> week;
		lock (_gate) {
			// The window is today plus the previous six days. Dates after today, for example after
			// a clock change, are left out.
			week = [.. _days.Values.Where(d => { var age = today.DayNumber - d.Date.DayNumber; return age >= 0 && age < 7; })];
		}

		// Days that have only alerts and no temperature do not count toward the three needed.
		if (week.Count(d => d.CpuMax is not null || d.GpuMax is not null) < 3) {
			return null;
		}

		var cpuMax = week.Select(d => d.CpuMax).Max();
		var gpuMax = week.Select(d => d.GpuMax).Max();
		var alerts = week.Sum(d => d.Alerts);

		List<string> bits = [];
		if (cpuMax is { } c) {
			bits.Add(Tr.F("procesador máx. {0}", Units.Temp(c)));
		}
		if (gpuMax is { } g) {
			bits.Add(Tr.F("gráfica máx. {0}", Units.Temp(g)));
		}
		bits.Add(alerts == 0 ? Tr.T("sin avisos") : Tr.F("{0} aviso(s)", alerts));

		var hot = (cpuMax is not null && cpuMax >= cpuWarn) || (gpuMax is not null && gpuMax >= gpuWarn);
		var advice = alerts > 0 || hot ? Tr.T("Conviene revisarlo: abre MiviRix > Historial 24 h o pide ayuda a GarriNor.") : Tr.T("Todo en orden. No hace falta hacer nada.");

		return (Tr.T("Resumen semanal de tu PC"), string.Join(" · ", bits) + ". " + advice);
	}

	private void SaveIfDue(DateTime now) {
		// Writes at most once every 10 minutes while changes are pending. This runs under _gate
		// and Flush takes it again, which works because the lock is reentrant.
		if (!_dirty || _file == null || now - _lastSave < TimeSpan.FromMinutes(10)) {
			return;
		}
		Flush(now);
	}

	public void Flush(DateTime now) {
		lock (_gate) {
			if (!_dirty || _file == null) {
				return;
			}
			try {
				// Keeps only the last 60 days. Loading reads at most 200 lines, so the file stays
				// small.
				var cutoff = DateOnly.FromDateTime(now).AddDays(-60);
				foreach (var old in _days.Keys.Where(k => k < cutoff).ToList()) {
					_days.Remove(old);
				}

				Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
				// Writing to a temp file and then moving it over means a failed write leaves the
				// previous file intact.
				var tmp = _file + ".tmp";
				File.WriteAllLines(tmp, _days.Values.Select(d => string.Join(';', d.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), F(d.CpuMax), F(d.GpuMax), d.Alerts.ToString(CultureInfo.InvariantCulture))));
				File.Move(tmp, _file, overwrite: true);
				_dirty = false;
				_lastSave = now;
			} catch (Exception ex) {
				Diagnostics.Report("resumen-semanal", ex);
			}
		}
	}

	/// <summary>
	/// A null value is written as an empty field, which Num reads back as null.
	/// </summary>
	private static string F(double? v) => v?.ToString("0.#", CultureInfo.InvariantCulture) ?? "";

	public sealed record Day(DateOnly Date, double? CpuMax, double? GpuMax, int Alerts);
}
