/*
 * Immutable record holding one problem's severity, title and advice, compared by value.
 */
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

public sealed record HomeProblem(CheckSeverity Severity, string Title, string Advice);
