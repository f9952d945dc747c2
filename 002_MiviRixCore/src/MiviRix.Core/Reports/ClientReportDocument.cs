namespace MiviRix.Core.Reports;

using System;
using System.Collections.Generic;

using MiviRix.Core.Models;

/// <summary>
/// El informe pensado para el cliente final: un resumen en lenguaje llano, sin jerga técnica.
///
/// <para>
/// Además del diagnóstico y las acciones, trae la configuración del equipo (tarjetas),
/// la capacidad y el consumo en barras (<see cref="Usage"/>), todas las comprobaciones
/// (<see cref="AllChecks"/>), las secciones de solo lectura (<see cref="Annex"/>) y, si la hay,
/// la comparativa (<see cref="Comparison"/>).
/// </para>
/// </summary>
public sealed record ClientReportDocument
{
    /// <summary>Qué clase de equipo es el del cliente, en lenguaje llano.</summary>
    public string KindLabel { get; init; } = "";

    /// <summary>
    /// Defaults to an empty string rather than null, so callers can read it without a null check.
    /// </summary>
    public string DisplayName { get; init; } = "";

    /// <summary>Los datos del equipo (modelo, procesador, memoria… y el sistema operativo).</summary>
    public IReadOnlyList<ReportRow> Identity { get; init; } = Array.Empty<ReportRow>();

    /// <summary>
    /// Defaults to 0 when not set, and no range is enforced here.
    /// </summary>
    public int Score { get; init; }

    /// <summary>
    /// When not set, Overall takes the enum's zero value. It is not derived from Critical, Warnings
    /// or the checks, so whoever builds the record must keep them consistent.
    /// </summary>
    public CheckSeverity Overall { get; init; }

    /// <summary>El veredicto: Estable / Revisión necesaria / Incidencia crítica.</summary>
    public string Verdict { get; init; } = "";

    /// <summary>El mismo dictamen, en una frase.</summary>
    public string VerdictText { get; init; } = "";

    /// <summary>Problemas críticos detectados.</summary>
    public int Critical { get; init; }

    /// <summary>Avisos detectados.</summary>
    public int Warnings { get; init; }

    /// <summary>Componentes correctos.</summary>
    public int Correct { get; init; }

    /// <summary>Configuración de hardware en tarjetas.</summary>
    public IReadOnlyList<SpecCard> Cards { get; init; } = Array.Empty<SpecCard>();

    /// <summary>Barras de capacidad y uso (disco, memoria…).</summary>
    public IReadOnlyList<UsageBar> Usage { get; init; } = Array.Empty<UsageBar>();

    /// <summary>Resumen en una o dos frases.</summary>
    public string Summary { get; init; } = "";

    /// <summary>Lectura por área, en párrafos llanos.</summary>
    public IReadOnlyList<ClientSection> Sections { get; init; } = Array.Empty<ClientSection>();

    /// <summary>Problemas detectados.</summary>
    public IReadOnlyList<ClientProblem> Problems { get; init; } = Array.Empty<ClientProblem>();

    /// <summary>Lo que esta herramienta reparó o marcó para reparar. Vacía si no se ha tocado nada.</summary>
    public IReadOnlyList<ReportAction> Repairs { get; init; } = Array.Empty<ReportAction>();

    /// <summary>Componentes que funcionan correctamente.</summary>
    public IReadOnlyList<string> WorkingOk { get; init; } = Array.Empty<string>();

    /// <summary>Recomendaciones de actuación, en lenguaje llano.</summary>
    public IReadOnlyList<string> Actions { get; init; } = Array.Empty<string>();

    /// <summary>La prioridad.</summary>
    public string Priority { get; init; } = "";

    /// <summary>
    /// Empty string by default; treat empty as "no notes" rather than null.
    /// </summary>
    public string TechNotes { get; init; } = "";

    /// <summary>
    /// Empty string by default, and never null unless it is set to null explicitly.
    /// </summary>
    public string Reason { get; init; } = "";

    /// <summary>Los datos del encargo (nº, fechas, estado).</summary>
    public IReadOnlyList<ReportRow> Service { get; init; } = Array.Empty<ReportRow>();

    /// <summary>Si el informe es el técnico.</summary>
    public bool Technical { get; init; }

    /// <summary>
    /// Basic and Technical are independent flags. Nothing in this record stops both from being true
    /// or both false, so code that reads them must decide which one wins.
    /// </summary>
    public bool Basic { get; init; }

    /// <summary>Todas las comprobaciones con su resultado tal cual las produjo cada módulo.</summary>
    public IReadOnlyList<HealthCheck> AllChecks { get; init; } = Array.Empty<HealthCheck>();

    /// <summary>Las secciones de solo lectura de cada módulo, tal cual las devolvió.</summary>
    public IReadOnlyList<InfoSection> Annex { get; init; } = Array.Empty<InfoSection>();

    /// <summary>La comparativa «antes — después»; <c>null</c> si no hay nada que mostrar.</summary>
    public InfoSection? Comparison { get; init; }
}
