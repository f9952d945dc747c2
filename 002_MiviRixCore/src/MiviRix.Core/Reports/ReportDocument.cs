using System;
using System.Collections.Generic;
using MiviRix.Core.Models;

namespace MiviRix.Core.Reports;

/// <summary>
/// Model-agnostic report: the formatters (plain text, HTML, PDF) all render
/// the <em>same</em> document, only the presentation changes.
///
/// Distinguish three tiers of output:
/// <list type="number">
/// <item><description><b>Ejecutivo</b> (<see cref="Technical"/> = false, default):
/// identity block, the assessment banner with the score, plain-language findings
/// and a before-vs-after summary.</description></item>
/// <item><description><b>Claro</b> (<see cref="Technical"/> = true): the full
/// technical deliverable — everything the executive one shows, plus every
/// finding/repair/improvement in full, the component profiles, and every
/// collected detail item.</description></item>
/// <item><description><b>Anexo</b> (<see cref="Annex"/>): the raw facts, grouped
/// into plain-language sections.</description></item>
/// </list>
/// </summary>
public sealed record ReportDocument
{
    /// <summary>Human wording for the kind of document.</summary>
    public string KindLabel { get; init; } = "";

    /// <summary>Display name used in the heading.</summary>
    public string DisplayName { get; init; } = "";

    /// <summary>Identity rows of the machine.</summary>
    public IReadOnlyList<ReportRow> Identity { get; init; } = Array.Empty<ReportRow>();

    /// <summary>Service rows.</summary>
    public IReadOnlyList<ReportRow> Service { get; init; } = Array.Empty<ReportRow>();

    /// <summary>Why this document was produced.</summary>
    public string Reason { get; init; } = "";

    /// <summary>Single score 0–100.</summary>
    public int Score { get; init; }

    /// <summary>Overall severity.</summary>
    public CheckSeverity Overall { get; init; }

    /// <summary>Banner headline — what the machine is diagnosed as / where it
    /// stands, "" when there's nothing to assess.</summary>
    public string Verdict { get; init; } = "";

    /// <summary>The count line under the verdict, "" when there are no problem
    /// counts.</summary>
    public string Counts { get; init; } = "";

    /// <summary>Component profiles.</summary>
    public IReadOnlyList<ReportComponent> Components { get; init; } = Array.Empty<ReportComponent>();

    /// <summary>Open faults to present as findings.</summary>
    public IReadOnlyList<ReportFinding> Faults { get; init; } = Array.Empty<ReportFinding>();

    /// <summary>Repairs that were done.</summary>
    public IReadOnlyList<ReportAction> Repairs { get; init; } = Array.Empty<ReportAction>();

    /// <summary>Open improvements — omitted when there are none.</summary>
    public IReadOnlyList<ReportFinding> Improvements { get; init; } = Array.Empty<ReportFinding>();

    /// <summary>The this-scan-vs-the-one-before summary; null when there is
    /// nothing to compare.</summary>
    public InfoSection? Comparison { get; init; }

    /// <summary>True for the full technical tier, false for the executive
    /// summary.</summary>
    public bool Technical { get; init; }

    /// <summary>Every health check in full — the data behind the score and
    /// <see cref="Components"/>.</summary>
    public IReadOnlyList<HealthCheck> AllChecks { get; init; } = Array.Empty<HealthCheck>();

    /// <summary>The raw facts the findings/repairs/improvements/comparison build
    /// on, told as plain-language sections.</summary>
    public IReadOnlyList<InfoSection> Annex { get; init; } = Array.Empty<InfoSection>();
}
