using System.Diagnostics;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Hardware;

/// <summary>Un archivo grande encontrado al analizar el disco.</summary>
public sealed record BigFile(string Path, long Size);

/// <summary>
/// Resultado del análisis: el árbol de carpetas con sus tamaños, los archivos más grandes, cuántos
/// archivos se han contado, cuánto ha tardado y cuántas carpetas no se han podido leer.
/// </summary>
public sealed record DiskUsageResult(FolderNode Root, IReadOnlyList<BigFile> BigFiles, long TotalFiles, TimeSpan Elapsed, int Skipped);

/// <summary>Uso del disco: qué carpetas y archivos ocupan el espacio.</summary>
public static partial class DiskUsage
{
    private const int BigFileCount = 100;

    /// <summary>
    /// Recorre <paramref name="root"/> y suma lo que ocupa cada carpeta. No entra en enlaces ni uniones
    /// (evita contar dos veces y los bucles); las carpetas sin permiso se cuentan en Skipped.
    /// Cada hijo queda ordenado de mayor a menor.
    /// </summary>
    public static DiskUsageResult Scan(string root, IProgress<(long files, string folder)>? progress, CancellationToken ct)
    {
        var clock = Stopwatch.StartNew();
        var full = Path.GetFullPath(root);
        var top = new FolderNode(full, Path.GetFileName(Path.TrimEndingDirectorySeparator(full)) is { Length: > 0 } n ? n : full, null);
        var all = new List<FolderNode> { top };
        var pending = new Stack<FolderNode>();
        pending.Push(top);
        var big = new PriorityQueue<BigFile, long>();
        var options = new EnumerationOptions { IgnoreInaccessible = false, AttributesToSkip = 0, RecurseSubdirectories = false };
        long files = 0;
        var skipped = 0;
        var lastReport = TimeSpan.Zero;

        while (pending.TryPop(out var node))
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                foreach (var entry in new DirectoryInfo(node.Path).EnumerateFileSystemInfos("*", options))
                {
                    if (entry is FileInfo f)
                    {
                        long size;
                        try { size = f.Length; } catch { continue; }
                        node.FilesSize += size;
                        node.FileCount++;
                        files++;
                        big.Enqueue(new BigFile(f.FullName, size), size);
                        if (big.Count > BigFileCount) big.Dequeue();
                    }
                    else if ((entry.Attributes & FileAttributes.ReparsePoint) == 0)
                    {
                        var child = new FolderNode(entry.FullName, entry.Name, node);
                        node.Children.Add(child);
                        all.Add(child);
                        pending.Push(child);
                    }
                }
            }
            catch (Exception e) when (e is UnauthorizedAccessException or IOException or System.Security.SecurityException)
            {
                skipped++;
            }

            if (progress is not null && clock.Elapsed - lastReport > TimeSpan.FromMilliseconds(200))
            {
                lastReport = clock.Elapsed;
                progress.Report((files, node.Path));
            }
        }

        // Los hijos siempre van después de su padre en la lista: recorrida al revés, cada carpeta
        // ya tiene su total cuando se suma a la de arriba.
        for (var i = all.Count - 1; i >= 0; i--)
        {
            var node = all[i];
            node.Size += node.FilesSize;
            node.Children.Sort((a, b) => b.Size.CompareTo(a.Size));
            if (node.Parent is { } parent) parent.Size += node.Size;
        }

        var biggest = new List<BigFile>(big.Count);
        while (big.TryDequeue(out var f, out _)) biggest.Add(f);
        biggest.Reverse();
        progress?.Report((files, full));
        return new DiskUsageResult(top, biggest, files, clock.Elapsed, skipped);
    }
}
