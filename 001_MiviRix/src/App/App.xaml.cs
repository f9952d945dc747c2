using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MiviRix.App.ViewModels;
using MiviRix.Core.Hardware;
using MiviRix.Core.Localization;
using MiviRix.Core.Tools;

namespace MiviRix.App;

public partial class App : Application
{
    private static Mutex? _singleInstance;
    private TelemetryService? _telemetry;
    private MainViewModel? _viewModel;
    private TrayNotifier? _tray;

    public static TrayNotifier? Tray { get; private set; }

    /// <summary>True cuando se ha pedido salir de verdad (menú Salir o cierre de Windows). En cualquier
    /// otro caso, cerrar la ventana solo la oculta en el área de notificación.</summary>
    public static bool ExitRequested { get; set; }

    /// <summary>Carpeta habitual de MiviRix en el equipo (AppData local).</summary>
    public static string LocalDataFolder { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MiviRix");

    /// <summary>Carpeta de datos: la del modo portable si está activo, la de AppData en el equipo normal.</summary>
    public static string DataFolder { get; } = PortableMode.IsActive
        ? PortableMode.DataFolder
        : LocalDataFolder;

    /// <summary>Arrancado con --snapshot (desarrollo): no se ofrecen informes ni se guarda el registro de arranque.</summary>
    public static bool IsDevSnapshot { get; } = Environment.GetCommandLineArgs()
        .Contains("--snapshot");

    [STAThread]
    public static void Main()
    {
        _ = CrashMarker.Startup; // arranca el reloj lo primero de todo
        // Solo una ventana de MiviRix a la vez. Un segundo clic no debe abrir otra.
        _singleInstance = new Mutex(true, @"Global\MiviRix.SingleInstance", out bool createdNew);
        // Una actualización relanza MiviRix mientras la instancia que se apaga todavía está. Si lo
        // que llega es el relanzamiento propio, se espera a que la instancia que se va suelte el mutex.
        if (!createdNew && Environment.GetCommandLineArgs().Contains("--tras-actualizar"))
        {
            try { createdNew = _singleInstance.WaitOne(TimeSpan.FromSeconds(30)); }
            catch (AbandonedMutexException) { createdNew = true; } // la instancia anterior murió sin soltarlo
        }
        // Tras una actualización queda atrás la copia de la versión anterior: se quita en el primer
        // arranque del binario nuevo. Va aquí, antes de comprobar si ya hay otra ventana abierta.
        if (createdNew && Environment.ProcessPath is { } processPath)
            Updater.CleanupOld(processPath);

        if (!createdNew)
        {
            string warn = AppSettings.Get("idioma", "") switch
            {
                "en" => "MiviRix is already open.",
                "it" => "MiviRix è già aperto.",
                _ => "MiviRix ya está abierto.",
            };
            MessageBox.Show(warn, "MiviRix", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var app = new App();
        app.InitializeComponent();
        app.Run();
        _singleInstance.ReleaseMutex();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        DispatcherUnhandledException += OnUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            Log(args.ExceptionObject as Exception); // por última línea de defensa que quede el error.log
            // Solo si MiviRix está cayendo del todo queda la marca de cierre inesperado.
            if (args.IsTerminating) CrashMarker.Write(args.ExceptionObject as Exception);
        };

        // Los errores que se recuperan también quedan en error.log, igual que los que tumban la
        // aplicación, para poder enviarlos a GarriNor.
        Core.Diagnostics.ErrorSink = (context, ex) => Log(new Exception($"[{context}] {ex.Message}", ex));

        // Los programas de soporte remoto van en la carpeta de datos, no en la instalada, que se
        // reemplaza con cada versión.
        RemoteSupport.BaseFolder = DataFolder;
        Core.AppData.Folder = DataFolder;

        CrashMarker.Mark("OnStartup");

        // Fondo guardado, colores, idioma y traducciones antes de pintar la primera ventana.
        ThemeManager.LoadSaved();
        Localizer.Initialize();
        Tr.SetLanguage(Tr.Parse(AppSettings.Get("idioma", "es")));
        CrashMarker.Mark("tema, traductor e idioma");

        // Servicio de sensores con refresco cada segundo.
        _telemetry = new TelemetryService(TimeSpan.FromSeconds(1));
        CrashMarker.Mark("servicio de sensores creado");
        _viewModel = new MainViewModel(_telemetry);
        CrashMarker.Mark("MainViewModel (todas las paginas)");

        var window = new MainWindow { DataContext = _viewModel };
        CrashMarker.Mark("MainWindow creada");
        // Tras la primera pintura queda registrado cuánto ha tardado en verse. Después, y solo si el
        // último cierre fue inesperado, se ofrece enviar el informe.
        window.ContentRendered += (_, _) =>
        {
            CrashMarker.RecordStartup();
            window.Dispatcher.BeginInvoke(new Action(() => CrashMarker.OfferReportIfNeeded(window)), DispatcherPriority.ApplicationIdle);
        };
        Localizer.Attach(window);
        MainWindow = window;
        // Al arrancar con Windows, MiviRix no molesta: empieza minimizado. Si no, lo primero que se
        // veía al entrar en Windows era su ventana.
        if (e.Args.Contains("--inicio"))
        {
            window.WindowState = WindowState.Minimized;
            window.ShowActivated = false;                    // ni le roba el foco a lo que se está abriendo
        }
        window.Show();

        // La guía de inicio, una vez la ventana ya está a la vista.
        _viewModel.Guide.ShowAtStartup();

        _tray = new TrayNotifier(() =>
        {
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Show();
            window.Activate();
        });
        Tray = _tray;
        _viewModel.AlertRaised += alert => _tray.Notify(alert, () =>
        {
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Show();
            window.Activate();
            _viewModel.OpenForAlert(alert);
        });
        // Avisos informativos (las reparaciones automáticas del mantenimiento): al icono, porque con
        // MiviRix escondido nadie se entera de algo que ya está hecho.
        _viewModel.InfoNotification += (title, text) => _tray.NotifyInfo(title, text, () =>
        {
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Show();
            window.Activate();
            _viewModel.CurrentPage = _viewModel.History;
        });

        // Arranca la lectura de sensores y la carga de los datos del equipo y de seguridad.
        _telemetry.Start();
        _viewModel.LoadSpecsAsync();
        _viewModel.RefreshSecurityAsync();

        // MiviRix vigila sus propias actualizaciones, igual que se vigilan los drivers y Windows.
        _viewModel.Tools.CheckUpdatesAtStartupAsync();
    }

    // Al apagar o reiniciar Windows con MiviRix dentro, se deja cerrar de verdad: si no, se queda
    // en el área de notificación y le cuelga el apagado al usuario.
    protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
    {
        ExitRequested = true;
        base.OnSessionEnding(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        ExitRequested = true;
        ThemeManager.Shutdown();
        _tray?.Dispose();
        _viewModel?.Dispose();
        _telemetry?.Dispose();
        base.OnExit(e);
    }

    private DateTime _lastErrorShown = DateTime.MinValue;

    private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Log(e.Exception); // que quede guardado aunque el aviso salga mal
        Console.Error.WriteLine(e.Exception);
        e.Handled = true;

        // Con todo cayendo, un mensaje por cada fallo llenaría la pantalla de cuadros iguales. Se avisa
        // de uno, y durante un rato no se vuelve a avisar.
        if (_showingError || DateTime.UtcNow - _lastErrorShown < TimeSpan.FromSeconds(30)) return;
        _showingError = true;
        try
        {
            var answer = MessageBox.Show(
                Tr.T("Se ha producido un error inesperado y se ha guardado en el registro.")
                    + "\n\n" + e.Exception.Message + "\n\n" +
                Tr.T("¿Quieres enviar el informe del fallo a GarriNor para que lo arreglemos? Se abrirá tu correo y la carpeta con el archivo listo para adjuntar."),
                "MiviRix", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (answer == MessageBoxResult.Yes)
                ErrorReporter.SendByEmail(ErrorReporter.BuildPackage(e.Exception.Message));
        }
        finally
        {
            _showingError = false;
            _lastErrorShown = DateTime.UtcNow;
        }
    }
    private bool _showingError;

    /// <summary>Dónde quedan los errores de MiviRix, para que puedan enviarse a GarriNor.</summary>
    public static string ErrorLogPath => Path.Combine(DataFolder, "error.log");

    private static int _errorCount;

    /// <summary>Errores guardados en este arranque.</summary>
    public static int ErrorCount => Volatile.Read(ref _errorCount);

    /// <summary>
    /// Guarda un error en error.log para poder enviarlo a GarriNor. Cuando el archivo pasa de
    /// un mega, se aparta como error.old.log y se empieza uno nuevo.
    /// </summary>
    public static void Log(Exception? ex)
    {
        if (ex is null) return;
        Interlocked.Increment(ref _errorCount);
        try
        {
            Directory.CreateDirectory(DataFolder);
            string path = ErrorLogPath;
            if (File.Exists(path) && new FileInfo(path).Length > 1_000_000)
                File.Move(path, Path.Combine(DataFolder, "error.old.log"), true);
            File.AppendAllText(path, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {AppInfo.Version}{Environment.NewLine}{ex}{Environment.NewLine}{Environment.NewLine}");
        }
        catch { }
    }
}
