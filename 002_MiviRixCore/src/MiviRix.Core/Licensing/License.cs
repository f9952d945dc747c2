/*
 * Issues and checks signed license keys. A license record is serialized to JSON and signed with
 * ECDSA over SHA-256. The key is the payload and the signature as two unpadded URL-safe base64
 * parts joined by a dot. Verify checks the signature against the embedded public key before
 * deserializing, and any failure yields null. CreateKeyPair makes the PEM private key Issue needs
 * and the base64 public key in PublicKey's form.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MiviRix.Core.Licensing;

public sealed record LicenseInfo
{
    [JsonPropertyName("n")]
    public string Name { get; init; } = "";

    [JsonPropertyName("e")]
    public string Edition { get; init; } = "Pro";

    [JsonPropertyName("d")]
    public string Issued { get; init; } = "";

    [JsonPropertyName("x")]
    public string Expires { get; init; } = "";

    [JsonPropertyName("m")]
    public int Machines { get; init; } = 1;

    /// <summary>
    /// An unparseable or empty Expires never counts as expired, and the expiry day itself is still
    /// valid.
    /// </summary>
    public bool IsExpired => DateTime.TryParse(Expires, out var d) && DateTime.Today > d;
}

/// <summary>
/// Licencia firmada en ECDSA P-256.
/// El privado solo vive en el generador; en la app va embebida la pública.
/// La app no puede firmar — solo comprobar.
/// Una licencia sin firmar (o con el placeholder) se trata como inválida.
/// </summary>
public static class License
{
    public const string PublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEWhRbvM5PyQ0nlDUmvQ23xaa77wgmtfBrdxgVgkYFVSh6jxSJ7t8C5VcIEZe34e8G/QJ8QySnc1wzOih+m12SgA==";

    public static LicenseInfo? Verify(string key)
    {
        try
        {
            // Whitespace and line breaks are removed so that a key pasted across several lines
            // still splits into exactly two parts.
            var parts = key.Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "").Split('.');
            if (parts.Length != 2 || PublicKey.StartsWith("__")) return null;

            var payload = FromB64(parts[0]);
            var sig = FromB64(parts[1]);

            using var ecdsa = ECDsa.Create();
            ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out _);
            if (!ecdsa.VerifyData(payload, sig, HashAlgorithmName.SHA256))
                return null;

            return JsonSerializer.Deserialize<LicenseInfo>(payload);
        }
        catch { return null; }
    }

    // ── Generador (usado por el emisor de licencias, nunca por la app) ─────────────

    public static string Issue(LicenseInfo info, string privateKeyPem)
    {
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(privateKeyPem);
        var payload = JsonSerializer.SerializeToUtf8Bytes(info);
        var sig = ecdsa.SignData(payload, HashAlgorithmName.SHA256);
        return ToB64(payload) + "." + ToB64(sig);
    }

    public static (string privatePem, string publicB64) CreateKeyPair()
    {
        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        return (ecdsa.ExportPkcs8PrivateKeyPem(), Convert.ToBase64String(ecdsa.ExportSubjectPublicKeyInfo()));
    }

    private static string ToB64(byte[] b)
        => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[] FromB64(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        // Restores the padding that ToB64 trims: a 6-character part gets (4 - 6 % 4) % 4 = 2 '=',
        // while an 8-character part gets none.
        s = s.PadRight(s.Length + ((4 - s.Length % 4) % 4), '=');
        return Convert.FromBase64String(s);
    }
}
