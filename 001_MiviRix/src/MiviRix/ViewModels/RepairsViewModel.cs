using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core;
using MiviRix.Core.Localization;
using MiviRix.Core.Repairs;
using MiviRix.Core.Usb;

namespace MiviRix.App.ViewModels;

/// <summary>Una reparación ejecutada y su resultado, para el informe.</summary>
public sealed partial class RepairRecord : ObservableObject
{
    public required string Name { get; init; }
    public required string Command { get; init; }
    public required DateTime When { get; init; }
    public required RepairStatus Status { get; init; }
    public required string Message { get; init; }
    /// <summary>Si la incluimos en el informe HTML. Por defecto todas, para poder deseleccionar alguna.</summary>
    [ObservableProperty]
    private bool _includeInReport = true;
}

/// <summary>Una herramienta del catálogo, con el parámetro elegido y el estado de su ejecución.</summary>
public sealed partial class RepairItemViewModel : ObservableObject
{
    private readonly RepairsViewModel _owner;
    private CancellationTokenSource? _cts;
    private readonly System.Text.StringBuilder _log = new();
    private DateTime _lastLogPush;

    public RepairDefinition Def { get; }

    /// <summary>Las letras de unidad disponibles, para elegir la unidad del diagnóstico de discos.</summary>
    public IReadOnlyList<string> DriveOptions { get; } = Array.Empty<string>();
    /// <summary>Los USB detectados, para elegir el que falla al desbloquearlo.</summary>
    [ObservableProperty]
    private IReadOnlyList<UsbDeviceInfo> _usbOptions = Array.Empty<UsbDeviceInfo>();
    [ObservableProperty]
    private UsbDeviceInfo? _selectedUsb;
    /// <summary>
    /// Picking a USB sets the parameter to its InstanceId; clearing the choice leaves an empty
    /// parameter, which CommandLine shows as "…".
    /// </summary>
    partial void OnSelectedUsbChanged(UsbDeviceInfo? value) => Parameter = value?.InstanceId ?? "";

    /// <summary>El parámetro elegido; se interpola en el comando, así el técnico ve exactamente
    /// el comando que se ejecutará.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CommandLine))]
    private string _parameter = "";

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RunCommand)), NotifyPropertyChangedFor(nameof(IsIdle))]
    private bool _isRunning;

    /// <summary>Avance 0–100 si el comando lo informa (SFC, DISM); <c>null</c> = indeterminado.</summary>
    [ObservableProperty]
    private double? _progress;
    partial void OnProgressChanged(double? value)
    {
        // Only known values reach the tracker; null (indeterminate, also set by Begin and End) is
        // never reported.
        if (value is { } v) Tracker.Report(v, null);
    }

    /// <summary>Seguimiento de tiempo y velocidad, como en copia y borrado.</summary>
    public ProgressTracker Tracker { get; } = new();

    [ObservableProperty]
    private string _logText = "";
    [ObservableProperty]
    private string? _resultText;
    [ObservableProperty]
    private RepairStatus? _resultStatus;
    [ObservableProperty]
    private bool _showLog;
    [ObservableProperty]
    private string? _logFile;

    public RepairItemViewModel(RepairDefinition def, RepairsViewModel owner)
    {
        Def = def;
        _owner = owner;
        // Folder tools start from the default backup folder instead of ParameterDefault.
        Parameter = def.Parameter == RepairParameterKind.Folder ? RepairSteps.DefaultDriverBackupFolder() : def.ParameterDefault;
        if (def.Parameter == RepairParameterKind.Drive)
            DriveOptions = RepairSteps.Drives();
    }

    public string Name => Def.Name;
    public string Description => Def.Description;
    public string Modifies => Def.Modifies;
    public string Glyph => Def.Glyph;
    public string Duration => Def.Duration;
    public bool NeedsAdmin => Def.RequiresAdmin;
    public bool NeedsRestart => Def.RequiresRestart;
    public bool CutsNetwork => Def.CutsNetwork;
    public RepairRisk Risk => Def.Risk;
    public string RiskText => Def.Risk switch
    {
        RepairRisk.Seguro => "Seguro", RepairRisk.Moderado => "Moderado", RepairRisk.Avanzado => "Avanzado", _ => "Requiere confirmación",
    };
    public bool HasHost => Def.Parameter == RepairParameterKind.Host;
    public bool HasDrive => Def.Parameter == RepairParameterKind.Drive;
    public bool HasUsb => Def.Parameter == RepairParameterKind.UsbDevice;
    public bool HasFolder => Def.Parameter == RepairParameterKind.Folder;
    public string CommandLine => Def.CommandText.Replace("{0}", string.IsNullOrWhiteSpace(Parameter) ? "…" : Parameter);
    public bool IsIdle => !IsRunning;

    /// <summary>
    /// Only one tool runs at a time across the catalogue. IsBusy lives on the owner, so Refresh
    /// must re-query this.
    /// </summary>
    public bool CanRun() => !IsRunning && !_owner.IsBusy;

    [RelayCommand(CanExecute = nameof(CanRun))]
    private Task RunAsync() => _owner.ExecuteAsync(this);

    [RelayCommand]
    private void Cancel() => _cts?.Cancel();

    [RelayCommand]
    private void ToggleLog() => ShowLog = !ShowLog;

    [RelayCommand]
    private void RefreshUsb()
    {
        UsbOptions = RepairSteps.ListUsbDevices();
        // Keeps an existing choice; otherwise prefers the first device reporting an error code,
        // then the first device, then null when none are found.
        SelectedUsb ??= UsbOptions.FirstOrDefault(u => u.ErrorCode != 0) ?? UsbOptions.FirstOrDefault();
    }

    [RelayCommand]
    private void ChooseFolder()
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog { Title = Tr.T("Carpeta para la copia de drivers") };
        if (dialog.ShowDialog() == true)
            Parameter = Path.Combine(dialog.FolderName, $"Drivers_{Environment.MachineName}_{DateTime.Now:yyyy-MM-dd_HHmm}");
    }

    [RelayCommand]
    private void Copy()
    {
        var text = $"{Tr.T(Name)}\n{CommandLine}\n{Tr.T(ResultText ?? "")}\n\n{LogText}";
        // Another process can hold the clipboard open and make SetText throw; the copy is then
        // skipped.
        try { System.Windows.Clipboard.SetText(text); } catch { /* portapapeles ocupado */ }
    }

    [RelayCommand]
    private void OpenLogFile()
    {
        if (LogFile is { } f && File.Exists(f)) ReportSender.ShowInFolder(f);
    }

    internal CancellationToken Begin()
    {
        _cts = new CancellationTokenSource();
        _log.Clear();
        LogText = "";
        ResultText = null;
        ResultStatus = null;
        Progress = null;
        IsRunning = true;
        // El tiempo y la velocidad arrancan aquí, y se leen a la vez en la lista y en el resumen.
        Tracker.Start(Tr.F("Ejecutando: {0}", Tr.T(Def.Name)), Def.Duration);
        return _cts.Token;
    }

    /// <summary>Recibe la salida del comando. Acumula y publica sin inundar el traspaso a la interfaz
    /// con comandos que escupen muchas líneas.</summary>
    internal void AppendLog(string line)
    {
        lock (_log)
        {
            _log.AppendLine(line);
            // Lines of two characters or fewer after trimming don't replace the tracker's detail.
            if (line.Trim().Length > 2) Tracker.ReportDetail(line);
            // The log is trimmed to the last 300,000 characters only after it passes 400,000, so
            // it isn't trimmed on every line. For example, at 400,050 the first 100,050 are
            // dropped.
            if (_log.Length > 400_000) _log.Remove(0, _log.Length - 300_000);
        }
        // Publishes at most every 200 ms. Lines arriving in between stay in the buffer until the
        // next push or End.
        if (DateTime.UtcNow - _lastLogPush > TimeSpan.FromMilliseconds(200))
        {
            _lastLogPush = DateTime.UtcNow;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // Output may arrive on another thread, and StringBuilder isn't thread-safe, so the
                // read is locked too.
                lock (_log) LogText = _log.ToString();
            });
        }
    }

    internal void End(RepairOutcome outcome, string? logFile)
    {
        // Final publish, so lines held back by the throttle still show.
        lock (_log) LogText = _log.ToString();
        ResultText = outcome.Message;
        ResultStatus = outcome.Status;
        LogFile = logFile;
        Progress = null;
        Tracker.Stop();
        IsRunning = false;
        // Un mantenimiento que devuelve datos (diagnóstico, punto de restauración) deja la salida
        // abierta; uno que falla también.
        if (Def.IsInfo || outcome.Status >= RepairStatus.Atencion) ShowLog = true;
    }

    internal void Refresh() => RunCommand.NotifyCanExecuteChanged();
}

/// <summary>Un grupo del catálogo para la vista.</summary>
public sealed class RepairCategoryViewModel
{
    public RepairCategoryViewModel(string name, string glyph, IReadOnlyList<RepairItemViewModel> items)
    {
        Name = name;
        Glyph = glyph;
        Items = items;
    }

    public string Name { get; }
    public string Glyph { get; }
    public IReadOnlyList<RepairItemViewModel> Items { get; }
    public int Count => Items.Count;
}
