/*
 * Backs the repair-order page: it lists the orders kept by RepairStore, filters them by status and
 * by search text, and edits the selected order through pass-through properties. Each edit goes
 * through Changed, which restarts a one-second timer, so an order is written once typing pauses.
 * An order is also saved right away when the selection moves off it, when the folder changes, and
 * before a PDF is made. Diagnosis borrows the health, system and full-check view models. WhatsApp
 * messages, photos and PDFs all work on whichever order is selected.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Workshop;
using static MiviRix.Core.Localization.Tr;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Fichas de reparación del taller: recibir un portátil, anotar lo que trae,
/// hacer el diagnóstico con lo que ya mide la app, sacar el presupuesto
/// y la orden de entrega en PDF.
/// </summary>
public sealed partial class WorkshopViewModel : PageViewModel
{
    public override string Title => "Fichas de reparación";
    public override string Glyph => "\uE90F";
    public override string Group => "TALLER";

    /// <summary>
    /// Every WorkStatus value, in enum order; StatusOptions builds the visual selector from this
    /// list.
    /// </summary>
    public IReadOnlyList<WorkStatus> Statuses { get; } = Enum.GetValues<WorkStatus>();

    // ---------- LISTA ----------
    public ObservableCollection<OrderRow> All { get; } = new();
    /// <summary>
    /// The subset of All that passes the current filter and search; ApplyFilter rebuilds it from
    /// scratch each time.
    /// </summary>
    public ObservableCollection<OrderRow> Visible { get; } = new();

    [ObservableProperty] private string _search = "";
    /// <summary>
    /// Filter keys are "activas", "listas" and "entregadas"; any other value shows every order.
    /// </summary>
    [ObservableProperty] private string _filter = "activas";

    partial void OnSearchChanged(string value) => ApplyFilter();
    partial void OnFilterChanged(string value) => ApplyFilter();

    // ---------- TRABAJO ----------
    public ObservableCollection<WorkLineItem> Lines { get; } = new();
    public ObservableCollection<PhotoItem> Photos { get; } = new();
    public ObservableCollection<FindingRow> Findings { get; } = new();

    /// <summary>
    /// Feedback line for the user, overwritten by most commands with their outcome or error
    /// message.
    /// </summary>
    [ObservableProperty] private string _status = "";

    /// <summary>
    /// Kept apart from the order so the device-type box still holds a value when nothing is
    /// selected; LoadForm copies it from the order it loads.
    /// </summary>
    private string _deviceType = "Portátil";
    /// <summary>
    /// MinValue means the camera was never opened, which makes ImportCamera fall back to a
    /// thirty-minute window.
    /// </summary>
    private DateTime _cameraOpenedAt = DateTime.MinValue;

    // ---------- DIAGNÓSTICO ----------
    [ObservableProperty] private string _diagLevel = "Básico";
    [ObservableProperty] private bool _isDiagnosing;
    /// <summary>
    /// Progress shown during RunDiagnosisAsync, started with a text and an estimated time and
    /// stopped in its finally block.
    /// </summary>
    public ProgressTracker DiagProgress { get; } = new();

    partial void OnDiagLevelChanged(string value)
    {
        // The three level booleans are derived from DiagLevel, so the radio buttons must be told
        // whenever it changes.
        OnPropertyChanged(nameof(LevelBasic));
        OnPropertyChanged(nameof(LevelMid));
        OnPropertyChanged(nameof(LevelAdvanced));
    }

    private readonly HealthViewModel _health;
    private readonly SystemViewModel _system;
    private readonly FullCheckViewModel _fullCheck;

    // ---------- ESPECIFICACIONES DEL PC (para "rellenar desde este PC") ----------
    private SystemSpecs? _specs;
    /// <summary>
    /// One-second timer behind the delayed save; Changed restarts it on each edit, so the save runs
    /// one second after the last edit.
    /// </summary>
    private readonly DispatcherTimer _saveTimer;
    /// <summary>
    /// True while LoadForm fills the collections, so Changed does not treat loading as an edit.
    /// </summary>
    private bool _loading;

    public WorkshopViewModel(HealthViewModel health, SystemViewModel system, FullCheckViewModel fullCheck)
    {
        _health = health;
        _system = system;
        _fullCheck = fullCheck;
        _saveTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // The timer stops itself before saving so it fires only once per burst of edits.
        _saveTimer.Tick += (_, _) => { _saveTimer.Stop(); SaveNow(); };
        var custom = AppSettings.Get("taller_carpeta", "");
        // A saved shared folder is used only if it still exists; otherwise the orders stay in the
        // default local root.
        if (custom.Length > 0 && Directory.Exists(custom)) RepairStore.CustomRoot = custom;
        Reload();
    }

    /// <summary>
    /// Specs of the machine running the app, needed by FillFromThisPc; until they arrive that
    /// command does nothing.
    /// </summary>
    public override void OnSpecs(SystemSpecs specs) => _specs = specs;

    /// <summary>
    /// Maps each status to its colour; any value not listed, such as Cancelado, falls to the last
    /// case.
    /// </summary>
    public static Brush BrushFor(WorkStatus s) => AppIcons.Tint(s switch
    {
        WorkStatus.Recibido => "#3B82F6",
        WorkStatus.Diagnostico => "#8B5CF6",
        WorkStatus.EsperandoAprobacion => "#F59E0B",
        WorkStatus.Reparando => "#06B6D4",
        WorkStatus.Listo => "#10B981",
        WorkStatus.Entregado => "#64748B",
        _ => "#EF4444"
    });

    // ---------- LISTA Y FILTROS ----------

    private void Reload()
    {
        // Rebuilds the list from disk, then notifies the folder properties because Reload is also
        // called after the root changes.
        All.Clear();
        foreach (var o in RepairStore.LoadAll()) All.Add(new OrderRow(o));
        ApplyFilter();
        OnPropertyChanged(nameof(FolderText));
        OnPropertyChanged(nameof(IsShared));
    }

    /// <summary>
    /// Shared means a custom root is set; FolderText shows the actual RepairStore.Root in that
    /// case.
    /// </summary>
    public bool IsShared => !string.IsNullOrWhiteSpace(RepairStore.CustomRoot);
    public string FolderText => IsShared
        ? F("Compartida: {0}", RepairStore.Root)
        : T("Solo en este PC");

    [RelayCommand]
    private void ChooseFolder()
    {
        var fd = new OpenFolderDialog { Title = T("Carpeta compartida para las fichas (OneDrive, Google Drive, NAS...)") };
        if (fd.ShowDialog() != true) return;
        // Orders go into a "MiviRix Taller" subfolder of the chosen folder, not into the folder
        // itself.
        var root = Path.Combine(fd.FolderName, "MiviRix Taller");
        // Writes pending edits before the root changes, so they land in the folder the order was
        // loaded from.
        Flush();
        var old = RepairStore.Root;
        Directory.CreateDirectory(root);
        // The copy prompt appears only when the old root holds at least one "R-*" folder;
        // declining still switches folders, leaving the old orders behind.
        if (Directory.Exists(old) && Directory.GetDirectories(old, "R-*").Length > 0
            && System.Windows.MessageBox.Show(F("¿Copiar las {0} fichas de este PC a la carpeta compartida? Las de aquí no se borran.", Directory.GetDirectories(old, "R-*").Length),
                T("Carpeta compartida"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
            == System.Windows.MessageBoxResult.Yes)
        {
            // A copy failure is logged and shown, but the switch to the new folder still goes
            // ahead.
            try { Status = F("{0} ficha(s) copiadas.", RepairStore.CopyAll(old, root)); }
            catch (Exception ex) { App.Log(ex); Status = ex.Message; }
        }
        RepairStore.CustomRoot = root;
        AppSettings.Set("taller_carpeta", root);
        // Clearing the selection saves the open order and empties the form before the list is
        // reloaded from the new root.
        Selected = null;
        Reload();
    }

    [RelayCommand]
    private void UseLocalFolder()
    {
        // Same order as ChooseFolder: save first, then drop the custom root and clear its setting
        // so the next start uses the local folder too.
        Flush();
        RepairStore.CustomRoot = null;
        AppSettings.Set("taller_carpeta", "");
        Selected = null;
        Reload();
        Status = T("Las fichas vuelven a guardarse solo en este PC.");
    }

    /// <summary>
    /// Active means neither delivered nor cancelled, matching the "activas" filter; the two counts
    /// can overlap, since a ready order is also active.
    /// </summary>
    public string CountText => F("{0} fichas activas · {1} listas para recoger",
        All.Count(r => r.Order.Status is not (WorkStatus.Entregado or WorkStatus.Cancelado)),
        All.Count(r => r.Order.Status == WorkStatus.Listo));
    public bool HasOrders => All.Count > 0;

    [RelayCommand]
    private void SetFilter(string? f) { if (f != null) Filter = f; }

    private void ApplyFilter()
    {
        // Search is trimmed; an empty search skips the text match.
        var q = Search.Trim();
        Visible.Clear();
        // The text match runs on number, client name, phone, brand, model and serial joined by
        // spaces, ignoring case, so "r-0" matches an order numbered "R-0…".
        foreach (var r in All.Where(r => Filter switch
                 {
                     "activas" => r.Order.Status is not (WorkStatus.Entregado or WorkStatus.Cancelado),
                     "listas" => r.Order.Status == WorkStatus.Listo,
                     "entregadas" => r.Order.Status is WorkStatus.Entregado or WorkStatus.Cancelado,
                     _ => true
                 })
                 .Where(r => q.Length == 0 || $"{r.Order.Number} {r.Order.ClientName} {r.Order.ClientPhone} {r.Order.Brand} {r.Order.Model} {r.Order.Serial}"
                     .Contains(q, StringComparison.OrdinalIgnoreCase)))
            Visible.Add(r);
        // Both properties depend on All, so they are refreshed along with the visible list.
        OnPropertyChanged(nameof(CountText));
        OnPropertyChanged(nameof(HasOrders));
    }

    // ---------- FICHA SELECCIONADA ----------

    [ObservableProperty] private OrderRow? _selected;

    /// <summary>
    /// Saves the order being left at once, because the pending timer save would write whichever
    /// order is current by the time it fires.
    /// </summary>
    partial void OnSelectedChanged(OrderRow? oldValue, OrderRow? newValue)
    {
        if (oldValue is not null)
        {
            oldValue.IsSelected = false;
            SaveNow(oldValue.Order);
        }
        if (newValue is not null) newValue.IsSelected = true;
        // Runs after the selection flags so the form always shows the new order, or empties when
        // newValue is null.
        LoadForm();
    }

    /// <summary>
    /// Every pass-through property reads and writes this order; with nothing selected their getters
    /// return defaults and their setters do nothing.
    /// </summary>
    public RepairOrder? CurrentOrder => Selected?.Order;
    public bool HasSelected => Selected is not null;
    public bool NoSelected => Selected is null;
    /// <summary>
    /// The number is months of warranty, with 0 for none, as stored in WorkLine.WarrantyMonths.
    /// </summary>
    public static IReadOnlyList<Choice<int>> Warranties { get; } = new[]
    {
        new Choice<int>(0, "Sin garantía"), new Choice<int>(1, "1 mes"),
        new Choice<int>(2, "2 meses"), new Choice<int>(3, "3 meses"), new Choice<int>(6, "6 meses")
    };
    public static IReadOnlyList<string> DeviceTypes { get; } = new[] { "Portátil", "Sobremesa", "Todo en uno", "Tablet", "Móvil", "Otro" };

    [RelayCommand]
    private void Open(OrderRow? r) { if (r is not null) Selected = r; }

    [RelayCommand]
    private void New()
    {
        // The technician is prefilled with the last name typed, which the Technician setter stores
        // in the settings.
        var o = RepairStore.CreateNew();
        o.Technician = AppSettings.Get("tecnico", "");
        var row = new OrderRow(o);
        All.Insert(0, row);
        // Switching to "activas" makes the new order visible; ApplyFilter is still called because
        // the setter fires nothing when the filter is already "activas".
        Filter = "activas";
        ApplyFilter();
        // Setting Selected saves any previous order and loads this one into the form.
        Selected = row;
        Status = F("Ficha {0} creada. Rellena los datos: se guarda sola.", o.Number);
    }

    private void LoadForm()
    {
        // The flag stays on while the wrappers are built, so their callbacks cannot trigger a save
        // of the order being loaded.
        _loading = true;
        Lines.Clear();
        Photos.Clear();
        Findings.Clear();
        if (CurrentOrder is { } o)
        {
            // Each line wrapper gets a callback that updates the total and schedules a save when a
            // price or concept is edited.
            foreach (var l in o.Lines) Lines.Add(new WorkLineItem(l, () => Changed(nameof(TotalText))));
            foreach (var p in o.Photos) Photos.Add(new PhotoItem(p, Path.Combine(o.PhotoFolder, p)));
            foreach (var f in o.Findings) Findings.Add(new FindingRow(f));
            _deviceType = o.DeviceType;
        }
        _loading = false;
        // An empty property name tells bindings that all properties changed, refreshing every
        // field at once.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>Cualquier cosa editada: reinicia el guardado con retardo para no escribir en cada tecla.</summary>
    private void Changed([System.Runtime.CompilerServices.CallerMemberName] string? prop = null)
    {
        // Ignores edits while loading or with no order selected.
        if (_loading || CurrentOrder is null) return;
        // Called from a setter without an argument, prop is that property's name, so the field
        // that changed is re-read by its binding.
        if (prop is not null) OnPropertyChanged(prop);
        OnPropertyChanged(nameof(TotalText));
        // Updates the row in the list so edits to name or device show there as you type.
        Selected?.Refresh();
        _saveTimer.Stop();
        _saveTimer.Start();
    }

    private void SaveNow(RepairOrder? o = null)
    {
        // Without an argument it saves the current order; OnSelectedChanged passes the order being
        // left instead.
        o ??= CurrentOrder;
        if (o is null) return;
        // Save errors are logged and shown but never thrown, so a failed write does not stop the
        // edit or selection change.
        try { RepairStore.Save(o); }
        catch (Exception ex) { App.Log(ex); Status = F("No se ha podido guardar la ficha: {0}", ex.Message); }
    }

    /// <summary>Guarda ya lo último escrito sin esperar al temporizador.</summary>
    public void Flush()
    {
        // Stopping the timer first keeps it from writing the same order again a moment later.
        _saveTimer.Stop();
        SaveNow();
    }

    // ---------- CLIENTE Y EQUIPO ----------

    public string ClientName { get => CurrentOrder?.ClientName ?? ""; set { if (CurrentOrder is { } o) { o.ClientName = value; Changed(); } } }
    public string ClientPhone { get => CurrentOrder?.ClientPhone ?? ""; set { if (CurrentOrder is { } o) { o.ClientPhone = value; Changed(); } } }
    public string ClientEmail { get => CurrentOrder?.ClientEmail ?? ""; set { if (CurrentOrder is { } o) { o.ClientEmail = value; Changed(); } } }
    /// <summary>
    /// Unlike the other setters, this one keeps the typed value even when no order is selected.
    /// </summary>
    public string DeviceType { get => _deviceType; set { _deviceType = value; if (CurrentOrder is { } o) { o.DeviceType = value; Changed(); } } }
    public string Brand { get => CurrentOrder?.Brand ?? ""; set { if (CurrentOrder is { } o) { o.Brand = value; Changed(); } } }
    public string Model { get => CurrentOrder?.Model ?? ""; set { if (CurrentOrder is { } o) { o.Model = value; Changed(); } } }
    public string Serial { get => CurrentOrder?.Serial ?? ""; set { if (CurrentOrder is { } o) { o.Serial = value; Changed(); } } }
    public string AccessPassword { get => CurrentOrder?.AccessPassword ?? ""; set { if (CurrentOrder is { } o) { o.AccessPassword = value; Changed(); } } }
    public string Accessories { get => CurrentOrder?.Accessories ?? ""; set { if (CurrentOrder is { } o) { o.Accessories = value; Changed(); } } }
    public string Condition { get => CurrentOrder?.Condition ?? ""; set { if (CurrentOrder is { } o) { o.Condition = value; Changed(); } } }
    public string Problem { get => CurrentOrder?.Problem ?? ""; set { if (CurrentOrder is { } o) { o.Problem = value; Changed(); } } }
    /// <summary>
    /// Also stored in the settings, so New prefills the same technician on the next order.
    /// </summary>
    public string Technician { get => CurrentOrder?.Technician ?? ""; set { if (CurrentOrder is { } o) { o.Technician = value; AppSettings.Set("tecnico", value); Changed(); } } }
    public string TechNotes { get => CurrentOrder?.TechNotes ?? ""; set { if (CurrentOrder is { } o) { o.TechNotes = value; Changed(); } } }
    /// <summary>
    /// Defaults to true when nothing is selected.
    /// </summary>
    public bool PricesIncludeVat { get => CurrentOrder?.PricesIncludeVat ?? true; set { if (CurrentOrder is { } o) { o.PricesIncludeVat = value; Changed(); } } }

    public string TotalText => CurrentOrder is { } o ? RepairPdf.Money(o.Total) : "";
    public string NumberText => CurrentOrder?.Number ?? "";
    /// <summary>
    /// Creation time shown as day/month/year and 24-hour time.
    /// </summary>
    public string CreatedText => CurrentOrder is { } o ? F("Entrada: {0}", o.Created.ToString("dd/MM/yyyy HH:mm")) : "";

    /// <summary>Estado actual de la ficha: cambia el color de la barra y del punto del selector visual.</summary>
    public WorkStatus CurrentStatus => CurrentOrder?.Status ?? WorkStatus.Recibido;
    /// <summary>
    /// Status text is translated from the status name RepairOrder gives.
    /// </summary>
    public string CurrentStatusText => T(RepairOrder.StatusText(CurrentStatus));
    public Brush CurrentStatusBrush => BrushFor(CurrentStatus);
    /// <summary>Estados con color y marca del activo, para el selector visual del estado.</summary>
    public IReadOnlyList<StatusOption> StatusOptions => Statuses.Select(st => new StatusOption(st, T(RepairOrder.StatusText(st)), BrushFor(st), st == CurrentStatus)).ToList();

    // ---------- DIAGNÓSTICO ----------

    public string DiagSummary => CurrentOrder is { DiagDate: { } d } o
        ? F("{0} · {1} · salud {2}/100", T(o.DiagLevel), d.ToString("dd/MM/yyyy HH:mm"), o.DiagScore ?? 0)
        : T("Todavía sin diagnóstico.");

    /// <summary>
    /// Only acts once an order is open and OnSpecs has supplied the specs; each setter then saves
    /// and schedules as if typed by hand.
    /// </summary>
    [RelayCommand]
    private void FillFromThisPc()
    {
        if (CurrentOrder is null || _specs is null) return;
        Brand = _specs.SystemManufacturer;
        Model = _specs.SystemModel;
        Serial = _specs.SystemSerial;
        // Reduces the device type to laptop or desktop according to the specs.
        DeviceType = _specs.IsLaptop ? "Portátil" : "Sobremesa";
        OnPropertyChanged(nameof(Brand)); OnPropertyChanged(nameof(Model));
        OnPropertyChanged(nameof(Serial)); OnPropertyChanged(nameof(DeviceType));
    }

    // ---------- QUÉ HACER Y ESTADO ----------

    [RelayCommand]
    private void SetStatus(WorkStatus s)
    {
        if (CurrentOrder is not { } o) return;
        // The change itself is done by RepairOrder.SetStatus; the first move to Reparando also
        // stamps the approval time, which later moves keep.
        o.SetStatus(s);
        if (s == WorkStatus.Reparando && o.ApprovedAt is null) o.ApprovedAt = DateTime.Now;
        // Changed schedules the save; the other status properties are raised by hand because they
        // all derive from the order's status.
        Changed(nameof(CurrentStatus));
        OnPropertyChanged(nameof(CurrentStatusText));
        OnPropertyChanged(nameof(CurrentStatusBrush));
        OnPropertyChanged(nameof(StatusOptions));
        // The new status may take the order out of the current filter and changes the counts.
        ApplyFilter();
        // When auto-notify is on, an unusable phone only leaves a hint; otherwise WhatsApp opens
        // with the message for the new status.
        if (NotifyOnChange)
        {
            if (WaNumber(o.ClientPhone) is null)
                Status = T("Estado guardado. Para avisar al cliente, escribe su teléfono en el punto 1.");
            else WhatsApp(StatusKey(s));
        }
    }

    public bool NotifyOnChange
    {
        // Stored as "1" or "0" in the settings; missing means on.
        get => AppSettings.Get("taller_avisar", "1") == "1";
        set { AppSettings.Set("taller_avisar", value ? "1" : "0"); OnPropertyChanged(nameof(NotifyOnChange)); }
    }

    /// <summary>
    /// Maps each status to a Template kind; any status not listed gets the cancellation text.
    /// </summary>
    private static string StatusKey(WorkStatus s) => s switch
    {
        WorkStatus.Recibido => "recibido", WorkStatus.Diagnostico => "diagnostico",
        WorkStatus.EsperandoAprobacion => "presupuesto", WorkStatus.Reparando => "reparando",
        WorkStatus.Listo => "listo", WorkStatus.Entregado => "entregado", _ => "cancelado"
    };

    [RelayCommand]
    private void NotifyStatus() => WhatsApp(StatusKey(CurrentStatus));

    // ---------- WHATSAPP ----------

    /// <summary>
    /// Teléfono sacado del campo "Teléfono del cliente". Si viene con 9 cifras de Espana se le pone el 34.
    /// </summary>
    private static string? WaNumber(string phone)
    {
        // Keeps digits only, so spaces, dashes and a leading "+" are dropped.
        var digits = new string(phone.Where(char.IsDigit).ToArray());
        // A "00" international prefix is removed, so "0033…" becomes "33…".
        if (digits.StartsWith("00")) digits = digits[2..];
        // Nine digits starting with 6, 7, 8 or 9 get the Spanish prefix: "612 345 678" becomes
        // "612345678" and then "34612345678".
        if (digits.Length == 9 && "6789".Contains(digits[0])) digits = "34" + digits;
        // Fewer than eight digits counts as no number, so "12345" returns null.
        return digits.Length >= 8 ? digits : null;
    }

    /// <summary>
    /// Builds "type brand model" with the type lowercased; if all three are blank after trimming,
    /// the generic word for a device is used.
    /// </summary>
    private string Device(RepairOrder o) => $"{T(o.DeviceType).ToLower(Tr.Culture)} {o.Brand} {o.Model}".Trim() is { Length: > 0 } d ? d : T("equipo");

    private string Template(string kind, RepairOrder o)
    {
        // Greets by the first word of the client name, or by nothing if the name is blank.
        var first = o.ClientName.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
        // Only lines with a concept are listed, each with its price and warranty text.
        var lines = string.Join("\n", o.Lines
            .Where(l => l.Concept.Length > 0)
            .Select(l => $"• {l.Concept}: {RepairPdf.Money(l.Price)} ({T(RepairOrder.WarrantyText(l.WarrantyMonths))})"));
        // Kinds match StatusKey's output; an unknown or empty kind gives an empty message.
        return kind switch
        {
            "recibido" =>
                F("Hola {0}, hemos recibido tu {1} en {2}. Tu número de ficha es {3}. Te avisaremos con el diagnóstico.",
                    first, Device(o), "Servicio Técnico Modelo", o.Number),
            "presupuesto" =>
                F("Hola {0}, ya tenemos el diagnóstico de tu {1} (ficha {2}).", first, Device(o), o.Number)
                + (lines.Length > 0 ? "\n\n" + lines + "\n" + F("Total: {0}", RepairPdf.Money(o.Total)) : "") + "\n\n"
                + T("¿Te parece bien que empecemos la reparación?"),
            "listo" =>
                F("Hola {0}, tu {1} (ficha {2}) ya está listo para recoger.", first, Device(o), o.Number)
                + (o.Total > 0 ? " " + F("Total: {0}.", RepairPdf.Money(o.Total)) : "")
                + " " + F("¡Gracias por confiar en {0}!", "Servicio Técnico Modelo"),
            "diagnostico" =>
                F("Hola {0}, estamos haciendo el diagnóstico de tu {1} (ficha {2}). Te avisamos en cuanto lo tengamos.",
                    first, Device(o), o.Number),
            "reparando" =>
                F("Hola {0}, ya estamos reparando tu {1} (ficha {2}). Te avisaremos cuando este listo.", first, Device(o), o.Number),
            "entregado" =>
                F("Hola {0}, gracias por recoger tu {1} (ficha {2}). La garantía está en el documento de entrega. "
                  + "¡Cualquier cosa, aquí estamos!", first, Device(o), o.Number),
            "cancelado" =>
                F("Hola {0}, la reparación de tu {1} (ficha {2}) queda cancelada. Puedes pasar a recogerlo cuando quieras.",
                    first, Device(o), o.Number),
            _ => ""
        };
    }

    /// <summary>
    /// Abre un chat de WhatsApp con el cliente y el mensaje escrito. No envía nada:
    /// el técnico lo revisa y le da a enviar, así un teléfono mal puesto no molesta a nadie.
    /// </summary>
    [RelayCommand]
    private void WhatsApp(string? kind)
    {
        // With no order selected the command does nothing.
        if (CurrentOrder is not { } o) return;
        var num = WaNumber(o.ClientPhone);
        if (num is null) { Status = T("Escribe el teléfono del cliente (con prefijo si no es de Espana)."); return; }
        // Removes spaces before commas, so with a blank client name "Hola , hemos…" becomes "Hola,
        // hemos…".
        var text = System.Text.RegularExpressions.Regex.Replace(Template(kind ?? "", o), @"\s+,", ",");
        // Con la app de escritorio de WhatsApp si está instalada; si no, por la web.
        var url = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("whatsapp") is not null
            ? $"whatsapp://send?phone={num}" + (text.Length > 0 ? $"&text={Uri.EscapeDataString(text)}" : "")
            : $"https://wa.me/{num}" + (text.Length > 0 ? $"?text={Uri.EscapeDataString(text)}" : "");
        // The text is also copied so it can be pasted if the chat opens without it; a clipboard
        // failure is ignored.
        if (text.Length > 0) try { System.Windows.Clipboard.SetText(text); } catch { }
        // The outcome shown depends on whether the URL could be opened.
        Status = ReportSender.OpenUrl(url)
            ? T("Chat del cliente abierto en WhatsApp.") + (text.Length > 0 ? " " + T("El mensaje también está copiado (Ctrl+V).") : "")
            : T("No se ha podido abrir WhatsApp.");
    }

    [RelayCommand]
    private void CallClient()
    {
        // Does nothing when the phone is empty; the tel: link keeps only digits and "+".
        if (CurrentOrder is { ClientPhone.Length: > 0 } o)
            ReportSender.OpenUrl("tel:" + new string(o.ClientPhone.Where(c => char.IsDigit(c) || c == '+').ToArray()));
    }

    // ---------- FOTOS ----------

    [RelayCommand]
    private void AddPhotos()
    {
        if (CurrentOrder is not { } o) return;
        // The filter lists the image extensions the dialog shows; each chosen file is copied in by
        // AddFiles.
        var fd = new OpenFileDialog { Multiselect = true, Title = T("Fotos del equipo"),
            Filter = T("Imágenes") + "|*.jpg;*.jpeg;*.png;*.bmp;*.heic;*.webp" };
        if (fd.ShowDialog() == true) AddFiles(o, fd.FileNames);
    }

    private void AddFiles(RepairOrder o, IEnumerable<string> files)
    {
        // Counts only the files copied in; a file that fails is logged and skipped, and the rest
        // still go in.
        int n = 0;
        foreach (var f in files)
        {
            try
            {
                // RepairStore returns the stored file name, which may differ from the source, so
                // the preview uses that name inside the order's photo folder.
                var name = RepairStore.AddPhoto(o, f);
                Photos.Add(new PhotoItem(name, Path.Combine(o.PhotoFolder, name)));
                n++;
            }
            catch (Exception ex) { App.Log(ex); }
        }
        // One save after the whole batch rather than one per file.
        SaveNow();
        Status = F("{0} foto(s) anadidas a la ficha.", n);
    }

    [RelayCommand]
    private void OpenCamera()
    {
        // Remembers when the camera was opened so ImportCamera takes only photos taken after that.
        _cameraOpenedAt = DateTime.Now;
        ReportSender.OpenUrl("microsoft.windows.camera:");
        Status = T("Haz las fotos con la Cámara de Windows y después pulsa Traer fotos de la cámara.");
    }

    /// <summary>
    /// Folders where the camera app may save photos, under both the local Pictures folder and
    /// OneDrive when that variable is set; ImportCamera keeps those that exist.
    /// </summary>
    private static IEnumerable<string> CameraFolders()
    {
        var pics = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        yield return Path.Combine(pics, "Camera Roll");          // Windows en inglés
        yield return Path.Combine(pics, "Imágenes de cámara");   // Windows en español
        yield return Path.Combine(pics, "Álbum de cámara");
        var od = Environment.GetEnvironmentVariable("OneDrive");
        if (!string.IsNullOrEmpty(od))
        {
            yield return Path.Combine(od, "Pictures", "Camera Roll");
            yield return Path.Combine(od, "Imágenes", "Álbum de cámara");
        }
    }

    [RelayCommand]
    private void ImportCamera()
    {
        if (CurrentOrder is not { } o) return;
        // Five seconds before the camera was opened, or the last thirty minutes if it never was.
        var since = _cameraOpenedAt == DateTime.MinValue ? DateTime.Now.AddMinutes(-30) : _cameraOpenedAt.AddSeconds(-5);
        // Only .jpg and .png files written since then count, oldest first, so the photos keep the
        // order they were taken in.
        var files = CameraFolders().Where(Directory.Exists)
            .SelectMany(d => Directory.EnumerateFiles(d))
            .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            .Where(f => File.GetLastWriteTime(f) >= since)
            .OrderBy(File.GetLastWriteTime)
            .ToList();
        if (files.Count == 0) { Status = T("No hay fotos nuevas de la cámara. Si las guardaste en otra carpeta, usa Anadir fotos."); return; }
        AddFiles(o, files);
        // Moves the window start forward so the photos just imported are not taken again by a
        // later import.
        _cameraOpenedAt = DateTime.Now;
    }

    [RelayCommand]
    private void RemovePhoto(PhotoItem? p)
    {
        if (CurrentOrder is not { } o || p is null) return;
        // RepairStore takes the photo off the order and returns the path of its file.
        var path = RepairStore.RemovePhoto(o, p.Name);
        Photos.Remove(p);
        // The file goes to the Recycle Bin instead of being deleted outright; a failure is logged
        // and the photo stays off the order.
        try { if (File.Exists(path)) Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path,
                Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin); }
        catch (Exception ex) { App.Log(ex); }
        SaveNow();
    }

    [RelayCommand]
    private void OpenPhoto(PhotoItem? p) { if (p is not null) ReportSender.OpenUrl(p.Path); }

    // ---------- LÍNEAS ----------

    [RelayCommand]
    private void AddLine()
    {
        if (CurrentOrder is not { } o) return;
        // New lines start with three months of warranty.
        var l = new WorkLine { WarrantyMonths = 3 };
        o.Lines.Add(l);
        // The same callback as in LoadForm, so editing this line also updates the total.
        Lines.Add(new WorkLineItem(l, () => Changed(nameof(TotalText))));
        Changed(nameof(TotalText));
    }

    [RelayCommand]
    private void RemoveLine(WorkLineItem? item)
    {
        if (CurrentOrder is not { } o || item is null) return;
        o.Lines.Remove(item.Line);
        Lines.Remove(item);
        Changed(nameof(TotalText));
    }

    /// <summary>
    /// Radio-button bindings: only a true value changes the level, because the button being turned
    /// off also writes false.
    /// </summary>
    public bool LevelBasic { get => DiagLevel == "Básico"; set { if (value) DiagLevel = "Básico"; } }
    public bool LevelMid { get => DiagLevel == "Intermedio"; set { if (value) DiagLevel = "Intermedio"; } }
    public bool LevelAdvanced { get => DiagLevel == "Avanzado"; set { if (value) DiagLevel = "Avanzado"; } }

    [RelayCommand]
    private async Task RunDiagnosisAsync()
    {
        // IsDiagnosing blocks a second run while one is in progress.
        if (CurrentOrder is not { } o || IsDiagnosing) return;
        // Only the advanced level asks for confirmation, since it runs the stress tests; declining
        // leaves the order untouched.
        if (DiagLevel == "Avanzado"
            && System.Windows.MessageBox.Show(
                T("El diagnóstico avanzado pone el procesador, la gráfica, el disco y la memoria a plena carga "
                  + "durante unos 10 minutos. Conecta el cargador si es un portátil. ¿Empezar?"),
                T("Diagnóstico avanzado"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
                != System.Windows.MessageBoxResult.Yes)
            return;
        IsDiagnosing = true;
        // A freshly received order moves to Diagnostico on its own; it is saved by the Changed
        // call at the end.
        if (o.Status == WorkStatus.Recibido) { o.SetStatus(WorkStatus.Diagnostico); OnPropertyChanged(nameof(CurrentStatus)); OnPropertyChanged(nameof(CurrentStatusText)); }
        var findings = new List<DiagFinding>();
        try
        {
            if (DiagLevel == "Básico")
                DiagProgress.Start(T("Revisando discos, batería, temperaturas y memoria..."), "10-20 s");
            else
            {
                DiagProgress.Start(T("Analizando Windows, drivers, errores y programas..."), "1-2 min");
                // Intermediate and advanced levels load the system data first, which the basic
                // level skips.
                await _system.LoadAsync();
            }
            _health.Evaluate();
            if (_health.Report is { } rep)
            {
                // The basic level keeps hardware checks plus any critical check; the others keep
                // every check.
                var checks = DiagLevel == "Básico"
                    ? rep.Checks.Where(c => c.Category == CheckCategory.Hardware || c.Severity == CheckSeverity.Critical)
                    : rep.Checks;
                findings.AddRange(checks.Select(c => new DiagFinding
                {
                    Title = T(c.Title),
                    Detail = string.Join(" ", new[] { T(c.Detail), T(c.Recommendation) }.Where(s => s.Length > 0)),
                    Severity = c.Severity
                }));
                // The score is stored only when the health report exists.
                o.DiagScore = rep.Score;
            }
            if (DiagLevel == "Avanzado")
            {
                DiagProgress.Report(null, T("Pruebas de esfuerzo: procesador, gráfica, disco y memoria..."));
                // Solo el esfuerzo: lo demás ya está arriba.
                var keep = _fullCheck.Steps.ToDictionary(s => s.Key, s => s.IsEnabled);
                // Enables only the cpu, gpu, disk and ram steps, after saving each step's flag so
                // it can be put back.
                foreach (var s in _fullCheck.Steps) s.IsEnabled = s.Key is "cpu" or "gpu" or "disk" or "ram";
                // The finally block restores the user's step choices even if the stress run
                // throws.
                try { await _fullCheck.StartCommand.ExecuteAsync(null); }
                finally { foreach (var s in _fullCheck.Steps) s.IsEnabled = keep[s.Key]; }
                // Only those four steps that finished are added as findings.
                findings.AddRange(_fullCheck.Steps.Where(s => s.Key is "cpu" or "gpu" or "disk" or "ram" && s.IsDone)
                    .Select(s => new DiagFinding { Title = T(s.Title), Detail = s.Result, Severity = s.Severity }));
            }
            o.DiagLevel = DiagLevel;
            o.DiagDate = DateTime.Now;
            // Sorted from most to least severe, so critical items come first in the list and the
            // PDF.
            o.Findings = findings.OrderByDescending(f => f.Severity).ToList();
            Findings.Clear();
            foreach (var f in o.Findings) Findings.Add(new FindingRow(f));
            // Points to review are warnings plus critical findings.
            var bad = o.Findings.Count(f => f.Severity is CheckSeverity.Warning or CheckSeverity.Critical);
            Status = F("Diagnóstico {0} terminado: {1} punto(s) a revisar. Anade el presupuesto abajo.", T(DiagLevel).ToLower(Tr.Culture), bad);
            // Updates the summary and schedules the save of level, date, score and findings.
            Changed(nameof(DiagSummary));
        }
        catch (Exception ex) { App.Log(ex); Status = ex.Message; }
        finally
        {
            // Always runs, so the page never stays stuck in diagnosing mode.
            IsDiagnosing = false;
            DiagProgress.Stop();
        }
    }

    // ---------- DOCUMENTOS ----------

    [RelayCommand]
    private void Pdf(string? kind)
    {
        if (CurrentOrder is not { } o) return;
        // Any kind other than "presupuesto" or "entrega" produces the intake document.
        var doc = kind switch
        {
            "presupuesto" => RepairDocKind.Presupuesto,
            "entrega" => RepairDocKind.Entrega,
            _ => RepairDocKind.Entrada
        };
        try
        {
            // Saves first so the PDF and the saved order match.
            SaveNow();
            // For the delivery document, a delivery date is set if the order has none, unless its
            // status is already Entregado.
            if (doc == RepairDocKind.Entrega && o.Status != WorkStatus.Entregado) o.DeliveredAt ??= DateTime.Now;
            // The file is named after the order number and the document title, so making the same
            // document again overwrites it.
            var path = Path.Combine(o.Folder, $"{o.Number} {T(RepairPdf.Title(doc))}.pdf");
            File.WriteAllBytes(path, RepairPdf.Generate(o, doc));
            ReportSender.OpenUrl(path);
            // Remembered for SendPdfWhatsApp.
            _lastPdf = path;
            Status = F("PDF guardado: {0}", path);
        }
        catch (Exception ex) { App.Log(ex); Status = F("No se ha podido crear el PDF: {0}", ex.Message); }
    }

    [RelayCommand]
    private void SendPdfWhatsApp()
    {
        // Needs a PDF made earlier in this session that still exists on disk.
        if (_lastPdf is null || !File.Exists(_lastPdf)) { Status = T("Primero crea el PDF."); return; }
        // The empty kind makes Template return nothing, so the chat opens with no message; the PDF
        // is then shown in its folder.
        WhatsApp("");
        ReportSender.ShowInFolder(_lastPdf);
        Status = T("Arrastra el PDF de la carpeta al chat de WhatsApp del cliente.");
    }

    [RelayCommand]
    private void OpenFolder()
    {
        // The folder is created first so it can be opened even for an order with no files yet.
        if (CurrentOrder is { } o) { Directory.CreateDirectory(o.Folder); ReportSender.OpenUrl(o.Folder); }
    }

    /// <summary>
    /// Path of the last PDF made, across all orders; null until Pdf succeeds.
    /// </summary>
    private string? _lastPdf;
}
