using System.Drawing;
using System.Runtime.InteropServices;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.App.Windows;
using WinForms = System.Windows.Forms;

namespace MiviRix.App;

/// <summary>
/// Icono de bandeja y avisos (NotifyIcon de WinForms). Los avisos se muestran en una ventana
/// propia; el globo del icono queda como respaldo.
/// </summary>
public sealed class TrayNotifier : IDisposable
{
    /// <summary>
    /// Read on every use, so a changed preference applies at once.
    /// </summary>
    public static TimeSpan Cooldown => TimeSpan.FromMinutes(AppSettings.Prefs.AlertCooldownMinutes);

    private readonly Dictionary<string, DateTime> _lastShown = [];
    private bool _hintShown;

    private readonly WinForms.NotifyIcon _icon;

    public TrayNotifier(Action showWindow)
    {
        // Icono asociado al propio ejecutable.
        _icon = new WinForms.NotifyIcon
        {
            Text = "MiviRix",
            Icon = Icon.ExtractAssociatedIcon(Environment.ProcessPath)
                   ?? SystemIcons.Application,   // último recurso
            Visible = true
        };
        // Doble clic en el icono: abrir el panel.
        _icon.DoubleClick += (_, _) => showWindow();
        // Clic en el globo también abre la ventana.
        _icon.BalloonTipClicked += (_, _) => showWindow();

        var menu = new WinForms.ContextMenuStrip();
        var open = menu.Items.Add(Tr.T("Abrir MiviRix"), null, (_, _) => showWindow());
        var exit = menu.Items.Add(Tr.T("Salir"), null, (_, _) =>
        {
            // The flag is set before Shutdown so it is already true while the application closes.
            App.ExitRequested = true;
            System.Windows.Application.Current.Shutdown();
        });
        _icon.ContextMenuStrip = menu;
        // The menu texts follow language changes without rebuilding the menu.
        Tr.LanguageChanged += () => { open.Text = Tr.T("Abrir MiviRix"); exit.Text = Tr.T("Salir"); };
    }

    public void Notify(LiveAlert alert, Action? onView = null)
    {
        if (!AppSettings.Prefs.NotificationsEnabled) return;

        var now = DateTime.UtcNow;
        // Cooldown is per alert Id and uses UTC. Suppressed calls do not extend the window,
        // because only a shown alert updates the timestamp.
        if (_lastShown.TryGetValue(alert.Id, out var last) && now - last < Cooldown) return;
        _lastShown[alert.Id] = now;

        var title = Tr.T(alert.Title);
        var detail = Tr.T(alert.Detail);
        // Aviso en ventana propia; si falla, globo del icono.
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            try { ToastWindow.Show(alert.Severity, title, detail, onView); }
            catch (Exception ex) { App.Log(ex); _icon.ShowBalloonTip(8000, title, detail,
                alert.Severity == CheckSeverity.Critical ? WinForms.ToolTipIcon.Error : WinForms.ToolTipIcon.Warning); }
        });
    }

    public void NotifyInfo(string title, string text, Action? onView = null)
    {
        if (!AppSettings.Prefs.NotificationsEnabled) return;
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            try { ToastWindow.Show(CheckSeverity.Warning, title, text, onView); }
            catch (Exception ex) { App.Log(ex); _icon.ShowBalloonTip(10000, title, text, WinForms.ToolTipIcon.Info); }
        });
    }

    /// <summary>La primera vez que se cierra a bandeja, recuérdalo una sola vez (globo informativo).</summary>
    public void ShowHint()
    {
        if (_hintShown) return;
        // Remembered only for this instance's lifetime and never saved.
        _hintShown = true;
        _icon.ShowBalloonTip(5000, "MiviRix",
            Tr.T("Sigue funcionando en la bandeja. Para cerrarlo del todo: clic derecho en el icono > Salir."),
            WinForms.ToolTipIcon.Info);
    }

    /// <summary>Texto de estado sobre el icono (como mucho 63 caracteres).</summary>
    public void SetStatus(string text) => _icon.Text = text.Length > 63 ? text[..63] : text;

    public void Dispose()
    {
        // Hiding before Dispose removes the icon from the tray at once.
        _icon.Visible = false;
        _icon.Dispose();
    }

}
