using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Media = System.Windows.Media;
using MiviRix.Core.Localization;
using MiviRix.App;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Models;
using MiviRix.Core.Repairs;

namespace MiviRix.App.ViewModels
{
    /// <summary>
    /// Cada elemento de "Elige que borrar" con sus datos y, sobre todo, con su dibujo y su
    /// color: la pantalla pinta una tarjeta grande con el icono de cada uno, asi que el
    /// color y el simbolo viven junto al dato.
    /// </summary>
    public sealed partial class CleanupAreaItem : ObservableObject
    {
        public CleanupAreaItem(CleanupArea area)
        {
            Area = area;
            var look = Look(area.Key);
            Glyph = look.glyph;
            Accent = AppIcons.Tint(look.color, 255);
            AccentSoft = AppIcons.Tint(look.color, 46);
            _isSelected = !area.NeedsAdmin || ActionLog.IsElevated;
            // -1 = todavia no se ha medido: la tarjeta muestra un "..." en vez del tamano.
            _bytes = -1;
        }

        public CleanupArea Area { get; }
        public string Name => Area.Name + (Area.NeedsAdmin && !ActionLog.IsElevated ? " " + Tr.T("(necesita administrador)") : "");
        public string Explanation => Area.Explanation;

        /// <summary>
        /// Simbolo de Segoe MDL2 Assets que la pantalla pinta en grande en la tarjeta del
        /// area.
        /// </summary>
        public string Glyph { get; }

        /// <summary>Color que identifica el area: fondo del cuadrito del icono.</summary>
        public Brush Accent { get; }

        /// <summary>
        /// El mismo color suavizado (velo transparente), para fondos de tarjeta o de franja
        /// sin que pise al texto.
        /// </summary>
        public Brush AccentSoft { get; }

        /// <summary>
        /// Icono y color de cada area, segun su clave.
        /// </summary>
        private static (string glyph, string color) Look(string key)
        {
            switch (key)
            {
                case "usertemp": return ("\uE8B7", "#3B82F6");
                case "wintemp": return ("\uE9F5", "#6366F1");
                case "prefetch": return ("\uE916", "#8B5CF6");
                case "browser": return ("\uE774", "#06B6D4"); // Globe
                case "wu": return ("\uE896", "#10B981"); // Download
                case "delivery": return ("\uE753", "#14B8A6");
                case "wer": return ("\uE7BA", "#F59E0B");
                case "thumbs": return ("\uEB9F", "#EC4899");
                case "crash": return ("\uE730", "#EF4444");
                default: return ("\uEA99", "#22D3EE");
            }
        }

        /// <summary>Si se puede limpiar desde aqui (no necesita administrador o la app ya lo es).</summary>
        public bool CanClean => !Area.NeedsAdmin || ActionLog.IsElevated;

        /// <summary>Cuantos archivos contiene, segun la ultima medida.</summary>
        public int Files { get; set; }

        /// <summary>
        /// Tamano para que lo muestre la pantalla tras "Analizar": una sola forma de escribir
        /// KB/MB/GB, sin decimales de mas.
        /// </summary>
        public string SizeText => Bytes < 0 ? "…"
            : Bytes >= 1L << 30 ? $"{Bytes / 1073741824.0:0.0} GB"
            : Bytes >= 1L << 20 ? $"{Bytes / 1048576.0:0} MB" : $"{Bytes / 1024.0:0} KB";

        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        private long _bytes;
        partial void OnBytesChanged(long value) => OnPropertyChanged(nameof(SizeText));
    }

    /// <summary>
    /// Una entrada de arranque con el icono de su programa y un color por nombre para la
    /// inicial cuando no hay icono.
    /// </summary>
    public sealed partial class StartupItem : ObservableObject
    {
        public StartupItem(StartupEntry entry)
        {
            Entry = entry;
            Icon = AppIcons.FromCommand(entry.Command);
            InitialBrush = AppIcons.ColorFor(entry.Name);
            _isEnabled = entry.Enabled;
        }
        public StartupEntry Entry { get; private set; }
        public string Name => Entry.Name;
        public string Location => Entry.Location;
        public string Explanation => Entry.Explanation;
        public string Command => Entry.Command;

        /// <summary>Icono real del programa, sacado de su comando.</summary>
        public ImageSource Icon { get; }
        public bool HasIcon => Icon != null;

        /// <summary>Iniciales como fallback cuando el .exe no tiene icono.</summary>
        public string Initial => Entry.Name.Length > 0 ? Entry.Name.Substring(0, 1).ToUpperInvariant() : "?";
        public Media.Brush InitialBrush { get; }

        public string StateText => IsEnabled ? Tr.T("Arranca con Windows") : Tr.T("Desactivado");
        public string ButtonText => IsEnabled ? Tr.T("Desactivar") : Tr.T("Activar");

        [ObservableProperty]
        private bool _isEnabled;
        partial void OnIsEnabledChanged(bool value)
        {
            OnPropertyChanged(nameof(StateText));
            OnPropertyChanged(nameof(ButtonText));
        }
    }

    /// <summary>
    /// Una de las partes que se pueden exportar, con su casilla. Por defecto solo se marcan
    /// las que no necesitan administrador.
    /// </summary>
    public sealed partial class ExportPartItem : ObservableObject
    {
        public ExportPartItem(DataExport.Part part)
        {
            Part = part;
            _isSelected = !part.NeedsAdmin; // por defecto solo lo que no necesita permisos.
        }

        public DataExport.Part Part { get; }
        public string Name => Part.Name + (Part.NeedsAdmin ? " " + Tr.T("(necesita administrador)") : "");
        public string Explanation => Part.Explanation;

        [ObservableProperty]
        private bool _isSelected;
    }

    /// <summary>
    /// Limpiar lo que ya no sirve. Analizar solo ENSEÑA el tamaño de cada cosa (no borra
    /// nada); lo que se elige se borra tras confirmar, con progreso, y al final se dice
    /// cuanto espacio se ha recuperado.
    /// </summary>
    public sealed partial class CleanupViewModel : PageViewModel
    {
        public override string Title => "Limpieza";
        public override string Glyph => "\uE74D";
        public override string Group => "MANTENIMIENTO";

        public System.Collections.Generic.IReadOnlyList<CleanupAreaItem> Areas { get; } =
            CleanupManager.Areas().Select(a => new CleanupAreaItem(a)).ToList();

        [ObservableProperty]
        private bool _isBusy;
        [ObservableProperty]
        private string _status = "Pulsa Analizar para ver cuanto espacio se puede liberar.";
        [ObservableProperty]
        private bool _loaded;

        public ProgressTracker Progress { get; } = new ProgressTracker();

        public CleanupViewModel()
        {
            // Cada casilla que se marca o se desmarca cambia el total: el usuario ve al
            // momento cuanto liberaria antes de pulsar Borrar.
            foreach (var a in Areas)
                a.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(CleanupAreaItem.IsSelected)
                        || e.PropertyName == nameof(CleanupAreaItem.Bytes))
                        OnPropertyChanged(nameof(TotalText));
                };
        }

        /// <summary>
        /// Cuanto se podria recuperar con lo que esta seleccionado y se puede limpiar.
        /// </summary>
        public string TotalText => Tr.F("Se pueden liberar {0:0.0} GB", Areas
            .Where(a => a.IsSelected && a.CanClean && a.Bytes > 0)
            .Sum(a => a.Bytes) / (double)(1L << 30));

        public override void OnSnapshot(HardwareSnapshot snapshot)
        {
            // Medir las carpetas tarda un poco: se hace una vez al abrir la pagina y luego
            // con el boton, no a cada instantanea.
            if (IsActive && !Loaded)
            {
                Loaded = true;
                AnalyzeAsync();
            }
        }

        [RelayCommand]
        private async Task AnalyzeAsync()
        {
            if (IsBusy) return;
            IsBusy = true;
            Status = Tr.T("Midiendo...");
            // La barra se mueve con cada carpeta que acaba de medirse.
            Progress.Start(Tr.T("Midiendo..."));
            try
            {
                for (int i = 0; i < Areas.Count; i++)
                {
                    var a = Areas[i];
                    Progress.ReportStep(i, Areas.Count, Tr.F("Midiendo: {0}", Tr.T(a.Area.Name)));
                    var (bytes, files) = await Task.Run(() => CleanupManager.Measure(a.Area));
                    a.Bytes = bytes;
                    a.Files = files;
                }
                Status = TotalText;
            }
            catch (System.Exception ex) { App.Log(ex); Status = ex.Message; }
            finally { IsBusy = false; Progress.Stop(); }
        }

        [RelayCommand]
        private async Task CleanAsync()
        {
            var picked = Areas.Where(a => a.IsSelected && a.CanClean).ToList();
            if (picked.Count == 0 || IsBusy) return;
            if (MessageBox.Show(Tr.T("Se borraran solo archivos temporales y caches (no documentos, fotos ni la papelera). Los archivos en uso se saltan. ¿Continuar?"),
                Tr.T("Limpieza"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            IsBusy = true;
            long freed = 0;
            int skipped = 0;
            int totalFiles = Math.Max(1, picked.Sum(a => Math.Max(a.Files, 1)));
            int doneBefore = 0;
            Progress.Start(Tr.T("Preparando la limpieza..."));
            try
            {
                foreach (var a in picked)
                {
                    var name = Tr.T(a.Area.Name);
                    Status = Tr.F("Limpiando: {0}", name);
                    Progress.Report((doneBefore * 100.0) / totalFiles, Tr.F("Eliminando {0}...", name));
                    int before = doneBefore;
                    var r = await Task.Run(() => CleanupManager.Clean(a.Area, System.Threading.CancellationToken.None,
                        (i, n) => Progress.Report(((before + i) * 100.0) / totalFiles, Tr.F("Eliminando {0} ({1:N0} de {2:N0} archivos)", name, i, n))));
                    freed += r.Freed;
                    skipped += r.Skipped;
                    doneBefore += Math.Max(a.Files, 1);
                    Progress.Report((doneBefore * 100.0) / totalFiles, Tr.F("Comprobando lo que queda en {0}...", name));
                    var (bytes, files) = await Task.Run(() => CleanupManager.Measure(a.Area));
                    a.Bytes = bytes;
                    a.Files = files;
                }
                Status = Tr.F("Liberados {0:0.00} GB.", freed / (double)(1L << 30))
                    + (skipped > 0 ? " " + Tr.F("{0} archivos estaban en uso y se han dejado.", skipped) : "");
            }
            catch (System.Exception ex) { App.Log(ex); Status = ex.Message; }
            finally { IsBusy = false; Progress.Stop(); }
        }

        /// <summary>
        /// Abre la configuracion de Sensor de almacenamiento de Windows.
        /// </summary>
        [RelayCommand]
        private void OpenStorageSense() => ReportSender.OpenUrl("ms-settings:storagesense");

        /// <summary>
        /// Lleva a la web de GarriNor para Optimizer PRO.
        /// </summary>
        [RelayCommand]
        private void OpenOptimizerPro() => ReportSender.OpenUrl("https://garrinor.info");
    }
}
