/*
 * Holds one snapshot of machine state as an immutable record with init-only properties. Its list
 * properties default to empty arrays, so consumers can enumerate them without null checks.
 * StartupEnabled and CleanupTotalMb are derived from Startup and Cleanup and recomputed on every
 * read rather than stored.
 */
using MiviRix.Core.Hardware;

namespace MiviRix.Core.Models;

public sealed record SystemReport
{
    /// <summary>
    /// Defaults to the local time at which the record is constructed, unless an initializer
    /// supplies a value.
    /// </summary>
    public DateTimeOffset CollectedAt { get; init; } = DateTimeOffset.Now;
    public IReadOnlyList<InstalledProgram> Programs { get; init; } = Array.Empty<InstalledProgram>();
    public IReadOnlyList<StartupItem> Startup { get; init; } = Array.Empty<StartupItem>();
    public DateTimeOffset? LastUpdate { get; init; }
    public string LastUpdateTitle { get; init; } = "";
    /// <summary>
    /// Nullable, so an absent value stays distinct from a count of zero; PendingUpdates works the
    /// same way.
    /// </summary>
    public int? RestorePoints { get; init; }
    public DateTimeOffset? LastRestorePoint { get; init; }
    public IReadOnlyList<ProblemDriver> ProblemDrivers { get; init; } = Array.Empty<ProblemDriver>();
    /// <summary>
    /// Set independently of UnsignedDriverNames; the record does not tie this count to that list's
    /// length.
    /// </summary>
    public int UnsignedDrivers { get; init; }
    public IReadOnlyList<string> UnsignedDriverNames { get; init; } = Array.Empty<string>();
    public EventSummary Events { get; init; } = new();
    public IReadOnlyList<CleanupItem> Cleanup { get; init; } = Array.Empty<CleanupItem>();
    public int? PendingUpdates { get; init; }
    public IReadOnlyList<string> PendingUpdateTitles { get; init; } = Array.Empty<string>();

    /// <summary>Startup programs that are enabled to launch at boot (the ones worth questioning).</summary>
    public int StartupEnabled => Startup.Count(s => s.Enabled);

    /// <summary>Total reclaimable junk across all cleanup items, in MB.</summary>
    public double CleanupTotalMb => Cleanup.Sum(c => c.SizeMb);

    public IReadOnlyList<BitLockerVolume> BitLocker { get; init; } = Array.Empty<BitLockerVolume>();
    public IReadOnlyList<LocalAccount> Accounts { get; init; } = Array.Empty<LocalAccount>();
    public IReadOnlyList<string> SuspiciousPrograms { get; init; } = Array.Empty<string>();
    public BackupStatus Backup { get; init; } = new();
    public BootInfo Boot { get; init; } = new();
}
