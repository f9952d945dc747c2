/*
 * Turns a diagnostic report into a compact EquipmentRecord, writes it as JSON to a folder, reads
 * that folder back newest first, and compares two records into a report section of rows.
 * FromReport flattens specs, the snapshot, devices and health results into the record. Save names
 * the file from the computer name and the record date. Load reads every JSON file in the folder
 * and skips any it cannot read or parse. Compare matches components, disks, battery, program
 * counts and problem titles between an earlier and a later record. Save and Load use the same
 * source-generated JSON type metadata.
 */
using System.Globalization;
using System.Text.Json;
using MiviRix.Core.Health;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;
using MiviRix.Core.Serialization;

namespace MiviRix.Core.Reports;

/// <summary>
/// Historial de equipos: cada revisión se guarda como un JSON ligero en la carpeta indicada.
/// Al cargar una revisión anterior se muestra el cuadro "qué cambió" — piezas sustituidas,
/// disco que se degrada, batería, programas, problemas nuevos o resueltos.
/// </summary>
public static class EquipmentHistory
{
    /// <summary>Construye el registro de historial a partir de un informe.</summary>
    public static EquipmentRecord FromReport(DiagnosticReport r)
    {
        SystemSpecs s = r.Specs;
        // When the report carries no health result it is evaluated here, so Score and Problems are
        // always filled from a HealthReport.
        HealthReport h = r.Health ?? HealthEvaluator.Evaluate(r.Snapshot, s, r.Security, r.Extras);

        // Monitor and battery rows are left out of Components. Disk health is stored as its enum
        // name, which HealthName translates later. Problems keeps only the titles of checks at
        // Warning severity or above.
        return new EquipmentRecord
        {
            Date = r.GeneratedAt,
            ComputerName = s.ComputerName,
            EquipmentName = s.DisplayName,
            Serial = s.SystemSerial,
            Customer = r.Customer,
            Score = h.Score,
            Components = PdfReportGenerator.ComponentRows(s, r.Snapshot, r.Devices)
                .Where(c => c.Kind is not ("Monitor" or "Batería"))
                .Select(c => new RecordComponent(c.Kind, c.Brand, c.Model)).ToList(),
            Disks = r.Snapshot.Storage.Select(d => new RecordDisk(d.Model, d.Serial,
                d.Health.ToString(), d.HealthPercent, d.PowerOnHours, d.DataWrittenGb, d.UsedSpacePercent)).ToList(),
            BatteryHealth = r.Snapshot.Battery?.HealthPercent,
            BatteryCycles = r.Snapshot.Battery?.CycleCount,
            ProgramCount = r.System?.Programs.Count,
            StartupCount = r.System?.StartupEnabled,
            Problems = h.Checks.Where(c => c.Severity >= CheckSeverity.Warning).Select(c => c.Title).ToList(),
        };
    }

    /// <summary>Guarda el registro y devuelve la ruta del fichero creado.</summary>
    public static string Save(string folder, EquipmentRecord record)
    {
        System.IO.Directory.CreateDirectory(folder);
        // Keeps only letters, digits, '-' and '_', so "PC 01.local" becomes "PC01local".
        string safe = new(record.ComputerName.Where(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_').ToArray());
        // The timestamp goes down to the second, so each computer name gets one file name per
        // second, and WriteAllText replaces any file already at that path.
        string path = System.IO.Path.Combine(folder, $"{safe}_{record.Date:yyyyMMdd_HHmmss}.json");
        System.IO.File.WriteAllText(path, JsonSerializer.Serialize(record, MiviRixJsonContext.Default.EquipmentRecord));
        return path;
    }

    /// <summary>Lista todos los ficheros de historial, del más reciente al más antiguo.</summary>
    public static IReadOnlyList<(string Path, EquipmentRecord Record)> Load(string folder)
    {
        // A missing folder yields an empty list rather than an exception.
        if (!System.IO.Directory.Exists(folder))
        {
            return Array.Empty<(string, EquipmentRecord)>();
        }

        List<(string Path, EquipmentRecord Record)> records = new();
        // Only files directly in the folder are read. Exceptions from reading or parsing are
        // caught below, so those files are skipped.
        foreach (string file in System.IO.Directory.EnumerateFiles(folder, "*.json"))
        {
            try
            {
                EquipmentRecord? r = JsonSerializer.Deserialize(System.IO.File.ReadAllText(file), MiviRixJsonContext.Default.EquipmentRecord);
                if (r != null)
                {
                    records.Add((file, r));
                }
            }
            catch { /* un fichero corrupto no debe romper el historial */ }
        }

        // Sorting uses the Date stored inside each record, not the file time, so element 0 is the
        // latest revision.
        return records.OrderByDescending(x => x.Record.Date).ToList();
    }

    /// <summary>
    /// El cuadro "qué ha cambiado desde la última revisión": piezas retiradas o nuevas,
    /// cambios de los discos, de la batería, de los programas y de los problemas detectados.
    /// </summary>
    public static InfoSection Compare(EquipmentRecord before, EquipmentRecord now)
    {
        List<InfoRow> rows = new();
        CultureInfo ci = Tr.Culture;

        // Days are printed without decimals, so 36.6 shows as 37. The value is negative if before
        // is later than now.
        double days = (now.Date - before.Date).TotalDays;
        rows.Add(new InfoRow("Revisión anterior", $"{before.Date:dd/MM/yyyy HH:mm} (hace {days:0} días)", CheckSeverity.Ok));

        // Warns only when both serials are non-empty and differ ignoring case. An empty serial on
        // either side suppresses the row.
        if (!string.Equals(before.Serial, now.Serial, StringComparison.OrdinalIgnoreCase)
            && before.Serial.Length > 0 && now.Serial.Length > 0)
        {
            rows.Add(new InfoRow("Atención", $"El número de serie no coincide ({before.Serial} / {now.Serial}): puede ser otro equipo",
                CheckSeverity.Warning));
        }

        // For example, 80 -> 62 prints "-18" and is a Warning because it is at or below -15, while
        // 80 -> 90 prints "+10".
        int scoreDelta = now.Score - before.Score;
        rows.Add(new InfoRow("Puntuación de salud", $"{before.Score} -> {now.Score} ({(scoreDelta >= 0 ? "+" : "")}{scoreDelta})",
            scoreDelta <= -15 ? CheckSeverity.Warning : CheckSeverity.Ok));

        // Componentes por kind|brand|model: lo que desaparece y lo que aparece.
        static string Key(RecordComponent ci) => $"{ci.Kind}|{ci.Brand}|{ci.Model}";
        // Except returns distinct keys, so duplicates collapse: two identical memory modules
        // before and one after give no row. A component whose model changed shows up both as
        // retired and as new.
        var oldC = before.Components.Select(Key).ToList();
        var newC = now.Components.Select(Key).ToList();
        foreach (string k in oldC.Except(newC))
        {
            // p[0], p[1] and p[2] are kind, brand and model, provided none of them contains '|'.
            string[] p = k.Split('|');
            rows.Add(new InfoRow($"Pieza retirada ({p[0]})", $"{p[1]} {p[2]}".Trim(), CheckSeverity.Info));
        }

        foreach (string k in newC.Except(oldC))
        {
            string[] p = k.Split('|');
            rows.Add(new InfoRow($"Pieza nueva ({p[0]})", $"{p[1]} {p[2]}".Trim(), CheckSeverity.Info));
        }

        // Unlike Except, this compares sorted lists, so duplicate counts matter. An empty earlier
        // list never reports "no changes".
        if (oldC.Count > 0 && oldC.OrderBy(x => x).SequenceEqual(newC.OrderBy(x => x)))
        {
            rows.Add(new InfoRow("Componentes", "Sin cambios de piezas", CheckSeverity.Ok));
        }

        // Discos: mismo serial, o mismo modelo si el serial no aflora.
        foreach (RecordDisk d in now.Disks)
        {
            // Matches by serial first when the earlier disk has one, otherwise by the first disk
            // with the same model. Current disks with no match, and earlier disks that are now
            // gone, produce no row.
            RecordDisk? prev = before.Disks.FirstOrDefault(o => o.Serial.Length > 0 && o.Serial == d.Serial)
                ?? before.Disks.FirstOrDefault(o => o.Model == d.Model);
            if (prev == null)
            {
                continue;
            }

            var diffs = new List<string>();
            var worst = CheckSeverity.Ok;
            if (d.Hours is { } h1 && prev.Hours is { } h0)
            {
                diffs.Add("+" + (h1 - h0).ToString("N0", ci) + " h de uso");
            }

            if (d.WrittenGb is { } w1 && prev.WrittenGb is { } w0)
            {
                // The gigabyte difference is divided by 1000, e.g. 5200 - 3700 = 1500 GB gives
                // "+1.5 TB".
                diffs.Add($"+{(w1 - w0) / 1000.0:0.0} TB escritos");
            }

            if (d.LifePercent is { } p1 && prev.LifePercent is { } p0)
            {
                diffs.Add($"vida {p0:0}% -> {p1:0}%");
                // A drop of 10 points or more, e.g. 95% -> 84%, raises the row to Warning.
                if (p0 - p1 >= 10)
                {
                    worst = CheckSeverity.Warning;
                }
            }

            // Any change of the health string is a Warning, including an improvement.
            if (d.Health != prev.Health)
            {
                diffs.Add($"salud {HealthName(prev.Health)} -> {HealthName(d.Health)}");
                worst = CheckSeverity.Warning;
            }

            // A matched disk with no comparable values adds no row.
            if (diffs.Count > 0)
            {
                rows.Add(new InfoRow($"Disco {d.Model}", string.Join(" · ", diffs), worst));
            }
        }

        if (now.BatteryHealth is { } bh && before.BatteryHealth is { } bb)
        {
            // Shown only when both health values exist. Cycles are appended only when both counts
            // exist. A drop of 10 points or more is a Warning.
            rows.Add(new InfoRow("Batería", $"salud {bb:0}% -> {bh:0}%" +
                (now.BatteryCycles is { } c1 && before.BatteryCycles is { } c0 ? $" · +{c1 - c0:0} ciclos" : ""),
                bb - bh >= 10 ? CheckSeverity.Warning : CheckSeverity.Ok));
        }

        // Rows appear only when the count changed.
        if (now.ProgramCount is { } pc1 && before.ProgramCount is { } pc0 && pc1 != pc0)
        {
            rows.Add(new InfoRow("Programas instalados", $"{pc0} -> {pc1} ({(pc1 - pc0 >= 0 ? "+" : "")}{pc1 - pc0})",
                CheckSeverity.Ok));
        }

        if (now.StartupCount is { } su1 && before.StartupCount is { } su0 && su1 != su0)
        {
            // An increase of more than 4 startup entries is Info. Smaller increases and any
            // decrease are Ok.
            rows.Add(new InfoRow("Programas al inicio", $"{su0} -> {su1}",
                su1 - su0 <= 4 ? CheckSeverity.Ok : CheckSeverity.Info));
        }

        // Problemas que aparecen o se han resuelto.
        foreach (string p in now.Problems.Except(before.Problems))
        {
            // Problems are matched by exact title text, so a reworded title counts as both new and
            // resolved.
            rows.Add(new InfoRow("Problema nuevo", p, CheckSeverity.Warning));
        }

        foreach (string p in before.Problems.Except(now.Problems))
        {
            rows.Add(new InfoRow("Problema resuelto", p, CheckSeverity.Ok));
        }

        return new InfoSection
        {
            Title = "COMPARACIÓN CON LA REVISIÓN ANTERIOR",
            Subtitle = now.EquipmentName,
            Rows = rows,
        };
    }

    /// <summary>
    /// Expects the enum names stored by FromReport. Any other string shows as "Sin datos".
    /// </summary>
    private static string HealthName(string h) => h switch
    {
        "Good" => "Bueno",
        "Caution" => "Precaución",
        "Bad" => "Malo",
        _ => "Sin datos",
    };
}
