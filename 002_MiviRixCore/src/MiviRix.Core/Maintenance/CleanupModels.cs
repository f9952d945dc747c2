/*
 * Two immutable records, one describing a cleanup area and one holding the freed, file and skipped
 * totals of a cleanup.
 */
namespace MiviRix.Core.Maintenance;

public sealed record CleanupArea(string Key, string Name, string Explanation, IReadOnlyList<string> Folders, bool NeedsAdmin, int MinAgeHours = 0);

public sealed record CleanupResult(long Freed, int Files, int Skipped);
