/*
 * Models the outcome of a machine diagnosis: each HealthCheck holds one finding with its category,
 * severity, text and advice, and HealthReport gathers them with a score and time stamp.
 * System.Linq supplies the Count used by the two totals.
 */
using System.Linq;

namespace MiviRix.Core.Models;

/// <summary>Resultado de una comprobación individual del diagnóstico.</summary>
public sealed record HealthCheck
{
    public string              Id             { get; init; } = "";
    public CheckCategory       Category       { get; init; }
    public CheckSeverity       Severity       { get; init; }
    public string              Title          { get; init; } = "";
    public string              Detail         { get; init; } = "";
    public string              Recommendation { get; init; } = "";
}

/// <summary>Resultado agregado del diagnóstico del equipo.</summary>
public sealed record HealthReport
{
    public DateTimeOffset                GeneratedAt { get; init; } = DateTimeOffset.Now;
    /// <summary>
    /// Defaults to 100 if unset; the record does not derive it from Checks.
    /// </summary>
    public int                           Score       { get; init; } = 100;
    public IReadOnlyList<HealthCheck>    Checks      { get; init; } = Array.Empty<HealthCheck>();

    // Recuentos a partir de Checks.
    public int Critical => Checks.Count(c => c.Severity == CheckSeverity.Critical);
    public int Warnings => Checks.Count(c => c.Severity == CheckSeverity.Warning);
}
