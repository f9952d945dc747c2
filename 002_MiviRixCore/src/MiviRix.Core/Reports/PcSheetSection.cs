using System.Collections.Generic;

namespace MiviRix.Core.Reports;

/// <summary>One labelled block of a PC sheet.</summary>
public sealed record PcSheetSection(string Icon, string Title, IReadOnlyList<(string Label, string V)> Rows);
