/*
 * Holds the outcome of an event check and derives per-severity issue counts, recounting the issue
 * list on every property read.
 */
using MiviRix.Core.Models;

namespace MiviRix.Core.Events;

public sealed record EventReport(bool Available, int Days, IReadOnlyList<EventIssue> Issues, int RawCount)
{
    public int Critical => Issues.Count(i => i.Severity == CheckSeverity.Critical);
    public int Warnings => Issues.Count(i => i.Severity == CheckSeverity.Warning);
    /// <summary>
    /// Info and Ok issues are both counted here as harmless.
    /// </summary>
    public int Harmless => Issues.Count(i => i.Severity is CheckSeverity.Info or CheckSeverity.Ok);
}
