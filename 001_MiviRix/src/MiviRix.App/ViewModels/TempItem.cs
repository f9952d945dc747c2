using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>One row of the in-page temperature summary.</summary>
public sealed partial class TempItem : ObservableObject
{
    public const int SparkPoints = 60;
    private readonly List<double> _hist = [];
    private DateTime _lastSample = DateTime.MinValue;

    public TempItem(string key, string label, string glyph)
    {
        Key = key; Label = label; Glyph = glyph;
        _valueText = "—";
        _detail = "";
        _severity = CheckSeverity.Info;
        _history = Array.Empty<double>();
        _sparkMax = 100;
        _trendText = "";
    }

    public string Key { get; }
    public string Label { get; }
    public string Glyph { get; }

    [ObservableProperty] private string _valueText;
    [ObservableProperty] private string _detail;
    [ObservableProperty] private CheckSeverity _severity;

    // Sparkline is drawn on a fixed, non-zero stage: a 2 s poll would otherwise rescale the
    // sparkline and read as a different (and noisier) signal than it is. The stage tracks the
    // observed range but never collapses below 10 °C, so a flat 44→44 line is a flat line.
    [ObservableProperty] private IReadOnlyList<double> _history;
    [ObservableProperty] private double _sparkMin;
    [ObservableProperty] private double _sparkMax;

    /// <summary>Glyph for the upper-right corner: a rising or falling arrow, or empty.</summary>
    [ObservableProperty] private string _trendText;

    public void Sample(double value, DateTime now)
    {
        // NaN is skipped without advancing _lastSample, so the next real reading is taken at once.
        if (double.IsNaN(value)) return;
        // Samples arrive at least 5 s apart, so 60 points span roughly five minutes or more.
        if (now - _lastSample < TimeSpan.FromSeconds(5)) return;
        _lastSample = now;

        _hist.Add(value);
        if (_hist.Count > SparkPoints) _hist.RemoveAt(0);
        // A fresh copy is assigned so the property changes reference and bound views redraw.
        History = _hist.ToList();

        var min = _hist.Min(); var max = _hist.Max();
        // For example, min 44 and max 44 give mid 44 and a 39..49 range, drawn as 37..51 after the
        // 2 °C margin.
        if (max - min < 10) { var mid = (max + min) / 2; min = mid - 5; max = mid + 5; }
        SparkMin = Math.Floor(min - 2);
        SparkMax = Math.Ceiling(max + 2);

        // Trend is measured over a real interval (12 samples back), never sample to sample.
        if (_hist.Count >= 12)
        {
            // [^12] is 11 samples before the current one, at least 55 s back. A change of 3 °C or
            // more shows an arrow.
            var delta = value - _hist[^12];
            TrendText = delta >= 3 ? "\uE70E" : delta <= -3 ? "\uE70D" : "";
        }
    }
}
