using System;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Whether the user's data is being backed up: OneDrive sign-in and folder protection,
/// and File History opt-in state with its last save time.
/// </summary>
public sealed record BackupStatus
{
    /// <summary>
    /// Sign-in alone does not count toward HasAnyBackup; only folder protection or File History
    /// does.
    /// </summary>
    public bool OneDriveSignedIn { get; init; }
    public bool OneDriveProtectsFolders { get; init; }
    public bool FileHistoryOn { get; init; }
    public DateTime? FileHistoryLast { get; init; }

    /// <summary>True when there is at least one backup signal.</summary>
    public bool HasAnyBackup => OneDriveProtectsFolders || FileHistoryOn;
}
