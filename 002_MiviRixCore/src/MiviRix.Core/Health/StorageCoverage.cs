/*
 * Reduces a list of drive health values to one headline state, a title, a joined detail line and
 * evaluated/total counts. It counts each category, builds the detail parts, then picks the result
 * by precedence: no drives, any Bad, any Caution, none evaluated, some unevaluated, else Good.
 */
using MiviRix.Core.Localization;
using MiviRix.Core.Models;

namespace MiviRix.Core.Health;

public sealed record StorageSummary(
    DriveHealth Health,
    string Title,
    string Detail,
    int Evaluated,
    int Total);

public static class StorageCoverage
{
    public static StorageSummary Summarize(IReadOnlyList<DriveHealth> drives)
    {
        var total = drives.Count;
        var good = drives.Count(h => h == DriveHealth.Good);
        var caution = drives.Count(h => h == DriveHealth.Caution);
        var bad = drives.Count(h => h == DriveHealth.Bad);
        // Any value other than Good, Caution or Bad counts as unknown, so evaluated counts only
        // drives with a known verdict.
        var unknown = total - good - caution - bad;
        var evaluated = total - unknown;

        var parts = new List<string> { total == 1 ? Tr.T("1 unidad") : Tr.F("{0} unidades", total) };
        if (good > 0) parts.Add(Tr.F("{0} en buen estado", good));
        if (caution > 0) parts.Add(Tr.F("{0} con precaución", caution));
        if (bad > 0) parts.Add(Tr.F("{0} con problema", bad));
        if (unknown > 0) parts.Add(Tr.F("{0} sin datos de salud", unknown));
        var detail = string.Join(" · ", parts);

        // Empty input returns here, and its fixed detail replaces the built one.
        if (total == 0)
            return new StorageSummary(DriveHealth.Unknown,
                Tr.T("Sin unidades"), Tr.T("No se ha detectado ninguna unidad."), 0, 0);
        // The check order sets precedence, so [Good, Caution, Bad] yields Bad with 3 of 3
        // evaluated.
        if (bad > 0)
            return new StorageSummary(DriveHealth.Bad,
                Tr.T("Problema"), detail, evaluated, total);
        if (caution > 0)
            return new StorageSummary(DriveHealth.Caution,
                Tr.T("Precaución"), detail, evaluated, total);
        if (evaluated == 0)
            return new StorageSummary(DriveHealth.Unknown,
                Tr.T("Sin datos"), detail, 0, total);
        // Partial coverage such as [Good, Unknown] reports Unknown with the title "Evaluadas 1 de
        // 2" rather than Good.
        if (unknown > 0)
            return new StorageSummary(DriveHealth.Unknown,
                Tr.F("Evaluadas {0} de {1}", evaluated, total), detail, evaluated, total);
        return new StorageSummary(DriveHealth.Good,
            Tr.T("Correcto"), detail, evaluated, total);
    }
}
