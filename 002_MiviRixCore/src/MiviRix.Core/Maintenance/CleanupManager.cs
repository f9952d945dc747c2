namespace MiviRix.Core.Maintenance;

/// <summary>
/// Limpieza segura: solo temporales y cachés que Windows y los programas vuelven a crear
/// (nunca documentos, fotos ni la papelera). Medir no borra nada; limpiar salta los archivos
/// en uso y deja las carpetas en su sitio.
/// </summary>
public static class CleanupManager
{
    private static string Local => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
    private static string Windows => Environment.GetFolderPath(Environment.SpecialFolder.Windows, Environment.SpecialFolderOption.DoNotVerify);
    private static string ProgramData => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify);

    /// <summary>
    /// Las zonas que se pueden limpiar. Una carpeta puede acabar en un patrón de archivo
    /// (<c>thumbcache_*.db</c>): entonces solo se cuentan y borran esos archivos, sin subcarpetas.
    /// </summary>
    public static IReadOnlyList<CleanupArea> Areas() =>
    [
        new("usertemp", "Temporales del usuario",
            "Archivos que los programas dejan al instalar o abrir cosas y no borran. Se dejan los del último día, por si algo los está usando.",
            [Path.GetTempPath()], false, 24),
        new("wintemp", "Temporales de Windows",
            "Restos de instalaciones y actualizaciones en la carpeta Temp de Windows.",
            [Path.Combine(Windows, "Temp")], true, 24),
        new("prefetch", "Prefetch",
            "Datos con los que Windows acelera la apertura de programas. Se regeneran solos; los primeros arranques irán algo más lentos.",
            [Path.Combine(Windows, "Prefetch")], true),
        new("browser", "Caché de los navegadores",
            "Copias de páginas web que los navegadores guardan para cargarlas antes. No borra contraseñas, historial ni favoritos. Mejor con los navegadores cerrados.",
            [
                Path.Combine(Local, "Google", "Chrome", "User Data", "Default", "Cache"),
                Path.Combine(Local, "Google", "Chrome", "User Data", "Default", "Code Cache"),
                Path.Combine(Local, "Microsoft", "Edge", "User Data", "Default", "Cache"),
                Path.Combine(Local, "Microsoft", "Edge", "User Data", "Default", "Code Cache"),
                Path.Combine(Local, "BraveSoftware", "Brave-Browser", "User Data", "Default", "Cache"),
                Path.Combine(Local, "Mozilla", "Firefox", "Profiles"),
            ], false),
        new("wu", "Descargas de Windows Update",
            "Actualizaciones ya descargadas o instaladas. Si queda alguna pendiente, Windows la vuelve a descargar.",
            [Path.Combine(Windows, "SoftwareDistribution", "Download")], true),
        new("delivery", "Optimización de distribución",
            "Copias de actualizaciones que Windows comparte con otros equipos de la red.",
            [Path.Combine(Windows, "ServiceProfiles", "NetworkService", "AppData", "Local", "Microsoft", "Windows", "DeliveryOptimization", "Cache")], true),
        new("wer", "Informes de errores",
            "Informes de fallos de programas que Windows guarda para enviar a Microsoft.",
            [Path.Combine(ProgramData, "Microsoft", "Windows", "WER", "ReportArchive"),
             Path.Combine(ProgramData, "Microsoft", "Windows", "WER", "ReportQueue"),
             Path.Combine(Local, "Microsoft", "Windows", "WER")], true),
        new("thumbs", "Miniaturas",
            "Las vistas previas de fotos y vídeos del Explorador. Se vuelven a crear al abrir cada carpeta.",
            [Path.Combine(Local, "Microsoft", "Windows", "Explorer", "thumbcache_*.db")], false),
        new("crash", "Volcados de memoria",
            "Copias de la memoria que Windows y los programas guardan al fallar. Si hay pantallazos azules que investigar, guárdalos antes.",
            [Path.Combine(Windows, "Minidump"), Path.Combine(Windows, "MEMORY.DMP"), Path.Combine(Local, "CrashDumps")], true),
    ];

    /// <summary>Cuánto ocupa lo que se borraría de una zona y cuántos archivos son.</summary>
    public static (long bytes, int files) Measure(CleanupArea area)
    {
        long bytes = 0;
        var files = 0;
        foreach (var f in Files(area))
        {
            try { bytes += f.Length; files++; }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
        return (bytes, files);
    }

    /// <summary>
    /// Borra lo que se mediría en la zona. <paramref name="progress"/> recibe (hechos, total).
    /// Los archivos en uso o sin permiso se saltan y se cuentan; después se quitan las subcarpetas
    /// que han quedado vacías (nunca la carpeta de la zona).
    /// </summary>
    public static CleanupResult Clean(CleanupArea area, CancellationToken ct, Action<int, int>? progress)
    {
        var list = Files(area).ToList();
        long freed = 0;
        int deleted = 0, skipped = 0;
        for (var i = 0; i < list.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            var f = list[i];
            try
            {
                var size = f.Length;
                if (f.IsReadOnly) f.IsReadOnly = false;
                f.Delete();
                freed += size;
                deleted++;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { skipped++; }
            if (i % 50 == 0 || i == list.Count - 1) progress?.Invoke(i + 1, list.Count);
        }
        var limit = DateTime.Now.AddHours(-area.MinAgeHours);
        foreach (var folder in area.Folders.Where(Directory.Exists))
            RemoveEmpty(folder, limit);
        return new CleanupResult(freed, deleted, skipped);
    }

    private static readonly EnumerationOptions Walk = new()
    {
        RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = FileAttributes.ReparsePoint,
    };

    private static readonly EnumerationOptions Flat = new()
    {
        RecurseSubdirectories = false, IgnoreInaccessible = true, AttributesToSkip = FileAttributes.ReparsePoint,
    };

    /// <summary>Los archivos de la zona con la edad mínima (las uniones y enlaces no se siguen).</summary>
    private static IEnumerable<FileInfo> Files(CleanupArea area)
    {
        var limit = DateTime.Now.AddHours(-area.MinAgeHours);
        foreach (var entry in area.Folders)
        {
            IEnumerable<FileInfo> found;
            try
            {
                if (File.Exists(entry)) found = [new FileInfo(entry)];
                else if (Directory.Exists(entry)) found = new DirectoryInfo(entry).EnumerateFiles("*", Walk);
                else if (Path.GetFileName(entry).Contains('*') && Path.GetDirectoryName(entry) is { } dir && Directory.Exists(dir))
                    found = new DirectoryInfo(dir).EnumerateFiles(Path.GetFileName(entry), Flat);
                else continue;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { continue; }
            foreach (var f in found)
                if (area.MinAgeHours <= 0 || f.LastWriteTime < limit) yield return f;
        }
    }

    // Las subcarpetas vacías más antiguas que la edad mínima (una recién creada puede estar esperando archivos).
    private static void RemoveEmpty(string folder, DateTime limit)
    {
        try
        {
            foreach (var sub in Directory.EnumerateDirectories(folder, "*", Flat).ToList())
            {
                RemoveEmpty(sub, limit);
                if (Directory.GetCreationTime(sub) < limit && !Directory.EnumerateFileSystemEntries(sub).Any())
                    Directory.Delete(sub);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
