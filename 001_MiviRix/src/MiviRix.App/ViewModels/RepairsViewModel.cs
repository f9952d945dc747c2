/*
 * Drives the repair page. It builds one category per catalog category, each holding item view
 * models for the catalog definitions in that category. ExecuteAsync validates the parameter,
 * checks elevation, asks for confirmation and can run the restore-point repair first. RunItemAsync
 * then runs the definition on a worker thread, writes the action log, adds the outcome to Done and
 * may raise RestartPending. Each change of IsBusy makes every item refresh.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Localization;
using MiviRix.Core.Repairs;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace MiviRix.App.ViewModels;

/// <summary>Página «Reparar»: las reparaciones y diagnósticos de Windows agrupados por categoría.</summary>
public sealed partial class RepairsViewModel : PageViewModel {
    /// <summary>
    /// Category names not in this map fall back to the page glyph in the constructor.
    /// </summary>
    static readonly Dictionary<string, string> CategoryGlyphs = new() {
        ["Archivos de Windows"] = "\uE9F5", ["Disco"] = "\uEDA2", ["Memoria RAM"] = "\uEEA0",
        ["Reparar red"] = "\uE968", ["Información de red"] = "\uE946", ["Windows Update"] = "\uE895",
        ["Impresión"] = "\uE749", ["USB"] = "\uE88E", ["Arranque"] = "\uE7E8", ["Drivers"] = "\uE7BA",
        ["Seguridad"] = "\uE83D",
    };

    [ObservableProperty] RepairCategoryViewModel _selectedCategory;

    public override string Title => "Reparación";
    public override string Glyph => "\uE90F";
    public override string Group => "REPARACIÓN";

    public IReadOnlyList<RepairCategoryViewModel> Categories { get; }

    public bool IsElevated => ActionLog.IsElevated;

    /// <summary>Lo hecho en esta sesión, para no perder de vista qué se ha tocado.</summary>
    public ObservableCollection<RepairRecord> Done { get; } = [];

    public RepairsViewModel() {
        Categories = RepairCatalog.Categories
            .Select(c => new RepairCategoryViewModel(c, CategoryGlyphs.GetValueOrDefault(c, "\uE90F"),
                RepairCatalog.All.Where(d => d.Category == c).Select(d => new RepairItemViewModel(d, this)).ToList()))
            .ToList();
        // Starting on the first category requires RepairCatalog.Categories to have at least one
        // entry.
        _selectedCategory = Categories[0];
        // HasDone is computed, so its change has to be announced by hand whenever Done changes.
        Done.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasDone));
    }

    public bool HasDone => Done.Count > 0;

    [ObservableProperty] bool _isBusy;

    /// <summary>
    /// Only USB items with no options loaded yet are enumerated, so reopening a category does not
    /// query again.
    /// </summary>
    partial void OnSelectedCategoryChanged(RepairCategoryViewModel value) {
        // Los USB se enumeran al abrir la categoría, no al abrir la app.
        foreach (var item in value.Items.Where(i => i.HasUsb && i.UsbOptions.Count == 0))
            item.RefreshUsbCommand.Execute(null);
    }

    /// <summary>
    /// Runs both when a repair starts and when it ends, so every item on every page is refreshed
    /// twice per run.
    /// </summary>
    partial void OnIsBusyChanged(bool value) {
        foreach (var c in Categories)
            foreach (var i in c.Items) i.Refresh();
    }

    /// <summary>Se enciende cuando una reparación deja pendiente un reinicio — avisa en vez de ofrecerlo sin más.</summary>
    [ObservableProperty] bool _restartPending;

    /// <summary>Punto de entrada desde el botón / la (doble) pulsación de la fila.</summary>
    public async Task ExecuteAsync(RepairItemViewModel item) {
        var d = item.Def;
        // Validation comes before any prompt; on an error the message is shown as an Atencion
        // result and nothing runs.
        var param = RepairSteps.Validate(d.Parameter, item.Parameter, out var error);
        if (error is not null) {
            item.ResultText = error;
            item.ResultStatus = RepairStatus.Atencion;
            return;
        }
        // Sin privilegios estas reparaciones no llegan a hacer nada — mejor no ejecutarlas que pasar por falso éxito.
        if (d.RequiresAdmin && !ActionLog.IsElevated) {
            item.ResultText = "Necesita permisos de administrador: cierra MiviRix y abrelo aceptando el aviso de Windows.";
            item.ResultStatus = RepairStatus.Atencion;
            return;
        }
        // An explicit Confirm text wins; otherwise repairs that cut the network get a default
        // question, and with neither there is no prompt. Any answer other than Yes aborts.
        if ((d.Confirm ?? (d.CutsNetwork ? "La conexión de red se cortara unos segundos. ¿Continuar?" : null)) is { } question
            && MessageBox.Show(Tr.T(question),
                Tr.T(d.Name), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;

        // Solo si en Restaurar está marcado «Sugerir un punto antes de cambios importantes».
        if (d.OffersRestorePoint && AppSettings.Get("punto_sugerir", "1") == "1" && RepairCatalog.Find("restore-point") is { } rp
            && MessageBox.Show(Tr.T("Antes de esta reparación conviene crear un punto de restauración para poder volver atrás. ¿Crearlo ahora?"),
                Tr.T(d.Name), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) is var answer) {
            // The pattern match only captures the answer. Cancel aborts the whole repair, and No
            // skips the restore point but continues. Yes runs the restore-point item first,
            // awaited and without a parameter, before the requested repair.
            if (answer == MessageBoxResult.Cancel) return;
            if (answer == MessageBoxResult.Yes)
                await RunItemAsync(Categories.SelectMany(c => c.Items).First(i => i.Def == rp));
        }

        await RunItemAsync(item, param);
    }

    async Task RunItemAsync(RepairItemViewModel item, string? param = null) {
        IsBusy = true;
        // Begin supplies the token that the repair sees through the context.
        var ct = item.Begin();
        var dispatcher = System.Windows.Application.Current.Dispatcher;
        // Log lines go straight to the item, but progress is posted through the dispatcher because
        // Run executes on a worker thread.
        var ctx = new RepairContext(param,
            line => item.AppendLog(line),
            p => dispatcher.BeginInvoke(() => item.Progress = p),
            ct);
        RepairOutcome outcome;
        try {
            // Task.Run gets CancellationToken.None, so cancellation reaches the repair only
            // through ctx and comes back as OperationCanceledException.
            outcome = await Task.Run(() => item.Def.Run(ctx), CancellationToken.None);
        } catch (OperationCanceledException) {
            outcome = new(RepairStatus.Atencion, "Cancelado.");
        } catch (Exception ex) {
            App.Log(ex);
            // Los fallos inesperados también quedan en el registro de acciones, con el detalle largo aparte.
            outcome = new(RepairStatus.Problema, "No se ha podido ejecutar: " + ex.Message, ex.ToString());
        }

        // The log is written for every outcome, including cancellation and unexpected exceptions,
        // and its folder is handed to the item.
        var logFolder = ActionLog.Write(item.Def, param, outcome, ctx.Results);
        item.End(outcome, logFolder);
        // && binds tighter than ||. A restart is flagged when the outcome asks for one, or when
        // the definition needs one and the run ended Correcto. A failed run of such a definition
        // does not set it.
        if (outcome.RequiresRestart || item.Def.RequiresRestart && outcome.Status == RepairStatus.Correcto)
            RestartPending = true;

        // Informational definitions are left out of the session history, and new entries go first.
        if (!item.Def.IsInfo)
            Done.Insert(0, new RepairRecord {
                Name = item.Def.Name, Command = item.CommandLine, When = DateTime.Now, Status = outcome.Status, Message = outcome.Message,
            });
        IsBusy = false;
    }

    [RelayCommand]
    async Task RestartNowAsync() {
        if (MessageBox.Show(Tr.T("Windows se reiniciará en 10 segundos. Guarda y cierra todo antes. ¿Reiniciar ahora?"),
            "MiviRix", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        // Asks shutdown to restart after 10 seconds, with one minute allowed for the command
        // itself.
        await CommandRunner.RunAsync(new CommandSpec("shutdown", ["/r", "/t", "10"], TimeSpan.FromMinutes(1), OutputKind.Oem));
    }

    [RelayCommand]
    void RestartLater() => RestartPending = false;

    [RelayCommand]
    void OpenLogsFolder() {
        // The folder is per machine name and is created beforehand in case no log has been written
        // there yet.
        var folder = ActionLog.FolderFor(Environment.MachineName);
        Directory.CreateDirectory(folder);
        ReportSender.OpenUrl(folder);
    }
}

public sealed record RestorePointRow(string Description, string DateText, bool FromMiviRix);
