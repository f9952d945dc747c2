/*
 * Holds one CPU core's name, load, temperature and clock for display. Update copies a CoreReading
 * into these properties and raises change notifications. Each value also gets a formatted text
 * version built by Fmt.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>Un núcleo de CPU: nombre + carga + temperatura + frecuencia.</summary>
public sealed partial class CoreViewModel : ObservableObject
{
    public CoreViewModel(string key) => Key = key;

    public string Key { get; }

    [ObservableProperty] private string _name = "";
    [ObservableProperty] private double _load;
    [ObservableProperty] private string _loadText = "—";
    [ObservableProperty] private double? _temperature;
    [ObservableProperty] private string _temperatureText = "—";
    [ObservableProperty] private string _clockText = "—";

    public void Update(CoreReading c)
    {
        Name = c.Name;
        // A missing load becomes 0 so the numeric property always has a number to bind to, while
        // LoadText still gets the original nullable value.
        Load = c.Load ?? 0;
        LoadText = Fmt.Pct(c.Load);
        Temperature = c.Temperature;
        TemperatureText = Fmt.Temp(c.Temperature);
        ClockText = Fmt.Mhz(c.ClockMhz);
    }
}
