using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace MiviRix.Core.Settings;

/// <summary>Almacén de ajustes en texto, un valor por línea: <c>clave=valor</c>.
/// Texto y no XML/JSON: se puede leer y corregir con el Bloc de notas, sin
/// ninguna herramienta. Escritura atómica y parser tolerante: una línea mala
/// se ignora, nunca el ajuste entero.</summary>
public sealed partial class SettingsStore
{
    /// <summary>Límite duro de lectura: un ajustes.txt de megabytes es un
    /// accidente o un ataque, el programa no lo procesa entero.</summary>
    public const int MaxFileBytes = 256 * 1024;
    public const int MaxValueLength = 4096;

    public string Path { get; }

    private readonly object _lock = new();
    private Dictionary<string, string>? _values;
    private bool _loadFailed;

    public SettingsStore(string path) => Path = path;

    /// <summary>El archivo existía pero estaba corrupto o era demasiado
    /// grande: se aparta (<c>.danado</c>) y se arranca con valores por
    /// defecto.</summary>
    public bool WasCorrupt { get; private set; }

    public int IgnoredLines { get; private set; }

    [GeneratedRegex(@"^[A-Za-z0-9_]{1,48}$")]
    private static partial Regex KeyRegex();

    public static bool IsValidKey(string key) => KeyRegex().IsMatch(key);

    private Dictionary<string, string> Values
    {
        get
        {
            lock (_lock)
            {
                var values = _values ??= Load();
                if (_loadFailed) _values = null;
                return values;
            }
        }
    }

    private Dictionary<string, string> Load()
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        IgnoredLines = 0;
        _loadFailed = false;
        try
        {
            var fi = new FileInfo(Path);
            if (!fi.Exists) return map;
            // Archivo descomunal: no se lee entero, se aparta como dañado.
            var bytes = fi.Length <= MaxFileBytes ? File.ReadAllBytes(Path) : [];
            if (fi.Length > MaxFileBytes || Array.IndexOf(bytes, (byte)0) >= 0)
            {
                // Son texto; un byte nulo es prueba suficiente de daño.
                Quarantine();
                return map;
            }

            var text = Encoding.UTF8.GetString(bytes);
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.Trim('\r', ' ', '\t', '\uFEFF');
                if (line.Length == 0 || line[0] == '#') continue;
                var eq = line.IndexOf('=');
                var key = eq > 0 ? line[..eq].Trim() : "";
                var value = eq > 0 ? line[(eq + 1)..].Trim() : "";
                if (!IsValidKey(key) || value.Length > MaxValueLength ||
                    value.Any(char.IsControl))
                {
                    IgnoredLines++;
                    continue;
                }
                map[key] = value;
            }
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            Diagnostics.Report("ajustes", ex);
        }
        return map;
    }

    private void Quarantine()
    {
        WasCorrupt = true;
        try { File.Move(Path, Path + ".danado", overwrite: true); }
        catch (Exception ex) { Diagnostics.Report("ajustes", ex); }
    }

    /// <summary>Volver a leer del disco en el siguiente acceso.</summary>
    public void Reload()
    {
        lock (_lock) _values = null;
    }

    public string Get(string key, string fallback = "")
        => Values.TryGetValue(key, out var v) ? v : fallback;

    public bool Has(string key) => Values.ContainsKey(key);

    /// <summary>Entero acotado: fuera de rango o ilegible ⇒ valor por
    /// defecto (nunca se arranca con algo imposible como 0 hercios).</summary>
    public int GetInt(string key, int fallback, int min, int max)
        => int.TryParse(Get(key), NumberStyles.Integer,
               CultureInfo.InvariantCulture, out var v)
           && v >= min && v <= max ? v : fallback;

    public bool GetBool(string key, bool fallback)
        => Get(key).ToLowerInvariant() switch
        {
            "1" or "si" or "true" => true,
            "0" or "no" or "false" => false,
            _ => fallback
        };

    public string GetChoice(string key, string fallback, params string[] allowed)
    {
        var v = Get(key);
        return allowed.FirstOrDefault(a => a.Equals(v, StringComparison.OrdinalIgnoreCase))
               ?? fallback;
    }

    /// <summary>Varios valores separados por comas (orden de bloques). Solo
    /// se conservan los que existen de verdad: nada de basura o duplicados.</summary>
    public IReadOnlyList<string> GetList(string key, IReadOnlyCollection<string> allowed)
        => Get(key).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(x => allowed.Contains(x, StringComparer.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>Sin saltos de línea dentro del valor y con clave válida: el
    /// archivo es texto línea a línea, un valor con \n rompería el siguiente
    /// ajuste y el parser ya solo cuenta esas líneas como descartadas.</summary>
    public void Set(string key, string value)
    {
        if (!IsValidKey(key)) throw new ArgumentException("Clave de ajuste no válida: " + key, nameof(key));
        value = new string((value ?? "").Where(c => !char.IsControl(c)).ToArray()).Trim();
        if (value.Length > MaxValueLength) value = value[..MaxValueLength];
        lock (_lock)
        {
            var map = _values ?? (_values = Load());
            if (_loadFailed) { _values = null; return; }
            if (map.TryGetValue(key, out var current) && current == value) return;
            map[key] = value;
            Save(map);
        }
    }

    public void SetBool(string key, bool value) => Set(key, value ? "1" : "0");

    public void Remove(params string[] keys)
    {
        lock (_lock)
        {
            var map = _values ?? (_values = Load());
            if (_loadFailed) { _values = null; return; }
            var changed = false;
            foreach (var k in keys) changed |= map.Remove(k);
            if (changed) Save(map);
        }
    }

    /// <summary>Escritura atómica: se escribe un <c>.tmp</c> y se renombra
    /// encima del archivo, nunca un estado a medio escribir.</summary>
    private void Save(Dictionary<string, string> map)
    {
        var dir = System.IO.Path.GetDirectoryName(Path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        var temp = Path + ".tmp";
        File.WriteAllLines(temp,
            map.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
               .Select(p => p.Key + "=" + p.Value),
            new UTF8Encoding(false));
        File.Move(temp, Path, overwrite: true);
    }

    /// <summary>Ajustes guardados, sin las claves excluidas.</summary>
    public IReadOnlyDictionary<string, string> Snapshot(IReadOnlyCollection<string>? exclude = null)
        => Values.Where(p => exclude == null || !exclude.Contains(p.Key, StringComparer.OrdinalIgnoreCase))
                 .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
}
