/*
 * Wraps a DriverDevice as one list row. It shows the name with a repeat count, a details line
 * built from the manufacturer, version and date, and a problem, old or ok severity derived from
 * the device. Result and IsFixing raise change notifications, so a view can update a row while a
 * fix runs. DriverGroup gathers rows under a heading name and glyph.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;

namespace MiviRix.App.ViewModels;

public sealed partial class DriverItem : ObservableObject
{
    private readonly int _count;

    public DriverItem(DriverDevice d, int count)
    {
        _count = count;
        Device = d;
        _result = "";
    }

    public DriverDevice Device { get; }
    /// <summary>
    /// A count of 1 or less shows the plain name; a count of 3 gives "Name ×3".
    /// </summary>
    public string Name => _count <= 1 ? Device.Name : $"{Device.Name} ×{_count}";
    public string Glyph => Device.Glyph;
    /// <summary>
    /// Empty parts are dropped before joining, so a device with only a manufacturer shows just that
    /// text with no stray separators; the date is written as day/month/year.
    /// </summary>
    public string Details => string.Join(" · ",
        new[] { Device.Manufacturer, Device.Version.Length > 0 ? Tr.F("versión {0}", Device.Version) : "", Device.Date?.ToString("dd/MM/yyyy") ?? "" }
            .Where(s => s.Length > 0));
    public bool HasProblem => Device.HasProblem;
    /// <summary>
    /// A device with a problem is never also flagged as old, so the problem state takes priority.
    /// </summary>
    public bool IsOld => Device.IsOld && !Device.HasProblem;
    public string Problem => Device.Problem;
    public bool HasOfficial => Device.OfficialUrl.Length > 0;
    public string OfficialText => Tr.F("Driver oficial {0}", Device.OfficialName);

    // Semáforo por fila (verde / amarillo / rojo), derivado del estado
    public CheckSeverity Severity => Device.HasProblem ? CheckSeverity.Critical
                                   : Device.IsOld ? CheckSeverity.Warning : CheckSeverity.Ok;

    [ObservableProperty] private string _result;
    [ObservableProperty] private bool _isFixing;
}

public sealed record DriverGroup(string Name, string Glyph, IReadOnlyList<DriverItem> Items);
