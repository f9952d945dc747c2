using MiviRix.Core.Hardware;
using MiviRix.Core.Localization;
using MiviRix.Core.Repairs;

namespace MiviRix.Core.Maintenance;

/// <summary>
/// Guarda los datos del equipo antes de formatear (en un pendrive o disco externo): las redes
/// Wi-Fi con su contraseña, los favoritos de los navegadores y la lista de programas. Cada parte
/// va en su carpeta dentro de una carpeta nueva con el nombre del equipo y la fecha.
/// </summary>
public static class DataExport
{
    /// <summary>Una parte que se puede guardar.</summary>
    public sealed record Part(string Key, string Name, string Explanation, bool NeedsAdmin);

    public static IReadOnlyList<Part> Parts { get; } =
    [
        new("wifi", "Redes Wi-Fi y sus contraseñas",
            "Las redes guardadas con su contraseña, para volver a conectarse sin buscarla.", true),
        new("favoritos", "Favoritos de los navegadores",
            "Los marcadores de Chrome, Edge, Brave, Vivaldi, Opera y Firefox.", false),
        new("programas", "Lista de programas instalados",
            "Qué programas tiene el equipo, y un archivo para reinstalar con winget los que están en su catálogo.", false),
    ];

    /// <summary>Crea y devuelve la carpeta de esta exportación dentro de <paramref name="root"/>.</summary>
    public static string NewFolder(string root)
    {
        var folder = Path.Combine(root, $"MiviRix_Datos_{Environment.MachineName}_{DateTime.Now:yyyy-MM-dd_HHmm}");
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Guarda en <paramref name="folder"/> las partes elegidas. <paramref name="progress"/> recibe el
    /// avance (0-100) y la etapa. Devuelve una línea por parte con lo que se ha guardado o por qué no;
    /// una parte que falla no impide las demás.
    /// </summary>
    public static async Task<IEnumerable<string>> ExportAsync(string folder, IEnumerable<string> keys,
        Action<double, string>? progress, CancellationToken ct)
    {
        var parts = Parts.Where(p => keys.Contains(p.Key)).ToList();
        var lines = new List<string>();
        for (var i = 0; i < parts.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            var part = parts[i];
            progress?.Invoke(i * 100.0 / parts.Count, Tr.F("Guardando: {0}...", Tr.T(part.Name)));
            string result;
            try
            {
                result = part.Key switch
                {
                    "wifi" => await WifiAsync(Path.Combine(folder, "Wifi"), ct),
                    "favoritos" => Bookmarks(Path.Combine(folder, "Favoritos")),
                    _ => await ProgramsAsync(Path.Combine(folder, "Programas"), ct),
                };
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Diagnostics.Report("exportar " + part.Key, ex);
                result = Tr.F("no se ha podido ({0})", ex.GetBaseException().Message);
            }
            lines.Add(Tr.T(part.Name) + ": " + result);
        }
        progress?.Invoke(100, Tr.T("Datos guardados."));
        return lines;
    }

    // ---- Wi-Fi ----

    /// <summary>Un XML por red con la contraseña en claro (hace falta administrador para la contraseña).</summary>
    private static async Task<string> WifiAsync(string dir, CancellationToken ct)
    {
        Directory.CreateDirectory(dir);
        var r = await CommandRunner.RunAsync(new CommandSpec("netsh",
            ["wlan", "export", "profile", "key=clear", "folder=" + dir], TimeSpan.FromMinutes(1), OutputKind.Oem), ct: ct);
        var count = Directory.GetFiles(dir, "*.xml").Length;
        if (count > 0)
            return Tr.F("{0} redes guardadas en {1}", count, dir)
                + (ActionLog.IsElevated ? "" : " " + Tr.T("(sin contraseñas: hace falta abrir MiviRix como administrador)"));
        return r.ExitCode == 0 ? Tr.T("no hay redes Wi-Fi guardadas.") : Tr.T("este equipo no tiene Wi-Fi o el servicio de Wi-Fi está parado.");
    }

    // ---- Favoritos ----

    private static string Local => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
    private static string Roaming => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

    /// <summary>
    /// Copia los archivos de marcadores de cada perfil de cada navegador. Los navegadores basados
    /// en Chromium guardan «Bookmarks» en la carpeta de cada perfil; Firefox, «places.sqlite» y sus
    /// copias de «bookmarkbackups».
    /// </summary>
    private static string Bookmarks(string dir)
    {
        (string Name, string Root)[] chromium =
        [
            ("Chrome", Path.Combine(Local, "Google", "Chrome", "User Data")),
            ("Edge", Path.Combine(Local, "Microsoft", "Edge", "User Data")),
            ("Brave", Path.Combine(Local, "BraveSoftware", "Brave-Browser", "User Data")),
            ("Vivaldi", Path.Combine(Local, "Vivaldi", "User Data")),
            ("Opera", Path.Combine(Roaming, "Opera Software", "Opera Stable")),
        ];
        var found = new List<string>();
        foreach (var (name, root) in chromium.Where(b => Directory.Exists(b.Root)))
        {
            var copied = false;
            foreach (var profile in new[] { root }.Concat(Directory.GetDirectories(root)))
            {
                var file = Path.Combine(profile, "Bookmarks");
                if (!File.Exists(file)) continue;
                var target = profile == root ? Path.Combine(dir, name) : Path.Combine(dir, name, Path.GetFileName(profile));
                CopyShared(file, Path.Combine(target, "Bookmarks"));
                copied = true;
            }
            if (copied) found.Add(name);
        }

        var firefox = Path.Combine(Roaming, "Mozilla", "Firefox", "Profiles");
        if (Directory.Exists(firefox))
        {
            var copied = false;
            foreach (var profile in Directory.GetDirectories(firefox))
            {
                var places = Path.Combine(profile, "places.sqlite");
                if (!File.Exists(places)) continue;
                var target = Path.Combine(dir, "Firefox", Path.GetFileName(profile));
                CopyShared(places, Path.Combine(target, "places.sqlite"));
                var backups = Path.Combine(profile, "bookmarkbackups");
                if (Directory.Exists(backups))
                    foreach (var b in Directory.GetFiles(backups))
                        CopyShared(b, Path.Combine(target, "bookmarkbackups", Path.GetFileName(b)));
                copied = true;
            }
            if (copied) found.Add("Firefox");
        }
        return found.Count == 0
            ? Tr.T("no se ha encontrado ningún navegador con favoritos.")
            : Tr.F("{0} (en {1})", string.Join(", ", found), dir);
    }

    /// <summary>Copia aunque el navegador esté abierto (tiene el archivo abierto, pero deja leerlo).</summary>
    private static void CopyShared(string source, string target)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        using var from = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        using var to = File.Create(target);
        from.CopyTo(to);
    }

    // ---- Programas ----

    /// <summary>
    /// La lista de programas de «Aplicaciones instaladas» (la misma que lee el informe de software) en
    /// un texto, y el <c>winget export</c> para reinstalarlos.
    /// </summary>
    private static async Task<string> ProgramsAsync(string dir, CancellationToken ct)
    {
        var programs = SoftwareInventory.ReadPrograms()
            .Select(p => string.Join(" · ", new[] { p.Name, p.Version, p.Publisher }.Where(s => s.Length > 0)))
            .ToList();
        Directory.CreateDirectory(dir);
        await File.WriteAllLinesAsync(Path.Combine(dir, "Programas instalados.txt"),
            new[] { $"{Environment.MachineName} · {DateTime.Now:dd/MM/yyyy HH:mm}", "" }.Concat(programs), ct);
        var winget = Path.Combine(dir, "winget.json");
        if (WingetManager.IsAvailable) await WingetManager.ExportAsync(winget, ct);
        return Tr.F("{0} programas en {1}", programs.Count, dir)
            + (File.Exists(winget) ? " " + Tr.T("(y winget.json para reinstalarlos con «winget import»)") : "");
    }
}
