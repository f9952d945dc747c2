using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace MiviRix.Core.Localization;

/// <summary>Traducción de la interfaz.</summary>
/// <remarks>
/// El código se redacta en español y este servicio lo traduce en el punto de
/// pintado. No hay que añadir claves nuevas: el diccionario conoce el texto en
/// español y la traducción se escribe una sola vez al lado, en un recurso
/// <c>*.en.json</c> (o del idioma que toque). Si un texto no está, se muestra en
/// español.
/// </remarks>
public static class Tr
{
    public static AppLanguage Language { get; private set; } = AppLanguage.Es;
    public static IReadOnlyList<AppLanguage> Available { get; } = DetectAvailable();
    public static bool IsEnglish => Language == AppLanguage.En;

    /// <summary>Hay traducción cargada.</summary>
    public static bool IsTranslated => Language != AppLanguage.Es;

    /// <summary>Código de dos letras del idioma actual.</summary>
    public static string Code => Language.ToString().ToLowerInvariant();

    /// <summary>Cultura. Las cifras en castellano llevan punto de millar y en inglés
    /// coma, y lo que produce una traducción no sabe de eso.</summary>
    public static CultureInfo Culture => CultureInfo.GetCultureInfo(Language switch
    {
        AppLanguage.En => "en-GB",
        AppLanguage.It => "it-IT",
        AppLanguage.Fr => "fr-FR",
        AppLanguage.Pt => "pt-PT",
        AppLanguage.Ca => "ca-ES",
        _ => "es-ES"
    });

    /// <summary>
    /// An unknown code, or a language without an embedded resource, falls back to Es.
    /// </summary>
    public static AppLanguage Parse(string? code) =>
        Enum.TryParse<AppLanguage>(code, true, out var l) && Available.Contains(l)
            ? l : AppLanguage.Es;

    /// <summary>Disparado al cambiar el idioma. Las vistas se suscriben.</summary>
    public static event Action? LanguageChanged;

    public static void SetLanguage(AppLanguage language)
    {
        // Los diccionarios de cada idioma se cargan una sola vez y se guardan; al
        // cambiar de idioma se sustituyen de una vez los activos por los del nuevo.
        lock (Gate)
        {
            // Exact and Templates are replaced before Load because Load writes into these static
            // fields. The fresh pair is then stored in Loaded and reused on later switches.
            if (!Loaded.TryGetValue(language, out var d))
            {
                Exact = new(StringComparer.Ordinal);
                Templates = [];
                // Spanish is the source language: it gets empty dictionaries, and T returns its
                // text unchanged.
                if (language != AppLanguage.Es) Load(language.ToString().ToLowerInvariant());
                d = (Exact, Templates);
                Loaded[language] = d;
            }
            (Exact, Templates) = d;
            Language = language;
            // Cached results belong to the previous language.
            Cache.Clear();
        }
        // Fija la cultura de los hilos actuales y los sucesivos: las cifras en
        // castellano llevan punto de millar y en inglés coma.
        CultureInfo.DefaultThreadCurrentCulture = Culture;
        CultureInfo.CurrentCulture = Culture;
        // This is raised after the lock is released and the culture is set, so handlers repaint
        // with the new words and number format.
        LanguageChanged?.Invoke();
    }

    /// <summary>Texto en español → idioma actual.</summary>
    /// <remarks>
    /// Resistente a espacios alrededor, al punto final y a las partes parciales:
    /// "Activo · Nivel 12 (48°C)" se resuelve troceándolo por los separadores y
    /// traduciendo cada parte.
    /// </remarks>
    public static string T(string? text)
    {
        if (string.IsNullOrEmpty(text) || !IsTranslated) return text ?? "";
        // Lookup and store use separate locks and Translate runs unlocked. Two threads may
        // translate the same text; both reach the same result and the last write stays.
        lock (Gate) if (Cache.TryGetValue(text, out var hit)) return hit;
        var result = Translate(text, 0);
        lock (Gate)
        {
            // Over 20000 entries the whole cache is dropped instead of evicting single entries.
            if (Cache.Count > 20000) Cache.Clear();
            Cache[text] = result;
        }
        return result;
    }

    /// <summary>Formato en español con marcadores numerados: se traduce la plantilla
    /// entera y después se rellena con la cultura del idioma actual.</summary>
    public static string F(string spanishFormat, params object?[] args)
    {
        var format = IsTranslated ? Lookup(spanishFormat) ?? spanishFormat : spanishFormat;
        return string.Format(Culture, format, args);
    }

    private static string Translate(string text, int depth)
    {
        // Splitting and template slots recurse. Past depth 4 the text is returned untranslated.
        if (depth > 4 || !HasWords(text)) return text;

        // Los espacios que rodean el texto se separan y quedan tal cual.
        int start = 0, end = text.Length;
        while (start < end && char.IsWhiteSpace(text[start])) start++;
        while (end > start && char.IsWhiteSpace(text[end - 1])) end--;
        if (start >= end) return text;

        var head = text[..start];
        var tail = text[end..];
        var core = text[start..end];

        var translated = TranslateCore(core, depth);

        // "Sí." "Datos:" "Pulso…" — la puntuación final no forma parte de la
        // etiqueta: se busca sin ella y se vuelve a poner.
        if (translated is null)
        {
            // The lazy body keeps a whole trailing run such as "..." in group 2. Requiring a
            // non-empty body stops a bare "…" from being looked up as empty.
            var punct = Regex.Match(core, @"^(.*?)([.:…]+)$");
            if (punct.Success && punct.Groups[1].Length > 0)
            {
                var body = TranslateCore(punct.Groups[1].Value, depth);
                if (body is not null) translated = body + punct.Groups[2].Value;
            }
        }

        // No entraba entero: partes por sus separadores, traduciendo cada una
        // ("Estado = Activo · Nivel 12 (48°C) | Disco: 30 días").
        if (translated is null)
        {
            foreach (var sep in Separators)
            {
                if (!core.Contains(sep)) continue;
                var parts = core.Split(sep);
                var same = string.Join(sep, parts.Select(p => Translate(p, depth + 1)));
                // A separator is kept only if splitting changed something; otherwise the next one
                // is tried. "  ·  " comes before " · " so the wider form is split whole.
                if (same != core) { translated = same; break; }
            }
        }

        return head + (translated ?? core) + tail;
    }

    /// <summary>Una etiqueta ya pelada de los márgenes.</summary>
    /// <remarks>null si no está — y ahí, y solo ahí, el llamador puede trocear.</remarks>
    private static string? TranslateCore(string core, int depth)
    {
        if (Lookup(core) is { } exact) return MatchCase(core, exact);

        // Las plantillas se comparan con la forma normalizada: minúsculas, vocales
        // acentuadas sin tilde y la ñ como n.
        var key = Normalize(core);
        foreach (var t in Templates)
        {
            if (t.Anchor.Length > 0 && !key.Contains(t.Anchor)) continue;
            var m = t.Regex.Match(key);
            if (!m.Success) continue;

            // Cada relleno vuelve a pasar por aquí. Es lo que hace que "7 días" se lea,
            // con "días" traducido, y no entero como un único texto.
            var values = new string[t.Slots];
            for (var i = 0; i < t.Slots; i++)
            {
                var g = m.Groups["s" + i];
                // Each slot is cut from core using group positions found in the normalized key.
                // This works because Normalize maps each character to exactly one character, so
                // both strings have the same length.
                values[i] = Translate(core.Substring(g.Index, g.Length), depth + 1);
            }
            var result = Regex.Replace(t.English, @"\{(\d+)\}", x =>
            {
                var i = int.Parse(x.Groups[1].Value);
                // An English placeholder with no matching slot is left as the literal "{n}".
                return i < values.Length ? values[i] : x.Value;
            });
            return MatchCase(core, result);
        }

        return null;
    }

    /// <summary>Por su forma normalizada: <c>Normalize</c> ya cubre las vocales
    /// acentuadas y la ñ, así que la coincidencia en limpio basta.</summary>
    private static string? Lookup(string spanish)
    {
        return Exact.TryGetValue(Normalize(spanish.Trim()), out var v) ? v : null;
    }

    /// <summary>Las que van siempre en mayúsculas o en minúsculas, en inglés también.</summary>
    private static string MatchCase(string source, string translated)
    {
        bool anyLetter = false, allUpper = true;
        foreach (var c in source)
            if (char.IsLetter(c)) { anyLetter = true; if (char.IsLower(c)) { allUpper = false; break; } }
        // Only two or more capital letters count as all caps. A lone "A" does not force the
        // translation to uppercase.
        if (anyLetter && allUpper && source.Count(char.IsLetter) > 1) return translated.ToUpperInvariant();

        // Si el original empieza en mayúscula, la traducción también.
        var leadS = source.TakeWhile(char.IsWhiteSpace).Count();
        var leadT = translated.TakeWhile(char.IsWhiteSpace).Count();
        return leadS < source.Length && leadT < translated.Length &&
               char.IsUpper(source[leadS]) && char.IsLower(translated[leadT])
            ? translated[..leadT] + char.ToUpperInvariant(translated[leadT]) + translated[(leadT + 1)..]
            : translated;
    }

    /// <summary>Dos o más letras seguidas.</summary>
    /// <remarks>
    /// Lo que no las tiene — versiones como "v2.3.3r", cifras sueltas — se deja tal
    /// cual.
    /// </remarks>
    private static bool HasWords(string s)
    {
        int run = 0;
        foreach (var c in s)
        {
            // "v2.3.3r" never has two letters in a row, while "Nivel 12" does.
            if (char.IsLetter(c)) { if (++run >= 2) return true; }
            else run = 0;
        }
        return false;
    }

    /// <summary>Minúsculas y las vocales acentuadas y la ñ.</summary>
    private static string Normalize(string s)
    {
        var sb = new StringBuilder(s.Length);
        foreach (var c in s)
        {
            sb.Append(char.ToLowerInvariant(c) switch
            {
                'à' or 'á' or 'ä' => 'a', 'è' or 'é' or 'ë' => 'e', 'ì' or 'í' or 'ï' => 'i',
                'ò' or 'ó' or 'ö' => 'o', 'ù' or 'ú' or 'ü' => 'u', 'ñ' => 'n',
                var x => x
            });
        }
        return sb.ToString();
    }

    private static Dictionary<string, string> Exact = new(StringComparer.Ordinal);
    private static List<Template> Templates = [];

    // Diccionarios ya cargados, por idioma, para no releerlos al volver a uno.
    private static readonly Dictionary<AppLanguage, (Dictionary<string, string> Exact, List<Template> Templates)> Loaded = new();

    private static readonly Dictionary<string, string> Cache = new(StringComparer.Ordinal);

    private static readonly object Gate = new();

    // Separadores por los que se trocea un texto que no se encontró entero, en
    // orden de preferencia.
    private static readonly string[] Separators = ["\n", "  ·  ", " · ", "; ", ". ", " / ", ", "];

    /// <summary>Texto entero, con marcadores <c>{0}</c>.</summary>
    private sealed record Template(Regex Regex, string English, int Slots, string Anchor, int LiteralLength);

    private static IReadOnlyList<AppLanguage> DetectAvailable()
    {
        var names = Assembly.GetExecutingAssembly().GetManifestResourceNames();

        return Enum.GetValues<AppLanguage>()
            .Where(l => l == AppLanguage.Es ||
                        names.Any(n => n.EndsWith("." + l.ToString().ToLowerInvariant() + ".json", StringComparison.OrdinalIgnoreCase)))
            .ToList();
    }

    private static void Load(string code)
    {
        try
        {
            var asm = Assembly.GetExecutingAssembly();
            var res = asm.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith("." + code + ".json", StringComparison.OrdinalIgnoreCase));
            // With no resource the language is still set, and every text shows in Spanish.
            if (res is null) return;

            using var s = asm.GetManifestResourceStream(res)!;
            using var doc = JsonDocument.Parse(s, new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true
            });
            foreach (var p in doc.RootElement.EnumerateObject())
            {
                // Keys starting with '_' and non-string values are skipped, so the file can hold
                // notes.
                if (p.Name.StartsWith('_') || p.Value.ValueKind != JsonValueKind.String) continue;
                var es = p.Name.Trim();
                var en = p.Value.GetString() ?? "";
                if (Regex.IsMatch(es, @"\{\d+[:}]"))
                {
                    AddTemplate(es, en);
                    // Y una entrada exacta con la cadena tal cual, por si llega sin
                    // rellenar (pasa).
                    Exact.TryAdd(Normalize(es), en);
                }
                else
                {
                    var key = Normalize(es);
                    bool upper = es.Any(char.IsLetter) && !es.Any(char.IsLower);
                    // "ACTIVO" and "Activo" normalize to the same key. The mixed-case entry always
                    // wins regardless of file order, and MatchCase uppercases again when the
                    // source is in capitals.
                    if (!upper || !Exact.ContainsKey(key)) Exact[key] = upper ? Capitalize(en) : en;
                    // Y sin punto ni dos puntos finales, para que la etiqueta se
                    // encuentre también sin ellos. Solo si no pisa una entrada que ya
                    // exista con ese nombre.
                    var bare = key.TrimEnd('.', ':');
                    if (bare.Length > 0 && bare != key) Exact.TryAdd(bare, en.TrimEnd('.', ':'));
                }
            }
            // El que más literales aporta, primero: "{1} nivel en espera" antes que
            // "on {0}", porque el combinado tiene más y se lo queda.
            Templates.Sort((a, b) => b.LiteralLength.CompareTo(a.LiteralLength));
        }
        catch (Exception ex) { Diagnostics.Report("idioma", ex); }
    }

    /// <summary>
    /// An all-caps English value like "ACTIVE" becomes "Active". Anything with a lowercase letter
    /// is kept as is.
    /// </summary>
    private static string Capitalize(string en) =>
        en.Any(char.IsLower) ? en : en.ToLowerInvariant() is { Length: > 0 } l
            ? char.ToUpperInvariant(l[0]) + l[1..] : en;

    private static void AddTemplate(string es, string en)
    {
        // The pattern is built from the normalized Spanish because it is matched against
        // Normalize(core).
        var parts = Regex.Split(Normalize(es), @"(\{\d+\})");
        var pattern = new StringBuilder("^");
        int slots = 0, literal = 0;
        var literals = new List<string>();
        foreach (var part in parts)
        {
            var m = Regex.Match(part, @"^\{(\d+)\}$");
            if (m.Success)
            {
                var i = int.Parse(m.Groups[1].Value);
                pattern.Append($"(?<s{i}>.*?)");
                // Slots is the highest index plus one, so "{2}" alone gives 3 slots. Unmatched
                // groups have length 0, and Translate of "" returns "".
                slots = Math.Max(slots, i + 1);
            }
            else if (part.Length > 0)
            {
                literals.Add(part);
                // A space in the literal matches any run of whitespace, so "7  días" still fits
                // "{0} días".
                pattern.Append(Regex.Escape(part).Replace(@"\ ", @"\s+"));
            }
        }
        pattern.Append('$');

        literal = literals.Sum(l => l.Count(char.IsLetter));
        // Con menos de dos letras fijas la plantilla encajaría con casi cualquier
        // texto: se descarta.
        if (literal < 2) return;

        // El anclaje, para no correr los cientos de patrones contra cada texto: el
        // literal más largo. Si la cadena a traducir no lo tiene, por definición no
        // encaja.
        var anchor = literals.OrderByDescending(l => l.Length).First().Trim();
        Templates.Add(new Template(
            new Regex(pattern.ToString(), RegexOptions.Singleline | RegexOptions.CultureInvariant),
            en, slots, anchor, literal));
    }
}
