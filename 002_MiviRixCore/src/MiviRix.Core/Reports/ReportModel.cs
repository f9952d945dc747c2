using MiviRix.Core.Models;

namespace MiviRix.Core.Reports;

/// <summary>
/// El documento de entrega. Separa a propósito **los componentes** —los datos que
/// el lector entiende, con su propio estado— **de los hallazgos** —lo que
/// preocupa, con su recomendación—.
/// </summary>
public sealed class ReportDocument
{
    public string KindLabel { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public IReadOnlyList<ReportRow> Identity { get; set; } = [];

    /// <summary>Cliente, técnico y notas — el acto al que pertenece el informe.</summary>
    public IReadOnlyList<ReportRow> Service { get; set; } = [];

    /// <summary>Motivo del encuentro o intervención.</summary>
    public string? Reason { get; set; }

    /// <summary>
    /// This is the health evaluator's score. Overall and Verdict do not derive from it.
    /// </summary>
    public double Score { get; set; }
    /// <summary>
    /// Critical if any fault is critical, Warning if any is a warning, otherwise Ok.
    /// </summary>
    public CheckSeverity Overall { get; set; }
    public string Verdict { get; set; } = "";
    /// <summary>
    /// This is pre-formatted text holding the critical, warning and correct counts.
    /// </summary>
    public string Counts { get; set; } = "";

    public IReadOnlyList<ReportComponent> Components { get; set; } = [];
    public IReadOnlyList<ReportFinding> Faults { get; set; } = [];
    public IReadOnlyList<ReportRepair> Repairs { get; set; } = [];
    public IReadOnlyList<ReportFinding> Improvements { get; set; } = [];
    public ChangeReport? Comparison { get; set; }

    /// <summary>
    /// When false, Annex is empty.
    /// </summary>
    public bool Technical { get; set; }
    /// <summary>
    /// Every check is included, Ok and Info ones too, unlike Faults.
    /// </summary>
    public IReadOnlyList<HealthCheck> AllChecks { get; set; } = [];
    public IReadOnlyList<InfoSection> Annex { get; set; } = [];
}

/// <summary>Un dato suelto —"Marca: Dell"— y si está fuera de margen.</summary>
public sealed record ReportRow(string Label, string Value, CheckSeverity Severity = CheckSeverity.Ok);

/// <summary>
/// Una pieza del equipo evaluada por sí sola. Tiene su propio estado: la pantalla
/// puede tener un problema de visualización sin que el equipo esté mal.
/// </summary>
public sealed record ReportComponent(
    string Kind,
    string Title,
    string Subtitle,
    CheckSeverity State,
    string StateLabel,
    IReadOnlyList<ReportRow> Rows);

/// <summary>
/// Un hallazgo de calidad. Solo hay hallazgos cuando hay decisión que tomar:
/// "la batería está al 48% de su capacidad" es uno y "RAM en dual channel" no.
/// </summary>
public sealed record ReportFinding(CheckSeverity Severity, string Title, string Detail, string Recommendation = "");
