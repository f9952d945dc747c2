/*
 * A summary tile for the overview screen. Its key, glyph and label are fixed, and its value,
 * detail and severity can be changed and raise notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>Un "tile" de la vista general: glyph + etiqueta + valor principal + detalle + severidad.</summary>
public sealed partial class HomeTile : ObservableObject
{
    public HomeTile(string key, string glyph, string label)
    {
        Key = key;
        Glyph = glyph;
        Label = label;
        // The constructor assigns the backing fields directly, so no change notifications fire
        // while the tile is built. It starts with a dash, an empty detail and Info severity.
        _value = "—";
        _detail = "";
        _severity = CheckSeverity.Info;
    }

    public string Key { get; }
    public string Glyph { get; }
    public string Label { get; }

    [ObservableProperty] private string _value;
    [ObservableProperty] private string _detail;
    [ObservableProperty] private CheckSeverity _severity;
}
