namespace MiviRix.Core.Hardware;

/// <summary>
/// Boot-time measurement from the OS: the last and average boot durations in seconds,
/// and the number of samples they are based on.
/// </summary>
public sealed class BootInfo
{
    /// <summary>
    /// Both durations are nullable seconds; check for null before using them.
    /// </summary>
    public double? LastSeconds { get; init; }
    public double? AverageSeconds { get; init; }
    public int Samples { get; init; }
}
