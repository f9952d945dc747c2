/*
 * Immutable records describing report content: a section groups devices, each with a severity
 * status, spec rows and explanatory text, while problems, spec cards and usage bars hold
 * standalone values.
 */
using System.Collections.Generic;
using MiviRix.Core.Models;

namespace MiviRix.Core.Reports;

public sealed record SpecCard(string Icon, string Title, string Main, string Sub);

/// <summary>
/// Percent is not range-checked here.
/// </summary>
public sealed record UsageBar(string Label, double Percent, string Detail);

public sealed record ClientDevice(
    string Name,
    string Subtitle,
    CheckSeverity Status,
    string StatusText,
    IReadOnlyList<ReportRow> Specs,
    string Meaning,
    string Recommendation);

public sealed record ClientSection(
    string Icon,
    string Title,
    string WhatIs,
    IReadOnlyList<ClientDevice> Devices);

public sealed record ClientProblem(
    CheckSeverity Severity,
    string Title,
    string Area,
    string What,
    string Consequence,
    string PendingTests,
    string Recommendation,
    string Priority);
