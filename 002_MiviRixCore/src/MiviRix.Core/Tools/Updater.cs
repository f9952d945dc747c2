using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MiviRix.Core.Tools;

/// <summary>Manifiesto de actualización publicado.</summary>
public sealed record UpdateInfo
{
    [JsonPropertyName("version")] public string Version { get; init; } = "";
    [JsonPropertyName("url")] public string Url { get; init; } = "";
    [JsonPropertyName("sha256")] public string Sha256 { get; init; } = "";
    [JsonPropertyName("notes")] public string Notes { get; init; } = "";
    [JsonPropertyName("date")] public string Date { get; init; } = "";
}

/// <summary>
/// Actualización manual y segura: consulta el manifiesto publicado; solo se instala si el
/// archivo descargado coincide con el SHA-256 publicado — verificado ANTES de sustituir el ejecutable.
/// </summary>
public static class Updater
{
    /// <summary>
    /// 400 MiB, which is 419,430,400 bytes.
    /// </summary>
    public const long MaxDownloadBytes = 400L * 1024 * 1024;

    public const string AfterUpdateArgument = "--tras-actualizar";

    /// <summary>Comprueba la última versión. Devuelve null si no hay nada nuevo; lanza una excepción si el
    /// manifiesto no supera la comprobación de seguridad.</summary>
    public static async Task<UpdateInfo?> CheckAsync(string manifestUrl, Version current, CancellationToken ct = default)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd($"MiviRix/{current}");
        // The tick-based query string makes each request unique, so a cached, older manifest is
        // not returned.
        var json = await http.GetStringAsync(manifestUrl + "?t=" + DateTime.UtcNow.Ticks, ct);
        var info = JsonSerializer.Deserialize<UpdateInfo>(json);
        // Unparsable or not-newer versions return null before the trust check, so only real
        // updates can throw.
        if (info is null || !Version.TryParse(info.Version, out var v) || v <= current) return null;
        if (!IsTrustworthy(info, manifestUrl, out var reason))
            throw new InvalidDataException("Actualización rechazada: " + reason);
        return info;
    }

    /// <summary>true si el manifiesto y la descarga van por HTTPS, la descarga es un .exe del mismo
    /// dominio que el manifiesto y trae una firma SHA-256 bien formada.</summary>
    public static bool IsTrustworthy(UpdateInfo info, string manifestUrl, out string reason)
    {
        reason = "";
        if (!Uri.TryCreate(manifestUrl, UriKind.Absolute, out var m) || m.Scheme != Uri.UriSchemeHttps)
        { reason = "el manifiesto no es https"; return false; }
        if (!Uri.TryCreate(info.Url, UriKind.Absolute, out var u) || u.Scheme != Uri.UriSchemeHttps)
        { reason = "la descarga no es https"; return false; }
        string host = m.IdnHost.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? m.IdnHost[4..] : m.IdnHost;
        // The leading dot stops a host that merely ends with the same letters from matching.
        if (!u.IdnHost.Equals(host, StringComparison.OrdinalIgnoreCase)
            && !u.IdnHost.EndsWith("." + host, StringComparison.OrdinalIgnoreCase))
        { reason = $"la descarga ({u.IdnHost}) no es del dominio de GarriNor ({host})"; return false; }
        if (!u.AbsolutePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        { reason = "la descarga no es un .exe"; return false; }
        var sha = info.Sha256.Trim();
        // 64 hex characters make up the 32-byte SHA-256 digest.
        if (sha.Length != 64 || !sha.All(Uri.IsHexDigit))
        { reason = "falta el SHA-256 o no es válido"; return false; }
        return true;
    }

    /// <summary>Descarga la actualización y la deja lista para instalar.</summary>
    public static async Task<string> DownloadAsync(UpdateInfo info, string folder, IProgress<double>? progress, CancellationToken ct = default)
    {
        Directory.CreateDirectory(folder);
        // Only a parsable version string reaches the file name.
        if (!Version.TryParse(info.Version, out _))
            throw new InvalidDataException("Versión no válida.");
        var file = Path.Combine(folder, "MiviRix_" + info.Version + ".exe");
        using var http = new HttpClient();
        http.Timeout = TimeSpan.FromMinutes(10);
        using var resp = await http.GetAsync(info.Url, HttpCompletionOption.ResponseHeadersRead, ct);
        resp.EnsureSuccessStatusCode();
        // Redirects are followed, so the final URI is checked, not just the requested one.
        if (resp.RequestMessage?.RequestUri is { } finalUri && finalUri.Scheme != Uri.UriSchemeHttps)
            throw new InvalidDataException("La descarga se ha redirigido a una conexión no segura. No se ha instalado.");
        // A missing Content-Length gives 0. Then no progress is reported, and only the running
        // count below limits the size.
        long total = resp.Content.Headers.ContentLength ?? 0;
        if (total > MaxDownloadBytes)
            throw new InvalidDataException("La descarga es demasiado grande. No se ha instalado.");
        await using var src = await resp.Content.ReadAsStreamAsync(ct);
        await using var dst = File.Create(file);
        var buffer = new byte[64 * 1024];
        long done = 0;
        int read;
        while ((read = await src.ReadAsync(buffer, ct)) > 0)
        {
            done += read;
            // Enforced while streaming, because the header may be absent or understate the size.
            if (done > MaxDownloadBytes)
                throw new InvalidDataException("La descarga es demasiado grande. No se ha instalado.");
            await dst.WriteAsync(buffer.AsMemory(0, read), ct);
            if (total > 0) progress?.Report(done / (double)total);
        }
        return file;
    }

    /// <summary>Comprueba la integridad y sustituye el ejecutable actual. El actual se guarda como .old.</summary>
    public static void VerifyAndInstall(string newExe, string expectedSha256, string currentExe)
    {
        string want = expectedSha256.Trim();
        if (want.Length != 64) throw new InvalidDataException("Falta el SHA-256 de la actualización. No se ha instalado.");

        bool match;
        // The file stays open with read-only sharing from hashing to copying, so the bytes copied
        // are the ones that were hashed.
        using (var fs = new FileStream(newExe, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            match = Convert.ToHexString(SHA256.HashData(fs)).Equals(want, StringComparison.OrdinalIgnoreCase);
            if (match)
            {
                string old = currentExe + ".old";
                if (File.Exists(old)) File.Delete(old);
                // The current executable is moved aside rather than overwritten, so it can be
                // restored if the copy fails.
                File.Move(currentExe, old);
                try
                {
                    fs.Position = 0;
                    // CreateNew fails if anything already occupies the path after the move.
                    using var target = new FileStream(currentExe, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                    fs.CopyTo(target);
                }
                catch
                {
                    // Restituir el original que se acaba de mover; si el nuevo llegó a escribirse a medias,
                    // eliminarlo antes para dejar libre la ruta.
                    try { if (File.Exists(currentExe)) File.Delete(currentExe); } catch { }
                    File.Move(old, currentExe);
                    throw;
                }
            }
        }

        // The download is deleted only after its stream is closed.
        if (!match) { File.Delete(newExe); throw new InvalidDataException("El archivo descargado no coincide con la firma esperada (SHA-256). No se ha instalado."); }
    }

    /// <summary>Lanza el ejecutable instalado indicándole que viene de una actualización.</summary>
    public static void Restart(string currentExe)
    {
        // ArgumentList passes the flag without manual quoting.
        var psi = new System.Diagnostics.ProcessStartInfo(currentExe) { UseShellExecute = false };
        psi.ArgumentList.Add(AfterUpdateArgument);
        System.Diagnostics.Process.Start(psi);
    }

    /// <summary>Retira la copia de respaldo .old si quedó de la última actualización.</summary>
    public static void CleanupOld(string currentExe)
    {
        try
        {
            // Deletion failures are ignored, and the backup stays until a later call.
            if (File.Exists(currentExe + ".old")) File.Delete(currentExe + ".old");
        }
        catch { }
    }
}
