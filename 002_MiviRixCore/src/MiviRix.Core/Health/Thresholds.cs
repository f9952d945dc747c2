using MiviRix.Core.Models;

namespace MiviRix.Core.Health;

/// <summary>
/// Umbrales de salud.
/// </summary>
public static class Thresholds
{
    // Temperaturas (°C)
    public const double CpuWarn = 85, CpuCrit = 95;
    public const double GpuWarn = 83, GpuCrit = 92;
    public const double GpuHotSpotWarn = 95, GpuHotSpotCrit = 105;
    public const double NvmeWarn = 70, NvmeCrit = 80;
    public const double SsdWarn = 60, SsdCrit = 70;
    public const double HddWarn = 50, HddCrit = 58;

    // Batería por desgaste (%)
    public const double BatteryWearWarn = 30, BatteryWearCrit = 50;

    // RAM (%)
    public const double RamWarn = 90;

    // Espacio en disco del sistema: libre mínimo (%)
    public const double SystemDriveFreeWarn = 15, SystemDriveFreeCrit = 5;

    // Firma (días sin actualizar)
    public const int SignatureAgeWarnDays = 7;

    // Uptime (días)
    public const int UptimeWarnDays = 14;

    /// <summary>
    /// NVMe is tested first, so an NVMe SSD gets NVMe limits. Matches are exact and case-sensitive;
    /// any other or unknown disk falls back to HDD limits, the lowest pair.
    /// </summary>
    public static (double Warn, double Crit) ForDisk(StorageTelemetry d)
        => d.Interface == "NVMe" ? (NvmeWarn, NvmeCrit) :
           d.MediaType == "SSD" ? (SsdWarn, SsdCrit) :
           (HddWarn, HddCrit);
}
