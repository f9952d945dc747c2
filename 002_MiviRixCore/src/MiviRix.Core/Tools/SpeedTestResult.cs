using MiviRix.Core.Hardware;

namespace MiviRix.Core.Tools;

/// <summary>
/// El resultado del test de velocidad de la conexión: bajada, subida y latencia, medidas
/// contra speed.cloudflare.com.
/// </summary>
public sealed record SpeedTestResult
{
    /// <summary>
    /// This is set when RunAsync builds the result, after all phases have ended.
    /// </summary>
    public DateTimeOffset Date { get; init; } = DateTimeOffset.Now;
    public string          Server { get; init; } = "Cloudflare (speed.cloudflare.com)";
    /// <summary>
    /// The ping values are null when no reply arrived, and LossPercent is then 100.
    /// </summary>
    public double?         PingMinMs { get; init; }
    public double?         PingAvgMs { get; init; }
    public double?         PingMaxMs { get; init; }
    public double?         JitterMs { get; init; }
    /// <summary>Paquetes perdidos sobre el total.</summary>
    public double          LossPercent { get; init; }
    /// <summary>
    /// The speed values are null when that phase failed, was skipped, or measured too little.
    /// </summary>
    public double?         DownloadMbps { get; init; }
    public double?         UploadMbps { get; init; }
    public string          Error { get; init; } = "";
}
