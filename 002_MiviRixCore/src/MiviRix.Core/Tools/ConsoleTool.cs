using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace MiviRix.Core.Tools;

/// <summary>
/// Ejecuta una herramienta de consola de Windows (ipconfig, net, powercfg, chkdsk…) sin ventana,
/// leyendo su salida en la codificación OEM de la consola, línea a línea.
/// </summary>
public static class ConsoleTool
{
    /// <summary>La codificación OEM de la consola (850 en España): la que usan las herramientas clásicas.</summary>
    public static Encoding OemEncoding()
    {
        try
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var cp = CultureInfo.CurrentCulture.TextInfo.OEMCodePage;
            return cp > 0 ? Encoding.GetEncoding(cp) : Encoding.UTF8;
        }
        catch { return Encoding.UTF8; }
    }

    /// <summary>Ejecuta <paramref name="file"/> con <paramref name="args"/> y devuelve el código de salida
    /// (-1 si no se pudo arrancar o se canceló). Cada línea de salida va a <paramref name="onLine"/>.</summary>
    public static async Task<int> RunAsync(string file, string args, Action<string>? onLine = null, CancellationToken ct = default)
    {
        var enc = OemEncoding();
        var psi = new ProcessStartInfo(file, args)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = enc,
            StandardErrorEncoding = enc,
        };
        try
        {
            using var p = new Process { StartInfo = psi };
            DataReceivedEventHandler handler = (_, e) => { if (!string.IsNullOrWhiteSpace(e.Data)) onLine?.Invoke(e.Data.TrimEnd()); };
            p.OutputDataReceived += handler;
            p.ErrorDataReceived += handler;
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            try { await p.WaitForExitAsync(ct); }
            catch (OperationCanceledException)
            {
                try { p.Kill(entireProcessTree: true); } catch { }
                return -1;
            }
            p.WaitForExit();
            return p.ExitCode;
        }
        catch (Exception e)
        {
            Diagnostics.Report("consola:" + file, e);
            return -1;
        }
    }
}
