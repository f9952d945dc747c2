/*
 * Backs a support page that reports whether each remote-control tool is present locally, downloads
 * and launches a missing one with progress and cancellation, and then polls for the
 * RemoteSupport.AnyDesk ID so it can be read out or copied. One shared message is built from the
 * specs passed to OnSpecs, the machine name, the user's problem text and that ID. It is copied to
 * the clipboard and URL-encoded into WhatsApp, phone, mail or mailto links opened through
 * ReportSender.OpenUrl. IsDownloading gates both open commands, and each open attempt ends with
 * Refresh so the state texts and icons match what is now on disk. Two commands also save a system
 * report through the shared ToolsViewModel.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Tools;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Soporte e informes: soporte remoto (AnyDesk, Supremo, Asistencia rapida) con el ID
/// para la llamada, contacto por WhatsApp, telefono o correo con el mensaje ya escrito,
/// e informes del equipo.
/// </summary>
public sealed partial class RemoteSupportViewModel : ToolsPage
{
    public override string Title => "Soporte e informes";
    public override string Glyph => "\uE95B";
    public override string Group => "SERVICIO TÉCNICO";

    public string Phone => "+34 600 000 000";
    public string Email => "soporte@servicio-tecnico.example";

    /// <summary>
    /// These texts stay empty until Refresh fills them.
    /// </summary>
    [ObservableProperty] private string _anyDeskState = "";
    [ObservableProperty] private string _supremoState = "";
    [ObservableProperty] private string _quickAssistState = "";
    /// <summary>
    /// Stays null until the ID can be read, and BuildMessage and CopyAnyDeskId skip it while it is
    /// null.
    /// </summary>
    [ObservableProperty] private string? _anyDeskId;
    [ObservableProperty] private string _status;
    [ObservableProperty] private double _progress;
    /// <summary>
    /// Any change re-evaluates CanOpen, so both open buttons are disabled during a download. A
    /// second concurrent OpenAsync would replace _cts and leave the first download impossible to
    /// cancel.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(OpenAnyDeskCommand), nameof(OpenSupremoCommand))]
    private bool _isDownloading;
    [ObservableProperty] private string _problemText = "";
    [ObservableProperty] private System.Windows.Media.ImageSource? _anyDeskIcon;
    [ObservableProperty] private System.Windows.Media.ImageSource? _supremoIcon;
    [ObservableProperty] private System.Windows.Media.ImageSource? _whatsAppIcon;
    /// <summary>
    /// Lets LoadContactIconsAsync fetch icons once per instance. It is set before the first await,
    /// so a call made while icons are loading returns at once.
    /// </summary>
    private bool _iconsLoaded;

    /// <summary>
    /// Holds the last value given to OnSpecs. While it is null, the message leaves out the
    /// equipment and serial lines.
    /// </summary>
    private SystemSpecs? _specs;
    private DispatcherTimer? _idTimer;
    private int _idTries;
    /// <summary>
    /// Holds the token source of the most recent download. CancelDownload cancels only this one,
    /// and before any download it is null, so cancelling does nothing.
    /// </summary>
    private CancellationTokenSource? _cts;

    public RemoteSupportViewModel(ToolsViewModel tools) : base(tools)
    {
    }

    /// <summary>Para elegir el portal de correo al pulsar "Enviar correo".</summary>
    public IReadOnlyList<MailOption> MailOptions { get; } =
    [
        new MailOption("gmail", "Gmail", "mail.google.com", true),
        new MailOption("outlook", "Outlook / Hotmail", "outlook.live.com", true),
        new MailOption("office", "Outlook empresa (365)", "outlook.office.com", true),
        new MailOption("yahoo", "Yahoo Mail", "mail.yahoo.com", true),
        new MailOption("proton", "Proton Mail", "proton.me", false),
        new MailOption("icloud", "iCloud Mail", "icloud.com", false),
        new MailOption("zoho", "Zoho Mail", "zoho.com", false),
        new MailOption("gmx", "GMX", "gmx.es", false),
        new MailOption("app", "Correo del PC", "", true),
    ];

    /// <summary>
    /// Read once at construction. A "whatsapp" key under HKEY_CLASSES_ROOT means the whatsapp: URL
    /// scheme is registered, and OpenWhatsApp then picks the app over the web page. Installing or
    /// removing the app later has no effect here.
    /// </summary>
    public bool WhatsAppDesktopInstalled { get; } = Registry.ClassesRoot.OpenSubKey("whatsapp") is not null;

    public override void OnSpecs(SystemSpecs? specs)
    {
        _specs = specs;
        // The preview is only ensured while the page is active, and Refresh also ensures it.
        if (IsActive) Tools.EnsureSheetPreview();
    }

    public void Refresh()
    {
        Tools.EnsureSheetPreview();
        // The size text appears only in the "will be downloaded" wording returned by StateOf.
        AnyDeskState = StateOf(RemoteSupport.AnyDesk, "8 MB");
        SupremoState = StateOf(RemoteSupport.Supremo, "14 MB");
        QuickAssistState = RemoteSupport.QuickAssistAvailable ? "Incluida en Windows" : "No está instalada: se abrirá Microsoft Store para instalarla (gratis)";
        AnyDeskId = RemoteSupport.ReadAnyDeskId();
        var anyDesk = RemoteSupport.Find(RemoteSupport.AnyDesk);
        // The found path is quoted as a command line before the icon is extracted. With no local
        // copy, the icon is cleared.
        AnyDeskIcon = anyDesk != null ? AppIcons.FromCommand($"\"{anyDesk}\"") : null;
        var supremo = RemoteSupport.Find(RemoteSupport.Supremo);
        SupremoIcon = supremo != null ? AppIcons.FromCommand($"\"{supremo}\"") : null;
    }

    /// <summary>
    /// There are three outcomes. A null path gives the download note. A path under
    /// RemoteSupport.Folder (case-insensitive prefix) counts as downloaded by this page. Any other
    /// path counts as installed.
    /// </summary>
    private static string StateOf(RemoteTool tool, string size)
    {
        var local = RemoteSupport.Find(tool);
        if (local is null) return string.Format("Se descargará de la web oficial ({0}) y se abrirá sin instalar", size);
        return local.StartsWith(RemoteSupport.Folder, StringComparison.OrdinalIgnoreCase)
            ? "Descargado y listo"
            : "Instalado en este equipo";
    }

    private bool CanOpen() => !IsDownloading;

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private Task OpenAnyDeskAsync() => OpenAsync(RemoteSupport.AnyDesk);

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private Task OpenSupremoAsync() => OpenAsync(RemoteSupport.Supremo);

    private async Task OpenAsync(RemoteTool tool)
    {
        try
        {
            // An existing copy is launched directly, and only a missing tool is downloaded.
            var path = RemoteSupport.Find(tool);
            if (path is null)
            {
                IsDownloading = true;
                Progress = 0;
                Status = string.Format("Descargando {0} de la web oficial...", tool.Name);
                _cts = new CancellationTokenSource();
                // Progress<double> runs this callback on the synchronization context captured when
                // it is constructed. p is a fraction, so p = 0.456 sets Progress to 45.6 and the
                // status to 45%, because the int cast truncates.
                var progress = new Progress<double>(p =>
                {
                    Progress = p * 100;
                    Status = string.Format("Descargando {0} de la web oficial... {1}%", tool.Name, (int)(p * 100));
                });
                path = await RemoteSupport.DownloadAsync(tool, progress, _cts.Token);
            }
            RemoteSupport.Launch(path);
            Status = string.Format("{0} abierto: dile al técnico el ID que aparece en su ventana y acepta la conexión cuando te lo pida.", tool.Name);
            // Only this tool has its ID polled, so it can be added to the message.
            if (tool == RemoteSupport.AnyDesk) WatchAnyDeskId();
        }
        catch (OperationCanceledException) { Status = "Descarga cancelada."; }
        catch (Exception ex)
        {
            // The error is logged and then shown in Status, so the page keeps working after a
            // failed download or launch.
            App.Log(ex);
            Status = string.Format("No se ha podido abrir {0}: {1}", tool.Name, ex.Message);
        }
        finally
        {
            // This runs after success, cancellation or failure alike. It re-enables the buttons
            // and re-reads the states, so a freshly downloaded copy now shows as downloaded.
            IsDownloading = false;
            Refresh();
        }
    }

    /// <summary>
    /// Once a download has finished, cancelling its old source affects nothing.
    /// </summary>
    [RelayCommand]
    private void CancelDownload() => _cts?.Cancel();

    private void WatchAnyDeskId()
    {
        // Stops any earlier poller, so repeated opens never leave several timers running.
        _idTimer?.Stop();
        _idTries = 0;
        _idTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        _idTimer.Tick += (_, _) =>
        {
            AnyDeskId = RemoteSupport.ReadAnyDeskId();
            // Polling stops as soon as an ID is read, or after 30 ticks. At a 2-second interval,
            // that is about 60 seconds.
            if (AnyDeskId != null || ++_idTries >= 30) _idTimer?.Stop();
        };
        _idTimer.Start();
    }

    // ---------- Asistencia rapida de Windows ----------

    [RelayCommand]
    private void OpenQuickAssist()
    {
        try
        {
            RemoteSupport.LaunchQuickAssist();
            // The message depends on QuickAssistAvailable, read after the launch call.
            Status = RemoteSupport.QuickAssistAvailable
                ? "Asistencia rápida abierta: pulsa \"Obtener ayuda\" e introduce el código que te de el técnico."
                : "Se ha abierto Microsoft Store: instala Asistencia rápida y vuelve a pulsar el botón.";
        }
        catch (Exception ex)
        {
            App.Log(ex);
            Status = string.Format("No se ha podido abrir {0}: {1}", "Asistencia rápida", ex.Message);
        }
    }

    // ---------- mensaje + copiar + abrir correo/WhatsApp ----------

    public string BuildMessage()
    {
        // Each line is localized through Tr and joined with Environment.NewLine. The order is
        // greeting, equipment, serial, machine name, problem, then ID.
        var lines = new List<string> { Tr.T("Hola, necesito soporte remoto para mi equipo.") };
        if (_specs is not null)
        {
            lines.Add(Tr.F("Equipo: {0}", _specs.DisplayName));
            // An empty serial is left out, not printed blank.
            if (_specs.SystemSerial.Length > 0) lines.Add(Tr.F("N/S: {0}", _specs.SystemSerial));
        }
        lines.Add(Tr.F("Nombre del equipo: {0}", Environment.MachineName));
        // Whitespace-only problem text is ignored, and any other text is trimmed.
        if (!string.IsNullOrWhiteSpace(ProblemText))
            lines.Add(Tr.F("Problema: {0}", ProblemText.Trim()));
        if (AnyDeskId != null) lines.Add(Tr.F("ID de AnyDesk: {0}", AnyDeskId));
        return string.Join(Environment.NewLine, lines);
    }

    public async Task LoadContactIconsAsync()
    {
        if (_iconsLoaded) return;
        _iconsLoaded = true;
        WhatsAppIcon = await AppIcons.GetAsync("whatsapp.com");
        // Entries with an empty domain, such as "app", get no icon. Icons are fetched one after
        // another.
        foreach (var mail in MailOptions.Where(m => m.Domain.Length > 0))
            mail.Icon = await AppIcons.GetAsync(mail.Domain);
    }

    private const string Subject = "Soporte remoto GarriNor";

    /// <summary>
    /// Percent-encodes the text so spaces, line breaks and ampersands survive inside a URL query
    /// value.
    /// </summary>
    private string Enc(string s) => Uri.EscapeDataString(s);

    /// <summary>Copia el mensaje, abre el enlace y avisa; si el navegador no abre, lo deja copiado.</summary>
    private void Launch(string url, string okText, string pasteHint)
    {
        // The message is copied before the link opens, so it can still be pasted if the target
        // drops the prefilled text or nothing opens.
        TryCopy(BuildMessage());
        Status = ReportSender.OpenUrl(url)
            ? Tr.T(okText) + " " + Tr.T(pasteHint)
            : Tr.T("No se ha podido abrir. El mensaje está copiado: pégalo (Ctrl+V) en WhatsApp o en un correo a GarriNor.");
    }

    [RelayCommand]
    private void OpenWhatsApp()
    {
        // The choice follows the registry check made at construction.
        if (WhatsAppDesktopInstalled)
            OpenWhatsAppApp();
        else
            OpenWhatsAppWeb();
    }

    [RelayCommand]
    private void OpenWhatsAppApp()
    {
        // App Windows: mensaje precargado, solo hay que pulsar Enviar.
        Launch("whatsapp://send?phone=34600000000&text=" + Enc(BuildMessage()),
            "WhatsApp abierto con el mensaje escrito: solo tienes que pulsar Enviar.",
            "Si el texto no aparece, pégalo con Ctrl+V.");
    }

    [RelayCommand]
    private void OpenWhatsAppWeb()
    {
        Launch("https://web.whatsapp.com/send?phone=34600000000&text=" + Enc(BuildMessage()),
            "WhatsApp Web abierto en el navegador (la primera vez pide escanear el código QR con el móvil).",
            "Si el texto no aparece, pégalo con Ctrl+V.");
    }

    [RelayCommand]
    private void CallPhone()
    {
        // Spaces are removed for the tel: URI. The number is copied whether or not a handler
        // opened.
        var ok = ReportSender.OpenUrl("tel:" + Phone.Replace(" ", ""));
        TryCopy(Phone);
        Status = ok
            ? Tr.F("Si no se abre ninguna app para llamar, marca el {0} desde tu móvil.", Phone)
            : Tr.F("Este PC no tiene app para llamar: marca el {0} desde tu móvil (número copiado).", Phone);
    }

    [RelayCommand]
    private void OpenMail(MailOption? option)
    {
        // A null command parameter is ignored.
        if (option is null) return;
        var subject = Enc(Tr.T(Subject));
        var body = Enc(BuildMessage());
        var to = Email;
        // The four prefilled keys build compose deep links. Proton, iCloud, Zoho and GMX only open
        // a start page, so the user pastes the message. Any other key, including "app", falls back
        // to mailto for the PC's default mail client.
        var url = option.Key switch
        {
            "gmail" => $"https://mail.google.com/mail/?view=cm&fs=1&to={to}&su={subject}&body={body}",
            "outlook" => $"https://outlook.live.com/mail/0/deeplink/compose?to={to}&subject={subject}&body={body}",
            "office" => $"https://outlook.office.com/mail/deeplink/compose?to={to}&subject={subject}&body={body}",
            "yahoo" => $"https://compose.mail.yahoo.com/?to={to}&subject={subject}&body={body}",
            "proton" => "https://mail.proton.me/u/0/inbox",
            "icloud" => "https://www.icloud.com/mail/",
            "zoho" => "https://mail.zoho.com/",
            "gmx" => "https://www.gmx.es/",
            _ => $"mailto:{to}?subject={subject}&body={body}",
        };
        // Prefilled comes from the MailOptions entry, and it must match which branch above builds
        // a compose link.
        if (option.Prefilled)
            Launch(url, "Correo preparado con tus datos: revisalo y pulsa Enviar.", "Si te pide iniciar sesión, entra y el correo seguira listo; si no, pega el mensaje con Ctrl+V.");
        else
            Launch(url, Tr.F("{0} abierto: crea un correo nuevo para {1} y pega el mensaje (Ctrl+V), ya está copiado.", option.Name, Email), "");
    }

    /// <summary>
    /// Clipboard.SetText can throw while another process holds the clipboard. Failures are only
    /// logged, so the link still opens.
    /// </summary>
    private void TryCopy(string text)
    {
        try { Clipboard.SetText(text); }
        catch (Exception ex) { App.Log(ex); }
    }

    [RelayCommand]
    private void CopyMessage() =>
        Copy(BuildMessage(), "Mensaje copiado: pégalo en WhatsApp o en un correo para GarriNor.");

    [RelayCommand]
    private void CopyPhone() => Copy(Phone, "Copiado: " + Phone);

    [RelayCommand]
    private void CopyEmail() => Copy(Email, "Copiado: " + Email);

    [RelayCommand]
    private void CopyAnyDeskId()
    {
        // The ID is copied without spaces, while the status shows it as it was read.
        if (AnyDeskId != null)
            Copy(AnyDeskId.Replace(" ", ""), "Copiado: " + AnyDeskId);
    }

    /// <summary>
    /// Status changes only if the copy succeeded, and a failure leaves the previous status visible.
    /// </summary>
    private void Copy(string text, string status)
    {
        try { Clipboard.SetText(text); Status = status; }
        catch (Exception ex) { App.Log(ex); }
    }

    [RelayCommand]
    private async Task AskForHelpAsync()
    {
        // Nothing is saved until the user confirms, and any answer other than Yes stops here.
        var confirm = System.Windows.MessageBox.Show(
            Tr.T("Se guardará un informe básico de tu equipo (2 páginas) y se abrirá WhatsApp con un mensaje para GarriNor.") + "\n\n" +
            Tr.T("No se envía nada hasta que tú lo decidas: revisa el mensaje, adjunta el PDF y pulsa Enviar.") + "\n\n" + Tr.T("¿Continuar?"),
            Tr.T("Pedir ayuda"), System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Question);
        if (confirm != System.Windows.MessageBoxResult.Yes) return;
        var issue = string.IsNullOrWhiteSpace(ProblemText) ? "Solicitud de ayuda" : Tr.F("Solicitud de ayuda: {0}", ProblemText.Trim());
        // The report is awaited before WhatsApp opens, so the file exists when the user attaches
        // it.
        await Tools.SaveReportAsync(issue, false, ToolsViewModel.ReportKind.Basico);
        OpenWhatsApp();
    }

    [RelayCommand]
    private Task CreateReportAsync()
    {
        // Same pattern as AskForHelpAsync, but it saves the ReportKind.Segun report and opens no
        // chat.
        var issue = string.IsNullOrWhiteSpace(ProblemText) ? "Solicitud de soporte remoto" : "Solicitud de soporte remoto: " + ProblemText.Trim();
        return Tools.SaveReportAsync(issue, false, ToolsViewModel.ReportKind.Segun);
    }
}
