/*
 * Drives the printers page. A load runs PrinterInventory.Collect on a background thread, refills
 * Printers, derives the summary, spooler, queue and error texts, and then raises Updated. The
 * per-printer actions (test page, ping, make default) receive a PrinterItemViewModel and report
 * through Status. All of them except ping reload afterwards. IsBusy is set by LoadAsync and
 * ClearQueueAsync, and while it is true CanWork disables the refresh and clear-queue commands.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Impresoras: lista las impresoras, marca cuál es la predeterminada, muestra el estado del servicio
/// de impresión, la cola y los errores de los últimos 7 días, y deja vaciar la cola atascada (el parche
/// típico del "tengo un documento que nunca sale"). Vaciar la cola necesita permisos de administrador.
/// </summary>
public sealed partial class PrintersViewModel : PageViewModel
{
    public override string Title => "Impresoras";
    public override string Glyph => "\uE749";
    public override string Group => "EQUIPO";

    /// <summary>
    /// The load clears and refills this collection in place, so bindings keep the same instance.
    /// </summary>
    public ObservableCollection<PrinterItemViewModel> Printers { get; } = [];

    /// <summary>
    /// Holds the last successful collect and keeps its previous value if a load throws.
    /// </summary>
    public PrinterStatus? Latest { get; private set; }

    /// <summary>
    /// Raised only after a load succeeds, once every text property has been set.
    /// </summary>
    public event Action? Updated;

    [ObservableProperty] private string _summary = "Buscando impresoras...";
    [ObservableProperty] private string _spoolerText = "";
    [ObservableProperty] private bool _spoolerProblem;
    [ObservableProperty] private string _queueText = "";
    [ObservableProperty] private bool _queueProblem;
    [ObservableProperty] private string _errorsText = "";
    [ObservableProperty] private string _status;
    [ObservableProperty] private bool _hasNoPrinters;
    /// <summary>
    /// Each change makes the toolkit re-query CanWork for both commands, so they stay disabled
    /// while a load or clear is running.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ClearQueueCommand), nameof(RefreshCommand))] private bool _isBusy;

    private bool CanWork() => !IsBusy;

    /// <summary>
    /// Fire-and-forget is acceptable here because LoadAsync catches and logs its own exceptions.
    /// </summary>
    public override void OnSpecs(SystemSpecs specs) => _ = LoadAsync();

    [RelayCommand(CanExecute = nameof(CanWork))]
    private Task RefreshAsync() => LoadAsync();

    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var status = await Task.Run(PrinterInventory.Collect);
            Latest = status;

            // Printers includes virtual printers, while the counts below use status.Real.
            Printers.Clear();
            foreach (var p in status.Printers)
            {
                Printers.Add(new PrinterItemViewModel(p, this));
            }

            // Only real printers count. For example, three printers of which two are virtual gives
            // "1 impresora(s)" while all three are still listed.
            var realCount = status.Real.Count();
            HasNoPrinters = realCount == 0;
            Summary = realCount == 0
                ? "No hay ninguna impresora física instalada (solo PDF u otras virtuales)."
                : $"{realCount} impresora(s) · predeterminada: {status.Default?.Name ?? "ninguna"}";

            SpoolerProblem = !status.SpoolerRunning;
            SpoolerText = status.SpoolerRunning ? "En marcha" : $"Detenido ({status.SpoolerState})";

            // Stuck jobs take precedence over the plain total. For example, Jobs of 2 and 1 with
            // StuckJobs 0 reads "3 trabajo(s) imprimiendose". When queued is 0 the text is "Vacía"
            // even if StuckJobs is positive, although QueueProblem still follows StuckJobs.
            var queued = status.Printers.Sum(p => p.Jobs);
            QueueProblem = status.StuckJobs > 0;
            QueueText = queued == 0
                ? "Vacía"
                : status.StuckJobs > 0 ? $"{status.StuckJobs} trabajo(s) atascado(s)" : $"{queued} trabajo(s) imprimiendose";

            ErrorsText = status.RecentErrors == 0
                ? "Ninguno en los últimos 7 días"
                : $"{status.RecentErrors} en los últimos 7 días (último {status.LastError:dd/MM HH:mm})";

            Updated?.Invoke();
        }
        catch (Exception ex)
        {
            App.Log(ex);
            Summary = "No se han podido leer las impresoras: " + ex.Message;
        }
        finally
        {
            // Resetting IsBusy in finally re-enables the commands even when the collect fails.
            IsBusy = false;
        }
    }

    /// <summary>El parche del clásico "no me imprime": vacía la cola atascada y reinicia el servicio de impresión.
    /// Necesita permisos de administrador.</summary>
    [RelayCommand(CanExecute = nameof(CanWork))]
    private async Task ClearQueueAsync()
    {
        // This check runs before IsBusy is touched, so a non-elevated call neither blocks the
        // commands nor reloads.
        if (!AppInfo.IsElevated)
        {
            Status = "Esta acción necesita permisos de administrador: abre MiviRix aceptando el aviso de Windows.";
            return;
        }

        IsBusy = true;
        Status = "Vaciando la cola y reiniciando el servicio de impresión...";
        try
        {
            var (ok, removed) = await PrinterInventory.ClearQueueAsync();
            Status = ok
                ? $"Listo: servicio de impresión reiniciado y {removed} trabajo(s) atascado(s) borrado(s). Prueba a imprimir de nuevo."
                : "No se ha podido reiniciar el servicio de impresión. Reinicia el equipo y vuelve a probar.";
        }
        catch (Exception ex)
        {
            App.Log(ex);
            Status = "No se ha podido completar: " + ex.Message;
        }
        finally
        {
            // IsBusy is cleared before reloading because LoadAsync sets and clears it on its own.
            IsBusy = false;
        }

        // The page reloads after both success and failure, so the queue texts reflect the
        // service's real state.
        await LoadAsync();
    }

    public async Task PrintTestPageAsync(PrinterItemViewModel p)
    {
        Status = "Enviando página de prueba a " + p.Name + "...";
        // The print call is wrapped in Task.Run. This action is not gated by IsBusy.
        var ok = await Task.Run(() => PrinterInventory.PrintTestPage(p.Name));
        Status = ok
            ? "Página de prueba enviada a " + p.Name + ". Si no sale en un minuto, vacía la cola y revisa que esté encendida."
            : "Windows no ha podido enviar la página de prueba a " + p.Name + ".";
        await LoadAsync();
    }

    public async Task PingAsync(PrinterItemViewModel p)
    {
        Status = "Comprobando si " + p.Info.Ip + " responde en la red...";
        // The text assumes a fixed denominator of 4 replies. Pinging changes no printer state, so
        // no reload follows.
        var (replies, avgMs) = await PrinterInventory.PingAsync(p.Info.Ip);
        Status = replies == 0
            ? p.Info.Ip + " no responde: la impresora está apagada, desconectada de la red o ha cambiado de IP."
            : $"{p.Info.Ip} responde ({replies}/4, {avgMs:0} ms): la conexión de red con la impresora es correcta.";
    }

    public void MakeDefault(PrinterItemViewModel p)
    {
        // SetDefault runs synchronously on the calling thread, and the reload that follows is not
        // awaited.
        Status = PrinterInventory.SetDefault(p.Name)
            ? p.Name + " es ahora la impresora predeterminada."
            : "Windows no ha permitido cambiar la impresora predeterminada.";
        _ = LoadAsync();
    }

    [RelayCommand] private void OpenPrinterSettings() => ReportSender.OpenUrl("ms-settings:printers");

    [RelayCommand] private void OpenTroubleshooter() => ReportSender.OpenUrl("ms-settings:troubleshoot");

    /// <summary>
    /// Opens the classic printers control panel rather than a settings URI.
    /// </summary>
    [RelayCommand] private void OpenQueueFolder() => ReportSender.RunTool("control.exe", "printers");
}
