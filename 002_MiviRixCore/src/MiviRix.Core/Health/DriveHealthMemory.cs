/*
 * Keeps each drive's last severity in memory, loaded once from a key=value file and rewritten
 * whole whenever a value changes. Get and Set share the map under one lock, and both pass ids
 * through Clean. Read and write errors are reported, not thrown.
 */
using MiviRix.Core.Models;

namespace MiviRix.Core.Health;

/// <summary>
/// Recuerda la última severidad conocida de cada disco.
/// Archivo key=valor; usos esporádicos.
/// </summary>
public sealed class DriveHealthMemory
{
    private readonly string? _file;
    private readonly Dictionary<string, CheckSeverity> _known = new(StringComparer.Ordinal);
    private readonly object _gate = new();

    public DriveHealthMemory(string? file = null)
    {
        _file = file;
        if (file is null || !File.Exists(file)) return;
        try
        {
            foreach (var line in File.ReadLines(file).Take(500))
            {
                var eq = line.LastIndexOf('=');
                // The last '=' splits the line, and an empty key is skipped. IsDefined drops
                // numeric text such as "99", which TryParse accepts.
                if (eq > 0 && Enum.TryParse<CheckSeverity>(line[(eq + 1)..].Trim(), out var sev)
                    && Enum.IsDefined(sev))
                    _known[line[..eq]] = sev;
            }
        }
        catch (System.Exception ex) { Diagnostics.Report("salud-discos", ex); }
    }

    /// <summary>Última severidad conocida, o null si es la primera vez que se ve.</summary>
    public CheckSeverity? Get(string id)
    {
        lock (_gate) return _known.TryGetValue(Clean(id), out var sev) ? sev : null;
    }

    public void Set(string id, CheckSeverity severity)
    {
        lock (_gate)
        {
            id = Clean(id);
            // An unchanged severity skips the disk write.
            if (_known.TryGetValue(id, out var prev) && prev == severity) return;
            _known[id] = severity;
            Save();
        }
    }

    /// <summary>
    /// Strips newlines and '=' so a key cannot break the line format, then keeps at most 200
    /// characters.
    /// </summary>
    private static string Clean(string id)
        => new(id.Where(c => c is not '\n' and not '\r' and not '=').Take(200).ToArray());

    private void Save()
    {
        if (_file is null) return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
            // The file is written to a temporary file first and then moved over the real one.
            var tmp = _file + ".tmp";
            File.WriteAllLines(tmp, _known.Select(k => $"{k.Key}={k.Value}"));
            File.Move(tmp, _file, overwrite: true);
        }
        catch (System.Exception ex) { Diagnostics.Report("salud-discos", ex); }
    }
}
