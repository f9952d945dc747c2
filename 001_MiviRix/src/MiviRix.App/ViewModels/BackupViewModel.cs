/*
 * Backs the backup page, which has two sections. The first lists saved backup jobs and offers an
 * editor: NewJob fills the New* fields, SaveJobAsync turns them into a BackupJob, validates it,
 * schedules it, adds it to Jobs and saves the whole list. Each job's buttons run, restore, open or
 * delete it, and a per-item IsRunning flag keeps a job from doing two of these at once. The second
 * section exports the selected data parts to a folder the user picks. Jobs is the shared state:
 * its changes drive the attention flags, and BackupManager.Save always receives every job, not
 * just the changed one.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using MiviRix.Core.Localization;
using MiviRix.Core.Maintenance;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Copias de seguridad autoguiadas: el técnico pide pocas cosas ("hazme una copia
/// diaria de Documentos y del Escritorio en este disco") y aquí se traduce todo a
/// carpetas, disco y un programador.
/// </summary>
public sealed partial class BackupViewModel : PageViewModel
{
    public override string Title => "Copias de seguridad";
    public override string Glyph => "\uE8F7";
    public override string Group => "MANTENIMIENTO";

    /// <summary>
    /// Each item wraps a BackupJob. The constructor hooks CollectionChanged so that adding or
    /// removing a job re-raises HasJobs, NeedsDay-style flags and the attention text.
    /// </summary>
    public ObservableCollection<BackupJobItem> Jobs { get; } = [];

    [ObservableProperty] private string _newName = "Mis documentos";
    public ObservableCollection<string> NewSources { get; } = [];
    [ObservableProperty] private string _newDestination = "";
    /// <summary>
    /// The order matters because the constructor takes index 0 (Weekly) as the default schedule.
    /// </summary>
    public IReadOnlyList<Choice<BackupSchedule>> Schedules { get; } = new Choice<BackupSchedule>[]
    {
        new(BackupSchedule.Weekly, "Cada semana"),
        new(BackupSchedule.Daily, "Cada día"),
        new(BackupSchedule.AtLogon, "Al encender el equipo"),
        new(BackupSchedule.Manual, "Solo cuando yo lo pida"),
    };
    [ObservableProperty] private Choice<BackupSchedule> _newSchedule;
    /// <summary>
    /// The list is Monday-first, so Days[4] (the constructor default) is Friday.
    /// </summary>
    public IReadOnlyList<Choice<DayOfWeek>> Days { get; } = new[]
    {
        DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
        DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday,
    }.Select(d => new Choice<DayOfWeek>(d, BackupJobItem.DayName(d))).ToList();
    [ObservableProperty] private Choice<DayOfWeek> _newDay;
    /// <summary>
    /// Free text that is parsed only on save. Anything that does not parse as a TimeSpan is
    /// replaced by "20:00".
    /// </summary>
    [ObservableProperty] private string _newTime = "20:00";

    /// <summary>
    /// Rebuilt by RefreshDestinations. Because it has a plain setter, the change notification is
    /// raised by hand there.
    /// </summary>
    public IReadOnlyList<Choice<string>> Destinations { get; private set; } = Array.Empty<Choice<string>>();

    [ObservableProperty] private string _wizardMessage = "";
    [ObservableProperty] private bool _isEditorOpen;

    /// <summary>
    /// Only weekly jobs need a day, while daily and weekly jobs need a time; AtLogon and Manual
    /// need neither. Both flags are re-raised from OnNewScheduleChanged.
    /// </summary>
    public bool NeedsDay => NewSchedule.Value == BackupSchedule.Weekly;
    public bool NeedsTime => NewSchedule.Value is BackupSchedule.Daily or BackupSchedule.Weekly;
    public bool HasJobs => Jobs.Count > 0;
    /// <summary>
    /// Also true when any job is old or failed. AttentionText uses the same Count == 0 test to
    /// choose its message, and all three flags are refreshed only through NotifyJobs.
    /// </summary>
    public bool NeedsAttention => Jobs.Count == 0 || Jobs.Any(j => j.IsOld);
    public string AttentionText => Jobs.Count == 0
        ? Tr.T("Este equipo no tiene ninguna copia de seguridad configurada. Si el disco falla o entra un virus, los archivos se pierden.")
        : Tr.T("Hay copias que no se han hecho en los últimos 7 días o que han fallado. Conecta el disco de destino y pulsa Copiar ahora.");

    public BackupViewModel()
    {
        // The backing fields are set directly, so the generated change callbacks do not run during
        // construction.
        _newSchedule = Schedules[0];
        _newDay = Days[4];
        foreach (var job in BackupManager.Load())
            Jobs.Add(new BackupJobItem(job));
        // The handler is subscribed after the initial load, so loading the saved jobs does not
        // trigger NotifyJobs once per job.
        Jobs.CollectionChanged += (_, _) => NotifyJobs();
        RefreshDestinations();
    }

    partial void OnNewScheduleChanged(Choice<BackupSchedule> value)
    {
        OnPropertyChanged(nameof(NeedsDay));
        OnPropertyChanged(nameof(NeedsTime));
    }

    private void NotifyJobs()
    {
        OnPropertyChanged(nameof(HasJobs));
        OnPropertyChanged(nameof(NeedsAttention));
        OnPropertyChanged(nameof(AttentionText));
    }

    private void RefreshDestinations()
    {
        // The system drive root (for example "C:\") is left out, compared case-insensitively.
        // Drives that are not ready, and types other than removable, fixed or network (optical
        // drives, for instance), are also skipped.
        string? sys = Path.GetPathRoot(Environment.SystemDirectory);
        // The free space is shown in decimal GB with no decimals, so 64.2e9 free bytes appears as
        // 64. Removable drives get a USB tag and network drives get a "red" tag.
        Destinations = DriveInfo.GetDrives()
            .Where(d => d.IsReady && !string.Equals(d.Name, sys, StringComparison.OrdinalIgnoreCase)
                        && d.DriveType is DriveType.Removable or DriveType.Fixed or DriveType.Network)
            .Select(d => new Choice<string>(d.Name,
                $"{d.Name.TrimEnd('\\')} {d.VolumeLabel} · {Tr.F("{0:0} GB libres", d.AvailableFreeSpace / 1e9)}"
                + (d.DriveType == DriveType.Removable ? " · USB" : d.DriveType == DriveType.Network ? " · " + Tr.T("red") : "")))
            .ToList();
        OnPropertyChanged(nameof(Destinations));
    }

    public override void OnSnapshot(MiviRix.Core.Models.HardwareSnapshot snapshot)
    {
        // Skipped while the page is inactive. Running jobs are left alone so their result is not
        // refreshed halfway through a copy.
        if (!IsActive)
            return;
        // Refresca el estado con el disco ya conectado (las que estaban "disco no disponible").
        foreach (var item in Jobs)
            if (!item.IsRunning)
                BackupManager.RefreshResult(item.Job);
    }

    [RelayCommand]
    private void NewJob()
    {
        // Resets the name, sources, destination and message, but keeps the schedule, day and time
        // from the previous wizard. Sources are prefilled only with those of Documents, Desktop
        // and Pictures that exist.
        NewName = Tr.T("Mis documentos");
        NewSources.Clear();
        foreach (var special in new[] { Environment.SpecialFolder.MyDocuments,
                                        Environment.SpecialFolder.DesktopDirectory,
                                        Environment.SpecialFolder.MyPictures })
        {
            string path = Environment.GetFolderPath(special);
            if (Directory.Exists(path))
                NewSources.Add(path);
        }
        RefreshDestinations();
        // Falls back to an empty destination when no eligible drive is ready.
        NewDestination = Destinations.FirstOrDefault()?.Value ?? "";
        WizardMessage = "";
        IsEditorOpen = true;
    }

    [RelayCommand]
    private void CancelJob() => IsEditorOpen = false;

    [RelayCommand]
    private void AddKnown(string which)
    {
        // "down" reaches the UserProfile fallback here but gets its own path below, as
        // UserProfile\Downloads. Any other unknown key adds the profile folder itself.
        var special = which switch
        {
            "docs" => Environment.SpecialFolder.MyDocuments,
            "desk" => Environment.SpecialFolder.DesktopDirectory,
            "pics" => Environment.SpecialFolder.MyPictures,
            "music" => Environment.SpecialFolder.MyMusic,
            "video" => Environment.SpecialFolder.MyVideos,
            _ => Environment.SpecialFolder.UserProfile,
        };
        string path = which == "down"
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")
            : Environment.GetFolderPath(special);
        // Missing folders are ignored, and duplicates are detected case-insensitively.
        if (Directory.Exists(path) && !NewSources.Contains(path, StringComparer.OrdinalIgnoreCase))
            NewSources.Add(path);
    }

    [RelayCommand]
    private void AddFolder()
    {
        var dialog = new OpenFolderDialog { Title = Tr.T("Elige una carpeta para copiar"), Multiselect = true };
        if (dialog.ShowDialog() != true)
            return;
        // The dialog allows several folders at once, and each one goes through the same
        // case-insensitive duplicate check.
        foreach (var path in dialog.FolderNames)
            if (!NewSources.Contains(path, StringComparer.OrdinalIgnoreCase))
                NewSources.Add(path);
    }

    [RelayCommand]
    private void RemoveSource(string? p)
    {
        // Remove uses the default exact-string comparison. The value passed in comes from the list
        // itself, so it matches.
        if (p is not null)
            NewSources.Remove(p);
    }

    [RelayCommand]
    private void PickDestination()
    {
        var dialog = new OpenFolderDialog { Title = Tr.T("Elige donde guardar la copia") };
        if (dialog.ShowDialog() == true)
            NewDestination = dialog.FolderName;
    }

    [RelayCommand]
    private void UseDestination(string? d)
    {
        if (d is not null)
            NewDestination = d;
    }

    [RelayCommand]
    private async Task SaveJobAsync()
    {
        // The job is built from the wizard fields. The time is normalised to HH:mm, so "7:5"
        // becomes "07:05" and "abc" becomes "20:00". Day is stored even when the schedule is not
        // weekly.
        var job = new BackupJob
        {
            Name = NewName.Trim(),
            Sources = [.. NewSources],
            Destination = NewDestination.Trim(),
            Schedule = NewSchedule.Value,
            Day = NewDay.Value,
            Time = TimeSpan.TryParse(NewTime, out var t) ? $"{t.Hours:00}:{t.Minutes:00}" : "20:00",
        };
        // The steps run in order: validate, then schedule, then add and save. A failure at either
        // of the first two steps leaves nothing in Jobs or on disk.
        string? problem = BackupManager.Validate(job);
        if (problem is not null)
        {
            WizardMessage = Tr.T(problem);
            return;
        }
        var (ok, message) = await BackupManager.ScheduleAsync(job);
        if (!ok)
        {
            // A scheduling failure message is shown as returned, while the success message below
            // goes through Tr.T.
            WizardMessage = message;
            return;
        }
        var item = new BackupJobItem(job);
        Jobs.Add(item);
        // The full list is saved, not only the new job.
        BackupManager.Save(Jobs.Select(j => j.Job));
        IsEditorOpen = false;
        item.Progress = Tr.T(message);
        // Una copia sin primera ejecución no protege nada: se ofrece hacerla ya.
        if (MessageBox.Show(
                Tr.T("¿Hacer la primera copia ahora?"),
                Tr.T("Copias de seguridad"), MessageBoxButton.YesNo, MessageBoxImage.Question) ==
            MessageBoxResult.Yes)
            await RunAsync(item);
    }

    [RelayCommand]
    private async Task RunAsync(BackupJobItem item)
    {
        // The IsRunning guard stops a second run or a restore of the same job while one is in
        // progress.
        if (item is null || item.IsRunning)
            return;
        item.IsRunning = true;
        item.Progress = "";
        item.Tracker.Start(Tr.T("Preparando la copia..."), "");
        try
        {
            // Task.Run keeps the copy off the UI thread. Progress goes to the item's tracker, and
            // there is no cancellation.
            int code = await Task.Run(() => BackupManager.RunNowAsync(
                item.Job, (pct, step) => item.Tracker.Report(pct, step), CancellationToken.None));
            item.Progress = Tr.T(BackupManager.Describe(code).text);
            // The list is saved again so any state the run left on the job objects is persisted.
            BackupManager.Save(Jobs.Select(j => j.Job));
        }
        catch (Exception ex)
        {
            App.Log(ex);
            item.Progress = Tr.F("No se ha podido hacer la copia: {0}", ex.Message);
        }
        finally
        {
            // The finally block clears the running state and refreshes the item even after an
            // exception. NotifyJobs then recomputes NeedsAttention, since the job's age may have
            // changed.
            item.Tracker.Stop();
            item.IsRunning = false;
            item.Refresh();
            NotifyJobs();
        }
    }

    [RelayCommand]
    private void OpenCopy(BackupJobItem item)
    {
        if (item is null)
            return;
        // Explorer opens only if the target folder exists; otherwise the item shows a prompt to
        // connect the disk.
        string root = BackupManager.TargetRoot(item.Job);
        if (Directory.Exists(root))
            ReportSender.RunTool("explorer.exe", "\"" + root + "\"");
        else
            item.Progress = Tr.T("La copia no está disponible: conecta el disco de destino.");
    }

    /// <summary>
    /// Recuperación: copia TODO lo que hay en la copia a una carpeta NUEVA en el
    /// escritorio. Nunca toca la copia ni lo que ya hay en el equipo.
    /// </summary>
    [RelayCommand]
    private async Task RestoreAsync(BackupJobItem item)
    {
        if (item is null || item.IsRunning)
            return;
        if (MessageBox.Show(
                Tr.T("Se copiara todo el contenido de la copia a una carpeta NUEVA en el escritorio. No se sobrescribe ningún archivo actual: después eliges que recuperar. ¿Continuar?"),
                Tr.T("Restaurar copia"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;
        item.IsRunning = true;
        item.Progress = "";
        item.Tracker.Start(Tr.T("Restaurando..."), "");
        try
        {
            var (code, folder) = await Task.Run(() => BackupManager.RestoreAsync(
                item.Job, CancellationToken.None, (pct, step) => item.Tracker.Report(pct, step)));
            // Code 99 means the copy is unavailable. Returning here still runs the finally block,
            // but it does not open Explorer.
            if (code == 99)
            {
                item.Progress = Tr.T("La copia no está disponible: conecta el disco de destino.");
                return;
            }
            // Codes below 8 are reported as a success and 8 or above as errors. Explorer opens the
            // restored folder in both cases.
            item.Progress = code < 8
                ? Tr.F("Restaurado en el escritorio: {0}", Path.GetFileName(folder))
                : Tr.T("Restaurado con errores: revisa la carpeta.");
            ReportSender.RunTool("explorer.exe", "\"" + folder + "\"");
        }
        catch (Exception ex)
        {
            App.Log(ex);
            item.Progress = ex.Message;
        }
        finally
        {
            item.Tracker.Stop();
            // Unlike RunAsync, this neither refreshes the item nor calls NotifyJobs.
            item.IsRunning = false;
        }
    }

    [RelayCommand]
    private async Task DeleteJobAsync(BackupJobItem item)
    {
        if (item is null)
            return;
        if (MessageBox.Show(
                Tr.T("Se quitara esta copia de la lista y su programación. Los archivos ya copiados en el disco de destino NO se borran. ¿Continuar?"),
                Tr.T("Quitar copia"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;
        // The schedule is removed first and its result is not checked. The job then leaves the
        // list, and the remaining jobs are saved.
        await BackupManager.UnscheduleAsync(item.Job);
        Jobs.Remove(item);
        BackupManager.Save(Jobs.Select(j => j.Job));
    }

    // -- Datos: exportar a un pendrive o disco externo -------------------------

    public IReadOnlyList<ExportPartItem> ExportParts { get; } =
        DataExport.Parts.Select(p => new ExportPartItem(p)).ToList();

    [ObservableProperty] private string _exportStatus = "";
    [ObservableProperty] private bool _isExporting;
    public ProgressTracker ExportProgress { get; } = new();

    [RelayCommand]
    private async Task ExportAsync()
    {
        var keys = ExportParts.Where(p => p.IsSelected).Select(p => p.Part.Key).ToList();
        // With nothing selected, a message is shown and no dialog opens. Cancelling the dialog
        // returns silently and leaves the status unchanged.
        if (keys.Count == 0)
        {
            ExportStatus = Tr.T("Marca al menos una opción.");
            return;
        }
        var dialog = new OpenFolderDialog
        {
            Title = Tr.T("Elige donde guardar los datos (mejor un pendrive o disco externo)"),
        };
        if (dialog.ShowDialog() != true)
            return;
        IsExporting = true;
        ExportStatus = "";
        ExportProgress.Start(Tr.T("Preparando..."), "");
        try
        {
            // The export goes into a folder produced by DataExport.NewFolder from the chosen path,
            // and Explorer opens that folder afterwards.
            string folder = DataExport.NewFolder(dialog.FolderName);
            var written = await Task.Run(() => DataExport.ExportAsync(
                folder, keys, (pct, s) => ExportProgress.Report(pct, s), CancellationToken.None));
            // Each entry returned by the export is shown on its own line.
            ExportStatus = string.Join("\n", written);
            ReportSender.RunTool("explorer.exe", "\"" + folder + "\"");
        }
        catch (Exception ex)
        {
            App.Log(ex);
            ExportStatus = Tr.F("No se han podido guardar los datos: {0}", ex.Message);
        }
        finally
        {
            // Runs on success and on failure, so the export button and the progress display always
            // reset.
            IsExporting = false;
            ExportProgress.Stop();
        }
    }
}
