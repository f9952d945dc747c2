/*
 * Backs the help page. It exposes the guide and version text, plus three commands that each build
 * an error package and hand it to a different channel in ErrorReporter, reporting the outcome in
 * ReportStatus.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Settings;

namespace MiviRix.App.ViewModels;

public sealed partial class HelpViewModel : PageViewModel
{
    public HelpViewModel(GuideViewModel guide)
    {
        Guide = guide;
        _reportStatus = "";
    }

    public override string Title => "Guía rápida";
    public override string Glyph => "\uE897"; // Help
    public override string Group => "INICIO";

    public GuideViewModel Guide { get; }

    public string VersionText => Tr.F("MiviRix {0}", AppInfo.Version);
    public string ReportContents => "Registro de errores de MiviRix, últimas acciones realizadas, versión de MiviRix y de Windows y modelo del equipo. No incluye documentos, fotos ni contraseñas.";

    [ObservableProperty]
    private string _reportStatus;

    private string? _lastZip;

    /// <summary>Genera el paquete de errores. Devuelve la ruta del ZIP.</summary>
    private string? Prepare()
    {
        try
        {
            // The path is kept in _lastZip so Done can name the file. On any exception the error
            // is logged and shown, and null makes the calling command stop before sending.
            _lastZip = ErrorReporter.BuildPackage(null);
            return _lastZip;
        }
        catch (Exception ex)
        {
            App.Log(ex);
            ReportStatus = Tr.F("No se ha podido preparar el informe: {0}", ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Relies on Prepare having set _lastZip earlier in the same command, and shows only the file
    /// name.
    /// </summary>
    private void Done() => ReportStatus = Tr.F("Informe guardado en el Escritorio ({0}). Adjuntalo en el mensaje que se ha abierto (clip > Documento, o arrastralo a la ventana).", Path.GetFileName(_lastZip));

    [RelayCommand]
    private void ReportByEmail()
    {
        // Email, Gmail and WhatsApp follow the same order: build the package, send it, then set
        // the success text.
        if (Prepare() is { } zip)
        {
            ErrorReporter.SendByEmail(zip);
            Done();
        }
    }

    [RelayCommand]
    private void ReportByGmail()
    {
        if (Prepare() is { } zip)
        {
            ErrorReporter.SendByGmail(zip);
            Done();
        }
    }

    [RelayCommand]
    private void ReportByWhatsApp()
    {
        if (Prepare() is { } zip)
        {
            ErrorReporter.SendByWhatsApp(zip);
            Done();
        }
    }
}
