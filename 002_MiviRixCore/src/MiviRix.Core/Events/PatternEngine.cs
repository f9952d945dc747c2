using MiviRix.Core.Models;

namespace MiviRix.Core.Events;

/// <summary>One concrete action the user can take for an issue.</summary>
public sealed record FixAction(string Label, FixKind Kind, string Target);

/// <summary>
/// A grouped, translated event-log issue.
/// </summary>
public sealed record EventIssue(
    string Key,
    CheckSeverity Severity,
    string Title,
    string Category,
    int Count,
    DateTimeOffset Last,
    string Explanation,
    string WhatToDo,
    IReadOnlyList<FixAction> Fixes,
    string Technical,
    IReadOnlyList<string> Examples);
