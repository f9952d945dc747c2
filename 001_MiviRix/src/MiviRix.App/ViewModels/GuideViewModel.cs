/*
 * Drives the welcome overlay, which has up to three stages: a legal notice, a one-time
 * administrator and sensor setup step, and a carousel of guide pages. ShowAtStartup reads the
 * stored settings "guia_vista", "guia_nunca" and "legal" to choose the pages and decide whether
 * the legal step is needed, then hands off to Open, which resets all state. AcceptLegal moves on
 * to the setup step on a first run, or else to the pages. Finish stores the current version as
 * seen, which limits later startups to pages added after it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Guía de bienvenida: aviso legal, paso de configuración y páginas del carrusel.
/// </summary>
public sealed partial class GuideViewModel : ObservableObject
{
    /// <summary>
    /// Called by OpenTarget with a page's target string, after the guide has been finished.
    /// </summary>
    private readonly Action<string> _navigate;

    /// <summary>
    /// The pages currently in the carousel. Index points into this list, and Open replaces its
    /// contents each time.
    /// </summary>
    public ObservableCollection<GuidePageItem> Shown { get; } = new();

    public IReadOnlyList<GuidePageItem> All { get; }

    [ObservableProperty] private bool _isOpen;
    [ObservableProperty] private bool _isLegalStep;   // aviso legal
    [ObservableProperty] private bool _legalReadOnly; // aviso abierto solo para leerlo
    [ObservableProperty] private bool _legalChecked;
    [ObservableProperty] private string _legalTab = "resumen";
    [ObservableProperty] private int _index;
    [ObservableProperty] private bool _dontShowAgain;
    [ObservableProperty] private string _heading = "";
    /// <summary>
    /// ShowPages depends on both step flags. This flag notifies it through the attribute, and
    /// IsLegalStep does so through OnIsLegalStepChanged.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowPages))] private bool _isSetupStep;   // cambiar a admin + sensores

    public GuideViewModel(Action<string> navigate)
    {
        _navigate = navigate;
        // The page items are created once and reused on every opening, so the IsNew and IsCurrent
        // flags stay on them between openings.
        All = Guide.GuideContent.Pages.Select(p => new GuidePageItem(p)).ToList();
    }

    /// <summary>
    /// Both callbacks are set by the host. NeedsSensorDriver runs on every read of the sensor
    /// properties, and if it is null no driver is treated as missing.
    /// </summary>
    public System.Action? OpenSensorSetup { get; set; }
    public System.Func<bool>? NeedsSensorDriver { get; set; }

    public bool ShowPages => !IsLegalStep && !IsSetupStep;

    /// <summary>Indica si MiviRix se ha abierto como administrador.</summary>
    public bool IsAdmin => AppInfo.IsElevated;

    /// <summary>Abierto como administrador y con el controlador de sensores disponible.</summary>
    public bool SensorsReady => AppInfo.IsElevated && NeedsSensorDriver?.Invoke() != true;

    /// <summary>Está como administrador pero falta instalar el controlador de sensores.</summary>
    public bool SensorsNeedDriver => AppInfo.IsElevated && NeedsSensorDriver?.Invoke() == true;

    /// <summary>
    /// There are three cases: not elevated, elevated with no driver missing, and elevated with the
    /// driver still needed.
    /// </summary>
    public string SensorText => !AppInfo.IsElevated
        ? Core.Localization.Tr.T("MiviRix no se ha abierto como administrador: la temperatura del procesador y la salud de algunos discos no se podrán leer. Ciérralo y ábrelo con clic derecho > Ejecutar como administrador.")
        : NeedsSensorDriver?.Invoke() != true
            ? Core.Localization.Tr.T("Sensores completos: temperaturas, ventiladores, voltajes y salud de los discos.")
            : Core.Localization.Tr.T("Todo listo para empezar. Para ver temperaturas por núcleo, ventiladores y voltajes falta el driver de sensores: se instala en un minuto desde Configuración > Acerca de.");

    /// <summary>
    /// This is null when Shown is empty.
    /// </summary>
    public GuidePageItem? Current =>
        Index >= 0 && Index < Shown.Count ? Shown[Index] : null;

    public bool IsFirst => Index == 0;
    /// <summary>
    /// With no pages, Count - 1 is -1, so index 0 counts as last and Next finishes at once.
    /// </summary>
    public bool IsLast => Index >= Shown.Count - 1;
    public bool NotFirst => !IsFirst;
    public string NextText => IsLast ? Core.Localization.Tr.T("Empezar") : Core.Localization.Tr.T("Siguiente");
    /// <summary>
    /// For example, Index 0 with five pages gives "1 de 5".
    /// </summary>
    public string PageText => Core.Localization.Tr.F("{0} de {1}", Index + 1, Shown.Count);

    /// <summary>
    /// The setting is read on each access, so AcceptLegal raises the change notification itself
    /// after writing it.
    /// </summary>
    public bool LegalAccepted => AppSettings.Get("legal", "") == "1";

    public string Terms => Guide.GuideContent.Terms;
    public string Privacy => Guide.GuideContent.Privacy;

    // Resumen del aviso legal; las otras pestañas muestran el documento entero.
    public string LegalSummary =>
        "MiviRix es gratuito y lo ofrece Servicios Informáticos Ejemplo. Funciona en tu equipo: los datos que lee (piezas, número de serie, estado) se quedan en tu ordenador y solo se envian si tu pulsas WhatsApp, correo, informe o soporte remoto. Las reparaciones y cambios se hacen solo cuando tu los confirmas; aun así, conviene tener copia de tus archivos. Para usar MiviRix tienes que aceptar las condiciones de uso y la política de privacidad.";

    public bool ShowSummary => LegalTab == "resumen";
    public bool ShowTerms => LegalTab == "condiciones";
    public bool ShowPrivacy => LegalTab == "privacidad";

    public string Version => AppInfo.Version;
    /// <summary>
    /// In read-only mode the checkbox is not required, so the button only closes.
    /// </summary>
    public bool CanAccept => LegalChecked || LegalReadOnly;
    public string AcceptText => LegalReadOnly ? Core.Localization.Tr.T("Cerrar") : Core.Localization.Tr.T("Aceptar y continuar");

    partial void OnIsLegalStepChanged(bool value) => OnPropertyChanged(nameof(ShowPages));

    partial void OnLegalReadOnlyChanged(bool value)
    {
        OnPropertyChanged(nameof(CanAccept));
        OnPropertyChanged(nameof(AcceptText));
    }

    partial void OnLegalCheckedChanged(bool value) => OnPropertyChanged(nameof(CanAccept));

    partial void OnLegalTabChanged(string value)
    {
        OnPropertyChanged(nameof(ShowSummary));
        OnPropertyChanged(nameof(ShowTerms));
        OnPropertyChanged(nameof(ShowPrivacy));
    }

    partial void OnIndexChanged(int value) => Refresh();

    /// <summary>
    /// Open calls this directly, because setting Index to 0 when it is already 0 does not raise
    /// OnIndexChanged.
    /// </summary>
    private void Refresh()
    {
        for (int i = 0; i < Shown.Count; i++) Shown[i].IsCurrent = i == Index;
        OnPropertyChanged(nameof(Current));
        OnPropertyChanged(nameof(IsFirst));
        OnPropertyChanged(nameof(NotFirst));
        OnPropertyChanged(nameof(IsLast));
        OnPropertyChanged(nameof(NextText));
        OnPropertyChanged(nameof(PageText));
    }

    /// <summary>
    /// The suffix after '-' or '+' is dropped, so "2.3.1-beta" gives 2.3.1. An unparsable or empty
    /// string gives 0.0.
    /// </summary>
    private static System.Version V(string s) =>
        System.Version.TryParse(s.Split('-', '+')[0], out var v) ? v : new System.Version(0, 0);

    /// <summary>Arranca la guía según lo visto y si es una versión nueva.</summary>
    public void ShowAtStartup()
    {
        string seen = AppSettings.Get("guia_vista", "");
        bool nunca = AppSettings.Get("guia_nunca", "") == "1";

        List<GuidePageItem> pages = [];
        if (!nunca)
        {
            // If no version has been recorded yet, every page is shown.
            if (seen.Length == 0)
                pages = [.. All];
            else if (V(AppInfo.Version) > V(seen))
            {
                // Only pages whose Since version is newer than the seen one are kept. For example,
                // with seen "1.2", a page with Since "1.3" is kept and one with "1.1" is not.
                pages = [.. All.Where(p => V(p.Page.Since) > V(seen))];
                foreach (var p in pages) p.IsNew = true;
                // When nothing is new, the current version is recorded so later startups skip this
                // comparison.
                if (pages.Count == 0)
                    AppSettings.Set("guia_vista", AppInfo.Version);
            }
        }

        // There is nothing to show when the legal notice is accepted and no pages remain.
        if (LegalAccepted && pages.Count == 0) return;

        Heading = seen.Length > 0 && pages.Count > 0
            ? Core.Localization.Tr.F("Novedades de la versión {0}", AppInfo.Version)
            : Core.Localization.Tr.T("Guía rápida");

        // The legal step may open on its own with an empty page list.
        Open(pages, legal: !LegalAccepted, readOnly: false);
    }

    private void Open(List<GuidePageItem> pages, bool legal, bool readOnly)
    {
        Shown.Clear();
        foreach (var p in pages) Shown.Add(p);
        IsLegalStep = legal;
        LegalReadOnly = readOnly;
        LegalTab = "resumen";
        LegalChecked = false;
        // The checkbox starts from the stored value, and Finish writes it back.
        DontShowAgain = AppSettings.Get("guia_nunca", "") == "1";
        Index = 0;
        Refresh();
        // If there is neither a legal step nor any pages, the overlay stays closed.
        IsOpen = legal || Shown.Count > 0;
    }

    [RelayCommand]
    private void ShowFull()
    {
        // The full guide is not a list of news, so the "new" badges are cleared.
        foreach (var p in All) p.IsNew = false;
        Heading = Core.Localization.Tr.T("Guía rápida");
        Open([.. All], legal: false, readOnly: false);
    }

    [RelayCommand]
    private void ShowLegal() => Open([], legal: true, readOnly: true);

    [RelayCommand]
    private void SetLegalTab(string? tab)
    {
        if (tab is not null)
            LegalTab = tab;
    }

    [RelayCommand]
    private void AcceptLegal()
    {
        if (LegalReadOnly) { Close(); return; }
        if (!LegalChecked) return;
        AppSettings.Set("legal", "1");
        AppSettings.Set("legal_fecha", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        OnPropertyChanged(nameof(LegalAccepted));
        // The setup step appears only when no guide version is recorded and the "bienvenida" flag
        // is unset. The sensor properties are computed, so they are refreshed before being shown.
        if (AppSettings.Get("guia_vista", "").Length == 0 && AppSettings.Get("bienvenida", "") != "1")
        {
            OnPropertyChanged(nameof(SensorText));
            OnPropertyChanged(nameof(SensorsReady));
            OnPropertyChanged(nameof(SensorsNeedDriver));
            IsSetupStep = true;
            IsLegalStep = false;
        }
        else
        {
            IsLegalStep = false;
            // If pages remain, clearing the legal step reveals them through ShowPages.
            if (Shown.Count == 0) Close();
        }
    }

    [RelayCommand]
    private void FinishSetup()
    {
        // Setting this flag keeps the setup step from appearing again. Any pages are shown next.
        AppSettings.Set("bienvenida", "1");
        IsSetupStep = false;
        if (Shown.Count == 0) Close();
    }

    [RelayCommand]
    private void SetupSensors()
    {
        AppSettings.Set("bienvenida", "1");
        IsSetupStep = false;
        // Finish records the guide as seen and closes it before the sensor setup callback runs.
        Finish();
        OpenSensorSetup?.Invoke();
    }

    [RelayCommand]
    private void Decline()
    {
        App.ExitRequested = true;   // cierre de verdad, no a la bandeja
        System.Windows.Application.Current.Shutdown();
    }

    [RelayCommand]
    private void Next()
    {
        if (IsLast) Finish();
        else Index++;
    }

    [RelayCommand]
    private void Back()
    {
        if (Index > 0) Index--;
    }

    [RelayCommand]
    private void GoToPage(GuidePageItem? p)
    {
        if (p is null) return;
        // A page that is not in Shown is ignored.
        int i = Shown.IndexOf(p);
        if (i >= 0) Index = i;
    }

    [RelayCommand]
    private void Skip() => Finish();

    [RelayCommand]
    private void Finish()
    {
        // The stored version is what ShowAtStartup later compares the pages' Since values against.
        AppSettings.Set("guia_vista", AppInfo.Version);
        AppSettings.Set("guia_nunca", DontShowAgain ? "1" : "0");
        Close();
    }

    [RelayCommand]
    private void OpenTarget(GuidePageItem? p)
    {
        var target = p?.Page.Target;
        if (target is null) return;
        // Following a link counts as finishing the guide, so it is recorded as seen.
        if (IsOpen) Finish();
        _navigate(target);
    }

    /// <summary>
    /// Nothing is stored here, so a close that bypasses Finish leaves "guia_vista" as it was.
    /// </summary>
    private void Close()
    {
        IsOpen = false;
        IsLegalStep = false;
        IsSetupStep = false;
    }
}
