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
