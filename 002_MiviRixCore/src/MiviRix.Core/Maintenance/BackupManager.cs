using System.Text.Json;
using System.Text.RegularExpressions;
using MiviRix.Core.Localization;
using MiviRix.Core.Repairs;
using MiviRix.Core.Serialization;

namespace MiviRix.Core.Maintenance;

/// <summary>
/// Copias de seguridad programadas de carpetas, con robocopy en la tarea <c>MiviRix</c> del Programador de tareas.
/// Solo copia: nunca borra. Si se borra un archivo en origen, lo más reciente de él sigue en todas las copias.
/// </summary>
public static class BackupManager
{
    /// <summary>Carpeta que se crea en la raíz del destino; todo lo demás se guarda debajo.</summary>
    public const string RootName = "MiviRix - Copias";
    const string TaskFolder = "MiviRix";

    static string Folder => Path.Combine(AppData.Folder, "CopiasProgramadas");
    static string JobsFile => Path.Combine(Folder, "copias.json");

    /// <summary>Guion de la copia. El script se escribe en su propio archivo para poder pasar barras y espacios,
    /// que el programador de tareas se come si se pone el comando entero en el <c>/TR</c>.</summary>
    public static string ScriptPath(BackupJob j) => Path.Combine(Folder, "copia_" + j.Id + ".cmd");
    public static string LogPath(BackupJob j) => Path.Combine(Folder, "copia_" + j.Id + ".log");
    static string ResultPath(BackupJob j) => Path.Combine(Folder, "copia_" + j.Id + ".resultado");

    public static string TaskName(BackupJob j) => TaskFolder + "\\Copia " + j.Id;

    /// <summary>Donde queda una carpeta dentro del destino. Incluye el equipo y el nombre de la copia, para que dos PC con el mismo disco no se pisen.</summary>
    public static string TargetRoot(BackupJob j) => Path.Combine(j.Destination, RootName, Environment.MachineName, Safe(j.Name));

    /// <summary>Por si eligen la unidad entera las dos raíces (C:\ y D:\) llevan nombres distintos, pero si fueran iguales se separan así.</summary>
    public static string TargetFor(BackupJob j, string source)
    {
        string name = Path.GetFileName(source.TrimEnd('\\'));
        if (string.IsNullOrEmpty(name)) name = source[..1] + "_unidad";
        // Dos carpetas con el mismo nombre (los Documentos de dos usuarios) no se mezclan: la segunda va a "Documentos (2)".
        int before = j.Sources.TakeWhile(s => s != source).Count(s => Path.GetFileName(s.TrimEnd('\\')).Equals(name, StringComparison.OrdinalIgnoreCase));
        if (before > 0) name += $" ({before + 1})";
        return Path.Combine(TargetRoot(j), Safe(name));
    }

    static string Safe(string s) => new string(s.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();

    public static List<BackupJob> Load()
    {
        try { if (File.Exists(JobsFile)) { var l = JsonSerializer.Deserialize(File.ReadAllText(JobsFile), MiviRixJsonContext.Default.ListBackupJob) ?? []; foreach (var x in l) RefreshResult(x); return l; } } catch (Exception ex) { Diagnostics.Report("copias:cargar", ex); }
        return [];
    }

    public static void Save(IEnumerable<BackupJob> jobs)
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(JobsFile, JsonSerializer.Serialize(jobs.ToList(), MiviRixJsonContext.Default.ListBackupJob));
    }

    /// <summary>Lee el resultado de la última vez que corrió la tarea (aunque fuera fuera de MiviRix).</summary>
    public static void RefreshResult(BackupJob j)
    {
        try
        {
            var f = ResultPath(j);
            if (!File.Exists(f)) return;
            var t = new DateTimeOffset(File.GetLastWriteTime(f));
            if (j.LastRun is { } last && last >= t) return;
            j.LastRun = t;
            j.LastCode = int.TryParse(File.ReadAllText(f).Trim(), out var code) ? code : -1;
        }
        catch { /* sin resultado todavía */ }
    }

    /// <summary>Traduce el código de robocopy a lo que entiende el técnico.</summary>
    public static (bool ok, string text) Describe(int code) => code switch
    {
        -1 => (false, "Todavía no se ha hecho ninguna copia."),
        0 => (true, "Correcta: no habia nada nuevo que copiar."),
        99 => (false, "No se hizo: el disco de destino no estaba conectado."),
        < 8 => (true, "Correcta: se copiaron los archivos nuevos o cambiados."),
        _ => (false, "Con errores: algunos archivos no se pudieron copiar (abiertos, sin permiso o disco lleno)."),
    };

    public static string? Validate(BackupJob j)
    {
        if (string.IsNullOrWhiteSpace(j.Name)) return "Pon un nombre a la copia.";
        if (j.Sources.Count == 0) return "Elige al menos una carpeta para copiar.";
        if (string.IsNullOrWhiteSpace(j.Destination)) return "Elige donde guardar la copia (por ejemplo, un disco USB).";
        foreach (var s in j.Sources)
        {
            if (!Directory.Exists(s)) return "La carpeta " + s + " no existe.";
            // que no se copie dentro de uno mismo, o robocopy entra copiando lo que va creando
            var src = Path.GetFullPath(s).TrimEnd('\\') + '\\';
            var dst = Path.GetFullPath(j.Destination).TrimEnd('\\') + '\\';
            if (dst.StartsWith(src, StringComparison.OrdinalIgnoreCase)) return "El destino no puede estar dentro de una carpeta que se copia.";
            if (src.StartsWith(dst + RootName, StringComparison.OrdinalIgnoreCase)) return "No se puede copiar la propia carpeta de copias.";
        }
        return null;
    }

    /// <summary>
    /// <c>true</c> si el destino y el origen están en la misma unidad. Es la pregunta del técnico: "¿y si el PC
    /// se quema?". Si la copia vive en el mismo kit que el PC, se quemó todo junto.
    /// </summary>
    public static bool SameDiskAsSources(BackupJob j) =>
        j.Sources.Any(s => string.Equals(Path.GetPathRoot(s), Path.GetPathRoot(j.Destination), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// La misma orden para la copia y para el cálculo del tamaño.
    /// <c>/XO</c> (no copia lo más viejo) sí <b>sobrescribe</b> lo que sea más nuevo en origen: la copia sigue a lo
    /// que el técnico vaya cambiando.
    /// </summary>
    static IReadOnlyList<string> RoboArgs(string src, string dst, string log) =>
    [
        src, dst, "/E", "/XO", "/R:1", "/W:1", "/XJ", "/MT:8", "/NP", "/FFT", "/XA:ST",
        // La papelera y los metadatos de volumen no son documentos de nadie y el sistema no deja ni tocarlos.
        "/XD", "$RECYCLE.BIN", "System Volume Information",
        "/UNILOG+:" + log
    ];

    static readonly Regex FileLine = new(@"\t\s*(\d+)\t(.+)$", RegexOptions.Compiled);

    /// <summary>Hace la copia ahora. Avisa de lo que lleva hecho, porque en un puesto lento puede tardar un buen rato.</summary>
    public static async Task<int> RunNowAsync(BackupJob j, Action<double?, string> progress, CancellationToken ct)
    {
        Directory.CreateDirectory(Folder);
        if (!Directory.Exists(j.Destination)) { Finish(j, 99); return 99; }

        // Medida del total en un recorrido aparte y de sólo lectura: así la barra no vuelve a cero cada vez
        // que empieza una carpeta nueva.
        long total = 0;
        foreach (var s in j.Sources)
        {
            progress(null, Tr.F("Calculando que hay que copiar en {0}...", Path.GetFileName(s.TrimEnd('\\'))));
            var list = RoboArgs(s, TargetFor(j, s), LogPath(j)).Where(a => !a.StartsWith("/UNILOG", StringComparison.Ordinal)).ToList();
            list.AddRange(["/L", "/BYTES", "/NDL", "/NJH", "/NJS"]);
            var r = await CommandRunner.RunAsync(new CommandSpec("robocopy", list, TimeSpan.FromHours(1), OutputKind.Oem), null, ct);
            if (r.Cancelled) { Finish(j, 16); return 16; }
            foreach (var l in r.StandardOutput.Split('\n'))
                if (FileLine.Match(l) is { Success: true } m && long.TryParse(m.Groups[1].Value, out var bytes)) total += bytes;
        }

        long copied = 0; int worst = 0;
        foreach (var s in j.Sources)
        {
            var dst = TargetFor(j, s);
            Directory.CreateDirectory(dst);
            var list = RoboArgs(s, dst, LogPath(j)).ToList();
            list.AddRange(["/BYTES", "/NDL", "/TEE"]);
            var r = await CommandRunner.RunAsync(new CommandSpec("robocopy", list, TimeSpan.FromHours(12), OutputKind.Oem), line =>
            {
                if (FileLine.Match(line) is not { Success: true } m || !long.TryParse(m.Groups[1].Value, out var bytes)) return;
                copied += bytes;
                progress(total > 0 ? Math.Min(99.9, copied * 100.0 / total) : null,
                    Tr.F("Copiando {0}", Path.GetFileName(m.Groups[2].Value.Trim())) + (total > 0 ? " · " + Size(copied) + " / " + Size(total) : ""));
            }, ct);
            if (r.Cancelled) { worst = Math.Max(worst, 16); break; }
            worst = Math.Max(worst, r.ExitCode < 0 ? 16 : r.ExitCode);
        }
        progress(100, Tr.T("Copia terminada."));
        Finish(j, worst);
        return worst;
    }

    public static string Size(long b) => b >= 1024 * 1024 * 1024 ? $"{b / 1073741824.0:0.0} GB" : b >= 1024 * 1024 ? $"{b / 1048576.0:0} MB" : $"{b / 1024.0:0} KB";

    static void Finish(BackupJob j, int code)
    {
        File.WriteAllText(ResultPath(j), code.ToString());
        j.LastRun = DateTimeOffset.Now;
        j.LastCode = code;
    }

    // -------- programar --------

    /// <summary>El script que corre la tarea. Se usa <c>robocopy</c> del sistema por su ruta entera para no depender de que el <c>PATH</c> esté bien en esa sesión ("no es un comando reconocido" cuando sí lo está).</summary>
    public static void WriteScript(BackupJob j)
    {
        Directory.CreateDirectory(Folder);
        var robo = Path.Combine(NativeSystem.System32, "Robocopy.exe");
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("@echo off");
        sb.AppendLine("rem Copia de seguridad creada por MiviRix. Solo copia: nunca borra nada en el destino.");
        // Los nombres de carpeta van con acentos y la página de códigos por defecto los comía al leer el guion.
        sb.AppendLine("chcp 65001 >nul");
        sb.AppendLine($"if not exist {CmdQuote(j.Destination.TrimEnd('\\') + "\\")} (>{CmdQuote(ResultPath(j))} echo 99& exit /b 99)");
        sb.AppendLine("set R=0");
        foreach (var s in j.Sources)
        {
            var args = RoboArgs(s, TargetFor(j, s), LogPath(j)).Select(a => a.StartsWith('/') && a.IndexOfAny([' ', '%', '&', '^', '(', ')']) < 0 ? a : CmdQuote(a));
            sb.AppendLine($"{CmdQuote(robo)} {string.Join(" ", args)}");
            sb.AppendLine("if %ERRORLEVEL% GTR %R% set R=%ERRORLEVEL%");
        }
        sb.AppendLine($">{CmdQuote(ResultPath(j))} echo %R%");
        sb.AppendLine("exit /b %R%");
        File.WriteAllText(ScriptPath(j), sb.ToString(), new System.Text.UTF8Encoding(false));
    }

    /// <summary>Rutas entre comillas dentro de un guion .cmd. Una comilla suelta abre un comando que no es del guion, así que se rechaza en cualquier ruta de usuario.</summary>
    public static string CmdQuote(string value)
    {
        if (value.IndexOfAny(['"', '\r', '\n']) >= 0) throw new ArgumentException("Ruta no valida para el script de copia.", nameof(value));
        return "\"" + value.Replace("%", "%%") + "\""; // el % no se borra con comillas
    }

    public static async Task<(bool ok, string msg)> ScheduleAsync(BackupJob j)
    {
        if (j.Schedule == BackupSchedule.Manual) { await UnscheduleAsync(j); return (true, "Copia manual: solo se hará cuando pulses Copiar ahora."); }
        WriteScript(j);
        var args = new List<string> { "/Create", "/F", "/TN", TaskName(j), "/TR", "\"" + ScriptPath(j) + "\"" };
        switch (j.Schedule)
        {
            case BackupSchedule.Daily: args.AddRange(["/SC", "DAILY", "/ST", j.Time]); break;
            case BackupSchedule.Weekly: args.AddRange(["/SC", "WEEKLY", "/D", j.Day.ToString()[..3].ToUpperInvariant(), "/ST", j.Time]); break;
            case BackupSchedule.AtLogon: args.AddRange(["/SC", "ONLOGON"]); break;
        }
        var r = await CommandRunner.RunAsync(new CommandSpec("schtasks", args, TimeSpan.FromSeconds(30)));
        return r.Success ? (true, "Copia programada. Se hará sola aunque MiviRix esté cerrado (con la sesión de Windows iniciada).") : (false, Tr.F("Windows no ha aceptado la programación: {0}", r.Output.Trim()));
    }

    public static async Task UnscheduleAsync(BackupJob j)
    {
        try { await CommandRunner.RunAsync(new CommandSpec("schtasks", ["/Delete", "/F", "/TN", TaskName(j)], TimeSpan.FromSeconds(30))); } catch { /* no estaba */ }
    }

    // -------- restaurar --------

    /// <summary>
    /// Vuelve a llevar la copia a un carpeta aparte del escritorio (<c>Restaurado - &lt;copia&gt; - &lt;fecha&gt;</c>), nunca encima de nada.
    /// El técnico revisa y mueve: así no se mezclan los documentos del usuario con lo de antes.
    /// </summary>
    public static async Task<(int code, string folder)> RestoreAsync(BackupJob j, CancellationToken ct, Action<double?, string>? progress = null)
    {
        var root = TargetRoot(j);
        if (!Directory.Exists(root)) return (99, "");
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        var folder = Path.Combine(desktop, $"Restaurado - {Safe(j.Name)} - {DateTime.Now:yyyy-MM-dd HHmm}");
        Directory.CreateDirectory(folder);
        progress?.Invoke(null, Tr.T("Calculando el tamaño de la copia..."));
        var total = Math.Abs(EstimateSize([root], TimeSpan.FromSeconds(20)));
        long copied = 0;
        var r = await CommandRunner.RunAsync(new CommandSpec("robocopy", [root, folder, "/E", "/R:1", "/W:1", "/XJ", "/MT:8", "/NP", "/BYTES", "/NDL"], TimeSpan.FromHours(12), OutputKind.Oem),
            line =>
        {
            if (FileLine.Match(line) is not { Success: true } m || !long.TryParse(m.Groups[1].Value, out var bytes)) return;
            copied += bytes;
            progress?.Invoke(total > 0 ? Math.Min(99.9, copied * 100.0 / total) : null, Tr.F("Restaurando {0}", Path.GetFileName(m.Groups[2].Value.Trim())));
        }, ct);
        return (r.ExitCode, folder);
    }

    /// <summary>Tamaño (solo lectura) de una o varias carpetas, parando si tarda más de <paramref name="max"/>, para avisar de lo que ocupa la salida.</summary>
    public static long EstimateSize(IEnumerable<string> folders, TimeSpan max)
    {
        var stop = DateTime.UtcNow + max;
        long total = 0;
        var opts = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = FileAttributes.ReparsePoint };
        foreach (var f in folders)
        {
            try
            {
                foreach (var fi in new DirectoryInfo(f).EnumerateFiles("*", opts))
                {
                    total += fi.Length;
                    if (DateTime.UtcNow > stop) return -total; // negativo = incompleto
                }
            }
            catch { /* nunca se pudo leer: no aporta nada */ }
        }
        return total;
    }

}
