using System.Diagnostics;

namespace MiviRix.Core.Tools;

/// <summary>
/// A quick, dependable speed test for a storage drive — the same idea as
/// CrystalDiskMark, simplified to the numbers that actually matter:
///   • sequential write / read   (how fast it moves big files)
///   • random 4K read / write     (how it feels in everyday use — the SSD-vs-HDD giveaway)
/// The test uses its own small temp file and removes it afterwards.
/// Caching is bypassed (write-through + no buffering) so the
/// numbers reflect real disk speed rather than Windows' write cache.
/// </summary>
public sealed record DiskBenchmarkResult
{
    public string Drive { get; init; } = "";
    public int FileSizeMb { get; init; }

    /// <summary>Large block sequential write (MB/s) — "giant file copy" speed.</summary>
    public double SequentialWriteMBs { get; init; }
    /// <summary>Large block sequential read (MB/s).</summary>
    public double SequentialReadMBs { get; init; }
    /// <summary>Random 4 KB read throughput (MB/s) — the everyday-use indicator.</summary>
    public double Random4KReadMBs { get; init; }
    /// <summary>Random 4 KB read rate (operations per second).</summary>
    public double Random4KReadIops { get; init; }
    /// <summary>Random 4 KB write throughput (MB/s).</summary>
    public double Random4KWriteMBs { get; init; }

    public string Verdict { get; init; } = "";
}

/// <summary>Progress of the disk test, 0‥1.</summary>
public sealed record DiskBenchmarkProgress(string Phase, double Fraction);

public sealed partial class DiskBenchmark
{
    /// <summary>
    /// Unbuffered I/O needs sector-aligned buffers, offsets and lengths, hence AlignedBuffer and
    /// whole-block transfers.
    /// </summary>
    private const FileOptions NoBuffering = (FileOptions)0x20000000;
    // 1 MB blocks for the sequential test, 4 KB blocks for the random test.
    private const int SeqBlock = 1024 * 1024;
    private const int RandBlock = 4096;

    public async Task<DiskBenchmarkResult> RunAsync(string driveRoot, int fileSizeMb,
        IProgress<DiskBenchmarkProgress>? progress, CancellationToken ct)
    {
        // A fresh GUID per run keeps parallel runs from sharing or clobbering a file.
        var path = Path.Combine(driveRoot, $"MiviRix_prueba_{Guid.NewGuid():N}.tmp");
        try
        {
            // Moves the synchronous, blocking I/O off the caller's thread.
            return await Task.Run(() => Run(driveRoot, path, fileSizeMb, progress, ct), ct);
        }
        finally
        {
            // Runs after success, cancel or failure; a delete error is swallowed so it never hides
            // the real result.
            try { if (File.Exists(path)) File.Delete(path); } catch { /* best effort */ }
        }
    }

    private static DiskBenchmarkResult Run(string drive, string path, int sizeMb,
        IProgress<DiskBenchmarkProgress>? progress, CancellationToken ct)
    {
        // Long math avoids int overflow: 4096 MB × 1 MiB is 4 GiB, past int.MaxValue.
        var fileBytes = sizeMb * (long)SeqBlock;
        var sequential = AlignedBuffer(SeqBlock);
        Random.Shared.NextBytes(sequential.Span);

        // ---------------- Sequential write (write-through, no cache) ----------------
        // write-through + no buffering request disk-cache bypass, so the number
        // reflects real drive speed instead of Windows' write cache.
        double seqW;
        using (var fs = Open(path, FileMode.Create, FileAccess.Write))
        {
            // Pre-sizing lets the timed loop overwrite space that is already allocated.
            fs.SetLength(fileBytes);
            var sw = Stopwatch.StartNew();
            for (long off = 0; off < fileBytes; off += SeqBlock)
            {
                ct.ThrowIfCancellationRequested();
                fs.Write(sequential.Span);
                // Progress bands: sequential write 0–0.30, read 0.30–0.60, random read 0.60–0.80,
                // random write 0.80–1.
                progress?.Report(new DiskBenchmarkProgress("Escritura secuencial", 0.30 * off / fileBytes));
            }
            // The stopwatch is still running, so flush time counts toward the write speed.
            fs.Flush(flushToDisk: true);
            // SeqBlock is 1 MiB, so MB here means MiB; e.g. 1024 MB in 2 s gives 512 MB/s.
            seqW = sizeMb / sw.Elapsed.TotalSeconds;
        }

        // ---------------- Sequential read ----------------
        double seqR;
        using (var fs = Open(path, FileMode.Open, FileAccess.Read))
        {
            var sw = Stopwatch.StartNew();
            for (long off = 0; off < fileBytes; off += SeqBlock)
            {
                ct.ThrowIfCancellationRequested();
                fs.ReadExactly(sequential.Span);
                progress?.Report(new DiskBenchmarkProgress("Lectura secuencial", 0.30 + 0.30 * off / fileBytes));
            }
            seqR = sizeMb / sw.Elapsed.TotalSeconds;
        }

        // ---------------- Random 4K read / write ----------------
        // How long each random phase runs — long enough to be honest, not ages.
        var randBlocks = fileBytes / RandBlock;
        // A slice of the aligned buffer starts at offset 0, so it stays aligned for unbuffered
        // reads and writes.
        var small = sequential.Slice(0, RandBlock);
        // A fixed seed repeats the same offsets each run; the write phase continues the same
        // sequence.
        var rng = new Random(1234);
        double rand4kR, rand4kRIops, rand4kW;
        using (var fs = Open(path, FileMode.Open, FileAccess.ReadWrite))
        {
            var phase = TimeSpan.FromSeconds(4);

            var ops = 0;
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed < phase)
            {
                ct.ThrowIfCancellationRequested();
                // The upper bound is exclusive, so every offset is a whole block that lies fully
                // inside the file.
                fs.Position = rng.NextInt64(randBlocks) * RandBlock;
                fs.ReadExactly(small.Span);
                // Reporting every 256 ops keeps progress overhead out of the timed loop.
                if (++ops % 256 == 0) progress?.Report(new DiskBenchmarkProgress("Lectura aleatoria 4K", 0.6 + 0.2 * sw.Elapsed / phase));
            }
            rand4kRIops = ops / sw.Elapsed.TotalSeconds;
            // E.g. 5000 IOPS × 4096 / 1048576 ≈ 19.5 MB/s.
            rand4kR = rand4kRIops * RandBlock / 1024.0 / 1024.0;

            ops = 0;
            sw.Restart();
            while (sw.Elapsed < phase)
            {
                ct.ThrowIfCancellationRequested();
                fs.Position = rng.NextInt64(randBlocks) * RandBlock;
                fs.Write(small.Span);
                if (++ops % 256 == 0) progress?.Report(new DiskBenchmarkProgress("Escritura aleatoria 4K", 0.80 + 0.20 * sw.Elapsed / phase));
            }
            // Flushing before reading the elapsed time keeps deferred writes inside the
            // measurement.
            fs.Flush(flushToDisk: true);
            rand4kW = (ops / sw.Elapsed.TotalSeconds) * RandBlock / 1024.0 / 1024.0;
        }

        progress?.Report(new DiskBenchmarkProgress("Terminado", 1));

        return new DiskBenchmarkResult
        {
            Drive = drive,
            FileSizeMb = sizeMb,
            SequentialWriteMBs = seqW,
            SequentialReadMBs = seqR,
            Random4KReadMBs = rand4kR,
            Random4KReadIops = rand4kRIops,
            Random4KWriteMBs = rand4kW,
            Verdict = Verdict(seqR, rand4kR),
        };
    }

    /// <summary>A tiny human verdict from the sequential read; the random-4K number tells HDDs from slow SSDs.</summary>
    private static string Verdict(double seqRead, double rand4k) => seqRead switch
    {
        >= 2500 => "Muy rápido: SSD NVMe de gama alta.",
        >= 1200 => "Rápido: SSD NVMe.",
        >= 400  => "Bueno: SSD SATA o NVMe económico.",
        _ => rand4k < 3
            ? seqRead >= 100 ? "Disco duro mecánico (HDD) en buen estado."
              : seqRead >= 60 ? "Disco duro mecánico algo lento (normal en discos antiguos o de portátil)."
              : "Disco duro muy lento: posible desgaste, sectores defectuosos o cable/puerto en mal estado."
            : seqRead >= 150 ? "Lento para un SSD: revisar el estado, el modo SATA (AHCI) o el puerto."
              : "Muy lento: posible fallo del disco, del cable o un pendrive/USB 2.0."
    };

    // No-buffering + write-through, so the OS write cache doesn't distort results.
    internal static FileStream Open(string path, FileMode mode, FileAccess access) =>
        new(File.OpenHandle(path, mode, access, FileShare.None,
            FileOptions.WriteThrough | NoBuffering), access, 0, false);
}
