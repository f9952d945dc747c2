using System.Diagnostics;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace MiviRix.Core.Tools;

/// <summary>
/// Soporte remoto asistido: busca o descarga AnyDesk y Supremo, comprobando que llevan la firma
/// digital de su fabricante, y abre la Asistencia rápida de Windows.
/// </summary>
public static partial class RemoteSupport
{
    public static string BaseFolder { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MiviRix");

    /// <summary>Carpeta propia dentro de <see cref="BaseFolder"/> donde se deja el conector.</summary>
    public static string Folder => Path.Combine(BaseFolder, "remoto");

    private static readonly string Pf86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
    private static readonly string Pf = NativeSystem.ProgramFiles;

    public static readonly RemoteTool AnyDesk = new(
        Name: "AnyDesk",
        FileName: "AnyDesk.exe",
        DownloadUrl: "https://download.anydesk.com/AnyDesk.exe",
        Signer: "AnyDesk",
        InstalledPaths:
        [
            Path.Combine(Pf86, "AnyDesk", "AnyDesk.exe"),
            Path.Combine(Pf, "AnyDesk", "AnyDesk.exe")
        ]);

    public static readonly RemoteTool Supremo = new(
        Name: "Supremo",
        FileName: "Supremo.exe",
        DownloadUrl: "https://www.nanosystems.com/public/download/Supremo.exe",
        Signer: "Nanosystems",
        InstalledPaths:
        [
            Path.Combine(Pf86, "Supremo", "Supremo.exe"),
            Path.Combine(Pf, "Supremo", "Supremo.exe")
        ]);

    // ---- Descarga ----

    public static string? Find(RemoteTool tool)
    {
        // A copy found under Program Files is returned without a signature check. Only the file
        // this class keeps in Folder is checked against the signer again before it is used.
        var installed = tool.InstalledPaths.FirstOrDefault(File.Exists);
        if (installed is not null) return installed;
        var own = Path.Combine(Folder, tool.FileName);
        return File.Exists(own) && IsSignedBy(own, tool.Signer) ? own : null;
    }

    public static async Task<string> DownloadAsync(RemoteTool tool, IProgress<double>? progress, CancellationToken ct)
    {
        Directory.CreateDirectory(Folder);
        var file = Path.Combine(Folder, tool.FileName);
        // Se baja al lado y no se sustituye hasta verificar la firma: un archivo viejo que falle
        // no se pierde, y uno nuevo falso nunca llega a ejecutarse.
        var part = file + ".part";

        using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("MiviRix");
        // ResponseHeadersRead streams the body to disk as it arrives instead of buffering it all
        // in memory, which is what makes progress reporting possible.
        using var resp = await http.GetAsync(tool.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, ct);
        resp.EnsureSuccessStatusCode();
        // Without a Content-Length header, total stays 0 and no progress is reported, but the
        // download still completes.
        var total = resp.Content.Headers.ContentLength ?? 0;

        await using (var src = await resp.Content.ReadAsStreamAsync(ct))
        await using (var dst = File.Create(part))
        {
            var buffer = new byte[64 * 1024];
            long done = 0;
            int n;
            while ((n = await src.ReadAsync(buffer, ct)) > 0)
            {
                await dst.WriteAsync(buffer.AsMemory(0, n), ct);
                done += n;
                // Progress is a fraction from 0 to 1. For example, 32 MiB done of 64 MiB reports
                // 0.5.
                if (total > 0) progress?.Report((double)done / total);
            }
        }

        // The signature is checked only after both streams are closed, so the .part file is
        // complete and no longer held open.
        if (!IsSignedBy(part, tool.Signer))
        {
            File.Delete(part);
            throw new InvalidOperationException("El archivo descargado no tiene la firma digital del fabricante. No se ha ejecutado.");
        }
        // This replaces any earlier copy, which had itself passed this same check.
        File.Move(part, file, overwrite: true);
        return file;
    }

    public static void Launch(string exe) =>
        Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(exe)! })?.Dispose();

    // ---- Windows Quick Assist ----
    // La aplicación se lanza por su identificador de paquete (AUMID). Conviene detectarla porque
    // en Windows LTSC y algunas imágenes corporativas falta; entonces se abre su página en la
    // Microsoft Store para instalarla.

    private const string QuickAssistApp = @"shell:AppsFolder\MicrosoftCorporationII.QuickAssist_8wekyb3d8bbwe!App";

    public static bool QuickAssistAvailable
    {
        get
        {
            try
            {
                // This is the per-user package repository. If the key is missing or reading it
                // fails, Quick Assist counts as unavailable and the Store page opens instead.
                using var packages = Registry.CurrentUser.OpenSubKey(
                    @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages");
                return packages is not null && packages.GetSubKeyNames().Any(n => n.StartsWith("MicrosoftCorporationII.QuickAssist_", StringComparison.OrdinalIgnoreCase));
            }
            catch { return false; }
        }
    }

    public static void LaunchQuickAssist()
    {
        if (!QuickAssistAvailable)
        {
            Process.Start(new ProcessStartInfo("ms-windows-store://pdp/?ProductId=9P7BP5VNWKX5") { UseShellExecute = true })?.Dispose();
            return;
        }
        // An AUMID is not an executable path, so explorer.exe is what resolves it through
        // shell:AppsFolder.
        Process.Start(new ProcessStartInfo(SystemTools.Resolve("explorer.exe"), QuickAssistApp) { UseShellExecute = true })?.Dispose();
    }

    // ---- Identificador de AnyDesk ----

    [GeneratedRegex(@"ad\.anynet\.id\s*=\s*(\d{9,10})")]
    private static partial Regex AnyDeskIdRegex();

    /// <summary>El número con el que AnyDesk identifica este equipo, agrupado para leerlo en voz
    /// alta. Null si no está instalado o aún no se ha puesto en marcha.</summary>
    public static string? ReadAnyDeskId()
    {
        // The machine-wide config is checked before the per-user one, and the first ID found wins.
        foreach (var conf in new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AnyDesk", "system.conf"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AnyDesk", "system.conf")
        })
        {
            try
            {
                if (!File.Exists(conf)) continue;
                var m = AnyDeskIdRegex().Match(File.ReadAllText(conf));
                if (m.Success) return FormatId(m.Groups[1].Value);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return null;
    }

    /// <summary>
    /// For example, "123456789" becomes "123 456 789" and "1234567890" becomes "1 234 567 890". Any
    /// other length is returned ungrouped.
    /// </summary>
    private static string FormatId(string id) => id.Length switch
    {
        9 => $"{id[..3]} {id.Substring(3, 3)} {id[6..]}",
        10 => $"{id[..1]} {id.Substring(1, 3)} {id.Substring(4, 3)} {id[7..]}",
        _ => id
    };

    // ---- Firma ----

    /// <summary>Comprueba que el archivo lleva una firma digital válida y que pertenece al
    /// fabricante, no a cualquiera que haya firmado algo con ese mismo nombre.</summary>
    public static bool IsSignedBy(string file, string signer)
    {
        // The chain is validated first. A name check alone would accept any self-made certificate
        // that carries the right name.
        if (!VerifyAuthenticode(file)) return false;
        try
        {
            using var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(file));
            return SignerMatches(cert.SubjectName, signer);
        }
        catch { return false; }
    }

    /// <summary>
    /// Only CN and O are compared. Signer "AnyDesk" matches "AnyDesk" or "AnyDesk Software GmbH",
    /// but not "AnyDeskX".
    /// </summary>
    public static bool SignerMatches(X500DistinguishedName subject, string signer)
    {
        // NANO SYSTEMS, S.L. / ANYDESK SOFTWARE GmbH / AnyDesk Software GmbH: palabras enteras,
        // no prefijos, para que un certificado «NanosystemsFake» no pase.
        foreach (var rdn in subject.EnumerateRelativeDistinguishedNames())
        {
            var type = rdn.GetSingleElementType().Value;
            if (type is not ("2.5.4.3"                     // CN
                       or "2.5.4.10"))                      // O
                continue;
            // A missing value becomes empty, which never matches a non-empty signer.
            var value = rdn.GetSingleElementValue()?.Trim() ?? "";
            if (value.Equals(signer, StringComparison.OrdinalIgnoreCase)
                || value.StartsWith(signer + " ", StringComparison.OrdinalIgnoreCase)
                || value.StartsWith(signer + ",", StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    // ---- WinVerifyTrust ----

    private static readonly Guid GenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    private static bool VerifyAuthenticode(string file)
    {
        var info = new WinTrustFileInfo
        {
            cbStruct = (uint)Marshal.SizeOf<WinTrustFileInfo>(),
            pcwszFilePath = file
        };
        // Both blocks come from the unmanaged heap and are released in the finally block on every
        // path.
        var infoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
        var dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustData>());
        try
        {
            Marshal.StructureToPtr(info, infoPtr, false);
            var data = new WinTrustData
            {
                cbStruct = (uint)Marshal.SizeOf<WinTrustData>(),
                dwUIChoice = 2,                 // WTD_UI_NONE
                fdwRevocationChecks = 0,        // WTD_REVOKE_NONE: sin red
                dwUnionChoice = 1,              // WTD_CHOICE_FILE
                pFile = infoPtr
            };
            Marshal.StructureToPtr(data, dataPtr, false);
            // Only a result of 0 means the signature is trusted. Every other status counts as not
            // signed.
            return WinVerifyTrust(nint.Zero, GenericVerifyV2, dataPtr) == 0;
        }
        finally
        {
            // DestroyStructure frees the marshalled copy of the path string. It must run before
            // the block holding it is freed.
            Marshal.DestroyStructure<WinTrustFileInfo>(infoPtr);
            Marshal.FreeHGlobal(infoPtr);
            Marshal.FreeHGlobal(dataPtr);
        }
    }

    [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern int WinVerifyTrust(nint hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionId, nint pWvtData);

    /// <summary>
    /// Field order and sizes must match WINTRUST_DATA exactly, because cbStruct tells the API how
    /// much of the struct to read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WinTrustData
    {
        public uint cbStruct;
        public nint pPolicyCallbackData, pSIPClientData;
        public uint dwUIChoice, fdwRevocationChecks, dwUnionChoice;
        public nint pFile;
        public uint dwStateAction;
        public nint hWVTStateData, pwszURLReference;
        public uint dwProvFlags, dwUIContext;
        public nint pSignatureSettings;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustFileInfo
    {
        public uint cbStruct;
        [MarshalAs(UnmanagedType.LPWStr)] public string pcwszFilePath;
        public nint hFile, pgKnownSubject;
    }
}
