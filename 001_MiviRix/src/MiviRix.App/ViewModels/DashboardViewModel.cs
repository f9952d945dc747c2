/*
 * Turns hardware data into bindable state for the overview page. OnSpecs takes the static system
 * description and keeps the boot time and GPU specs that snapshot handling reads later, so uptime
 * and GPU brand names appear only after it has run. OnSnapshot runs for each telemetry sample and
 * refreshes the CPU, GPU, RAM, storage, board sensor, uptime, battery and temperature properties.
 * It also appends samples to ring buffers, which reach the charts only through PublishHistory.
 * SetDataState drives a separate banner and dimming that show whether telemetry is loading, stale
 * or failing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Hardware;
using MiviRix.Core.Health;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Resumen del equipo: CPU, GPU, RAM y almacenamiento primero; lo demás
/// (temperaturas, placa base, batería) un poco más abajo en la misma página.
/// </summary>
public sealed partial class DashboardViewModel : PageViewModel
{
    [ObservableProperty] public partial double CpuLoad { get; set; }
    /// <summary>
    /// Nullable so that a missing package reading stays distinct from a real value; the CPU gauge
    /// uses CpuLoad, which falls back to 0 instead.
    /// </summary>
    [ObservableProperty] public partial double? CpuTemp { get; set; }
    [ObservableProperty] public partial bool HasGpu { get; set; }
    [ObservableProperty] public partial double GpuLoad { get; set; }
    [ObservableProperty] public partial double? GpuTemp { get; set; }
    [ObservableProperty] public partial double RamLoad { get; set; }
    [ObservableProperty] public partial DriveHealth StorageHealth { get; set; } = DriveHealth.Unknown;
    [ObservableProperty] public partial bool HasBattery { get; set; }
    [ObservableProperty] public partial double BatteryCharge { get; set; }
    [ObservableProperty] public partial DriveHealth BatteryHealthLevel { get; set; } = DriveHealth.Unknown;
    [ObservableProperty] public partial bool HasFans { get; set; }
    [ObservableProperty] public partial bool HasVoltages { get; set; }
    [ObservableProperty] public partial bool HasBoardSensors { get; set; }
    /// <summary>
    /// Filled by OnSpecs. While it is null, OnSnapshot leaves UptimeText at its previous value.
    /// </summary>
    private System.DateTimeOffset? _lastBoot;
    /// <summary>
    /// Resolved by resource key in SetDataState. It is null when the current theme has no resource
    /// of that name.
    /// </summary>
    [ObservableProperty] public partial System.Windows.Media.Brush? DataStateBrush { get; set; }
    [ObservableProperty] public partial System.Windows.Media.Brush? DataStateSoft { get; set; }
    [ObservableProperty] public partial bool CpuTempMissing { get; set; }

    public override string Title => "Panel";
    public override string Glyph => "\uE80F";

    /// <summary>
    /// Capacity of each history buffer below, counted in samples added by OnSnapshot.
    /// </summary>
    public const int HistorySeconds = 240;

    private readonly RingBuffer _cpuLoadBuf = new(HistorySeconds);
    private readonly RingBuffer _cpuTempBuf = new(HistorySeconds);
    private readonly RingBuffer _gpuLoadBuf = new(HistorySeconds);
    private readonly RingBuffer _gpuTempBuf = new(HistorySeconds);
    private readonly RingBuffer _ramBuf = new(HistorySeconds);

    [ObservableProperty] public partial string CpuName { get; set; } = "Detectando procesador...";
    [ObservableProperty] public partial string EquipmentText { get; set; } = "";
    [ObservableProperty] public partial string CpuLoadText { get; set; } = "—";
    [ObservableProperty] public partial string CpuTempText { get; set; } = "—";
    [ObservableProperty] public partial string CpuClockText { get; set; } = "—";
    [ObservableProperty] public partial string CpuPowerText { get; set; } = "—";
    [ObservableProperty] public partial string CpuVoltageText { get; set; } = "—";
    [ObservableProperty] public partial IReadOnlyList<double> CpuLoadHistory { get; set; } = [];
    [ObservableProperty] public partial IReadOnlyList<double> CpuTempHistory { get; set; } = [];
    [ObservableProperty] public partial string GpuName { get; set; } = "";
    [ObservableProperty] public partial string GpuLoadText { get; set; } = "—";
    [ObservableProperty] public partial string GpuTempText { get; set; } = "—";
    [ObservableProperty] public partial string GpuClockText { get; set; } = "—";
    [ObservableProperty] public partial string GpuPowerText { get; set; } = "—";
    [ObservableProperty] public partial string GpuMemoryText { get; set; } = "—";
    [ObservableProperty] public partial IReadOnlyList<double> GpuLoadHistory { get; set; } = [];
    [ObservableProperty] public partial IReadOnlyList<double> GpuTempHistory { get; set; } = [];
    [ObservableProperty] public partial string RamLoadText { get; set; } = "—";
    [ObservableProperty] public partial string RamUsedText { get; set; } = "—";
    [ObservableProperty] public partial string RamAvailableText { get; set; } = "—";
    [ObservableProperty] public partial string RamTypeText { get; set; } = "";
    [ObservableProperty] public partial IReadOnlyList<double> RamHistory { get; set; } = [];
    [ObservableProperty] public partial string StorageHealthText { get; set; } = "—";
    [ObservableProperty] public partial string StorageDetailText { get; set; } = "";
    [ObservableProperty] public partial string CpuModelText { get; set; } = "";
    [ObservableProperty] public partial string GpuModelText { get; set; } = "";
    [ObservableProperty] public partial string GpuModelTooltip { get; set; } = "";
    [ObservableProperty] public partial string RamModelText { get; set; } = "";
    [ObservableProperty] public partial string RamModelTooltip { get; set; } = "";
    [ObservableProperty] public partial string StorageTitle { get; set; } = "ALMACENAMIENTO";
    [ObservableProperty] public partial string StorageModelsText { get; set; } = "";
    [ObservableProperty] public partial string StorageModelsTooltip { get; set; } = "";
    [ObservableProperty] public partial string StorageMoreText { get; set; } = "";
    /// <summary>
    /// GPU specs from the last OnSpecs call. OnSnapshot matches live GPUs against them by name to
    /// find a board partner.
    /// </summary>
    private IReadOnlyList<GpuSpecs> _gpuSpecs = [];
    [ObservableProperty] public partial string UptimeText { get; set; } = "—";
    [ObservableProperty] public partial string BatteryText { get; set; } = "";
    [ObservableProperty] public partial string CpuTempSourceText { get; set; } = "";

    [ObservableProperty] public partial string BatteryChargeText { get; set; } = "—";
    [ObservableProperty] public partial string BatteryHealthText { get; set; } = "—";
    [ObservableProperty] public partial string BatteryStateText { get; set; } = "";
    [ObservableProperty] public partial string BatteryDetailText { get; set; } = "";

    public ObservableCollection<CoreViewModel> Cores { get; } = new();
    public ObservableCollection<SensorItemViewModel> Fans { get; } = new();
    public ObservableCollection<SensorItemViewModel> Voltages { get; } = new();
    public ObservableCollection<DiskViewModel> Disks { get; } = new();

    // Estado de los datos: cuándo hay telemetría de verdad y qué hacer si falla.
    [ObservableProperty] public partial bool ShowDataState { get; set; } = true;
    [ObservableProperty] public partial string DataStateText { get; set; } = "Leyendo sensores... Los valores aparecen en unos segundos.";
    [ObservableProperty] public partial string DataStateGlyph { get; set; } = "\uE895";
    [ObservableProperty] public partial double DataOpacity { get; set; } = 1;
    [ObservableProperty] public partial bool ShowSecondarySensors { get; set; } = AppSettings.Prefs.ShowSecondarySensors;
    /// <summary>
    /// The RAM card takes two grid columns when the secondary sensor card is hidden, and one when
    /// it is shown.
    /// </summary>
    public int RamColumnSpan => ShowSecondarySensors ? 1 : 2;
    /// <summary>
    /// RamColumnSpan is computed and has no backing field, so its change notification has to be
    /// raised by hand whenever the setting flips.
    /// </summary>
    partial void OnShowSecondarySensorsChanged(bool value) => OnPropertyChanged(nameof(RamColumnSpan));
    [ObservableProperty] public partial string StorageHealthGlyph { get; set; } = "\uE9CE";
    /// <summary>
    /// Holds -1 cast to the enum, so the constructor's first SetDataState(Loading) call differs
    /// from it and runs in full instead of returning early.
    /// </summary>
    private LiveDataState _state = (LiveDataState)(-1);

    [ObservableProperty] public partial IReadOnlyList<TempItem> Temperatures { get; set; } = [];
    [ObservableProperty] public partial string CpuTempHint { get; set; } = "";



    public DashboardViewModel()
    {
        // Sets the banner text, glyph, opacity and brushes together for the initial loading state.
        SetDataState(LiveDataState.Loading);
        // A key of "*" is handled as if every preference had changed. Updates go through the
        // application dispatcher so that the bound properties are set on the UI thread, and they
        // are skipped when no Application exists.
        AppSettings.Prefs.Changed += key =>
        {
            if (key is "sensores_secundarios" or "*")
                Application.Current?.Dispatcher.BeginInvoke(() => ShowSecondarySensors = AppSettings.Prefs.ShowSecondarySensors);
            // The state itself does not change on a theme or accent switch, so force is passed;
            // otherwise the early return would keep brushes from the old theme.
            if (key is "tema" or "acento" or "*")
                Application.Current?.Dispatcher.BeginInvoke(() => SetDataState(_state, true));
        };
    }

    /// <summary>Hace visible que la telemetría está llegando, es antigua o no llega.</summary>
    public void SetDataState(LiveDataState state, bool force = false)
    {
        // Repeated calls with the same state return here, which keeps resource lookups out of
        // every tick.
        if (state == _state && !force) return;
        _state = state;

        var app = Application.Current;
        // Theme resource base name. The brush and its "Soft" variant are both looked up by it.
        string key;
        (ShowDataState, DataStateGlyph, key, DataStateText, DataOpacity) = state switch
        {
            LiveDataState.Loading => (true, "\uE895", "Blue",
                "Leyendo sensores... Los valores aparecen en unos segundos.", 1.0),
            LiveDataState.Stale => (true, "\uE7BA", "Amber",
                "Datos antiguos: los sensores no responden. Se muestran los últimos valores leidos.", 0.55),
            LiveDataState.Error => (true, "\uEA39", "Red",
                "Error al leer los sensores. MiviRix sigue intentandolo; los valores mostrados no son actuales.", 0.55),
            _ => (false, "\uE73E", "Green", "", 1.0),
        };
        // TryFindResource does not throw on a missing key; the property simply becomes null.
        DataStateBrush = app?.TryFindResource(key) as System.Windows.Media.Brush;
        DataStateSoft = app?.TryFindResource(key + "Soft") as System.Windows.Media.Brush;
    }


    /// <summary>
    /// Besides the stored boot time and GPU specs, OnSpecs only sets text properties. RamTypeText
    /// keeps its previous value when the memory type is empty.
    /// </summary>
    public override void OnSpecs(SystemSpecs specs)
    {
        _lastBoot = specs.Os.LastBoot;

        // Empty parts are dropped before joining. The board part is left out when the display name
        // already contains the board model, and Contains with an empty model is true, so a blank
        // model also leaves it out.
        EquipmentText = string.Join("  ·  ", new[]
        {
            specs.ChassisType,
            specs.DisplayName,
            specs.SystemSerial.Length > 0 ? "S/N " + specs.SystemSerial : "",
            specs.DisplayName.Contains(specs.Motherboard.Model, StringComparison.OrdinalIgnoreCase)
                ? ""
                : "Placa " + VendorNames.Short(specs.Motherboard.Manufacturer) + " " + specs.Motherboard.Model,
        }.Where(x => !string.IsNullOrWhiteSpace(x)));

        if (specs.Memory.Type.Length > 0)
            RamTypeText = $"{specs.Memory.Type} · {specs.Memory.SlotsUsed}/{specs.Memory.SlotsTotal} ranuras";

        _gpuSpecs = specs.Gpus;

        CpuModelText = VendorNames.CpuShortName(specs.Cpu.Name);

        // Memorias instaladas agrupadas por referencia: una fila por tipo de módulo,
        // con cuántos hay y la capacidad de cada uno.
        var ramModels = specs.Memory.Modules
            .GroupBy(m => (Brand: VendorNames.Short(m.Manufacturer), Ref: m.PartNumber.Trim()))
            .Select(g =>
            {
                var series = VendorNames.RamSeries(g.Key.Brand, g.Key.Ref);
                var name = string.Join(" ", new[] { g.Key.Brand, series, g.Key.Ref }.Where(x => !string.IsNullOrWhiteSpace(x)));
                return $"{name} · {g.Count()} x {g.First().CapacityGb:0} GB";
            })
            .ToList();
        // The card shows the first row, with an ellipsis when there is more than one; the tooltip
        // lists every row.
        RamModelText = ramModels.Count switch { 0 => "", 1 => ramModels[0], _ => ramModels[0] + " …" };
        RamModelTooltip = string.Join("\n", ramModels);
    }



    /// <summary>
    /// Temperatures are handled first and separately from the per-component cards below. Section
    /// properties that the snapshot cannot fill, such as GPU texts when no GPU is present, keep
    /// their previous values.
    /// </summary>
    public override void OnSnapshot(HardwareSnapshot s)
    {
        UpdateTemperatures(s);

        // --- CPU ---
        var cpu = s.Cpu;
        // An empty name from the snapshot keeps the previous name, which starts as the detecting
        // placeholder.
        CpuName = cpu.Name.Length > 0 ? cpu.Name : CpuName;
        CpuLoad = cpu.TotalLoad ?? 0;
        CpuLoadText = Fmt.Pct(cpu.TotalLoad);
        CpuTemp = cpu.PackageTemperature;
        CpuTempText = Fmt.Temp(cpu.PackageTemperature);
        CpuClockText = Fmt.Mhz(cpu.AverageClockMhz);
        CpuPowerText = Fmt.Watts(cpu.PackagePower);
        CpuVoltageText = Fmt.Volts(cpu.CoreVoltage);
        // Null readings are passed into the buffers as they are, not replaced by 0 as they are for
        // the gauge.
        _cpuLoadBuf.Add(cpu.TotalLoad);
        _cpuTempBuf.Add(cpu.PackageTemperature);

        // Core rows are matched by core name, so existing CoreViewModel instances are updated
        // rather than recreated on each snapshot.
        CollectionSync.Sync(Cores, cpu.Cores, c => c.Name, vm => vm.Key,
            c => new CoreViewModel(c.Name), (vm, c) => vm.Update(c));

        // --- GPU discreta (si la hay) ---
        var gpu = s.Gpus.OrderByDescending(g => g.MemoryTotalMb ?? 0).FirstOrDefault();
        HasGpu = gpu is not null;
        if (gpu is not null)
        {
            GpuName = gpu.Name;
            // Matching tries an exact case-insensitive name first, then a substring match in
            // either direction, so a spec name contained in the live name, or the reverse, still
            // finds a board partner.
            var spec = _gpuSpecs.FirstOrDefault(g => g.Name.Equals(gpu.Name, StringComparison.OrdinalIgnoreCase))
                    ?? _gpuSpecs.FirstOrDefault(g => gpu.Name.Contains(g.Name, StringComparison.OrdinalIgnoreCase)
                                                  || g.Name.Contains(gpu.Name, StringComparison.OrdinalIgnoreCase));
            var brand = spec?.BoardPartner ?? "";
            // The partner is prefixed only when the name does not already start with it, which
            // avoids a doubled brand.
            GpuModelText = brand.Length > 0 && !gpu.Name.StartsWith(brand, StringComparison.OrdinalIgnoreCase)
                ? brand + " " + gpu.Name
                : gpu.Name;
            // The tooltip lists every GPU in the snapshot, but it uses only exact name matches to
            // find partners.
            GpuModelTooltip = string.Join("\n", s.Gpus.Select(g =>
            {
                var gSpec = _gpuSpecs.FirstOrDefault(x => x.Name.Equals(g.Name, StringComparison.OrdinalIgnoreCase));
                var gBrand = gSpec?.BoardPartner ?? "";
                return gBrand.Length > 0 ? gBrand + " " + g.Name : g.Name;
            }));

            GpuLoad = gpu.CoreLoad ?? 0;
            GpuLoadText = Fmt.Pct(gpu.CoreLoad);
            GpuTemp = gpu.Temperature;
            GpuTempText = Fmt.Temp(gpu.Temperature);
            GpuClockText = Fmt.Mhz(gpu.CoreClockMhz);
            GpuPowerText = Fmt.Watts(gpu.Power);
            // Memory figures arrive in MB and are divided by 1024. For example, 3072 used of 8192
            // shows as 3.0 / 8.0 GB. If either figure is missing, a dash is shown.
            GpuMemoryText = gpu.MemoryUsedMb is { } used && gpu.MemoryTotalMb is { } tot
                ? $"{used / 1024.0:0.0} / {tot / 1024.0:0.0} GB"
                : "—";
            // GPU buffers grow only on snapshots that contain a GPU, so their history can be
            // shorter than the CPU history.
            _gpuLoadBuf.Add(gpu.CoreLoad);
            _gpuTempBuf.Add(gpu.Temperature);
        }

        // --- RAM ---
        var ram = s.Memory;
        RamLoad = ram.LoadPercent;
        RamLoadText = Fmt.Pct(ram.LoadPercent);
        RamUsedText = $"{ram.UsedGb:0.0} / {ram.TotalGb:0.0} GB";
        RamAvailableText = $"{ram.AvailableGb:0.0} GB libres";
        _ramBuf.Add(ram.LoadPercent);

        // --- Almacenamiento: valoración de salud agregada de todos los discos ---
        if (s.Storage.Count > 0)
        {
            // Every drive's health is summarized into one rating with a title and a detail. With
            // no drives, this whole block is skipped and the previous storage texts remain.
            var storageSummary = StorageCoverage.Summarize(s.Storage.Select(d => d.Health).ToList());
            StorageHealth = storageSummary.Health;
            StorageHealthText = storageSummary.Title;
            StorageDetailText = storageSummary.Detail;
            StorageHealthGlyph = storageSummary.Health switch
            {
                DriveHealth.Good => "\uE73E",
                DriveHealth.Caution => "\uE7BA",
                DriveHealth.Bad => "\uEA39",
                _ => "\uE9CE",
            };

            // Only SSD and HDD are kept, and they are ordered descending, so a mixed system reads
            // "ALMACENAMIENTO · SSD + HDD".
            var mediaTypes = s.Storage.Select(d => d.MediaType).Distinct().Where(t => t is "SSD" or "HDD").OrderByDescending(t => t).ToList();
            StorageTitle = mediaTypes.Count > 0 ? "ALMACENAMIENTO · " + string.Join(" + ", mediaTypes) : "ALMACENAMIENTO";

            var allDisks = s.Storage.Select(DiskLabel).ToList();
            // Up to three drives are all listed. From four up, two are listed plus a "more" line;
            // with five drives that line reads "… y 3 más".
            var showCount = allDisks.Count <= 3 ? allDisks.Count : 2;
            StorageModelsText = string.Join("\n", allDisks.Take(showCount));
            StorageMoreText = allDisks.Count > showCount ? $"… y {allDisks.Count - showCount} más · ver todas" : "";
            StorageModelsTooltip = string.Join("\n", allDisks);
        }

        // Disk rows are keyed by model plus serial. This sync runs even with no drives, so it
        // empties the collection in that case.
        CollectionSync.Sync(Disks, s.Storage, d => d.Model + d.Serial, vm => vm.Key,
            d => new DiskViewModel(d.Model + d.Serial), (vm, d) => vm.Update(d));

        // --- Ventiladores y voltajes de la placa expuestos por los sensores ---
        var readings = Flatten(s.SensorTree).ToList();
        var fans = readings
            .Where(x => x.Sensor.Type == "Fan" && x.Sensor.Value is > 0)
            .Take(8).ToList();
        // Voltages come only from groups whose hardware type is SuperIO or Motherboard.
        var voltages = readings
            .Where(x => x.Sensor.Type == "Voltage"
                     && x.Group.HardwareType is "SuperIO" or "Motherboard")
            .Take(8).ToList();

        SyncSensors(Fans, fans);
        SyncSensors(Voltages, voltages);
        HasFans = Fans.Count > 0;
        HasVoltages = Voltages.Count > 0;
        // The board sensor card is shown when at least one fan or one voltage survived the
        // filters.
        HasBoardSensors = HasFans || HasVoltages;


        if (_lastBoot is { } boot) UptimeText = Fmt.Uptime(DateTimeOffset.Now - boot);

        // Cleared on every snapshot; the battery card uses the separate battery properties set by
        // UpdateBattery.
        BatteryText = "";
        // A CPU temperature whose source mentions ACPI is labeled as an approximation.
        CpuTempSourceText = cpu.TemperatureSource.Contains("ACPI") ? "aprox. (zona térmica)" : "";

        // --- Batería (portátiles) ---
        UpdateBattery(s.Battery);

        // Snapshots are still buffered while the page is inactive; only the chart properties are
        // left unpublished until PublishHistory runs.
        if (IsActive) PublishHistory();
    }


    /// <summary> Etiqueta corta del disco para el panel general: marca + modelo + capacidad. </summary>
    private static string DiskLabel(StorageTelemetry d)
    {
        var brand = VendorNames.DiskBrand(d.Model);
        var model = d.Model.Trim();

        // For this brand, a leading "WDC " is removed and the upper-cased model is scanned for
        // code fragments that name a product series. The brand then becomes "WD " plus the series,
        // or just "WD" when no fragment matches.
        if (brand is "Western Digital")
        {
            if (model.StartsWith("WDC ", StringComparison.OrdinalIgnoreCase))
                model = model.Substring(4);
            var up = model.ToUpperInvariant();
            var series = up.Contains("EFRX") || up.Contains("EFAX") || up.Contains("EFZX") || up.Contains("EFPX") ? "Red"
                       : up.Contains("FFBX") || up.Contains("FFWX") ? "Red Pro"
                       : up.Contains("PURZ") || up.Contains("PURX") || up.Contains("PURP") ? "Purple"
                       : up.Contains("EZRZ") || up.Contains("EZEX") || up.Contains("EZAZ") || up.Contains("EZEX") ? "Blue"
                       : up.Contains("FZEX") || up.Contains("FZBX") || up.Contains("FZWX") ? "Black"
                       : up.Contains("FRYZ") || up.Contains("FBYZ") ? "Gold"
                       : "";
            brand = series.Length > 0 ? "WD " + series : "WD";
        }

        var label = brand.Length > 0 && !model.StartsWith(brand, StringComparison.OrdinalIgnoreCase)
            ? brand + " " + model
            : model;
        // A capacity of 1000 GB or more is shown in decimal terabytes, so 2000 becomes "2 TB"
        // while 960 stays "960 GB". A null or non-positive capacity leaves the size out.
        var size = d.CapacityGb is { } gb && gb > 0
            ? gb >= 1000 ? $"{gb / 1000:0.#} TB" : $"{gb:0} GB"
            : "";
        return string.Join(" · ", new[] { label, d.MediaType, size }.Where(x => x.Length > 0));
    }



    /// <summary>
    /// With no battery, only HasBattery is changed. The other battery texts keep whatever they last
    /// showed.
    /// </summary>
    private void UpdateBattery(BatteryTelemetry? b)
    {
        HasBattery = b is not null;
        if (b is null) return;

        BatteryCharge = b.ChargePercent ?? 0;
        BatteryChargeText = Fmt.Pct(b.ChargePercent);
        BatteryHealthText = b.HealthPercent is { } health ? Fmt.Pct(health) : "—";

        // Un desgaste mayor al 50% ya no compensa: conviene cambiarla.
        BatteryHealthLevel = b.WearPercent is { } wear
            ? wear >= 50 ? DriveHealth.Bad
            : wear >= 30 ? DriveHealth.Caution
            : DriveHealth.Good
            : DriveHealth.Unknown;

        // Priority order is charging, then plugged in, then the remaining-time estimate, and
        // finally the plain on-battery text.
        BatteryStateText = b.Charging == true ? "Cargando"
            : b.PowerOnline == true ? "Conectado a la corriente"
            : b.EstimatedMinutes is { } m ? $"Con batería · {m / 60} h {m % 60} min restantes"
            : "Con batería";

        var detail = new List<string>();
        if (b.CycleCount is { } c) detail.Add($"{c:0} ciclos");
        // Capacities arrive in mWh and are divided by 1000, so 42000 of 50000 shows as "42.0 de
        // 50.0 Wh".
        if (b.FullChargeCapacityMwh is { } full && b.DesignCapacityMwh is { } design)
            detail.Add($"{full / 1000.0:0.0} de {design / 1000.0:0.0} Wh");
        var model = string.Join(" ", new[] { b.Manufacturer, b.Model }.Where(x => !string.IsNullOrWhiteSpace(x)));
        // The manufacturer and model go first in the detail line, ahead of any cycle or capacity
        // entry already added.
        if (model.Length > 0) detail.Insert(0, model);
        if (b.Chemistry.Length > 0) detail.Add(b.Chemistry);
        // Rates within ±0.1 W are left out. Positive rates get an explicit plus sign, while
        // negative ones carry their own minus sign.
        if (b.ChargeRateW is { } rate && Math.Abs(rate) > 0.1)
            detail.Add(rate > 0 ? $"+{rate:0.0} W" : $"{rate:0.0} W");

        // An empty detail list is replaced by a hint to run the app as administrator.
        BatteryDetailText = detail.Count > 0
            ? string.Join("  ·  ", detail)
            : "Ejecuta como administrador para ver desgaste y ciclos";
    }



    /// <summary>
    /// Assigns fresh snapshot arrays, so bound charts receive a new list reference and a change
    /// notification each time. The method is public, so charts can be refilled from the buffers
    /// without waiting for the next snapshot.
    /// </summary>
    public void PublishHistory()
    {
        CpuLoadHistory = _cpuLoadBuf.ToArray();
        CpuTempHistory = _cpuTempBuf.ToArray();
        GpuLoadHistory = _gpuLoadBuf.ToArray();
        GpuTempHistory = _gpuTempBuf.ToArray();
        RamHistory = _ramBuf.ToArray();
    }

    // -----------------------------------------------------------------

    private static void SyncSensors(
        ObservableCollection<SensorItemViewModel> target,
        IReadOnlyList<(SensorGroup Group, SensorReading Sensor)> source)
        => CollectionSync.Sync(target, source,
            x => x.Sensor.Id, vm => vm.Id,
            x => new SensorItemViewModel(x.Sensor.Id, x.Sensor.Name, x.Sensor.Type, x.Sensor.Unit),
            (vm, x) => vm.Update(x.Sensor));

    /// <summary>
    /// Yields a group's own sensors before recursing into its children. Each reading is paired with
    /// its owning group so that filters can check the hardware type.
    /// </summary>
    private static IEnumerable<(SensorGroup Group, SensorReading Sensor)> Flatten(IEnumerable<SensorGroup> groups)
    {
        foreach (var g in groups)
        {
            foreach (var s in g.Sensors) yield return (g, s);
            foreach (var child in Flatten(g.Children)) yield return child;
        }
    }



    /// <summary>
    /// Row order is fixed: the CPU package first, then each GPU's core and hot-spot readings, then
    /// disks, then other tree sensors. Keys carry GPU and disk indexes, so a change in devices
    /// changes the key sequence.
    /// </summary>
    private void UpdateTemperatures(HardwareSnapshot s)
    {
        var found = new List<(string Key, string Label, string Icon, double Value, string Detail, double Warn, double Crit)>();

        void Walk(SensorGroup g)
        {
            // GPU and storage groups are skipped here because their temperatures are added from
            // the typed telemetry above.
            if (!g.HardwareType.Contains("Gpu", StringComparison.OrdinalIgnoreCase) &&
                !g.HardwareType.Contains("Storage", StringComparison.OrdinalIgnoreCase))
            {
                // Only readings strictly between 5 and 125 degrees are taken, which keeps out zero
                // and out-of-range values.
                foreach (var dp in g.Sensors.Where(t => t.Type == "Temperature" &&
                    t.Value is > 5 and < 125))
                {
                    var id    = "sensor:" + g.Id + ":" + dp.Id;
                    var label = g.HardwareType.Contains("Cpu", StringComparison.OrdinalIgnoreCase) ? Tr.F("CPU · {0}", dp.Name) : dp.Name;
                    // Deduplication uses the label, and the first match wins. Because the fixed
                    // rows are added before the walk, a tree sensor with the same label as one of
                    // them is dropped.
                    if (!found.Any(f => f.Label == label))
                        found.Add((id, label, g.HardwareType.Contains("Cpu", StringComparison.OrdinalIgnoreCase) ? "\uE950" : "\uE964", dp.Value!.Value, g.Name, 80, 95));
                }
            }
            foreach (var c in g.Children) Walk(c);
        }

        // The package row is always present. A missing reading is stored as NaN, which later shows
        // as a dash with Info severity.
        found.Add(("cpu", Tr.T("Procesador"), "\uE950", s.Cpu.PackageTemperature ?? double.NaN, s.Cpu.PackageTemperature is null ? Tr.T("Sin lectura") : s.Cpu.TemperatureSource, 80, 90));

        foreach (var (g, i) in s.Gpus.Select((g, i) => (g, i)))
        {
            if (g.Temperature is { } t) found.Add(($"gpu{i}", Tr.T("Gráfica"), "\uE7F4", t, g.Name, 80, 90));
            if (g.HotSpotTemperature is { } hs) found.Add(($"gpuhs{i}", Tr.T("Punto caliente"), "\uE7F4", hs, g.Name, 95, 105));
        }

        foreach (var (d, i) in s.Storage.Select((d, i) => (d, i)))
        {
            // A disk temperature of zero or less is treated as missing.
            if (d.Temperature is { } t && t > 0)
                found.Add(($"disk{i}", Tr.T("Disco"), "\uEDA2", t, d.Model.Length > 0 ? d.Model : d.Name, 55, 65));
        }

        foreach (var g in s.SensorTree) Walk(g);

        // Reutilizamos la misma colección y solo actualizamos valores, para no
        // reinstanciar decenas de ViewModels y Brushes cada segundo.
        if (!Temperatures.Select(t => t.Key).SequenceEqual(found.Select(f => f.Key)))
            Temperatures = found.Select(f => new TempItem(f.Key, f.Label, f.Icon)).ToList();

        for (int q = 0; q < found.Count; q++)
        {
            var f = found[q];
            var vm = Temperatures[q];
            vm.ValueText = double.IsNaN(f.Value) ? "—" : Fmt.Temp(f.Value);
            vm.Detail = f.Detail;
            vm.Sample(f.Value, DateTime.UtcNow);
            // Each row uses its own thresholds. For example, a package reading of 85 is a Warning
            // and 92 is Critical, while other tree sensors stay a Warning until 95.
            vm.Severity = double.IsNaN(f.Value) ? CheckSeverity.Info :
                f.Value >= f.Crit ? CheckSeverity.Critical :
                f.Value >= f.Warn ? CheckSeverity.Warning :
                CheckSeverity.Ok;
        }

        CpuTempMissing = s.Cpu.PackageTemperature is null;
        // The hint is always computed. Its cause is checked in order: no elevation first, then no
        // kernel driver, and only then a processor that reports no temperature.
        CpuTempHint = !s.SensorAccess.IsElevated
            ? Tr.T("La temperatura del procesador necesita abrir MiviRix como administrador.")
            : !s.SensorAccess.KernelDriverAvailable
                ? Tr.T("Para ver la temperatura del procesador hay que activar el driver de sensores (PawnIO).")
                : Tr.T("Este procesador no informa de su temperatura.");
    }
}
