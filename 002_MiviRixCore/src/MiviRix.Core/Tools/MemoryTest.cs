namespace MiviRix.Core.Tools;

/// <summary>Resultado de la prueba de memoria RAM.</summary>
public sealed record MemoryTestResult
{
    public double TestedGb { get; init; }
    public int Passes { get; init; }
    public long Errors { get; init; }
    public double WriteGBs { get; init; }
    public double ReadGBs { get; init; }
    public double CopyGBs { get; init; }
    public string Verdict { get; init; } = "";
}

/// <summary>Avance de la prueba de memoria: fracción 0‥1, qué está haciendo y errores encontrados hasta ahora.</summary>
public sealed record MemoryTestProgress(double Fraction, string Phase, long ErrorsSoFar);

/// <summary>
/// Prueba de la memoria RAM desde Windows: reserva un bloque de <c>gb</c> GB y, en cada pasada, lo llena
/// con un patrón distinto para cada dirección, lo relee, lo invierte bit a bit y lo vuelve a releer (así
/// se ven los bits que se quedan pegados a 0 o a 1 y las celdas que se contagian de las vecinas). También
/// mide la velocidad de escritura, lectura y copia. Si no hay memoria libre para el bloque, lanza
/// OutOfMemoryException.
/// </summary>
public sealed class MemoryTest
{
    private const int ChunkBytes = 64 * 1024 * 1024;
    private const double GiB = 1024.0 * 1024 * 1024;

    public Task<MemoryTestResult> RunAsync(double gb, int passes, IProgress<MemoryTestProgress>? progress, CancellationToken ct) =>
        Task.Run(() => Run(gb, Math.Max(1, passes), progress, ct), ct);

    private static MemoryTestResult Run(double gb, int passes, IProgress<MemoryTestProgress>? progress, CancellationToken ct)
    {
        var total = Math.Max(ChunkBytes / 8, (long)(gb * GiB)) / 8 * 8;
        var chunks = new List<ulong[]>();
        for (long left = total; left > 0; left -= ChunkBytes)
            chunks.Add(GC.AllocateUninitializedArray<ulong>((int)(Math.Min(left, ChunkBytes) / 8)));
        var scratch = new ulong[chunks.Max(c => c.Length)];

        long errors = 0;
        double writeSeconds = 0, readSeconds = 0, copySeconds = 0;
        long writeBytes = 0, readBytes = 0, copyBytes = 0;
        var steps = (double)passes * (chunks.Count * 4 + 1);
        var done = 0;
        var clock = new System.Diagnostics.Stopwatch();
        void Report(int pass, string what) => progress?.Report(new MemoryTestProgress(++done / steps, $"Pasada {pass} de {passes}: {what}", errors));

        for (var pass = 1; pass <= passes; pass++)
        {
            var seed = 0x9E3779B97F4A7C15UL * (ulong)pass;
            long offset = 0;
            foreach (var c in chunks)
            {
                ct.ThrowIfCancellationRequested();
                clock.Restart();
                Fill(c, offset, seed);
                writeSeconds += clock.Elapsed.TotalSeconds; writeBytes += c.Length * 8L;
                offset += c.Length;
                Report(pass, "escribiendo el patrón");
            }
            offset = 0;
            foreach (var c in chunks)
            {
                ct.ThrowIfCancellationRequested();
                clock.Restart();
                errors += Verify(c, offset, seed, 0);
                readSeconds += clock.Elapsed.TotalSeconds; readBytes += c.Length * 8L;
                // Inversión: cada bit cambia de valor y se vuelve a comprobar.
                for (var i = 0; i < c.Length; i++) c[i] = ~c[i];
                errors += Verify(c, offset, seed, ulong.MaxValue);
                offset += c.Length;
                Report(pass, "comprobando");
                Report(pass, "comprobando el patrón invertido");
            }
            foreach (var c in chunks)
            {
                ct.ThrowIfCancellationRequested();
                clock.Restart();
                c.AsSpan().CopyTo(scratch);
                copySeconds += clock.Elapsed.TotalSeconds; copyBytes += c.Length * 8L;
                if (!scratch.AsSpan(0, c.Length).SequenceEqual(c)) errors++;
                Report(pass, "midiendo la copia");
            }
            Report(pass, "terminada");
        }

        var tested = total / GiB;
        return new MemoryTestResult
        {
            TestedGb = tested,
            Passes = passes,
            Errors = errors,
            WriteGBs = writeBytes / GiB / Math.Max(writeSeconds, 1e-9),
            ReadGBs = readBytes / GiB / Math.Max(readSeconds, 1e-9),
            CopyGBs = copyBytes / GiB / Math.Max(copySeconds, 1e-9),
            Verdict = errors == 0
                ? $"Sin errores en {tested:0.#} GB y {passes} pasada(s): la memoria RAM funciona bien."
                : $"{errors:N0} errores en la memoria RAM: algún módulo está defectuoso. Prueba los módulos de uno en uno para saber cuál.",
        };
    }

    /// <summary>El valor que le toca a cada palabra: depende de su posición y de la pasada.</summary>
    private static ulong Pattern(long index, ulong seed) => (ulong)index * 0xBF58476D1CE4E5B9UL ^ seed;

    private static void Fill(ulong[] chunk, long offset, ulong seed)
    {
        for (var i = 0; i < chunk.Length; i++) chunk[i] = Pattern(offset + i, seed);
    }

    /// <summary>Palabras que no tienen el valor que se escribió (<paramref name="flip"/>: todo unos si se invirtió).</summary>
    private static long Verify(ulong[] chunk, long offset, ulong seed, ulong flip)
    {
        long bad = 0;
        for (var i = 0; i < chunk.Length; i++)
            if (chunk[i] != (Pattern(offset + i, seed) ^ flip)) bad++;
        return bad;
    }
}
