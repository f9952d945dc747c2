/*
 * Immutable record of one performed action: optional command, time, severity, result.
 */
namespace MiviRix.Core.Reports;

using MiviRix.Core.Models;

public sealed record ReportAction(string Name, string? Command, DateTimeOffset When, CheckSeverity Severity, string Result);
