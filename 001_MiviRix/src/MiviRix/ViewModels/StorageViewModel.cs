/*
 * Drives the storage page: each hardware snapshot is merged into the disk list, which keeps a
 * valid selection, and the Windows disk tools act on the drive letters of the selected disk.
 * Properties, the optimizer and cleanup open Windows' own windows directly. Optimize and
 * check-errors run console tools one letter after another through one shared runner. That runner
 * streams output into ToolLog, reads percentages into ToolProgress and uses IsToolRunning and the
 * shared token source to allow only one cancellable run at a time.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Runtime.InteropServices;
using MiviRix.Core.Hardware;
using MiviRix.Core.Models;
using MiviRix.Core.Tools;

namespace MiviRix.App.ViewModels;

public sealed partial class StorageViewModel : PageViewModel
{
    public override string Title => "Almacenamiento";
    public override string Glyph => "\uEDA2";

    [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHObjectProperties")]
    private static extern bool SHObjectProperties(IntPtr hwnd, uint shopObjectType, string pszObjectName, string? pszPropertyPage);
    /// <summary>
    /// Tells SHObjectProperties that the name it gets is a file system path, here a drive root such
    /// as "C:\".
    /// </summary>
    private const uint ShopFilePath = 0x00000002;

    public ObservableCollection<DiskViewModel> Disks { get; } = new();

    [ObservableProperty] private DiskViewModel? _selectedDisk;
    [ObservableProperty] private bool _hasDisks;

    // Herramientas: las mismas de Windows, sin reinventarlas.
    [ObservableProperty][NotifyCanExecuteChangedFor(nameof(OptimizeNowCommand))][NotifyCanExecuteChangedFor(nameof(CheckErrorsCommand))] private bool _isToolRunning;
    [ObservableProperty] private double _toolProgress;
    [ObservableProperty] private string _toolStatus = "";
    [ObservableProperty] private string _toolLog = "";
    /// <summary>
    /// Created at the start of each run and disposed and cleared when it ends; while it is null,
    /// CancelTool does nothing.
    /// </summary>
    private CancellationTokenSource? _toolCts;

    /// <summary>
    /// Letras de la unidad elegida en el selector (el volumen recién formateado
    /// aún no tiene letra: esas unidades no ofrecen herramientas).
    /// </summary>
    private IReadOnlyList<string> SelectedLetters() =>
        (SelectedDisk?.Letters ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(l => l.EndsWith(':')).ToList();

    private bool NeedsLetters(out IReadOnlyList<string> letters)
    {
        // Example: Letters "C: D:" gives ["C:", "D:"]; tokens that do not end in a colon are
        // dropped.
        letters = SelectedLetters();
        if (letters.Count > 0) return true;
        ToolStatus = "Esta unidad no tiene letra asignada (sin particiones visibles en Windows).";
        return false;
    }

    [RelayCommand]
    private void OpenProperties()
    {
        if (!NeedsLetters(out var letters)) return;
        // Opens one properties window per letter of the disk.
        foreach (var letter in letters)
            SHObjectProperties(IntPtr.Zero, ShopFilePath, letter + "\\", null);
    }

    [RelayCommand] private void OpenOptimizer() => ReportSender.RunTool("dfrgui.exe", "");

    [RelayCommand]
    private void OpenCleanup()
    {
        if (NeedsLetters(out var letters))
            ReportSender.RunTool("cleanmgr.exe", "/d " + letters[0].TrimEnd(':'));
    }

    [RelayCommand(CanExecute = nameof(CanRunTool))]
    private Task OptimizeNowAsync() => RunOnLettersAsync("Optimizando", "defrag.exe",
        l => $"{l} /O /U /V",
        code => code == 0 ? "Unidad optimizada correctamente." : $"La optimización terminó con el código {code}. Revisa el detalle.");

    [RelayCommand(CanExecute = nameof(CanRunTool))]
    private Task CheckErrorsAsync() => RunOnLettersAsync("Comprobando errores en", "chkdsk.exe",
        l => $"{l} /scan",
        code => code switch
        {
            0 => "Sin errores en el sistema de archivos.",
            2 => "Comprobación terminada: Windows ha hecho una limpieza menor.",
            _ => "Windows ha encontrado problemas en el sistema de archivos. Para repararlos: chkdsk /f desde un símbolo del sistema como administrador (puede pedir reiniciar)."
        });

    private bool CanRunTool() => !IsToolRunning;

    [RelayCommand]
    private void CancelTool() => _toolCts?.Cancel();

    /// <summary>
    /// The args function builds the command line for each letter, and verdict turns the exit code
    /// into a message. The letter and elevation checks run before any state is touched, so a
    /// refusal leaves the last log and progress visible.
    /// </summary>
    private async Task RunOnLettersAsync(string verb, string tool,
        Func<string, string> args, Func<int, string> verdict)
    {
        if (!NeedsLetters(out var letters)) return;

        if (!DriverSupport.IsElevated())
        {
            ToolStatus = "Esta acción necesita permisos de administrador: abre MiviRix aceptando el aviso de Windows.";
            return;
        }

        IsToolRunning = true;
        ToolLog = "";
        _toolCts = new CancellationTokenSource();

        // Keeps only the latest 300 lines: the oldest line is dropped and the whole log is rebuilt
        // each time a line arrives.
        var lines = new List<string>();
        var progress = new Progress<string>(line =>
        {
            lines.Add(line);
            if (lines.Count > 300) lines.RemoveAt(0);
            ToolLog = string.Join(Environment.NewLine, lines);

            // defrag y chkdsk reportan "NN %" mientras trabajan.
            var m = System.Text.RegularExpressions.Regex.Match(line, @"(\d{1,3})\s?%");
            // Only the first percentage in a line is read: for example, "45 % complete" gives 45.
            // Values above 100 are ignored.
            if (m.Success && int.TryParse(m.Groups[1].Value, out var pct) && pct <= 100)
                ToolProgress = pct;
        });

        try
        {
            var results = new List<string>();
            foreach (var letter in letters)
            {
                // Each letter reports its own progress from 0, so the bar restarts for every
                // drive.
                ToolProgress = 0;
                ToolStatus = verb + " " + letter + "...";
                var code = await ConsoleTool.RunAsync(tool, args(letter), line => ((IProgress<string>)progress).Report(line), _toolCts.Token);
                // Each entry is the letter plus its verdict, for example "C: Unidad optimizada
                // correctamente.".
                results.Add(letter + " " + verdict(code));
            }
            ToolStatus = string.Join("  ·  ", results);
            ToolProgress = 100;
        }
        catch (OperationCanceledException)
        {
            ToolStatus = "Cancelado.";
        }
        catch (Exception ex)
        {
            App.Log(ex);
            ToolStatus = "No se ha podido completar: " + ex.Message;
        }
        finally
        {
            IsToolRunning = false;
            _toolCts.Dispose();
            _toolCts = null;
        }
    }

    public override void OnSnapshot(HardwareSnapshot snapshot)
    {
        // Disks are matched by Model plus Serial: existing items are updated in place and new keys
        // get a new DiskViewModel.
        CollectionSync.Sync(Disks, snapshot.Storage, d => d.Model + d.Serial, vm => vm.Key,
            d => new DiskViewModel(d.Model + d.Serial), (vm, d) => vm.Update(d));
        HasDisks = Disks.Count > 0;

        // Keeps the selection while the disk is still listed; otherwise it falls back to the first
        // disk, or to null if there are none.
        if (SelectedDisk is null || !Disks.Contains(SelectedDisk))
            SelectedDisk = Disks.FirstOrDefault();
    }
}
