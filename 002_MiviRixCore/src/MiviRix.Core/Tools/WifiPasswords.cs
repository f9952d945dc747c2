namespace MiviRix.Core.Tools;

/// <summary>Una red Wi-Fi guardada en el equipo: nombre, tipo de seguridad y contraseña ("" si no tiene o no se puede leer).</summary>
public sealed record WifiProfile(string Name, string Security, string Password)
{
    public bool HasPassword => Password.Length > 0;
}

/// <summary>
/// Las redes Wi-Fi que este equipo ya tenía guardadas, con su contraseña, como las enseña
/// «netsh wlan show profile name=… key=clear». Solo se leen; no se cambia nada.
/// </summary>
public static class WifiPasswords
{
    /// <summary>Las redes guardadas. Si netsh no responde, false, lista vacía y el motivo.</summary>
    public static async Task<(bool ok, IReadOnlyList<WifiProfile> profiles, string error)> ReadAsync()
    {
        var lines = new List<string>();
        var code = await ConsoleTool.RunAsync("netsh", "wlan show profiles", lines.Add);
        if (code == -1) return (false, [], "No se ha podido ejecutar netsh para leer las redes guardadas.");
        if (code != 0) return (false, [], "No hay tarjeta Wi-Fi o el servicio de configuración automática de WLAN está parado.");

        var list = new List<WifiProfile>();
        foreach (var name in ProfileNames(lines))
        {
            var detail = new List<string>();
            await ConsoleTool.RunAsync("netsh", $"wlan show profile name=\"{name.Replace("\"", "")}\" key=clear", detail.Add);
            var fields = Hardware.NetworkInventory.ParseFields(detail);
            var auth = Hardware.NetworkInventory.Field(fields, "Authentication", "Autenticación");
            var key = Hardware.NetworkInventory.Field(fields, "Key Content", "Contenido de la clave");
            list.Add(new WifiProfile(name, auth.Equals("Open", StringComparison.OrdinalIgnoreCase) ? "Abierta" : auth, key));
        }
        return (true, list, "");
    }

    /// <summary>
    /// Los nombres de la lista de perfiles: las líneas «Etiqueta : nombre» que van bajo una línea de guiones
    /// (la etiqueta cambia con el idioma de Windows; la forma, no).
    /// </summary>
    internal static IReadOnlyList<string> ProfileNames(IEnumerable<string> lines)
    {
        var names = new List<string>();
        var inList = false;
        foreach (var line in lines)
        {
            if (line.TrimStart().StartsWith("---")) { inList = true; continue; }
            var at = line.IndexOf(" : ", StringComparison.Ordinal);
            if (inList && at > 0 && line[(at + 3)..].Trim() is { Length: > 0 } name) names.Add(name);
        }
        return names;
    }
}
