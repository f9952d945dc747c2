/*
 * Runs the technician's tools page. It drives the CPU, disk, memory, slowdown and GPU tests,
 * builds the PDF or HTML report and the equipment sheet and labels, keeps a history of saved
 * revisions, and handles update checks and license activation. Live data is read through the
 * delegates given to the constructor and the settable delegate properties, always at the moment
 * they are needed. Each test keeps its last result in an observable property, and
 * BuildFullReportAsync copies those results into the report. Each long-running operation sets its
 * own busy flag, and for most of them that flag disables the start command while it runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using MiviRix.Core.Events;
using MiviRix.Core.Hardware;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Herramientas del técnico: prueba de estrés de la CPU y generación del informe PDF del equipo.
/// </summary>
public sealed partial class ToolsViewModel : PageViewModel
{
    /// <summary>
    /// Returns the most recent hardware snapshot, or null before the first reading. It is called at
    /// each use instead of being cached, so every read sees current values.
    /// </summary>
    private readonly Func<HardwareSnapshot?> _latest;
    private readonly Func<SystemSpecs?> _specs;
    /// <summary>
    /// Changes the sensor reading interval. SetRefresh and ApplySavedRefresh call it.
    /// </summary>
    private readonly Action<TimeSpan> _setInterval;
    private readonly Func<SecurityStatus?> _security;
    /// <summary>
    /// Non-null only while a stress test is running. CancelStress uses a null-conditional call, so
    /// cancelling with no test running does nothing.
    /// </summary>
    private CancellationTokenSource? _stressCts;

    /// <summary>Lo que el programa está controlando ahora mismo (ventilador, reinicio del turbo...),
    /// para el informe técnico.</summary>
    public Func<IReadOnlyList<LiveAlert>> ActiveAlerts { get; set; } = () => [];

    /// <summary>Datos del apartado Salud: red y servicios de Windows (para la ficha técnica y el informe).</summary>
    public Func<HealthExtras?> Extras { get; set; } = () => null;

    /// <summary>Acciones que el técnico ha hecho en esta reparación (para el informe).</summary>
    public Func<IReadOnlyList<ReportAction>> RepairsForReport { get; set; } = () => [];

    /// <summary>
    /// Only stores the delegates and calls none of them, so the view model can be built before the
    /// first hardware reading exists.
    /// </summary>
    public ToolsViewModel(Func<HardwareSnapshot?> latest, Func<SystemSpecs?> specs,
        Action<TimeSpan> setInterval, Func<SecurityStatus?> security)
    {
        _latest = latest;
        _specs = specs;
        _setInterval = setInterval;
        _security = security;
    }

    public override string Title => "Herramientas";
    public override string Glyph => "\uE90F";

    // --- Prueba de estrés de la CPU -------------------------------------------------------

    [ObservableProperty] private int _stressSeconds = 60;
    /// <summary>
    /// Raises CanExecuteChanged on StartStressCommand, so CanStartStress is checked again and the
    /// start button is disabled for the whole run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartStressCommand))]
    private bool _isStressRunning;
    [ObservableProperty] private double _stressProgress;
    [ObservableProperty] private string _stressStatus = "Mide cuánto aguanta la refrigeración bajo carga máxima y cuánto baja la velocidad. No toca ningún valor del equipo.";
    [ObservableProperty] private string _stressLiveTemp = "—";
    [ObservableProperty] private string _stressLiveScore = "—";
    [ObservableProperty] private StressTestResult? _lastStressResult;

    /// <summary>
    /// The view passes the duration as a string. Text that is not a number is ignored and the
    /// previous value stays. Any integer is accepted as it is, so "120" sets 120 seconds.
    /// </summary>
    [RelayCommand]
    private void SetStressDuration(string seconds)
    {
        if (int.TryParse(seconds, out var sec))
            StressSeconds = sec;
    }

    [RelayCommand(CanExecute = nameof(CanStartStress))]
    private async Task StartStressAsync()
    {
        // The running flag is set before anything is awaited, so the start command is already
        // disabled when control goes back to the UI.
        IsStressRunning = true;
        StressProgress = 0;
        StressStatus = $"Ejecutando prueba de {StressSeconds} s en {Environment.ProcessorCount} hilos...";
        _stressCts = new CancellationTokenSource();
        // Progress<T> captures the UI synchronization context where it is created, so this
        // callback runs on the UI thread and may set bound properties. A fraction of 0.25 shows as
        // 25. The temperature comes from the latest snapshot, not from the progress report.
        var progress = new Progress<StressProgress>(p =>
        {
            StressProgress = p.Fraction * 100;
            StressLiveScore = $"{p.CurrentScore:0.0} Mops/s";
            StressLiveTemp = Fmt.Temp(_latest()?.Cpu.PackageTemperature);
        });
        try
        {
            // The snapshot delegate is also passed to the test, so the test can sample sensor data
            // on its own while it runs.
            LastStressResult = await new CpuStressTest().RunAsync(
                TimeSpan.FromSeconds(StressSeconds), _latest, progress, _stressCts.Token);
            StressStatus = LastStressResult.Verdict;
            // The bar is set to full only once a result has arrived.
            StressProgress = 100;
        }
        catch (Exception ex)
        {
            // Any exception ends up here, including one raised through the cancellation token.
            // LastStressResult is not assigned in that case, so it keeps the previous run's result
            // for the report.
            StressStatus = "Error en la prueba: " + ex.Message;
        }
        finally
        {
            // The source is disposed and set to null, so a later CancelStress finds null and does
            // not touch a disposed source.
            IsStressRunning = false;
            _stressCts.Dispose();
            _stressCts = null;
        }
    }

    private bool CanStartStress() => !IsStressRunning;

    [RelayCommand]
    private void CancelStress()
    {
        // Only signals the token. StartStressAsync sets the final status and clears the running
        // flag when the test actually stops.
        _stressCts?.Cancel();
        StressStatus = "Cancelando...";
    }

    // --- Informe PDF ----------------------------------------------------------------------

    /// <summary>Aviso de que el programa está en un pendrive y los datos se guardan en él.</summary>
    public string? PortableText => PortableMode.IsActive
        ? $"Modo pendrive ({PortableMode.DriveName}): ajustes, historial e informes se guardan en el USB ({PortableMode.ReportsFolder})."
        : null;

    /// <summary>Adaptador para el radio de elegir carpeta de destino.</summary>
    public bool SaveToDownloads { get => !SaveToDesktop; set => SaveToDesktop = !value; }

    /// <summary>Cliente del equipo (sale en la cabecera del informe).</summary>
    [ObservableProperty] private string _customerName = "";

    /// <summary>Técnico que realiza la reparación (sale en la cabecera del informe).</summary>
    [ObservableProperty] private string _technicianName = "";

    /// <summary>Observaciones del técnico (sale en la cabecera del informe).</summary>
    [ObservableProperty] private string _reportNotes = "";

    /// <summary>Informe técnico (se recuerda en los ajustes).</summary>
    [ObservableProperty] private bool _technicalReport;

    /// <summary>
    /// The generator calls this on every change. It stores the choice as "si" or "no" so that it is
    /// remembered in the settings.
    /// </summary>
    partial void OnTechnicalReportChanged(bool value) => AppSettings.Set("informe_tecnico", value ? "si" : "no");
    [ObservableProperty] private string _reportStatus = "Puedes rellenar el cliente y generar el informe PDF para entregarlo.";

    /// <summary>
    /// CanWork reads this flag for all four report commands, so none of them can start while a
    /// report is being saved.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand), nameof(GenerateHtmlCommand), nameof(GenerateFullPdfCommand), nameof(GenerateBasicPdfCommand))]
    private bool _isBusy;

    /// <summary>
    /// Stays empty until the first successful save. It holds the HTML path when an HTML report was
    /// produced. ShowLastPdf checks its length.
    /// </summary>
    [ObservableProperty] private string _lastPdfPath = "";

    [ObservableProperty] private bool _saveToDesktop;

    /// <summary>
    /// ReportSender.Destination is shared state that ReportSender uses when saving, so it is kept
    /// in step with the radio choice. SaveToDownloads has no field of its own and is computed from
    /// this one, so its change is raised by hand.
    /// </summary>
    partial void OnSaveToDesktopChanged(bool value)
    {
        ReportSender.Destination = value ? ReportDestination.Escritorio : ReportDestination.Descargas;
        OnPropertyChanged(nameof(SaveToDownloads));
    }

    public string CompanyPhone => "+34 600 000 000";
    public string CompanyEmail => "soporte@empresa.example";

    /// <summary>
    /// An empty reason, PDF output, and ReportKind.Segun, which keeps whatever TechnicalReport is
    /// set to.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanWork))]
    private Task GeneratePdfAsync() => SaveReportAsync("", false, ReportKind.Segun);

    [RelayCommand(CanExecute = nameof(CanWork))]
    private Task GenerateFullPdfAsync() => SaveReportAsync("", false, ReportKind.Completo);

    [RelayCommand(CanExecute = nameof(CanWork))]
    private Task GenerateBasicPdfAsync() => SaveReportAsync("", false, ReportKind.Basico);

    /// <summary>
    /// Same as the PDF command, but asks ReportSender for HTML output.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanWork))]
    private Task GenerateHtmlAsync() => SaveReportAsync("", true, ReportKind.Segun);

    /// <summary>Lo que va en el informe: según los ajustes, con todo, o solo lo básico.</summary>
    public enum ReportKind { Segun, Completo, Basico }

    /// <summary>Genera el informe y lo guarda en la carpeta elegida. Si Windows no deja guardar allí
    /// (protección contra ransomware), avisa de dónde se ha guardado.</summary>
    public async Task SaveReportAsync(string reason, bool html,
        ReportKind kind = ReportKind.Segun)
    {
        // The full report is built before IsBusy is set. If no snapshot or specs exist yet, it
        // returns null with BuildReport's message already shown. Building also stores a revision
        // in the history, even if the save below fails.
        var report = await BuildFullReportAsync(reason);
        if (report == null) return;
        // The with expression copies the record and changes only the two flags. Completo forces
        // the technical content on and the basic mode off, Basico does the opposite, and Segun
        // leaves both as BuildReport set them.
        if (kind == ReportKind.Completo) report = report with { Technical = true, Basic = false };
        else if (kind == ReportKind.Basico) report = report with { Technical = false, Basic = true };

        IsBusy = true;
        ReportStatus = html ? "Generando el informe HTML..." : "Generando el PDF...";
        try
        {
            // Returns the path actually written, whether it is a PDF, and the PDF error text used
            // when it fell back to HTML.
            var (path, isPdf, pdfError) = await ReportSender.SaveAsync(report, html);
            LastPdfPath = path;
            // The destination folder that was chosen. The prefix test below compares
            // case-insensitively because Windows paths are case-insensitive.
            var chosen = ReportSender.FolderOf(ReportSender.Destination);
            var note = "";
            // This note appears only when a PDF was requested and an HTML file was produced
            // instead. An explicit HTML request never gets it.
            if (!html && !isPdf)
                note += "No se pudo crear el PDF (" + pdfError + "); se ha generado el informe en HTML." + "\n\n";
            // If the saved path is not under the chosen folder, for example the desktop was chosen
            // and the file ended up elsewhere, a note explains that Windows redirected it.
            if (!path.StartsWith(chosen, StringComparison.OrdinalIgnoreCase))
                note += "Windows no ha permitido guardar en la carpeta elegida (protección contra ransomware); se ha guardado en otra.\n\n";

            ReportStatus = "Informe guardado en " + path;
            ReportSender.ShowInFolder(path);
            // The notes are placed before the instructions, and the whole text goes through Tr.T
            // as one string.
            System.Windows.MessageBox.Show(Tr.T(note + ReportSender.Instructions(path)),
                Tr.T("MiviRix - Informe listo"),
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            // The error is logged and shown only in the status line, with no dialog.
            App.Log(ex);
            ReportStatus = "No se ha podido generar el informe: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanWork() => !IsBusy;

    /// <summary>Copia un valor (UUID de la BIOS...) al portapapeles desde la propia ficha.</summary>
    [RelayCommand]
    private void CopyText(string? text)
    {
        // Null or empty text is ignored. If the clipboard call throws, the error is logged and the
        // status stays unchanged.
        if (string.IsNullOrEmpty(text)) return;
        try
        {
            System.Windows.Clipboard.SetText(text);
            ReportStatus = "Copiado: " + text;
        }
        catch (Exception ex) { App.Log(ex); }
    }

    /// <summary>
    /// Opens the ransomware protection page of Windows Security through its URI scheme.
    /// </summary>
    [RelayCommand]
    private void OpenRansomwareSettings() => ReportSender.OpenUrl("windowsdefender://ransomwareprotection");

    [RelayCommand]
    private void ShowLastPdf()
    {
        // With no report saved yet, it opens the current destination folder instead.
        if (LastPdfPath.Length > 0) ReportSender.ShowInFolder(LastPdfPath);
        else ReportSender.OpenUrl(ReportSender.FolderOf(ReportSender.Destination));
    }

    /// <summary>Construye el informe completo con todo el diagnóstico, sin guardarlo en el historial.</summary>
    internal Task<DiagnosticReport?> BuildForDiagnosticsAsync(string reason)
        => BuildFullReportAsync(reason, false);

    /// <summary>Informe con todo el diagnóstico. Lo compara con la última revisión guardada del mismo equipo
    /// y, si se pide, lo guarda en el historial.</summary>
    private async Task<DiagnosticReport?> BuildFullReportAsync(string reason, bool saveHistory = true)
    {
        // Null when the first reading is not ready. BuildReport has already set the status
        // message.
        var report = BuildReport();
        if (report == null) return null;
        // The device inventory runs on the thread pool, away from the UI thread. Any exception
        // becomes an empty list, so the report is still produced without devices.
        var devices = await Task.Run<IReadOnlyList<DeviceCategory>>(() =>
        {
            try { return DeviceInventory.Collect(report.Specs, report.Snapshot); }
            catch { return []; }
        });
        // Null until the health page has read its data. Network, system and office are then left
        // null in the report.
        var extras = Extras();
        var full = report with
        {
            Reason = reason,
            ActiveAlerts = ActiveAlerts(),
            Devices = devices,
            Network = extras?.Network,
            System = extras?.System,
            Office = extras?.Office,
            DiskBenchmark = LastDiskResult,
            MemoryTest = LastMemoryResult,
            Throttle = LastThrottle,
            WindowsErrors = EventDoctor.Last ?? await Task.Run(() => EventDoctor.Analyze(30, null)),
            GpuStress = LastGpuSection,
        };
        try
        {
            // The history match is the first stored record with the same computer name and, when
            // the current serial is not empty, the same serial. With an empty serial, for example,
            // any record with the same name matches.
            var record = EquipmentHistory.FromReport(full);
            var previous = EquipmentHistory.Load(HistoryFolder)
                .Select(x => x.Item2)
                .FirstOrDefault(x => x.ComputerName == record.ComputerName
                    && (record.Serial.Length == 0 || x.Serial == record.Serial));
            // Comparison is set only when an earlier revision was found. A first visit has none.
            if (previous != null)
                full = full with { Comparison = EquipmentHistory.Compare(previous, record) };
            if (saveHistory)
                EquipmentHistory.Save(HistoryFolder, record);
            // The list is reloaded even when nothing was saved, so the view shows the current
            // files.
            LoadHistory();
        }
        catch (Exception ex)
        {
            // History errors are logged and do not stop the report, which is then returned without
            // a comparison.
            App.Log(ex);
        }
        return full;
    }

    /// <summary>Temperaturas de la sesión, para incluirlas en el informe gráficamente.</summary>
    public Func<IReadOnlyList<TempPoint>> TempHistorySource { get; set; } = () => [];

    /// <summary>
    /// Builds the base report from the form fields and live readings, without devices, extras or
    /// test results other than the CPU stress test. BuildFullReportAsync and CompareWithSelected
    /// start from it.
    /// </summary>
    private DiagnosticReport? BuildReport()
    {
        var snap = _latest();
        var specs = _specs();
        if (snap == null || specs == null)
        {
            // Returning null tells both callers to stop. This status line is the only feedback the
            // user gets.
            ReportStatus = "Espera unos segundos a que termine la primera lectura del equipo.";
            return null;
        }
        // The customer, technician and notes are trimmed, so text made only of spaces leaves them
        // empty.
        return new DiagnosticReport
        {
            Product = "MiviRix",
            ProductVersion = AppInfo.Version,
            Customer = CustomerName.Trim(),
            Repairs = RepairsForReport(),
            Technical = TechnicalReport,
            Technician = TechnicianName.Trim(),
            Notes = ReportNotes.Trim(),
            Specs = specs,
            Snapshot = snap,
            StressTest = LastStressResult,
            Security = _security(),
            TempHistory = TempHistorySource(),
        };
    }

    // --- Instalación del driver de sensores -----------------------------------------------

    [ObservableProperty] private bool _driverInstalled;
    [ObservableProperty] private bool _isElevated;
    /// <summary>
    /// Raises CanExecuteChanged on InstallDriverCommand, so CanInstallDriver blocks a second
    /// install while one is running.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(InstallDriverCommand))]
    private bool _isInstallingDriver;
    [ObservableProperty] private string _driverStatus = "MiviRix usa el driver PawnIO para leer temperaturas y frecuencias de la CPU y las placas.";

    [RelayCommand(CanExecute = nameof(CanInstallDriver))]
    private async Task InstallDriverAsync()
    {
        // The busy flag is set before awaiting, so the install button is disabled during the
        // download and install.
        IsInstallingDriver = true;
        DriverStatus = "Instalando el driver de sensores (PawnIO) desde el repositorio oficial...";
        var (ok, message) = await DriverSupport.InstallPawnIoAsync();
        DriverStatus = message;
        // The installed state is read again from the system instead of being taken from the result
        // flag.
        DriverInstalled = DriverSupport.IsPawnIoInstalled();
        // The flag is cleared before the website may be opened, so the button is enabled again by
        // then.
        IsInstallingDriver = false;
        // Si no ha podido, abre la página con las instrucciones.
        if (!ok && !DriverInstalled)
            DriverSupport.OpenPawnIoWebsite();
    }

    private bool CanInstallDriver() => !IsInstallingDriver;

    // --- Refresco de lectura --------------------------------------------------------------

    [ObservableProperty] private int _refreshMs = 1000;
    /// <summary>
    /// These four properties back the refresh radio buttons. Only an exact value matches, so a
    /// stored 750 leaves all four false.
    /// </summary>
    public bool Refresh500 => RefreshMs == 500;
    public bool Refresh1000 => RefreshMs == 1000;
    public bool Refresh2000 => RefreshMs == 2000;
    public bool Refresh5000 => RefreshMs == 5000;

    /// <summary>
    /// The four radio properties are computed from RefreshMs, so each one has to be raised here to
    /// update the bindings.
    /// </summary>
    partial void OnRefreshMsChanged(int value)
    {
        OnPropertyChanged(nameof(Refresh500));
        OnPropertyChanged(nameof(Refresh1000));
        OnPropertyChanged(nameof(Refresh2000));
        OnPropertyChanged(nameof(Refresh5000));
    }

    /// <summary>Aplica el refresco guardado (lo lee la ventana al arrancar) sin volver a guardarlo.</summary>
    public void ApplySavedRefresh() => _setInterval(TimeSpan.FromMilliseconds(RefreshMs));

    [RelayCommand]
    private void SetRefresh(string ms)
    {
        // Text that is not a number is ignored, so the setting, the stored value and the timer all
        // stay unchanged.
        if (!int.TryParse(ms, out var value))
            return;
        // The order is: update the radio state, store the value in the settings, then apply the
        // new interval to the reading timer.
        RefreshMs = value;
        AppSettings.Set("refresco", value.ToString());
        _setInterval(TimeSpan.FromMilliseconds(value));
    }

    public string VersionText => "MiviRix " + AppInfo.Version;

    // --- Ficha y etiquetas del equipo -----------------------------------------------------

    [ObservableProperty] private string _sheetStatus = "";
    /// <summary>
    /// "small", "large" and "sheet" select those formats. Any other value, including the default
    /// "card", is handled as the card label by RefreshPreviewAsync and SavePreview.
    /// </summary>
    [ObservableProperty] private string _previewKind = "card";
    [ObservableProperty] private System.Windows.Media.ImageSource? _sheetPreview;
    [ObservableProperty] private string _previewInfo = "";
    [ObservableProperty] private bool _isPreviewing;
    [ObservableProperty] private double _previewHeight;
    /// <summary>
    /// Makes EnsureSheetPreview create the first preview only once.
    /// </summary>
    private bool _previewLoaded;
    /// <summary>
    /// Incremented for each preview request. A result is shown only while its captured number is
    /// still the current one.
    /// </summary>
    private int _previewVersion;

    /// <summary>
    /// Fire-and-forget refresh. RefreshPreviewAsync catches its own exceptions, so none are lost on
    /// the discarded task.
    /// </summary>
    partial void OnPreviewKindChanged(string value) => _ = RefreshPreviewAsync();

    /// <summary>Ficha del equipo para etiquetas.</summary>
    private PcSheet? BuildSheet()
    {
        // The sheet needs specs. Storage alone is optional and falls back to an empty list below.
        var specs = _specs();
        if (specs == null)
        {
            SheetStatus = Tr.T("Todavía se están leyendo los datos del equipo. Prueba en unos segundos.");
            return null;
        }
        // Disks come from the latest snapshot, or an empty list before the first reading.
        return PcSheet.Collect(specs, _latest()?.Storage ?? []);
    }

    /// <summary>
    /// The kind text is used both as the translated start of the file name and as the caption. The
    /// make callback turns the sheet into the PDF bytes.
    /// </summary>
    private void SaveSheet(string kind, Func<PcSheet, byte[]> make)
    {
        var sheet = BuildSheet();
        if (sheet == null) return;
        try
        {
            // The folder is taken from SaveToDesktop directly. The name joins the translated kind,
            // the computer name and today's date in yyyy-MM-dd form, so a second save of the same
            // kind on the same day overwrites the first file.
            var path = System.IO.Path.Combine(ReportSender.FolderOf(SaveToDesktop ? ReportDestination.Escritorio : ReportDestination.Descargas),
                $"{Tr.T(kind)} {sheet.ComputerName} {DateTime.Now:yyyy-MM-dd}.pdf");
            File.WriteAllBytes(path, make(sheet));
            // The saved PDF is opened right away with its default handler.
            ReportSender.OpenUrl(path);
            SheetStatus = Tr.F("Guardado en {0}", path);
        }
        catch (Exception ex)
        {
            App.Log(ex);
            SheetStatus = Tr.F("No se ha podido crear el PDF: {0}", ex.Message);
        }
    }

    /// <summary>
    /// These four commands differ only in the caption and in the PcSheet method that produces the
    /// bytes.
    /// </summary>
    [RelayCommand]
    private void SheetPdf() => SaveSheet("Ficha del equipo", s => s.Pdf());

    [RelayCommand]
    private void SheetLabelSmall() => SaveSheet("Etiqueta pequeña", s => s.LabelSmall());

    [RelayCommand]
    private void SheetLabelLarge() => SaveSheet("Etiqueta grande", s => s.LabelLarge());

    [RelayCommand]
    private void SheetLabelCard() => SaveSheet("Etiqueta ficha", s => s.LabelCard());

    /// <summary>Se llama al entrar en la página; genera la primera vista previa.</summary>
    public void EnsureSheetPreview()
    {
        // Nothing happens when the preview was already created or the specs are not ready. The
        // flag is not set in the second case, so a later call can still create the preview.
        if (_previewLoaded || _specs() == null)
            return;
        _previewLoaded = true;
        _ = RefreshPreviewAsync();
    }

    [RelayCommand]
    private void ShowPreview(string? kind)
    {
        if (kind == null) return;
        // Clicking the current kind forces a refresh. Choosing a new kind sets PreviewKind, and
        // its change handler does the refresh, so each click produces exactly one refresh.
        if (PreviewKind == kind) _ = RefreshPreviewAsync();   // si ya está elegida, refresca
        else PreviewKind = kind;
    }

    /// <summary>Muestra en la ventana exactamente lo que se descargaría. Solo recalcula al cambiar de tipo o pulsar
    /// el botón, para no regenerar la imagen cada segundo (y no parpadear) ni saturar el PC.
    /// Si se pide otra mientras se genera, gana la última.</summary>
    private async Task RefreshPreviewAsync()
    {
        // Specs, storage and kind are captured on the UI thread before Task.Run, so the background
        // work does not read view model state.
        var specs = _specs();
        if (specs == null)
        {
            PreviewInfo = Tr.T("Todavía se están leyendo los datos del equipo. Prueba en unos segundos.");
            return;
        }
        var storage = _latest()?.Storage ?? [];
        var kind = PreviewKind;
        // For example, two quick clicks get numbers 1 and 2. If the first render finishes after
        // the second has started, its number no longer matches and its image is discarded.
        var version = ++_previewVersion;
        IsPreviewing = true;
        try
        {
            // Building and rendering the sheet runs on the thread pool, so the window stays
            // responsive. The switch uses the same kind mapping as SavePreview, with card as the
            // fallback.
            var png = await Task.Run(() =>
            {
                var sheet = PcSheet.Collect(specs, storage);
                return kind switch
                {
                    "small" => PcSheet.PreviewPng(sheet.SmallDocument(), 400),
                    "large" => PcSheet.PreviewPng(sheet.LargeDocument(), 260),
                    "sheet" => PcSheet.PreviewPng(sheet.SheetDocument(), 110),
                    _ => PcSheet.PreviewPng(sheet.CardDocument(), 220),
                };
            });
            if (version != _previewVersion)
                return;   // se ha pedido otra mientras tanto; gana esa
            // OnLoad decodes the whole image during EndInit, so the memory stream is no longer
            // needed afterwards. Freeze makes the bitmap immutable, which WPF needs before it can
            // be used on other threads.
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(png);
            bitmap.EndInit();
            bitmap.Freeze();
            // Etiquetas: el margen exterior casi blanco se hace transparente para que no tape el fondo
            // de la página. La hoja A4 se muestra tal cual.
            SheetPreview = kind == "sheet" ? bitmap : TransparentOutside(bitmap);
            // Pairs a display height with a translated caption for each kind, using the same
            // mapping and the same card fallback as the render above.
            var (height, label) = kind switch
            {
                "small" => (230d, Tr.T("Etiqueta pequeña · 62 x 29 mm (impresoras de etiquetas Brother / Dymo)")),
                "large" => (300d, Tr.T("Etiqueta grande · 100 x 62 mm")),
                "sheet" => (520d, Tr.T("Ficha del equipo · A4")),
                _ => (440d, Tr.T("Etiqueta ficha · 80 x 110 mm")),
            };
            PreviewHeight = height;
            PreviewInfo = label;
        }
        catch (Exception ex)
        {
            App.Log(ex);
            PreviewInfo = Tr.F("No se ha podido crear la vista previa: {0}", ex.Message);
        }
        finally
        {
            // Only the newest request clears the flag. An older request that was superseded leaves
            // the indicator on for the request still in progress.
            if (version == _previewVersion) IsPreviewing = false;
        }
    }

    /// <summary>Hace transparente lo que está conectado con el borde de la imagen (en tonos casi blancos).</summary>
    private static System.Windows.Media.Imaging.BitmapSource TransparentOutside(System.Windows.Media.Imaging.BitmapSource src)
    {
        // Converts the image to Bgra32, which has four bytes per pixel in blue, green, red, alpha
        // order, so a row is width times four bytes long.
        var bgra = new System.Windows.Media.Imaging.FormatConvertedBitmap(src, System.Windows.Media.PixelFormats.Bgra32, null, 0);
        int w = bgra.PixelWidth, h = bgra.PixelHeight;
        int stride = w * 4;
        var px = new byte[h * stride];
        bgra.CopyPixels(px, stride, 0);
        // A pixel counts as near-white when blue, green and red are all above 235 and it is not
        // already fully transparent.
        bool White(int i) => px[i] > 235 && px[i + 1] > 235 && px[i + 2] > 235 && px[i + 3] > 0;

        // A flood fill that starts at the four corners and uses an explicit stack instead of
        // recursion, so a large uniform margin cannot overflow the call stack.
        var visited = new bool[w * h];
        var stack = new Stack<int>();
        // The four corner indexes. For a 4 by 3 image they are 0, 3, 8 and 11.
        int[] corners = { 0, w - 1, (h - 1) * w, h * w - 1 };
        foreach (var c in corners) stack.Push(c);
        while (stack.Count > 0)
        {
            var p = stack.Pop();
            if (visited[p]) continue;
            visited[p] = true;
            var i = p * 4;
            // A pixel that is not white stops the fill. White areas inside the label that are cut
            // off from the edge by a border stay opaque.
            if (!White(i)) continue;
            px[i] = px[i + 1] = px[i + 2] = px[i + 3] = 0;
            // The x and y checks stop the fill from wrapping. A pixel on the left edge does not
            // step to the last pixel of the row above.
            int x = p % w, y = p / w;
            if (x > 0) stack.Push(p - 1);
            if (x < w - 1) stack.Push(p + 1);
            if (y > 0) stack.Push(p - w);
            if (y < h - 1) stack.Push(p + w);
        }
        // The new bitmap keeps the source DPI, so it shows at the same size as the original.
        var result = System.Windows.Media.Imaging.BitmapSource.Create(w, h, src.DpiX, src.DpiY,
            System.Windows.Media.PixelFormats.Bgra32, null, px, stride);
        result.Freeze();
        return result;
    }

    [RelayCommand]
    private void SavePreview()
    {
        // Saves the format currently shown, with the same card fallback as the preview.
        switch (PreviewKind)
        {
            case "small": SheetLabelSmall(); break;
            case "large": SheetLabelLarge(); break;
            case "sheet": SheetPdf(); break;
            default: SheetLabelCard(); break;
        }
    }

    [RelayCommand]
    private void SheetCopy()
    {
        var sheet = BuildSheet();
        if (sheet == null) return;
        try
        {
            // ToText gives a plain-text form of the sheet. A clipboard error is logged and its
            // message is shown as the status.
            System.Windows.Clipboard.SetText(sheet.ToText());
            SheetStatus = Tr.T("Ficha copiada como texto: pegala donde quieras (Ctrl+V).");
        }
        catch (Exception ex) { App.Log(ex); SheetStatus = ex.Message; }
    }

    // --- Test de disco --------------------------------------------------------------------

    public HardwareSnapshot? LatestSnapshot => _latest();

    /// <summary>
    /// Holds the display text from Drives. Its first two characters are used as the drive letter.
    /// </summary>
    [ObservableProperty] private string? _selectedDrive;
    [ObservableProperty] private int _diskTestSizeMb = 1024;
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartDiskTestCommand))]
    private bool _isDiskTestRunning;
    [ObservableProperty] private double _diskTestProgress;
    [ObservableProperty] private string _diskTestStatus = "Escribe y lee un archivo temporal en la unidad elegida y mide la velocidad real (no la teórica del fabricante) y la integridad. El archivo se borra al terminar.";
    [ObservableProperty] private DiskBenchmarkResult? _lastDiskResult;
    private CancellationTokenSource? _diskCts;

    public System.Collections.ObjectModel.ObservableCollection<string> Drives { get; } = [];

    /// <summary>Rellena las unidades del PC en el selector del test de disco.</summary>
    public void LoadDrives()
    {
        // Only fixed and removable drives that are ready are listed, so empty card readers and
        // optical drives without media are left out.
        Drives.Clear();
        foreach (var d in DriveInfo.GetDrives()
            .Where(d => d.IsReady && d.DriveType is DriveType.Fixed or DriveType.Removable))
        {
            var label = string.IsNullOrWhiteSpace(d.VolumeLabel) ? "" : " " + d.VolumeLabel;
            // The free bytes are divided by 1024 three times and shown without decimals. A drive
            // "D:\" named "Datos" shows as "D: Datos · 120 GB libres".
            Drives.Add($"{d.Name.TrimEnd('\\')}{label} · {d.AvailableFreeSpace / 1024.0 / 1024 / 1024:0} GB libres");
        }
        if (SelectedDrive == null)
        {
            // Prefers the C: drive, then the first drive listed, and stays null when no drive
            // qualifies.
            SelectedDrive = Drives.FirstOrDefault(x => x.StartsWith("C:")) ?? Drives.FirstOrDefault();
        }
    }

    [RelayCommand]
    private void SetDiskTestSize(string mb)
    {
        // Text that is not a number keeps the previous test size.
        if (int.TryParse(mb, out var size))
            DiskTestSizeMb = size;
    }

    [RelayCommand(CanExecute = nameof(CanStartDiskTest))]
    private async Task StartDiskTestAsync()
    {
        if (SelectedDrive == null) return;
        // The first two characters of the display text plus a backslash, so "D: Datos · ..."
        // becomes "D:\".
        string drive = SelectedDrive[..2] + "\\";

        // The free space in MB is compared with twice the test size. A 1024 MB test needs 2048 MB
        // free. The 2L keeps the multiplication in long arithmetic.
        var freeMb = new DriveInfo(drive).AvailableFreeSpace / 1024 / 1024;
        if (freeMb < DiskTestSizeMb * 2L)
        {
            DiskTestStatus = $"No hay espacio libre suficiente en {drive} para la prueba ({DiskTestSizeMb * 2} MB necesarios).";
            return;
        }

        // The running flag is set only after the space check, so a rejected start never disables
        // the button.
        IsDiskTestRunning = true;
        DiskTestProgress = 0;
        _diskCts = new CancellationTokenSource();
        // Created on the UI thread like the stress test's progress. It shows the phase name
        // reported by the benchmark.
        var progress = new Progress<DiskBenchmarkProgress>(p =>
        {
            DiskTestProgress = p.Fraction * 100;
            DiskTestStatus = p.Phase + "...";
        });
        try
        {
            // En la unidad de Windows el archivo de prueba va a la carpeta temporal;
            // en las demás unidades, a la raíz.
            var systemRoot = Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\";
            // Case-insensitive, so "c:\" matches "C:\". The system drive uses the temp folder, and
            // every other drive uses its root.
            var testFolder = drive.Equals(systemRoot, StringComparison.OrdinalIgnoreCase)
                ? System.IO.Path.GetTempPath() : drive;
            // Drive is overwritten with the drive letter, because the folder tested may be the
            // temp path and not the drive root.
            LastDiskResult = (await new DiskBenchmark().RunAsync(testFolder, DiskTestSizeMb, progress, _diskCts.Token))
                with { Drive = drive };
            DiskTestStatus = LastDiskResult.Verdict;
        }
        catch (OperationCanceledException)
        {
            // Cancellation and access errors get their own messages without logging. Every other
            // error is logged.
            DiskTestStatus = "Prueba cancelada.";
        }
        catch (UnauthorizedAccessException)
        {
            DiskTestStatus = $"Windows no deja escribir en {drive} (permisos o protección contra ransomware). Prueba con otra unidad.";
        }
        catch (Exception ex)
        {
            App.Log(ex);
            DiskTestStatus = "No se ha podido completar la prueba: " + ex.Message;
        }
        finally
        {
            // The bar is set to 100 in every case, including cancellation and failure, and the
            // source is disposed so a later CancelDiskTest finds null.
            IsDiskTestRunning = false;
            _diskCts.Dispose();
            _diskCts = null;
            DiskTestProgress = 100;
        }
    }

    private bool CanStartDiskTest() => !IsDiskTestRunning;

    [RelayCommand]
    private void CancelDiskTest() => _diskCts?.Cancel();

    // --- Test de memoria RAM --------------------------------------------------------------

    [ObservableProperty] private string _memoryTestMode = "normal";
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartMemoryTestCommand))]
    private bool _isMemoryTestRunning;
    [ObservableProperty] private double _memoryTestProgress;
    [ObservableProperty] private string _memoryTestStatus = "Comprueba la memoria con un patrón que detecta errores de escritura (los típicos de un módulo RAM defectuoso).";
    [ObservableProperty] private MemoryTestResult? _lastMemoryResult;
    private CancellationTokenSource? _memCts;

    /// <summary>
    /// A null parameter becomes "normal". Any unknown string also falls into the normal branch of
    /// the switch below.
    /// </summary>
    [RelayCommand]
    private void SetMemoryTestMode(string mode) => MemoryTestMode = mode ?? "normal";

    [RelayCommand(CanExecute = nameof(CanStartMemoryTest))]
    private async Task StartMemoryTestAsync()
    {
        // Free memory from the latest snapshot, or 2 GB when there is no snapshot yet.
        var availableGb = _latest()?.Memory.AvailableGb ?? 2d;
        // With 10 GB free: rapida gives min(1, 5) = 1 GB and one pass, completa gives max(0.5,
        // 7.5) = 7.5 GB and three passes, and normal gives max(0.5, min(5, 8)) = 5 GB and two
        // passes. With 20 GB free, normal is capped at 8 GB.
        var (gb, passes) = MemoryTestMode switch
        {
            "rapida" => (Math.Min(1d, availableGb * 0.5), 1),   // 1 pasada
            "completa" => (Math.Max(0.5, availableGb * 0.75), 3),    // 3 pasadas
            _ => (Math.Max(0.5, Math.Min(availableGb * 0.5, 8d)), 2),  // normal: 2 pasadas
        };
        // Checked after the sizes are computed. Below 0.8 GB nothing starts and the busy flag is
        // never set.
        if (availableGb < 0.8)
        {
            MemoryTestStatus = "Hay muy poca memoria libre: cierra programas y vuelve a intentarlo.";
            return;
        }

        IsMemoryTestRunning = true;
        MemoryTestProgress = 0;
        _memCts = new CancellationTokenSource();
        var progress = new Progress<MemoryTestProgress>(p =>
        {
            MemoryTestProgress = p.Fraction * 100;
            // The error count is added only when it is above zero, with digit grouping from the N0
            // format.
            MemoryTestStatus = p.Phase + (p.ErrorsSoFar > 0 ? $" · {p.ErrorsSoFar:N0} errores" : "");
        });
        try
        {
            LastMemoryResult = await new MemoryTest().RunAsync(gb, passes, progress, _memCts.Token);
            MemoryTestStatus = LastMemoryResult.Verdict;
        }
        catch (OperationCanceledException)
        {
            MemoryTestStatus = "Prueba cancelada.";
        }
        catch (OutOfMemoryException)
        {
            // A failed allocation gets a message that suggests closing programs or using the quick
            // mode, and is not logged.
            MemoryTestStatus = "No se ha podido reservar la memoria para la prueba: cierra programas o usa el modo rápido.";
        }
        catch (Exception ex)
        {
            App.Log(ex);
            MemoryTestStatus = "No se ha podido completar la prueba: " + ex.Message;
        }
        finally
        {
            // Runs on success, cancellation and failure alike, so the start button always comes
            // back and the source is released.
            IsMemoryTestRunning = false;
            _memCts.Dispose();
            _memCts = null;
            MemoryTestProgress = 100;
            GC.Collect(); // libera el bloque de prueba
        }
    }

    private bool CanStartMemoryTest() => !IsMemoryTestRunning;

    [RelayCommand]
    private void CancelMemoryTest() => _memCts?.Cancel();

    // --- Test de GPU (en ventana a parte) -------------------------------------------------

    [ObservableProperty] private int _gpuTestSeconds = 60;
    [ObservableProperty] private string _gpuTestStatus = "Lanza un dibujado 3D acelerado por la tarjeta gráfica y mide los FPS y su estabilidad mientras vigila la temperatura de la GPU.";
    /// <summary>
    /// Feeds the GpuStress part of the report built in BuildFullReportAsync.
    /// </summary>
    [ObservableProperty] private InfoSection? _lastGpuSection;
    /// <summary>
    /// Non-null while the GPU test window is open. StartGpuTest uses it to avoid opening a second
    /// window.
    /// </summary>
    private Windows.GpuStressWindow? _gpuWindow;
    /// <summary>
    /// Completed when the window closes, so RunGpuTestAsync can wait for the test to end.
    /// </summary>
    private TaskCompletionSource? _gpuDone;

    [RelayCommand]
    private void SetGpuTestDuration(string s)
    {
        // Text that is not a number keeps the previous duration.
        if (int.TryParse(s, out var value))
            GpuTestSeconds = value;
    }

    /// <summary>Lanza el test de GPU y devuelve una tarea que termina al cerrarse su ventana.</summary>
    public Task RunGpuTestAsync()
    {
        // If a window is already open, StartGpuTest only brings it to the front. The task returned
        // is then the existing one, so the caller waits for that same window.
        StartGpuTest();
        return _gpuDone?.Task ?? Task.CompletedTask;
    }

    [RelayCommand]
    private void StartGpuTest()
    {
        if (_gpuWindow != null)
        {
            _gpuWindow.Activate();
            return;
        }
        // A new completion source for each window, so each run gets its own task.
        _gpuDone = new TaskCompletionSource();
        // The window gets the snapshot delegate for temperatures and the duration in seconds. Its
        // owner is the main window.
        _gpuWindow = new Windows.GpuStressWindow(_latest, TimeSpan.FromSeconds(GpuTestSeconds))
        {
            Owner = System.Windows.Application.Current.MainWindow,
        };
        GpuTestStatus = "Prueba en marcha en la otra ventana...";
        _gpuWindow.Closed += (_, _) =>
        {
            // When the window has no result, only the state below is reset, and the status and
            // last section keep their previous values.
            var r = _gpuWindow?.Result;
            if (r != null)
            {
                // Shows the verdict, the average FPS and the maximum temperature, or a dash when
                // there is no temperature reading.
                GpuTestStatus = $"{r.Verdict}  FPS medios {r.AverageFps:0}, temperatura máxima {(r.MaxTemperature is double mt ? $"{mt:0} °C" : "—")}.";
                LastGpuSection = new InfoSection
                {
                    Title = "PRUEBA DE ESTRES DE LA GRÁFICA",
                    Subtitle = $"{r.GpuName} · {r.Duration.TotalSeconds:0} s",
                    Rows =
                    [
                        new InfoRow("FPS medios", $"{r.AverageFps:0}"),
                        new InfoRow("Carga media de la GPU", r.AverageLoad is double l ? $"{l:0}%" : "—"),
                        new InfoRow("Temperatura máxima", r.MaxTemperature is double t ? $"{t:0} °C" : "—",
                            r.MaxTemperature >= 92 ? CheckSeverity.Critical : r.MaxTemperature >= 83 ? CheckSeverity.Warning : CheckSeverity.Ok),
                        new InfoRow("Punto caliente máximo", r.MaxHotSpot is double h ? $"{h:0} °C" : "—"),
                        new InfoRow("Resultado", r.Verdict),
                    ],
                };
            }
            // The field is cleared before the task completes, so code waiting on the task can
            // already start a new test. TrySetResult does not throw if the task was already
            // completed.
            _gpuWindow = null;
            _gpuDone?.TrySetResult();
        };
        _gpuWindow.Show();
    }

    // --- Hardware y pruebas ---

    [RelayCommand]
    private void OpenScreenTest() => new Windows.ScreenTestWindow().Show();

    /// <summary>
    /// The input test window is owned by the main window. The screen test window above is opened
    /// without an owner.
    /// </summary>
    [RelayCommand]
    private void OpenInputTest() => new Windows.InputTestWindow
    {
        Owner = System.Windows.Application.Current.MainWindow,
    }.Show();

    /// <summary>
    /// This status is shared by the camera check and the battery report.
    /// </summary>
    [ObservableProperty] private string _cameraStatus = "Comprueba si hay webcam y abre la app Cámara de Windows para verla.";

    [RelayCommand]
    private async Task OpenCameraTestAsync()
    {
        // La consulta a WMI puede tardar; en el hilo principal dejaría la ventana bloqueada.
        var cams = await Task.Run(() =>
        {
            var found = new List<string>();
            try
            {
                // A WMI query for Plug and Play devices of the Camera or Image class. A device
                // whose status is not "OK" gets a note that it has problems.
                using var s = new System.Management.ManagementObjectSearcher(
                    "SELECT Name, Status FROM Win32_PnPEntity WHERE PNPClass='Camera' OR PNPClass='Image'");
                foreach (System.Management.ManagementBaseObject d in s.Get())
                    found.Add($"{d["Name"]}{(d["Status"]?.ToString() == "OK" ? "" : " (con problemas)")}");
            }
            catch { }
            return found;
        });
        CameraStatus = cams.Count == 0
            ? "No se detecta ninguna webcam. Si es un portátil, revisa la tecla o tapa de privacidad de la cámara."
            : "Camara(s) detectada(s): " + string.Join(", ", cams) + ". Se abre la app Cámara de Windows para verla.";
        // The Windows Camera app is opened only when at least one camera was found.
        if (cams.Count > 0)
            ReportSender.OpenUrl("microsoft.windows.camera:");
    }

    [RelayCommand]
    private async Task BatteryReportAsync()
    {
        // A null battery, or no snapshot at all, is treated as a desktop, and nothing is run.
        if (_latest()?.Battery == null)
        {
            CameraStatus = "Este equipo no tiene batería (sobremesa).";
            return;
        }
        // Always saved to the Downloads folder, whatever destination was chosen. The name has a
        // timestamp to the minute.
        var file = Path.Combine(ReportSender.FolderOf(ReportDestination.Descargas),
            $"Informe_bateria_{DateTime.Now:yyyyMMdd_HHmm}.html");
        try
        {
            // Runs powercfg to write the battery report. Success needs exit code 0 and an existing
            // output file.
            var code = await ConsoleTool.RunAsync("powercfg", $"/batteryreport /output \"{file}\"");
            if (code == 0 && File.Exists(file))
            {
                CameraStatus = "Informe de batería guardado en " + file;
                ReportSender.OpenUrl(file);
            }
            else
                CameraStatus = $"powercfg devolvió el código {code}.";
        }
        catch (Exception ex)
        {
            // The error is shown in the status and not logged.
            CameraStatus = "No se ha podido generar el informe de batería: " + ex.Message;
        }
    }

    // --- Superposición de sensores --------------------------------------------------------

    [ObservableProperty] private bool _isOverlayOpen;
    /// <summary>
    /// Non-null while the sensor overlay is open.
    /// </summary>
    private Windows.OverlayWindow? _overlay;

    [RelayCommand]
    private void ToggleOverlay()
    {
        if (_overlay != null)
        {
            // Only closes the window. The Closed handler clears the field and the flag, which also
            // covers the user closing the overlay directly.
            _overlay.Close();
            return;
        }
        _overlay = new Windows.OverlayWindow(_latest);
        _overlay.Closed += (_, _) =>
        {
            _overlay = null;
            IsOverlayOpen = false;
        };
        _overlay.Show();
        IsOverlayOpen = true;
    }

    // --- Histórico de revisiones ----------------------------------------------------------

    public static string HistoryFolder => Path.Combine(App.DataFolder, "Historial");

    /// <summary>
    /// Holds the saved revisions in the order EquipmentHistory.Load returns them.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<HistoryItem> History { get; } = [];
    [ObservableProperty] private HistoryItem? _selectedHistory;
    [ObservableProperty] private string _historyStatus = "";
    /// <summary>
    /// Filled by CompareWithSelected with a single comparison section.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<InfoSectionViewModel> Comparison { get; } = [];

    /// <summary>Recarga el historial del equipo (lo llama la ventana al arrancar).</summary>
    public void LoadHistory()
    {
        // The selected path is remembered, so the same revision stays selected after the reload.
        // If it is gone, the first item is selected.
        var selected = SelectedHistory?.Path;
        History.Clear();
        // Each entry shows the date, the computer name, the customer if there is one, and the
        // health score.
        foreach (var (path, r) in EquipmentHistory.Load(HistoryFolder))
            History.Add(new HistoryItem(path, $"{r.Date:dd/MM/yyyy HH:mm} · {r.ComputerName}{(r.Customer.Length > 0 ? " · " + r.Customer : "")} · salud {r.Score}", r));
        SelectedHistory = History.FirstOrDefault(h => h.Path == selected) ?? History.FirstOrDefault();
        HistoryStatus = History.Count == 0
            ? "Aun no hay revisiones guardadas. Cada vez que generas un informe se guarda una ficha del equipo."
            : $"{History.Count} revision(es) guardada(s).";
    }

    /// <summary>Genera un informe con todo el diagnóstico actual y lo guarda en el histórico.</summary>
    [RelayCommand]
    private async Task SaveHistoryNowAsync()
    {
        // BuildFullReportAsync stores the revision, so here only the confirmation is set. Nothing
        // changes when the first reading is not ready.
        var r = await BuildFullReportAsync("Ficha guardada manualmente");
        if (r != null) HistoryStatus = "Ficha del equipo guardada en el historial.";
    }

    /// <summary>Compara el equipo de ahora con la revisión seleccionada del histórico.</summary>
    [RelayCommand]
    private void CompareWithSelected()
    {
        // Needs a selected revision and a current reading. Otherwise nothing happens.
        if (SelectedHistory == null) return;
        var report = BuildReport();
        if (report == null) return;
        // Red, sistema y Office salen de la última lectura del apartado Salud.
        var extras = Extras();
        // Only the health extras are added. Devices and test results are not needed to build the
        // comparison record.
        report = report with { Network = extras?.Network, System = extras?.System, Office = extras?.Office };
        var current = EquipmentHistory.FromReport(report);
        // Sync updates the bound collection with the single comparison section.
        InfoSectionViewModel.Sync(Comparison, [EquipmentHistory.Compare(SelectedHistory.Record, current)]);
    }

    /// <summary>Etiqueta para pegar en el equipo con los datos y la puntuación.</summary>
    [RelayCommand]
    private void PrintLabel()
    {
        // Nothing happens before the specs have been read.
        var specs = _specs();
        if (specs == null) return;
        try
        {
            // The score comes from the first history entry, or null when the history is empty.
            var pdf = LabelGenerator.Generate(specs.DisplayName, specs.SystemSerial, CustomerName.Trim(),
                DateTimeOffset.Now, History.FirstOrDefault()?.Record.Score);
            // Always saved to Downloads, with the computer name and the date in the file name.
            var path = Path.Combine(ReportSender.FolderOf(ReportDestination.Descargas), $"Etiqueta_{specs.ComputerName}_{DateTime.Now:yyyyMMdd}.pdf");
            File.WriteAllBytes(path, pdf);
            HistoryStatus = "Etiqueta guardada en " + path;
            ReportSender.OpenUrl(path);
        }
        catch (Exception ex)
        {
            App.Log(ex);
            HistoryStatus = "No se ha podido crear la etiqueta: " + ex.Message;
        }
    }

    [RelayCommand]
    private void OpenHistoryFolder()
    {
        // Creates the folder first, so opening it works even before any revision has been saved.
        Directory.CreateDirectory(HistoryFolder);
        ReportSender.OpenUrl(HistoryFolder);
    }

    /// <summary>
    /// Called when the specs arrive. It refreshes the drive list and the history, because both
    /// depend on the machine data being ready.
    /// </summary>
    public override void OnSpecs(SystemSpecs specs)
    {
        LoadDrives();
        LoadHistory();
    }

    // --- Diagnóstico rápido de lentitud por causa ---

    [ObservableProperty] private ThrottleResult? _lastThrottle;
    [ObservableProperty] private string _throttleStatus = "Mide la frecuencia en reposo y con carga y dice quién le pone freno: la refrigeración, la batería, un plan de energía ahorrador, el firmware o un programa.";
    [ObservableProperty] private double _throttleProgress;
    /// <summary>
    /// Not tied to a command's CanExecute. RunThrottleAsync checks it at the start instead.
    /// </summary>
    [ObservableProperty] private bool _isThrottleRunning;
    [ObservableProperty] private string _throttleCauses = "";

    [RelayCommand]
    private async Task RunThrottleAsync()
    {
        // A second click while running returns at once.
        if (IsThrottleRunning) return;
        IsThrottleRunning = true;
        ThrottleProgress = 0;
        ThrottleCauses = "";
        ThrottleStatus = "Midiendo la velocidad en reposo y con carga (unos 10 segundos)...";
        try
        {
            var progress = new Progress<double>(p => ThrottleProgress = p * 100);
            // Passed CancellationToken.None, so this diagnosis cannot be cancelled and runs to the
            // end.
            var result = await ThrottleAnalyzer.RunAsync(LatestSnapshot, progress, CancellationToken.None);
            LastThrottle = result;
            ThrottleStatus = result.Verdict;
            var lines = new List<string>();
            // Causes and steps appear only when there are any. The line with the figures is always
            // added, and the blocks are separated by blank lines.
            if (result.Causes.Count > 0)
                lines.Add("Causas probables:\n- " + string.Join("\n- ", result.Causes));
            if (result.Steps.Count > 0)
                lines.Add("Que hacer:\n- " + string.Join("\n- ", result.Steps));
            // The base, idle and load frequencies in MHz, the Windows performance limit, and the
            // power plan name when there is one.
            lines.Add($"Base {result.BaseMhz:0} MHz · reposo {result.IdleMhz:0} MHz · carga {result.LoadMhz:0} MHz · limite de Windows {result.PerformanceLimitPercent:0}%{(result.PowerPlan.Length > 0 ? " · plan " + result.PowerPlan : "")}");
            ThrottleCauses = string.Join("\n\n", lines);
        }
        catch (Exception ex)
        {
            App.Log(ex);
            ThrottleStatus = "No se ha podido hacer el diagnóstico: " + ex.Message;
        }
        finally
        {
            IsThrottleRunning = false;
        }
    }

    // --- Actualizaciones ------------------------------------------------------------------

    [ObservableProperty] private bool _checkUpdatesOnStart;
    [ObservableProperty] private string _updateStatus = "";
    [ObservableProperty] private bool _isUpdateAvailable;
    [ObservableProperty] private string _updateVersion = "";
    [ObservableProperty] private string _updateNotes = "";
    /// <summary>
    /// Gates both the check and the install command through CanUpdate, so neither can start while
    /// the other is running.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(InstallUpdateCommand), nameof(CheckUpdatesCommand))]
    private bool _isUpdating;
    [ObservableProperty] private double _updateProgress;
    /// <summary>
    /// Non-null only after a check found a newer version. InstallUpdateAsync needs it.
    /// </summary>
    private MiviRix.Core.Tools.UpdateInfo? _update;

    /// <summary>
    /// Stores the startup check preference as "si" or "no".
    /// </summary>
    partial void OnCheckUpdatesOnStartChanged(bool value) => AppSettings.Set("actualizaciones", value ? "si" : "no");

    /// <summary>Aviso discreto en la cabecera cuando hay una versión nueva.</summary>
    [ObservableProperty] private bool _showUpdateBanner;

    /// <summary>Busca actualización al arrancar, en silencio. Si hay una nueva, deja el aviso de la cabecera.</summary>
    public async Task CheckUpdatesAtStartupAsync()
    {
        // Does nothing when the user has turned off checking at startup.
        if (!CheckUpdatesOnStart) return;
        await CheckAsync(silent: true);
        // The banner mirrors the result. If the check failed, IsUpdateAvailable keeps whatever
        // value it had before.
        ShowUpdateBanner = IsUpdateAvailable;
    }

    [RelayCommand]
    private void DismissUpdateBanner() => ShowUpdateBanner = false;

    /// <summary>Muestra el aviso y la sección de actualización sin tocar la red (vista previa de la interfaz).</summary>
    public void ShowUpdateDemo(string version)
    {
        // Sets only the display properties. _update stays as it was, so InstallUpdateAsync does
        // nothing if no real check found an update.
        UpdateVersion = version;
        IsUpdateAvailable = true;
        ShowUpdateBanner = true;
    }

    [RelayCommand(CanExecute = nameof(CanUpdate))]
    private Task CheckUpdatesAsync() => CheckAsync(silent: false);

    private async Task CheckAsync(bool silent)
    {
        // In silent mode the status text is left untouched, and only the availability flags
        // change.
        IsUpdating = true;
        if (!silent) UpdateStatus = "Buscando actualizaciones...";
        try
        {
            // The version of the running assembly, or 1.0 when it has none.
            var current = typeof(App).Assembly.GetName().Version ?? new Version(1, 0);
            // A null result means no newer version. The properties below are filled from it.
            _update = await MiviRix.Core.Tools.Updater.CheckAsync(MiviRix.Core.CompanyInfo.UpdateManifestUrl, current);
            // The time of the last check is stored in the round-trip "O" format, and only after
            // the check succeeded.
            AppSettings.Set("actualizaciones_ultima", DateTime.Now.ToString("O"));
            IsUpdateAvailable = _update != null;
            UpdateVersion = _update?.Version ?? "";
            UpdateNotes = _update?.Notes ?? "";
            UpdateStatus = _update == null
                ? "Tienes la última versión (" + AppInfo.Version + ")."
                : "Hay una versión nueva: " + _update.Version + ".";
        }
        catch (Exception ex)
        {
            // In silent mode the failure is not shown, but it is still reported to diagnostics.
            if (!silent) UpdateStatus = "No se ha podido comprobar (sin internet o el servidor de actualizaciones no está disponible).";
            MiviRix.Core.Diagnostics.Report("actualizaciones", ex);
        }
        finally { IsUpdating = false; }
    }

    [RelayCommand(CanExecute = nameof(CanUpdate))]
    private async Task InstallUpdateAsync()
    {
        // Without a found update there is nothing to download.
        if (_update == null) return;
        IsUpdating = true;
        UpdateStatus = "Descargando la versión " + _update.Version + "...";
        try
        {
            var progress = new Progress<double>(p => UpdateProgress = p * 100);
            var newExe = await MiviRix.Core.Tools.Updater.DownloadAsync(_update,
                Path.Combine(App.DataFolder, "actualizacion"), progress);
            // A null process path throws here, and the catch below shows the error.
            var currentExe = Environment.ProcessPath ?? throw new InvalidOperationException("No se encuentra el ejecutable actual.");
            UpdateStatus = "Comprobando la firma SHA-256...";
            // The downloaded file is checked against the SHA-256 from the manifest before it is
            // installed. Restart and shutdown happen only if this call does not throw.
            MiviRix.Core.Tools.Updater.VerifyAndInstall(newExe, _update.Sha256, currentExe);
            UpdateStatus = "Instalado: MiviRix se cerrará y se abrirá de nuevo.";
            MiviRix.Core.Tools.Updater.Restart(currentExe);
            // The exit flag is set before Shutdown. IsUpdating stays true on success because the
            // application is closing.
            App.ExitRequested = true;
            System.Windows.Application.Current.Shutdown();
        }
        catch (Exception ex)
        {
            App.Log(ex);
            UpdateStatus = "No se ha podido actualizar: " + ex.Message;
            // The busy flag is reset only on failure, so the check and install commands work
            // again.
            IsUpdating = false;
        }
    }

    private bool CanUpdate() => !IsUpdating;

    // --- Licencia -------------------------------------------------------------------------

    [ObservableProperty] private string _licenseKey = "";
    [ObservableProperty] private string _licenseStatus = "";

    /// <summary>
    /// Three cases: no license means the trial text, an expired license shows its end date, and a
    /// valid one shows its end date only when it has one.
    /// </summary>
    internal static string LicenseText(MiviRix.Core.Licensing.LicenseInfo? l) => l == null
        ? "Sin licencia: versión de prueba con todas las funciones."
        : l.IsExpired
            ? $"Licencia {l.Edition} de {l.Name} caducada el {l.Expires}."
            : "Licencia " + l.Edition + " a nombre de " + l.Name + (l.Expires.Length > 0 ? " (válida hasta " + l.Expires + ")." : ".");

    [RelayCommand]
    private void ActivateLicense()
    {
        // Verify returns null for a key that is not valid. The stored key is trimmed, and the
        // input box is cleared only after a successful activation.
        var info = MiviRix.Core.Licensing.License.Verify(LicenseKey);
        if (info == null)
        {
            LicenseStatus = "Clave no válida. Comprueba que está copiada completa.";
            return;
        }
        AppSettings.Set("licencia", LicenseKey.Trim());
        LicenseKey = "";
        LicenseStatus = LicenseText(info);
    }
}
