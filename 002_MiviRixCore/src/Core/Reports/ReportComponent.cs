/*
 * Immutable records for a titled report component and its labelled rows.
 */
namespace MiviRix.Core.Reports;

using MiviRix.Core.Models;

/// <summary>
/// Severity defaults to Ok when omitted.
/// </summary>
public sealed record ReportRow(string Label, string Value, CheckSeverity Severity = CheckSeverity.Ok);

public sealed record ReportComponent(
    string Kind,
    string Title,
    string? Subtitle,
    CheckSeverity Status,
    string? StatusText,
    IReadOnlyList<ReportRow> Rows);
