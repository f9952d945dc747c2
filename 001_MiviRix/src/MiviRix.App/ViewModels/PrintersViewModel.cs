/*
 * Wraps one PrinterInfo for the printer list and derives display text and a problem flag from it.
 * The test page, ping and make-default commands are forwarded to the owning PrintersViewModel,
 * with this item as the argument.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Hardware;

namespace MiviRix.App.ViewModels;

/// <summary>Una impresora de la lista, con sus acciones.</summary>
public sealed partial class PrinterItemViewModel : ObservableObject
{
    private readonly PrintersViewModel _owner;

    public PrinterItemViewModel(PrinterInfo info, PrintersViewModel owner)
    {
        _owner = owner;
        Info = info;
    }

    public PrinterInfo Info { get; }

    public string Name => Info.Name;
    public string Status => Info.Status;
    public bool IsDefault => Info.IsDefault;
    public bool IsVirtual => Info.IsVirtual;
    /// <summary>
    /// An empty Ip string counts as having no address.
    /// </summary>
    public bool HasIp => Info.Ip.Length > 0;

    /// <summary>Sin conexión, con error o con un trabajo en cola desde hace más
    /// de diez minutos.</summary>
    public bool HasProblem =>
        Info.IsOffline || Info.HasError ||
        (Info.Jobs > 0 && Info.OldestJob is { } at && DateTime.Now - at > TimeSpan.FromMinutes(10));

    /// <summary>
    /// Joins the connection, IP, driver and queue count with a middle-dot separator and leaves out
    /// empty parts. With no queued jobs the count becomes "", so it is dropped.
    /// </summary>
    public string Detail => string.Join("  ·  ",
        new[] { Info.Connection, Info.Ip, Info.Driver,
                Info.Jobs > 0 ? $"{Info.Jobs} trabajo(s) en cola" : "" }.Where(s => s.Length > 0));

    [RelayCommand]
    private Task TestPageAsync() => _owner.PrintTestPageAsync(this);

    [RelayCommand]
    private Task PingAsync() => _owner.PingAsync(this);

    [RelayCommand]
    private void MakeDefault() => _owner.MakeDefault(this);
}
