/*
 * Lists the programs that start at sign-in and switches them on or off. It reads three Run
 * registry keys and the per-user and all-users Startup folders. Each entry records the hive and
 * StartupApproved subkey that hold its on/off flag. List reads that flag through IsEnabled, and
 * SetEnabled writes to the same place, so both agree on where to look. Explain attaches a
 * description by substring match against a fixed table. Only the flag is ever written; the Run
 * values and Startup folder files are left untouched.
 */
using Microsoft.Win32;

namespace MiviRix.Core.Maintenance;

public sealed record StartupEntry(
    string Name,
    string Command,
    string Location,
    bool Enabled,
    bool AllUsers,
    string Explanation,
    // Dónde guarda Windows si la entrada está activada: un valor REG_BINARY de 12 bytes
    // en la clave StartupApproved.
    RegistryHive ApprovedHive,
    string ApprovedKey);

/// <summary>
/// Programas que se abren al encender, en cuatro sitios distintos (registro de usuario,
/// registro de todos los usuarios, y las dos carpetas Inicio), activables y desactivables
/// como hace el Administrador de tareas, que es el mismo mecanismo: la clave StartupApproved.
/// </summary>
public static class StartupManager
{
    /// <summary>
    /// The trailing backslash lets callers append Run, Run32 or StartupFolder directly to form the
    /// full subkey path.
    /// </summary>
    const string Approved = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";

    // Lo que al técnico le ayuda a decidir: qué es cada cosa que arranca con el equipo.
    static string Explain(string name, string command)
    {
        // Spaces are stripped so multi-word names still match table words; for example "Epic Games
        // Launcher" becomes "epicgameslauncher…" and hits "epicgames".
        var key = (name + " " + command).Replace(" ", "").ToLowerInvariant();
        // The first table word contained in the key wins, so order decides overlaps: "Adobe
        // Acrobat" matches "adobe" before "acrobat" is tried. Matches are plain substrings, so a
        // short word like "amd" matches wherever it appears in the name or path.
        foreach (var (word, text) in Known)
            if (key.Contains(word)) return text;
        // Fallback text for anything not in the table.
        return "Programa que se abre al encender. Si no lo necesitas nada más arrancar, " +
            "desactivarlo hace que el equipo inicie antes.";
    }

    // Descripción de los más habituales.
    static readonly (string word, string text)[] Known =
    {
        ("onedrive", "Sincroniza tus archivos con la nube de Microsoft. Dejalo activo si usas OneDrive."),
        ("teams", "Microsoft Teams. Si no lo usas cada día, se puede desactivar: se abre igual al hacer clic."),
        ("spotify", "Spotify. No hace falta al arrancar: desactivarlo acelera el inicio."),
        ("steam", "Steam. No hace falta al arrancar salvo que quieras que descargue juegos solo."),
        ("epicgames", "Epic Games. No hace falta al arrancar."),
        ("discord", "Discord. No hace falta al arrancar."),
        ("skype", "Skype. Desactivalo si no lo usas."),
        ("zoom", "Zoom. No hace falta al arrancar: se abre al entrar en una reunion."),
        ("adobe", "Componente de Adobe (actualizaciones o Creative Cloud). Normalmente se puede desactivar."),
        ("acrobat", "Componente de Adobe Acrobat. Normalmente se puede desactivar."),
        ("googledrive", "Google Drive. Dejalo activo si sincronizas archivos con Google."),
        ("dropbox", "Dropbox. Dejalo activo si sincronizas archivos con Dropbox."),
        ("securityhealth", "Icono de Seguridad de Windows. Dejalo activo."),
        ("rtkaud", "Panel de audio Realtek. Dejalo activo si usas sus ajustes de sonido."),
        ("realtek", "Panel de audio Realtek. Dejalo activo si usas sus ajustes de sonido."),
        ("nvidia", "Componente del driver NVIDIA. Normalmente conviene dejarlo."),
        ("amd", "Componente del driver AMD. Normalmente conviene dejarlo."),
        ("igfx", "Componente de la gráfica Intel. Se puede desactivar si no usas sus atajos."),
        ("anydesk", "AnyDesk para soporte remoto. Si solo lo usas para que te ayuden, no hace falta al arrancar."),
        ("whatsapp", "WhatsApp. Desactivalo si prefieres abrirlo tu."),
        ("edge", "Precarga de Microsoft Edge. Se puede desactivar."),
        ("msedge", "Precarga de Microsoft Edge. Se puede desactivar."),
        ("cortana", "Cortana. Se puede desactivar."),
        ("ccleaner", "CCleaner. No hace falta al arrancar."),
        ("utorrent", "uTorrent. Conviene desactivarlo: consume red y recursos."),
        ("mivirix", "MiviRix."),
    };

    /// <summary>
    /// No deduplication is done, so a program registered in two places appears twice.
    /// </summary>
    public static List<StartupEntry> List()
    {
        var all = new List<StartupEntry>();
        // Shared by the three Run keys: all_users picks the label and the hive recorded for
        // SetEnabled, and approvedSub picks which StartupApproved subkey holds the flag.
        void FromRun(RegistryKey hive, string path, bool all_users, string approvedSub)
        {
            using var k = hive.OpenSubKey(path);
            // A missing key simply contributes no entries.
            if (k == null) return;
            foreach (var name in k.GetValueNames())
            {
                // Skips the key's unnamed default value, which GetValueNames reports as an empty
                // string.
                if (string.IsNullOrEmpty(name)) continue;
                var cmd = k.GetValue(name)?.ToString() ?? "";
                all.Add(new StartupEntry(name, cmd,
                    all_users ? "Registro (todos los usuarios)" : "Registro (este usuario)",
                    IsEnabled(hive, approvedSub, name), all_users, Explain(name, cmd),
                    all_users ? RegistryHive.LocalMachine : RegistryHive.CurrentUser,
                    Approved + approvedSub));
            }
        }
        FromRun(Microsoft.Win32.Registry.CurrentUser,
            @"Software\Microsoft\Windows\CurrentVersion\Run", false, "Run");
        FromRun(NativeSystem.LocalMachine,
            @"Software\Microsoft\Windows\CurrentVersion\Run", true, "Run");
        // Entries under the WOW6432Node path are flagged in the Run32 subkey rather than Run.
        FromRun(NativeSystem.LocalMachine,
            @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run", true, "Run32");

        foreach (var (dir, all_users) in new[]
        {
            (Environment.GetFolderPath(Environment.SpecialFolder.Startup), false),
            (Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), true),
        })
        {
            if (!Directory.Exists(dir)) continue;
            // desktop.ini is folder metadata, not a startup item, so it is filtered out.
            foreach (var file in Directory.GetFiles(dir).Where(f => !f.EndsWith("desktop.ini",
                         StringComparison.OrdinalIgnoreCase)))
            {
                var name = Path.GetFileName(file);
                var hive = all_users ? NativeSystem.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
                // The shown name drops the extension, but the approval flag is looked up by the
                // file name with extension, the same key SetEnabled writes.
                all.Add(new StartupEntry(Path.GetFileNameWithoutExtension(file), file,
                    all_users ? "Carpeta Inicio (todos)" : "Carpeta Inicio",
                    IsEnabled(hive, "StartupFolder", name), all_users, Explain(name, file),
                    all_users ? RegistryHive.LocalMachine : RegistryHive.CurrentUser,
                    Approved + "StartupFolder"));
            }
        }
        // Enabled entries come first, because true sorts above false when descending; ties are
        // then ordered alphabetically, ignoring case.
        return all.OrderByDescending(e => e.Enabled).ThenBy(e => e.Name,
            StringComparer.OrdinalIgnoreCase).ToList();
    }

    static bool IsEnabled(RegistryKey hive, string sub, string name)
    {
        try
        {
            using var k = hive.OpenSubKey(Approved + sub);
            // An absent value, a non-binary value or an empty array all count as enabled, so
            // entries that were never toggled show as on.
            if (k?.GetValue(name) is not byte[] b || b.Length == 0) return true;
            // Only the low bit of the first byte matters: 2 (0b10) reads as enabled and 3 (0b11)
            // as disabled.
            return (b[0] & 0x01) == 0;
        }
        catch { return true; }
    }

    /// <summary>Activa o desactiva una entrada de inicio con el mismo valor que usa el
    /// Administrador de tareas: REG_BINARY de 12 bytes, 2/0000… activada y 3/hora desactivada.</summary>
    public static string? SetEnabled(StartupEntry e, bool enable)
    {
        // Machine-wide flags need elevation; checking first gives a clear message instead of an
        // access exception.
        if (e.ApprovedHive == RegistryHive.LocalMachine && !Repairs.ActionLog.IsElevated)
            return "Este programa es para todos los usuarios: abre MiviRix como administrador para cambiarlo.";
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(e.ApprovedHive, RegistryView.Registry64);
            // Creates the subkey if it was never written and opens it writable.
            using var k = baseKey.CreateSubKey(e.ApprovedKey, true);
            // La carpeta Inicio se identifica por el nombre del archivo con su extensión.
            var name = e.ApprovedKey.EndsWith("StartupFolder")
                ? Path.GetFileName(e.Command) : e.Name;
            // Bytes 1–3 stay zero in both states.
            var value = new byte[12];
            value[0] = (byte)(enable ? 2 : 3);
            // A disabled entry also stores the current time as an 8-byte FILETIME at offsets 4–11;
            // an enabled entry leaves those bytes zero.
            if (!enable) BitConverter.GetBytes(DateTime.Now.ToFileTime()).CopyTo(value, 4);
            k.SetValue(name, value, RegistryValueKind.Binary);
            Repairs.ActionLog.Note("Inicio de Windows: " + (enable ? "activado " : "desactivado ") + e.Name);
            // Null means success; callers receive text only on failure, since exceptions are
            // returned as their message.
            return null;
        }
        catch (Exception ex) { return ex.Message; }
    }
}
