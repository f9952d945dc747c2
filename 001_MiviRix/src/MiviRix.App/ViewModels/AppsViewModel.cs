/*
 * Drives the programs page. It checks that winget works, lists pending upgrades and runs them, and
 * installs a chosen set of catalog programs one at a time. Pack items are built once; filter,
 * category, profile and selection commands only flip IsSelected and IsVisible on those shared
 * items. Each item's PropertyChanged event re-raises the counters and texts the page binds to.
 * Every long operation sets IsBusy, starts Progress and clears both in a finally block, and each
 * batch gets a new _cts that Cancel targets. OnSnapshot starts the one-shot winget check,
 * installed-list load and icon load the first time the page is active, and installs pass through
 * PreflightAsync first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Localization;
using MiviRix.Core.Repairs;

namespace MiviRix.App.ViewModels;

/// <summary>El catálogo oficial de Microsoft (winget) olvidado casi siempre: comprobar actualizaciones
/// de los programas instalados e instalar una base sana, siempre desde el desarrollador, sin tóxicos.</summary>
public sealed partial class AppsViewModel : PageViewModel
{
    public override string Title => "Programas";
    public override string Glyph => "\uE71D";
    public override string Group => "MANTENIMIENTO";

    /// <summary>
    /// Filled by SearchAsync. UpgradeAllAsync works on a copy of this list, not on the live
    /// collection.
    /// </summary>
    public ObservableCollection<AppUpdateItem> Updates { get; } = new();
    /// <summary>
    /// Built once. FreshItems, OptionalItems, PackGroups and the profile commands all refer to
    /// these same PackItem instances, so a selection made through any of them shows everywhere.
    /// </summary>
    public IReadOnlyList<PackItem> Pack { get; } =
        WingetManager.PackForThisPc.Select(p => new PackItem(p)).ToList();

    public ProgressTracker Progress { get; } = new();
    [ObservableProperty] private string _status = "Pulsa Buscar actualizaciones para ver que programas tienen versión nueva.";
    [ObservableProperty] private string _packStatus = "";
    /// <summary>
    /// Starts from WingetManager.IsAvailable at construction and is re-read after every winget
    /// check or setup attempt.
    /// </summary>
    [ObservableProperty] private bool _wingetAvailable = WingetManager.IsAvailable;
    /// <summary>
    /// WingetMissing is computed from this string's length, so NotifyPropertyChangedFor re-raises
    /// it whenever the problem text changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(WingetMissing))]
    private string _wingetProblem = WingetManager.IsAvailable ? "" : Tr.T(new WingetCheck(WingetState.Missing).Message);
    [ObservableProperty] private string _wingetFixText = Tr.T("Arreglarlo");
    /// <summary>
    /// An empty WingetProblem means no problem. UpdateWingetProblem sets "" only when none of its
    /// checks fail.
    /// </summary>
    public bool WingetMissing => WingetProblem.Length > 0;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _packFilter = "";
    [ObservableProperty] private bool _showInstall = true;
    [ObservableProperty] private string _selectedCategory = "Todas";

    /// <summary>Programas recomendados para este equipo (sin los opcionales ni los que no le van).</summary>
    public IReadOnlyList<PackItem> FreshItems =>
        Pack.Where(p => p.App.Recommended).ToList();

    /// <summary>Programas opcionales que no van en la instalación habitual.</summary>
    public IReadOnlyList<PackItem> OptionalItems =>
        Pack.Where(p => p.App.Id == "IObit.DriverBooster").ToList();

    [RelayCommand]
    private void SelectFresh()
    {
        // Marks exactly the recommended items that are not installed and unmarks the installed
        // ones. The count in the status is taken after the loop, so it reflects the new selection.
        foreach (var p in FreshItems) p.IsSelected = !p.IsInstalled;
        PackStatus = Tr.F("{0} recomendadas marcadas (lo ya instalado se omite). Pulsa Instalar abajo.", FreshItems.Count(p => p.IsSelected));
    }

    public string ArchInfo => WingetManager.Is64Bit
        ? Tr.F("Tu Windows es de {0}: se instalan las versiones de 64 bits de cada programa.", WingetManager.ArchText)
        : Tr.T("Tu Windows es de 32 bits: se instalan las versiones de 32 bits y se ocultan los programas que solo existen en 64 bits.");

    /// <summary>Las insignias de cada programa se bajan en paralelo al entrar en la página: del archivo
    /// descargado a disco en el primer arranque, o del caché local en los siguientes.</summary>
    private async Task LoadIconsAsync()
    {
        // The flag is set before the first await, so a second call made while icons are still
        // loading returns at once. A failed download is not retried on later visits.
        if (_iconsLoaded) return;
        _iconsLoaded = true;
        await Task.WhenAll(Pack.Select(async p =>
        {
            // A null result leaves the item's current icon. Dispatcher.Invoke puts the Icon
            // assignment on the UI thread, whatever thread the await resumes on.
            var img = await AppIcons.GetAsync(p.App.Domain);
            if (img != null) System.Windows.Application.Current.Dispatcher.Invoke(() => p.Icon = img);
        }));
    }

    public IReadOnlyList<PackGroup> PackGroups { get; }
    public IReadOnlyList<string> Categories { get; }

    /// <summary>Perfiles de instalación: marcan de golpe el juego de programas de un tipo de equipo.</summary>
    public IReadOnlyList<PackProfile> Profiles { get; } =
        WingetManager.Profiles.Select(p => new PackProfile(p.Name, p.Desc, p.Ids)).ToList();
    [ObservableProperty] private PackProfile? _activeProfile;

    public AppsViewModel()
    {
        // GroupBy keeps the order in which categories first appear in Pack. "Todas" heads
        // Categories as the entry that ApplyFilter treats as matching every category.
        PackGroups = Pack.GroupBy(p => p.Category).Select(g => new PackGroup(g.Key, g.ToList())).ToList();
        var cats = new List<string> { "Todas" };
        cats.AddRange(PackGroups.Select(g => g.Name));
        Categories = cats;
        // One handler per item, attached once here. SelectedCount and the other computed texts
        // have no backing fields, so they are re-raised by hand whenever an item's selection or
        // installed state changes.
        foreach (var i in Pack)
            i.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName is nameof(PackItem.IsSelected) or nameof(PackItem.IsInstalled))
                {
                    OnPropertyChanged(nameof(SelectedCount));
                    OnPropertyChanged(nameof(SelectedText));
                    OnPropertyChanged(nameof(InstallButtonText));
                    OnPropertyChanged(nameof(InstalledCount));
                    OnPropertyChanged(nameof(ResultsText));
                }
            };
    }

    [RelayCommand]
    private void SelectCategory(string? c) { if (c != null) SelectedCategory = c; }

    /// <summary>
    /// Generated change hooks: editing the filter text or switching the category re-runs
    /// ApplyFilter, and showing the install panel starts the icon load.
    /// </summary>
    partial void OnPackFilterChanged(string value) => ApplyFilter();
    partial void OnSelectedCategoryChanged(string value) => ApplyFilter();
    partial void OnShowInstallChanged(bool value) { if (value) _ = LoadIconsAsync(); }

    private void ApplyFilter()
    {
        // N lowercases the text, decomposes it to FormD and drops non-spacing marks, so accents
        // are ignored: "Edición" becomes "edicion" and matches a typed "edicion" or "EDICIÓN".
        static string N(string s) => new(s.ToLowerInvariant().Normalize(System.Text.NormalizationForm.FormD)
            .Where(c => System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c)
                        != System.Globalization.UnicodeCategory.NonSpacingMark).ToArray());
        var q = N(PackFilter.Trim());
        // An item is visible when its category matches (or "Todas" is selected) and the query is
        // empty or appears in its name, its translated category, or its explanation in translated
        // or source form.
        foreach (var i in Pack)
            i.IsVisible = (SelectedCategory == "Todas" || i.Category == SelectedCategory)
                          && (q.Length == 0 || N(i.Name).Contains(q) || N(Tr.T(i.Category)).Contains(q)
                              || N(Tr.T(i.Explanation)).Contains(q) || N(i.Explanation).Contains(q));
        // A group is hidden only when every one of its items is hidden.
        foreach (var g in PackGroups) g.IsVisible = g.Items.Any(i => i.IsVisible);
        // ResultsText counts visible items, so it must be re-raised after each filter pass.
        OnPropertyChanged(nameof(ResultsText));
    }

    private bool _wingetChecked, _installedLoaded, _iconsLoaded;
    private WingetCheck? _check;
    /// <summary>
    /// Clock offset from ClockSkewAsync. It stays null until measured, and ClockIsWrong reads it.
    /// </summary>
    private TimeSpan? _skew;
    /// <summary>
    /// Replaced at the start of each upgrade or install, so Cancel always targets the most recent
    /// operation.
    /// </summary>
    private CancellationTokenSource? _cts;

    public override void OnSnapshot(Core.Models.HardwareSnapshot snapshot)
    {
        // Each load runs only while the page is active. Its flag is set before the task starts, so
        // later snapshots do not start it again. The installed list also needs winget and an idle
        // page; if it is skipped here, SearchAsync loads it later.
        if (IsActive && !_wingetChecked) { _wingetChecked = true; _ = CheckWingetAsync(); }
        if (IsActive && !_installedLoaded && WingetAvailable && !IsBusy) { _installedLoaded = true; _ = LoadInstalledAsync(); }
        if (IsActive && ShowInstall && !_iconsLoaded) _ = LoadIconsAsync();
    }

    private async Task CheckWingetAsync()
    {
        try
        {
            _check = await Task.Run(() => WingetSetup.CheckAsync());
            _skew = await WingetSetup.ClockSkewAsync();
        }
        catch (Exception ex) { App.Log(ex); }
        WingetAvailable = WingetManager.IsAvailable;
        UpdateWingetProblem();
    }

    private void UpdateWingetProblem()
    {
        // Checks run in priority order, and only the first match is shown: failed winget check,
        // then missing winget, then a wrong clock. Otherwise the card is cleared.
        if (_check is { IsOk: false })
        {
            WingetProblem = Tr.T(_check.Message);
            // For a too-old Windows the fix lies outside the app, so the button offers Windows
            // Update instead of the repair.
            WingetFixText = Tr.T(_check.State == WingetState.WindowsTooOld ? "Abrir Windows Update" : "Arreglarlo");
        }
        else if (!WingetManager.IsAvailable)
        {
            WingetProblem = Tr.T(new WingetCheck(WingetState.Missing).Message);
            WingetFixText = Tr.T("Arreglarlo");
        }
        else if (WingetSetup.ClockIsWrong(_skew))
        {
            WingetProblem = ClockText();
            WingetFixText = Tr.T("Ajustar fecha y hora");
        }
        else WingetProblem = "";
    }

    private static string ClockText() => Tr.F("La fecha u hora del equipo está mal ({0}) y así fallan las descargas seguras. Corrígela; si se desajusta al apagar, la pila del BIOS está agotada.", DateTime.Now.ToString("g"));

    /// <summary>El botón de la tarjeta se adapta: abrir Windows Update, preparar winget o ajustar la hora.</summary>
    [RelayCommand]
    private async Task FixWingetAsync()
    {
        if (IsBusy) return;
        // The button's action follows the same order as UpdateWingetProblem. Clearing
        // _wingetChecked makes the next snapshot re-run the check, so the card updates after the
        // user changes the setting.
        if (_check?.State == WingetState.WindowsTooOld) { ReportSender.OpenUrl("ms-settings:windowsupdate"); return; }
        if (WingetManager.IsAvailable && _check is null or { IsOk: true } && WingetSetup.ClockIsWrong(_skew))
        { ReportSender.OpenUrl("ms-settings:dateandtime"); _wingetChecked = false; return; }
        // No confirmation is asked here because pressing the fix button is already the request.
        await EnsureWingetAsync(askFirst: false);
    }

    private async Task<bool> EnsureWingetAsync(bool askFirst)
    {
        // Always re-checks instead of trusting _check, since winget may have changed since the
        // last snapshot.
        _check = await Task.Run(() => WingetSetup.CheckAsync());
        if (_check.IsOk) { WingetAvailable = true; UpdateWingetProblem(); return true; }
        // Nothing can be installed on this Windows version, so the method returns false whether or
        // not the user opens Windows Update.
        if (_check.State == WingetState.WindowsTooOld)
        {
            if (System.Windows.MessageBox.Show(Tr.T(_check.Message) + "\n\n" + Tr.T("¿Abrir Windows Update?"),
                Tr.T("Instalar programas"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning)
                == System.Windows.MessageBoxResult.Yes)
                ReportSender.OpenUrl("ms-settings:windowsupdate");
            UpdateWingetProblem();
            return false;
        }
        // With askFirst, a "No" returns before IsBusy or Progress is touched.
        if (askFirst && System.Windows.MessageBox.Show(Tr.T(_check.Message) + "\n\n" + Tr.T("¿Lo preparo ahora?"),
            Tr.T("Instalar programas"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
            != System.Windows.MessageBoxResult.Yes) return false;

        // IsBusy is set only after the confirmations. The early returns inside the try still reach
        // the finally block, which resets the busy state and the card.
        IsBusy = true;
        Progress.Start(Tr.T("Preparando winget..."), "");
        try
        {
            // A missing winget is first re-registered and checked again. Only if it is still not
            // working does the download branch below run.
            if (_check.State == WingetState.Missing)
            {
                Progress.ReportStep(0, 1, Tr.T("Activando winget en este equipo..."), 0.05);
                await Task.Run(() => WingetSetup.RegisterAsync());
                _check = await Task.Run(() => WingetSetup.CheckAsync());
            }
            if (!_check.IsOk)
            {
                if (System.Windows.MessageBox.Show(Tr.F("Hay que descargar el Instalador de aplicaciones oficial de Microsoft (unos {0} MB) desde su página de GitHub. Puede tardar unos minutos. ¿Continuar?",
                        320),
                    Tr.T("Instalar winget"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
                    != System.Windows.MessageBoxResult.Yes) return false;
                // Progress<T> posts each report to the context it was created on, here the UI
                // thread, so the setup task can report from the thread pool.
                var prog = new Progress<(string Text, double Fraction)>(p => Progress.ReportStep(0, 1, Tr.T(p.Text), p.Fraction));
                var err = await Task.Run(() => WingetSetup.InstallFromMicrosoftAsync(prog));
                _check = await Task.Run(() => WingetSetup.CheckAsync());
                // Either an error string from the installer or a failing re-check counts as
                // failure. The message shows the installer's error when there is one.
                if (err != null || !_check.IsOk)
                {
                    ActionLog.Note("Programas: no se ha podido preparar winget · " + (err ?? _check.Message));
                    if (System.Windows.MessageBox.Show(Tr.T(err ?? _check.Message) + "\n\n"
                            + Tr.T("También puedes instalarlo a mano: Microsoft Store > Instalador de aplicaciones.")
                            + "\n" + Tr.F("Detalle guardado en {0}", WingetSetup.LogFile) + "\n\n"
                            + Tr.T("¿Abrir el Instalador de aplicaciones en la Microsoft Store?"),
                        Tr.T("Instalar winget"),
                        System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning)
                        == System.Windows.MessageBoxResult.Yes)
                        GetWinget();
                    return false;
                }
            }
            ActionLog.Note($"Programas: winget preparado (v{_check.Version})");
            PackStatus = Tr.T("winget está listo: ya puedes instalar programas.");
            return true;
        }
        catch (Exception ex)
        {
            App.Log(ex);
            System.Windows.MessageBox.Show(Tr.T("No se ha podido preparar winget.") + "\n\n" + ex.Message, Tr.T("Instalar winget"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return false;
        }
        finally
        {
            // Runs on success, failure, exception and the early returns inside the try, so the
            // page is never left busy.
            IsBusy = false;
            Progress.Stop();
            WingetAvailable = WingetManager.IsAvailable;
            UpdateWingetProblem();
        }
    }

    /// <summary>Antes de cualquier operación: winget operativo y fecha del equipo bien (si no, las
    /// descargas seguras fallan).</summary>
    private async Task<bool> PreflightAsync()
    {
        // Order matters: winget must work before the clock is measured, and the card is refreshed
        // with the new skew.
        if (!await EnsureWingetAsync(askFirst: true)) return false;
        _skew = await WingetSetup.ClockSkewAsync();
        UpdateWingetProblem();
        // Answering No continues despite the wrong clock. Yes opens the date settings and aborts,
        // clearing _wingetChecked so the state is re-checked later.
        if (WingetSetup.ClockIsWrong(_skew) && System.Windows.MessageBox.Show(
                ClockText() + "\n\n" + Tr.T("¿Abrir el ajuste de fecha y hora? (Pulsa No para intentarlo igualmente.)"),
                Tr.T("Fecha del equipo"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning)
            == System.Windows.MessageBoxResult.Yes)
        { ReportSender.OpenUrl("ms-settings:dateandtime"); _wingetChecked = false; return false; }
        return true;
    }

    private async Task LoadInstalledAsync()
    {
        try
        {
            var ids = await Task.Run(() => WingetManager.InstalledIdsAsync());
            foreach (var p in Pack)
            {
                // Items missing from the returned id set are marked as not installed, so this also
                // corrects stale flags.
                p.IsInstalled = ids.Contains(p.App.Id);
                if (p.IsInstalled) p.IsSelected = false;   // ya instalados: no tocarlos
            }
        }
        catch (Exception ex) { App.Log(ex); }
    }

    /// <summary>Cada línea de progreso de winget puede llevar su porcentaje: barra real por programa.</summary>
    private Action<string> LineFor(int index, int total, string what) => line =>
    {
        // Every output line goes to the detail text. A percent wins over a phase, so a reported 45
        // moves the bar to 0.45 of this item's step. A line with neither only updates the detail.
        Progress.ReportDetail(line);
        if (WingetManager.ParsePercent(line) is double pct) Progress.ReportStep(index, total, what, pct / 100.0);
        // Sin %: la fase que indica winget también mueve la barra.
        else if (WingetManager.PhaseOf(line) is double phase) Progress.ReportStep(index, total, what, phase);
    };

    [RelayCommand]
    private async Task SearchAsync()
    {
        if (IsBusy) return;
        // winget is set up only when it is missing. A user who declines setup gets no search.
        if (!WingetManager.IsAvailable && !await EnsureWingetAsync(askFirst: true)) return;
        IsBusy = true;
        Progress.Start(Tr.T("Buscando actualizaciones en el catalogo oficial..."), "30 s - 1 min");
        Status = Tr.T("Buscando actualizaciones (puede tardar un minuto)...");
        try
        {
            var list = await Task.Run(() => WingetManager.UpdatesAsync());
            // The list is cleared only after the fetch succeeds, so a failed search keeps the
            // previous results on screen.
            Updates.Clear();
            foreach (var u in list) Updates.Add(new AppUpdateItem(u));
            Status = list.Count == 0 ? Tr.T("Todos los programas están al día.") : Tr.F("{0} programas tienen una versión nueva.", list.Count);
        }
        catch (Exception ex) { App.Log(ex); Status = ex.Message; }
        finally { IsBusy = false; Progress.Stop(); }
        // Runs after the finally block, so the first search also fills installed flags that
        // OnSnapshot skipped.
        if (!_installedLoaded) { _installedLoaded = true; await LoadInstalledAsync(); }
    }

    [RelayCommand]
    private async Task UpgradeAsync(AppUpdateItem? item)
    {
        if (item == null || IsBusy) return;
        IsBusy = true;
        _cts = new CancellationTokenSource();
        Progress.Start(Tr.F("Actualizando {0}...", item.Name), "");
        try { await UpgradeOne(item, 0, 1, _cts.Token); }
        finally { IsBusy = false; Progress.Stop(); }
    }

    private async Task UpgradeOne(AppUpdateItem item, int index, int total, CancellationToken ct)
    {
        item.IsRunning = true;
        item.Result = Tr.T("Actualizando...");
        // In a batch the text carries the position: index 2 of 5 gives "(3 de 5)".
        var what = total > 1 ? Tr.F("Actualizando {0} ({1} de {2})", item.Name, index + 1, total) : Tr.F("Actualizando {0}...", item.Name);
        Progress.ReportStep(index, total, what, 0);
        var r = await Task.Run(() => WingetManager.UpgradeAsync(item.Update.Id, LineFor(index, total, what), ct));
        item.Result = Tr.T(WingetManager.Describe(r));
        item.IsRunning = false;
        ActionLog.Note($"Programas: actualizar {item.Update.Id} {item.Update.Current} -> {item.Update.Available} · {WingetManager.Describe(r)}");
    }

    [RelayCommand]
    private async Task UpgradeAllAsync()
    {
        if (IsBusy || Updates.Count == 0) return;
        if (System.Windows.MessageBox.Show(Tr.F("Se actualizaran {0} programas desde sus fuentes oficiales." +
            " Conviene cerrar los programas abiertos. Windows puede pedir permiso para algunos. ¿Continuar?",
            Updates.Count), Tr.T("Actualizar programas"),
            System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
            != System.Windows.MessageBoxResult.Yes) return;
        IsBusy = true;
        _cts = new CancellationTokenSource();
        // A snapshot copy, so changes to Updates during the loop cannot disturb the iteration.
        var list = Updates.ToList();
        Progress.Start(Tr.T("Preparando la actualización..."), "");
        try
        {
            // Cancellation is checked before each item. The item in progress also receives the
            // token.
            for (int i = 0; i < list.Count && !_cts.IsCancellationRequested; i++)
            {
                Status = Tr.F("Actualizando {0} de {1}: {2}", i + 1, list.Count, list[i].Name);
                await UpgradeOne(list[i], i, list.Count, _cts.Token);
            }
            Status = Tr.T("Actualización terminada. Revisa el resultado de cada programa.");
        }
        finally { IsBusy = false; Progress.Stop(); }
    }

    [RelayCommand]
    private async Task InstallPackAsync()
    {
        // Installed items are excluded, matching SelectedCount and the Instalar button text.
        var sel = Pack.Where(p => p.IsSelected && !p.IsInstalled).ToList();
        if (IsBusy) return;
        if (sel.Count == 0) { PackStatus = Tr.T("Marca primero los programas que quieras instalar."); return; }
        if (!await PreflightAsync()) return;
        // Items with notes add their warnings to the confirmation dialog, so the user sees them
        // before anything runs.
        var notes = sel.Where(p => p.HasNote).Select(p => "• " + p.Name + ": " + Tr.T(p.Note)).ToList();
        if (System.Windows.MessageBox.Show(Tr.F("Se instalaran {0} programas desde sus fuentes oficiales, sin anuncios ni programas extra. Windows puede pedir permiso para algunos. ¿Continuar?", sel.Count) +
            (notes.Count > 0 ? "\n\n" + Tr.T("Ten en cuenta:") + "\n" + string.Join("\n", notes) : ""),
            Tr.T("Instalar programas"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
            != System.Windows.MessageBoxResult.Yes) return;

        IsBusy = true;
        _cts = new CancellationTokenSource();
        Progress.Start(Tr.T("Preparando la instalación..."), "");
        // Per-batch counters that decide between the plain and the detailed summary at the end.
        int ok = 0, failed = 0;
        bool sourceRepaired = false;
        try
        {
            for (int i = 0; i < sel.Count && !_cts.IsCancellationRequested; i++)
            {
                var p = sel[i];
                var what = Tr.F("Instalando {0} ({1} de {2})", p.Name, i + 1, sel.Count);
                PackStatus = what;
                p.Result = Tr.T("Instalando...");
                Progress.ReportStep(i, sel.Count, what, 0);
                // The lambda captures the loop variable, but it is awaited before i changes, so it
                // still sees this item's index.
                var r = await Task.Run(() => WingetManager.InstallAsync(p.App, LineFor(i, sel.Count, what), _cts.Token));
                if (WingetManager.IsSourceError(r) && !sourceRepaired)
                {
                    // El catálogo del PC estaba flojo de dientes (ocasional): se repara una sola vez y
                    // se reintenta, en lugar de contarlo a muchos como fallos idénticos.
                    sourceRepaired = true;
                    p.Result = Tr.T("Reparando el catálogo de programas...");
                    await Task.Run(() => WingetManager.SourceUpdateAsync(_cts.Token));
                    r = await Task.Run(() => WingetManager.InstallAsync(p.App, LineFor(i, sel.Count, what), _cts.Token));
                }
                p.Result = Tr.T(WingetManager.Describe(r));
                // Exit code 0 or any of the three listed codes counts as success: the item becomes
                // installed and unselected. Any other code counts as a failure.
                if (r.ExitCode is 0 or -1978335135 or -1978334967 or -1978334963)
                { p.IsInstalled = true; p.IsSelected = false; ok++; }
                else failed++;
                // X8 prints the code as eight hex digits, with negatives in two's complement; for
                // example -1 gives FFFFFFFF.
                ActionLog.Note($"Programas: instalar {p.App.Id} · {WingetManager.Describe(r)} (0x{r.ExitCode:X8})");
            }
            PackStatus = failed == 0
                ? Tr.T("Instalación terminada.")
                : Tr.F("Instalación terminada: {0} instalados y {1} con problemas. El motivo sale junto a cada programa.", ok, failed);
        }
        finally { IsBusy = false; Progress.Stop(); }
    }

    /// <summary>Script winget listo para pegar en PowerShell en otro equipo, con los programas
    /// marcados.</summary>
    [RelayCommand]
    private void CopyScript()
    {
        // Unlike InstallPackAsync, installed items stay in the script, because the script runs on
        // another machine.
        var sel = Pack.Where(p => p.IsSelected).ToList();
        if (sel.Count == 0) { PackStatus = Tr.T("Marca al menos un programa para generar el script."); return; }
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("# MiviRix · Taller Ejemplo - instalación de programas con winget");
        sb.AppendLine("# Ejecutar en PowerShell. Cada programa se descarga de su fuente oficial.");
        // One winget line per program, with exact id, source and silent flags, and the program
        // name as a trailing PowerShell comment.
        foreach (var p in sel)
            sb.AppendLine($"winget install --exact --id {p.App.Id} --source {p.App.Source} --silent --accept-package-agreements --accept-source-agreements   # {p.Name}");
        try
        {
            // Clipboard access can throw; the exception message then shows in PackStatus instead.
            System.Windows.Clipboard.SetText(sb.ToString());
            PackStatus = Tr.F("Script copiado con {0} programas. Pégalo en PowerShell en cualquier equipo.", sel.Count);
        }
        catch (Exception ex) { App.Log(ex); PackStatus = ex.Message; }
    }

    [RelayCommand]
    private void OpenWeb(PackItem? item) { if (item?.HasWeb == true) ReportSender.OpenUrl(item.WebUrl); }

    /// <summary>Aplicar un perfil: marca su juego de programas (los ya instalados se omiten al instalar).
    /// Marcar a mano después desmarca el perfil.</summary>
    [RelayCommand]
    private void ApplyProfile(PackProfile? profile)
    {
        if (profile == null) return;
        // Replaces the whole selection rather than adding to it. Installed items are never marked.
        foreach (var p in Pack) p.IsSelected = profile.Ids.Contains(p.App.Id) && !p.IsInstalled;
        // Only the applied profile instance is flagged active; all others are cleared.
        foreach (var pr in Profiles) pr.IsActive = ReferenceEquals(pr, profile);
        ActiveProfile = profile;
        // Resets category and filter so every marked program is visible after applying the
        // profile.
        SelectedCategory = "Todas"; PackFilter = "";
        PackStatus = Tr.F("Perfil {0}: {1} programas marcados (lo ya instalado se omite).",
            Tr.T(profile.Name), SelectedCount);
    }

    /// <summary>
    /// Manual selection clears the active profile before changing marks.
    /// </summary>
    [RelayCommand] private void SelectRecommended() { ClearProfile(); foreach (var p in Pack) p.IsSelected = p.App.Recommended && !p.IsInstalled; }
    [RelayCommand] private void SelectNone() { ClearProfile(); foreach (var p in Pack) p.IsSelected = false; }
    private void ClearProfile() { foreach (var pr in Profiles) pr.IsActive = false; ActiveProfile = null; }

    [RelayCommand]
    private void Cancel() => _cts?.Cancel();

    [RelayCommand] private void OpenApps() => ReportSender.OpenUrl("ms-settings:appsfeatures");
    [RelayCommand]
    private void GetWinget()
    {
        // Falls back to the web page of the same product when the Store link cannot be opened.
        if (!ReportSender.OpenUrl("ms-windows-store://pdp/?ProductId=9NBLGGH4NNS1"))
            ReportSender.OpenUrl("https://apps.microsoft.com/detail/9NBLGGH4NNS1");
        _wingetChecked = false;
    }
    /// <summary>
    /// Installed items are excluded, so the count matches what InstallPackAsync would actually
    /// install.
    /// </summary>
    public int SelectedCount => Pack.Count(p => p.IsSelected && !p.IsInstalled);
    public string SelectedText => Tr.F("{0} seleccionados", SelectedCount);
    public string InstallButtonText => Tr.F("Instalar ({0})", SelectedCount);
    public int InstalledCount => Pack.Count(p => p.IsInstalled);
    /// <summary>
    /// The visible count depends on the IsVisible flags that ApplyFilter sets.
    /// </summary>
    public string ResultsText => Tr.F("{0} programas · {1} ya instalados", Pack.Count(p => p.IsVisible), InstalledCount);
}
