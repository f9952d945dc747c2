/*
 * Immutable finding: severity and title, with optional detail and suggested solution.
 */
namespace MiviRix.Core.Reports;

using MiviRix.Core.Models;

public sealed record ReportFinding(CheckSeverity Severity, string Title, string? Detail, string? Solution);
