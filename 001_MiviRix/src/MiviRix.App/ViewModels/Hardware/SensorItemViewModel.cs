/*
 * Represents one sensor row. It has fixed identity, a readable type label, and the latest value
 * plus the session minimum and maximum. Each Update call sets the current value and folds it into
 * private min/max fields, and the texts for all three are rebuilt through Fmt. ResetMinMax
 * restarts the range from the last value.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>Una fila de sensor: nombre, tipo, valor actual y mínimo/máximo de la sesión.</summary>
public sealed partial class SensorItemViewModel : ObservableObject
{
    /// <summary>
    /// Lookup from sensor type names to the labels shown in the UI. More than one key can give the
    /// same label.
    /// </summary>
    private static readonly Dictionary<string, string> TypeNames = new()
    {
        ["Temperature"] = "Temperatura",
        ["Voltage"] = "Voltaje",
        ["Current"] = "Intensidad",
        ["Power"] = "Consumo",
        ["Clock"] = "Frecuencia",
        ["Load"] = "Carga",
        ["Fan"] = "Ventilador",
        ["Control"] = "Control PWM",
        ["Level"] = "Nivel",
        ["Data"] = "Datos",
        ["SmallData"] = "Datos",
        ["Throughput"] = "Transferencia",
        ["Factor"] = "Factor",
        ["Frequency"] = "Frecuencia",
        ["TimeSpan"] = "Tiempo",
        ["Energy"] = "Energía",
        ["Flow"] = "Caudal",
        ["Noise"] = "Ruido",
        ["Humidity"] = "Humedad",
    };

    public SensorItemViewModel(string id, string name, string type, string unit)
    {
        Id = id;
        Name = name;
        Type = type;
        Unit = unit;
    }

    public string Id { get; }
    public string Name { get; }
    public string Type { get; }
    public string Unit { get; }

    /// <summary>
    /// A type that is not in the table is shown as its raw name.
    /// </summary>
    public string TypeLabel =>
        TypeNames.TryGetValue(Type, out var label) ? label : Type;

    [ObservableProperty] private double? _value;
    [ObservableProperty] private string _valueText = "—";
    [ObservableProperty] private string _minText = "—";
    [ObservableProperty] private string _maxText = "—";
    [ObservableProperty] private bool _isVisible = true;

    private double? _min, _max;

    public void Update(SensorReading r)
    {
        Value = r.Value;
        ValueText = Fmt.Sensor(r.Value, Unit);
        // Only non-null readings update the range. For readings 40, null and 35, the minimum ends
        // at 35 and the maximum at 40; the null reading leaves both unchanged.
        if (r.Value is double v)
        {
            if (_min is null || v < _min) _min = v;
            if (_max is null || v > _max) _max = v;
        }
        MinText = Fmt.Sensor(_min, Unit);
        MaxText = Fmt.Sensor(_max, Unit);
    }

    public void ResetMinMax()
    {
        // If the current Value is null, both bounds become null, and the next non-null reading
        // sets both.
        _min = _max = Value;
        MinText = MaxText = Fmt.Sensor(Value, Unit);
    }
}
