using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MiviRix.Core.Workshop;

/// <summary>
/// Disco: una carpeta por reparación, nombrada con el código, con la ficha (JSON).
/// Copia de seguridad = copiar la carpeta. Nada de base de datos.
///
/// Por defecto vive en la carpeta de datos de MiviRix; la ruta se puede cambiar
/// con CustomRoot.
/// </summary>
public static class RepairStore
{
    /// <summary>Ruta por defecto: se usa cuando no hay ruta propia.</summary>
    public static string DefaultRoot => Path.Combine(AppData.Folder, "Taller");
    public static string? CustomRoot { get; set; }
    public static string Root => !string.IsNullOrWhiteSpace(CustomRoot) ? CustomRoot! : DefaultRoot;

    public static string FolderOf(string number) => Path.Combine(Root, number);

    /// <summary>Copia las fichas de una ruta a otra (sin sobrescribir las que ya existen).</summary>
    public static int CopyAll(string from, string to)
    {
        if (!Directory.Exists(from) || Path.GetFullPath(from).Equals(Path.GetFullPath(to), StringComparison.OrdinalIgnoreCase)) return 0;
        int n = 0;
        foreach (var dir in Directory.GetDirectories(from, "R-*"))
        {
            var dest = Path.Combine(to, Path.GetFileName(dir));
            if (Directory.Exists(dest)) continue;
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(dest, Path.GetRelativePath(dir, f));
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(f, target);
            }
            n++;
        }
        return n;
    }

    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static List<RepairOrder> LoadAll()
    {
        var list = new List<RepairOrder>();
        if (!Directory.Exists(Root)) return list;
        foreach (var dir in Directory.GetDirectories(Root, "R-*"))
        {
            var f = Path.Combine(dir, "ficha.json");
            if (!File.Exists(f)) continue;
            try
            {
                var o = JsonSerializer.Deserialize<RepairOrder>(File.ReadAllText(f), Json);
                if (o != null) list.Add(o);
            }
            catch (Exception ex) { Diagnostics.Report("taller", ex); }
        }
        return list.OrderByDescending(o => o.Created).ToList();
    }

    /// <summary>Guarda la ficha (escritura atómica: .tmp y mover).</summary>
    public static void Save(RepairOrder o)
    {
        Directory.CreateDirectory(o.Folder);
        string file = Path.Combine(o.Folder, "ficha.json"), tmp = file + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(o, Json));
        File.Move(tmp, file, true);
    }

    /// <summary>Código nuevo: R-aammdd-XXX (XXX aleatorio A-Z0-9 sin ambiguos).</summary>
    private const string CodeChars = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";

    public static string NewCode()
    {
        Directory.CreateDirectory(Root);
        for (; ; )
        {
            string suffix = new(Enumerable.Range(0, 3).Select(_ => CodeChars[RandomNumberGenerator.GetInt32(CodeChars.Length)]).ToArray());
            string number = $"R-{DateTime.Now:yyMMdd}-{suffix}";
            if (!Directory.Exists(FolderOf(number))) return number;
        }
    }

    public static RepairOrder CreateNew()
    {
        var o = new RepairOrder { Number = NewCode() };
        o.History.Add(new StatusChange { Status = WorkStatus.Recibido, At = o.Created });
        Save(o);
        return o;
    }

    /// <summary>Copia una foto a la ficha; devuelve el nombre relativo guardado.</summary>
    public static string AddPhoto(RepairOrder o, string source)
    {
        Directory.CreateDirectory(o.PhotoFolder);
        string name = $"{DateTime.Now:yyyyMMdd-HHmmss}-{o.Photos.Count + 1}{Path.GetExtension(source).ToLowerInvariant()}";
        File.Copy(source, Path.Combine(o.PhotoFolder, name), false);
        o.Photos.Add(name);
        return name;
    }

    public static string RemovePhoto(RepairOrder o, string name)
    {
        o.Photos.Remove(name);
        return Path.Combine(o.PhotoFolder, name);
    }
}
