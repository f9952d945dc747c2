using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MiviRix.Core.Tools;

/// <summary>
/// Abre un archivo con la aplicación que le corresponde, igual que al hacer doble clic.
///
/// Si el proceso está elevado, se lo pide primero al propio escritorio, por COM
/// (<see cref="ViaDesktop"/>), para que lo abierto no herede los permisos de administrador.
/// Si eso falla, se usa ShellExecute y, por último, explorer.exe.
/// </summary>
public static class ShellLauncher
{
    /// <returns>null si se ha abierto; si no, el motivo.</returns>
    public static string? Open(string target, bool elevated)
    {
        // Each failed attempt adds one reason. If every attempt fails, they are returned joined.
        var errors = new List<string>();

        if (elevated)
        {
            try { ViaDesktop(target, ""); return null; }
            catch (Exception ex) { errors.Add($"escritorio: {ex.Message}"); }
        }

        // ShellExecute from an elevated process opens the target with elevated rights. It is tried
        // either when the caller is not elevated or after the desktop route fails.
        try { Process.Start(new ProcessStartInfo(target) { UseShellExecute = true })?.Dispose(); return null; }
        catch (Exception ex) { errors.Add($"shell: {ex.Message}"); }

        // Explorer is tried only for targets shorter than 250 characters. Longer ones return the
        // collected errors.
        if (target.Length < 250)
        {
            try
            {
                // ArgumentList passes the path as a single quoted argument, so spaces in it do not
                // split it.
                Process.Start(new ProcessStartInfo(SystemTools.Resolve("explorer.exe")) { ArgumentList = { target }, UseShellExecute = false })?.Dispose();
                return null;
            }
            catch (Exception ex) { errors.Add($"explorer: {ex.Message}"); }
        }
        return string.Join(" · ", errors);
    }

    // ---- el escritorio, por COM ----

    /// <summary>
    /// Abre el archivo con el verbo «open», igual que al hacer doble clic, pero a través de la
    /// ventana del escritorio, que corre con los permisos del usuario.
    /// </summary>
    public static void ViaDesktop(string file, string arguments, int show = 1)
    {
        // Passing true throws if the CLSID is not registered. Open catches that and falls back.
        var shellType = Type.GetTypeFromCLSID(Guid.Parse("9BA05972-F6A8-11CF-A442-00A0C90A8F39"), true)!;
        var shell = Activator.CreateInstance(shellType)!;
        try
        {
            // FindWindowSW(ref loc, ref locRoot, SWC_DESKTOP(8), out hwnd, SWFO_NEEDDISPATCH(1))
            dynamic s = shell;
            object location = 0, locationRoot = new object();
            int hwnd = 0;
            // SWC_DESKTOP with a location of 0 asks for the desktop window's dispatch object. A
            // null result means no desktop shell is running.
            var desktop = s.FindWindowSW(ref location, ref locationRoot, 8, out hwnd, 1);
            if (desktop == null) throw new InvalidOperationException("No se encuentra el escritorio de Windows.");

            var guidSB = new Guid("4C96BE40-915C-11CF-99D3-00AA004AE837");
            var iidSB = typeof(IShellBrowser).GUID;
            Marshal.ThrowExceptionForHR(((IServiceProvider)desktop).QueryService(ref guidSB, ref iidSB, out var browser));

            var view = ((IShellBrowser)browser).QueryActiveShellView();

            var iidDisp = new Guid("00020400-0000-0000-C000-000000000046");   // IDispatch
            // The view background's Application object lives in the desktop process, so its
            // ShellExecute runs with that process's token.
            var background = view.GetItemObject(0u, ref iidDisp);              // SVGIO_BACKGROUND
            dynamic bg = ((dynamic)background).Application;
            bg.ShellExecute(file, arguments, "", "open", show);
        }
        finally
        {
            // Only the top-level shell object is released here. The other COM objects are left to
            // the garbage collector.
            Marshal.FinalReleaseComObject(shell);
        }
    }

    [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IServiceProvider
    {
        [PreserveSig] int QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
    }

    [ComImport, Guid("000214E2-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellBrowser
    {
        /// <summary>
        /// These placeholders only reserve vtable slots. They must stay in this order so that
        /// QueryActiveShellView lands in its own slot, and they must never be called.
        /// </summary>
        void GetWindow(); void ContextSensitiveHelp(); void InsertMenusSB(); void SetMenuSB();
        void RemoveMenusSB(); void SetStatusTextSB(); void EnableModelessSB(); void TranslateAcceleratorSB();
        void BrowseObject(); void GetViewStateStream(); void GetControlWindow(); void SendControlMsg();
        IShellView QueryActiveShellView();
    }

    [ComImport, Guid("000214E3-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellView
    {
        /// <summary>
        /// These placeholders reserve slots so that GetItemObject lands where IShellView has it. Do
        /// not reorder or remove them.
        /// </summary>
        void GetWindow(); void ContextSensitiveHelp(); void TranslateAccelerator(); void EnableModeless();
        void UIActivate(); void Refresh(); void CreateViewWindow(); void DestroyViewWindow();
        void GetCurrentInfo(); void AddPropertySheetPages(); void SaveViewState(); void SelectItem();
        [return: MarshalAs(UnmanagedType.Interface)] object GetItemObject(uint uItem, ref Guid riid);
    }
}
