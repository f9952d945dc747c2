namespace MiviRix.Core.Hardware;

/// <summary>
/// Per-volume BitLocker protection state. <see cref="Protected"/> is null when the
/// protection state is unknown.
/// </summary>
public sealed record BitLockerVolume(string Drive, bool? Protected, string Status);
