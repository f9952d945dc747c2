using System.Diagnostics;
using System.Runtime.InteropServices;
using MiviRix.Core.Hardware;

namespace MiviRix.Core.Tools;

/// <summary>
/// Prueba de pendrives y discos USB: qué velocidad dan de verdad y si su capacidad es real (los
/// falsificados anuncian 1 TB y guardan 16 GB: lo que pasa de ahí se pierde o sobrescribe lo primero).
/// Sin caché de Windows (escritura directa y sin búfer), para medir la unidad y no la memoria.
/// Los archivos de prueba se borran siempre al terminar, también si se cancela.
/// </summary>
public static class UsbTester
{
    private const int Block = 4 * 1024 * 1024;
    private const double Mb = 1024 * 1024;
    private const long SpeedBytes = 256L * 1024 * 1024;
    private static readonly TimeSpan SpeedLimit = TimeSpan.FromSeconds(10);
    private const long CapacityFileBytes = 1L << 30;
    private const long CapacityMargin = 64L * 1024 * 1024;

    /// <summary>Las unidades USB con letra y listas: extraíbles y discos fijos que van por el bus USB.</summary>
    public static IReadOnlyList<UsbDriveInfo> List() =>
        DriveInfo.GetDrives()
            .Where(d =>
            {
                try { return d.IsReady && (d.DriveType == DriveType.Removable || d.DriveType == DriveType.Fixed && UsbDrive.IsUsb(d.RootDirectory.FullName)); }
                catch { return false; }
            })
            .Select(d => new UsbDriveInfo(d.RootDirectory.FullName, d.VolumeLabel, d.TotalSize, d.AvailableFreeSpace, d.DriveFormat))
            .ToList();

    /// <summary>
    /// Velocidad de escritura y de lectura: escribe hasta 256 MB (o lo que quepa en 10 s, para no eternizarse
    /// en un pendrive lento) y los vuelve a leer.
    /// </summary>
    public static Task<UsbSpeedResult> SpeedAsync(string root, IProgress<double>? progress, CancellationToken ct) =>
        Task.Run(() => Speed(root, progress, ct), ct);

    private static UsbSpeedResult Speed(string root, IProgress<double>? progress, CancellationToken ct)
    {
        var target = Math.Min(SpeedBytes, FreeBytes(root) / 2 / Block * Block);
        if (target < Block) throw new IOException("No hay espacio libre suficiente en la unidad para la prueba.");
        var path = Path.Combine(root, $"MiviRix_prueba_usb_{Guid.NewGuid():N}.tmp");
        var buffer = DiskBenchmark.AlignedBuffer(Block);
        Random.Shared.NextBytes(buffer.Span);
        try
        {
            long written = 0;
            var clock = Stopwatch.StartNew();
            using (var fs = DiskBenchmark.Open(path, FileMode.Create, FileAccess.Write))
            {
                while (written < target && (written == 0 || clock.Elapsed < SpeedLimit))
                {
                    ct.ThrowIfCancellationRequested();
                    fs.Write(buffer.Span);
                    written += Block;
                    progress?.Report(0.5 * Math.Min(1, Math.Max((double)written / target, clock.Elapsed / SpeedLimit)));
                }
                fs.Flush(flushToDisk: true);
            }
            var write = written / Mb / clock.Elapsed.TotalSeconds;

            clock.Restart();
            using (var fs = DiskBenchmark.Open(path, FileMode.Open, FileAccess.Read))
            {
                for (long read = 0; read < written; read += Block)
                {
                    ct.ThrowIfCancellationRequested();
                    fs.ReadExactly(buffer.Span);
                    progress?.Report(0.5 + 0.5 * (read + Block) / written);
                }
            }
            return new UsbSpeedResult(write, written / Mb / clock.Elapsed.TotalSeconds, written);
        }
        finally
        {
            try { File.Delete(path); } catch { /* se intenta siempre */ }
        }
    }

    /// <summary>
    /// Capacidad real: llena el espacio libre con datos numerados (archivos de 1 GB) y los relee. Si algún
    /// bloque no vuelve igual, o la unidad se llena antes de lo que anuncia, la capacidad es falsa.
    /// Los archivos que ya hay en la unidad no se tocan.
    /// </summary>
    public static Task<(bool Genuine, string Message)> CapacityAsync(string root, IProgress<(double, string)>? progress, CancellationToken ct) =>
        Task.Run(() => Capacity(root, progress, ct), ct);

    private static (bool Genuine, string Message) Capacity(string root, IProgress<(double, string)>? progress, CancellationToken ct)
    {
        var target = (FreeBytes(root) - CapacityMargin) / Block * Block;
        if (target <= 0) throw new IOException("No hay espacio libre suficiente en la unidad para la prueba.");
        var folder = Path.Combine(root, $"MiviRix_prueba_capacidad_{Guid.NewGuid():N}");
        var seed = (ulong)Random.Shared.NextInt64();
        var buffer = DiskBenchmark.AlignedBuffer(Block);
        var expected = new byte[Block];
        const long blocksPerFile = CapacityFileBytes / Block;
        try
        {
            Directory.CreateDirectory(folder);
            var files = new List<string>();
            long written = 0;
            var fullEarly = false;
            try
            {
                while (written < target)
                {
                    var file = Path.Combine(folder, $"{files.Count:D5}.dat");
                    files.Add(file);
                    using var fs = DiskBenchmark.Open(file, FileMode.Create, FileAccess.Write);
                    for (long b = 0; b < blocksPerFile && written < target; b++)
                    {
                        ct.ThrowIfCancellationRequested();
                        Fill(buffer.Span, seed, written / Block);
                        fs.Write(buffer.Span);
                        written += Block;
                        progress?.Report((0.5 * written / target, "Escribiendo datos de prueba"));
                    }
                    fs.Flush(flushToDisk: true);
                }
            }
            catch (IOException) { fullEarly = true; } // la unidad dice estar llena antes de tiempo: se comprueba lo que cupo

            long good = 0, checkedBytes = 0;
            for (var f = 0; f < files.Count && checkedBytes < written; f++)
            {
                try
                {
                    using var fs = DiskBenchmark.Open(files[f], FileMode.Open, FileAccess.Read);
                    for (long b = 0; b < blocksPerFile && checkedBytes < written; b++)
                    {
                        ct.ThrowIfCancellationRequested();
                        fs.ReadExactly(buffer.Span);
                        Fill(expected, seed, f * blocksPerFile + b);
                        if (buffer.Span.SequenceEqual(expected)) good += Block;
                        checkedBytes += Block;
                        progress?.Report((0.5 + 0.5 * checkedBytes / written, "Comprobando los datos"));
                    }
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException) { /* lo que no se puede leer cuenta como malo */ }
            }

            if (good == written && !fullEarly)
                return (true, $"Se han escrito y vuelto a leer bien {DiskUsage.Size(written)}: la capacidad de la unidad es real.");
            if (good == written)
                return (false, $"La unidad se ha llenado con {DiskUsage.Size(written)} de los {DiskUsage.Size(target)} libres que anuncia: su capacidad real es menor. No guardes en ella nada importante.");
            return (false, $"Solo se leen bien {DiskUsage.Size(good)} de los {DiskUsage.Size(written)} escritos: la unidad anuncia más capacidad de la que tiene y pierde datos. No guardes en ella nada importante.");
        }
        finally
        {
            try { Directory.Delete(folder, recursive: true); } catch { /* se intenta siempre */ }
        }
    }

    /// <summary>Datos distintos en cada bloque (número de bloque y semilla de la prueba), para notar si la unidad devuelve otro.</summary>
    private static void Fill(Span<byte> block, ulong seed, long index)
    {
        var words = MemoryMarshal.Cast<byte, ulong>(block);
        var start = (ulong)index * (ulong)words.Length;
        for (var i = 0; i < words.Length; i++)
            words[i] = ((start + (ulong)i) * 0x9E3779B97F4A7C15UL) ^ seed;
    }

    private static long FreeBytes(string root)
    {
        try { return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(root))!).AvailableFreeSpace; }
        catch { return 0; }
    }
}
