using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Localization;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Arranque: los programas que Windows abre solos. Menos cosas al encender
/// (“no hacerle perder el tiempo al usuario”). Desactivar no borra
/// nada: el programa sigue instalado y se puede volver a activar desde aquí.
/// </summary>
public sealed partial class StartupViewModel : PageViewModel
{
    public override string Title => "Arranque";
    public override string Glyph => "\uE7E8";
    public override string Group => "MANTENIMIENTO";

    public ObservableCollection<StartupItem> Startup { get; } = [];

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _loaded;
    [ObservableProperty] private string _startupStatus = "";

    public int EnabledCount => Startup.Count(s => s.IsEnabled);

    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        // No hay nada en pantalla que vigilar: se carga una sola vez, la primera
        // vez que el usuario se asoma. Releerlo en cada lectura sería puro gasto.
        if (!IsActive || Loaded) return;
        // Set before the load starts, so a snapshot that arrives while it is still loading does
        // not start a second one.
        Loaded = true;
        _ = RefreshAsync();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // RefreshAsync can start from OnSnapshot and from the command, so this guard stops two
        // runs from clearing and filling Startup at the same time.
        if (IsBusy) return;
        IsBusy = true;

        StartupStatus = Tr.T("Revisando los programas que arrancan con Windows...");
        try
        {
            var entries = await Task.Run(StartupManager.List);

            Startup.Clear();
            foreach (var e in entries) Startup.Add(new StartupItem(e));

            StartupStatus = Tr.F("{0} programas arrancan con Windows.", EnabledCount);
            // EnabledCount is computed from Startup and has no notification of its own, so every
            // change to the list or to an item has to announce it by hand.
            OnPropertyChanged(nameof(EnabledCount));
        }
        catch (Exception ex)
        {
            App.Log(ex);
            StartupStatus = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Toggle(StartupItem? item)
    {
        if (item is null) return;

        var error = StartupManager.SetEnabled(item.Entry, !item.IsEnabled);
        if (error is not null)
        {
            StartupStatus = Tr.T(error);
            return;
        }

        // The flag is flipped only after SetEnabled reports no error, so the list shows what was
        // actually applied.
        item.IsEnabled = !item.IsEnabled;
        OnPropertyChanged(nameof(EnabledCount));
        StartupStatus = Tr.F("{0} programas arrancan con Windows.", EnabledCount)
            + " " + Tr.T("El cambio se nota en el próximo reinicio.");
    }

    [RelayCommand]
    private void OpenStartupSettings() => ReportSender.OpenUrl("ms-settings:startupapps");
}
