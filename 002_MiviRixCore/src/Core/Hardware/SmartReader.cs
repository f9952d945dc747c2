/*
 * Builds a per-drive S.M.A.R.T. snapshot list from DiskInfoToolkit's storage manager and caches it
 * so real reads happen at most once per refresh interval. Get walks every storage device,
 * refreshes it, and converts it through Map into StorageTelemetry, with helpers for attribute
 * criticality, raw-value formatting, and bus or transfer-mode labels. Failures for one drive are
 * reported and skipped. A failure of the enumeration itself disables further reads for the
 * object's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DiskInfoToolkit;
using DiskInfoToolkit.Enums.Interop;
using MiviRix.Core.Models;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Lecture S.M.A.R.T. via DiskInfo Toolkit (SATA, NVMe, USB…), avec un cache
/// rafraîchi au plus toutes les <see cref="RefreshInterval"/>.
/// </summary>
public sealed class SmartReader
{
    public static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(10);
    private IReadOnlyList<StorageTelemetry> _cache = Array.Empty<StorageTelemetry>();
    private DateTime _lastRead = DateTime.MinValue;
    /// <summary>
    /// Once true, Get never touches the hardware again and keeps returning the last good cache, or
    /// the empty list if no read ever succeeded.
    /// </summary>
    private bool _failed;

    public IReadOnlyList<StorageTelemetry> Get()
    {
        // _lastRead starts at DateTime.MinValue, so the first call always reads.
        if (_failed || DateTime.UtcNow - _lastRead < RefreshInterval)
            return _cache;
        // Stamped before reading, so a slow or throwing read is not retried until the interval
        // elapses.
        _lastRead = DateTime.UtcNow;
        try
        {
            var list = new List<StorageTelemetry>();
            foreach (var s in StorageManager.Storages)
            {
                // A failed Update is only reported; the drive is still mapped with whatever data
                // it already holds.
                try { s.Update(); } catch (Exception ex) { Diagnostics.Report("smart-update:" + s.Model, ex); }
                try { list.Add(Map(s)); } catch (Exception ex) { Diagnostics.Report("smart-map:" + s.Model, ex); }
            }
            // The cache is swapped only after the loop completes, so callers never see a partially
            // built list.
            _cache = list;
        }
        catch (Exception ex)
        {
            Diagnostics.Report("smart-manager", ex);
            _failed = true;   // le gestionnaire S.M.A.R.T. lui-même a échoué
        }
        return _cache;
    }

    private static StorageTelemetry Map(Storage s)
    {
        SmartInfo smart = s.Smart;
        // Partitions with letters d, D and C yield ["C:", "D:"]: uppercased, deduplicated and
        // sorted; non-letter or missing letters are dropped.
        var letters = (s.Partitions ?? new())
            .Select(p => p.DriveLetter).Where(l => l.HasValue && char.IsLetter(l!.Value))
            .Select(l => $"{char.ToUpperInvariant(l!.Value)}:")
            .Distinct().OrderBy(l => l).ToList();

        // Percentage used, to one decimal: TotalSize 1000 and free 250 give 75.0. It is null when
        // the size is unknown or the free space exceeds the total.
        double? used = s.TotalSize > 0 && s.TotalFreeSize is { } free && free <= s.TotalSize
            ? Math.Round((1.0 - (double)free / s.TotalSize) * 100.0, 1)
            : null;

        // NVMe attributes have no current, worst or threshold columns, so those stay null and only
        // the raw value is kept.
        var attributes = (smart.SmartAttributes ?? new()).Select(a => new Models.SmartAttribute
        {
            Id = a.Info.ID.ToString("X2"),
            Name = a.Info.Name ?? $"Atributo {a.Info.ID:X2}",
            Current = s.IsNVMe ? null : a.Attribute.CurrentValue,
            Worst = s.IsNVMe ? null : a.Attribute.WorstValue,
            Threshold = s.IsNVMe ? null : a.Attribute.Threshold,
            RawValue = FormatRaw(a, s.IsNVMe),
            IsCritical = IsCritical(a, s.IsNVMe),
        }).ToList();

        string model = (s.Model ?? "").Trim();
        // Implausible readings become null rather than a fake value: temperature outside 1 to 149,
        // life outside 0 to 100. Capacity uses decimal gigabytes, so 500,107,862,016 bytes gives
        // 500.1.
        return new StorageTelemetry
        {
            Name = model,
            Model = model,
            Serial = (s.SerialNumber ?? "").Trim().TrimEnd('.'),
            Firmware = (s.Firmware ?? "").Trim(),
            Interface = s.IsNVMe ? "NVMe" : BusName(s.BusType.ToString()),
            MediaType = s.IsSSD || s.IsNVMe ? "SSD" : "HDD",
            CapacityGb = s.TotalSize > 0 ? Math.Round(s.TotalSize / 1_000_000_000.0, 1) : null,
            Temperature = smart.Temperature is > 0 and < 150 ? smart.Temperature : null,
            UsedSpacePercent = used,
            HealthPercent = smart.Life is >= 0 and <= 100 ? smart.Life : null,   // valeur neutre → null, jamais 0 factice
            PowerOnHours = smart.MeasuredPowerOnHours > 0 ? smart.MeasuredPowerOnHours
                         : smart.DetectedPowerOnHours > 0 ? smart.DetectedPowerOnHours : null,
            PowerCycles = smart.PowerOnCount > 0 ? smart.PowerOnCount : null,
            DataReadGb = smart.HostReads is > 0 ? smart.HostReads : null,
            DataWrittenGb = smart.HostWrites is > 0 ? smart.HostWrites : null,
            Health = smart.DiskStatus switch
            {
                DiskStatus.Good => DriveHealth.Good,
                DiskStatus.Caution => DriveHealth.Caution,
                DiskStatus.Bad => DriveHealth.Bad,
                _ => DriveHealth.Unknown,
            },
            SmartAttributes = attributes,
            DriveLetters = letters,
            TransferMode = s.IsNVMe ? "" : TransferName(s.ATAInfo?.TransferMode.ToString()),
            TrimSupported = s.IsTrimSupported,
            DiskNumber = s.DriveNumber >= 0 ? s.DriveNumber : null,
        };
    }

    /// <summary>Identifiants S.M.A.R.T. ATA considérés comme vitaux.</summary>
    private static readonly HashSet<byte> CriticalAtaIds =
        new() { 0x05, 0xC5, 0xC6, 0xB8, 0xBB }; // 5, 197, 198, 184, 187

    /// <summary>
    /// A zero raw value is never critical. ATA drives are judged by attribute ID; NVMe drives are
    /// judged by attribute name.
    /// </summary>
    private static bool IsCritical(DiskInfoToolkit.SmartAttribute a, bool nvme)
    {
        if (a.Attribute.RawValueULong == 0) return false;
        if (!nvme) return CriticalAtaIds.Contains(a.Info.ID);
        string name = a.Info.Name ?? "";
        return name.Contains("Critical Warning", StringComparison.OrdinalIgnoreCase)
            || (name.Contains("Media", StringComparison.OrdinalIgnoreCase)
                && name.Contains("Error", StringComparison.OrdinalIgnoreCase));
    }

    private static string FormatRaw(DiskInfoToolkit.SmartAttribute a, bool nvme)
    {
        ulong raw = a.Attribute.RawValueULong;
        // For ATA, a raw value of 255 gives "0000000000FF  (255)". N0 group separators follow the
        // current culture.
        return nvme ? $"{raw:N0}" : $"{raw:X12}  ({raw:N0})";
    }

    /// <summary>SataXxx → SATA/Xxx, UltraDma6 → UDMA/6, Unknown → (vide).</summary>
    private static string TransferName(string? mode)
    {
        if (string.IsNullOrEmpty(mode)) return "";
        // "TransferMode" is removed wherever it occurs before prefix matching, so "UltraDma6"
        // becomes "UDMA/6".
        string v = mode.Replace("TransferMode", "");
        if (v.StartsWith("Sata")) return "SATA/" + v[4..];
        if (v.StartsWith("UltraDma")) return "UDMA/" + v[8..];
        return v == "Unknown" ? "" : v.ToUpperInvariant();
    }

    private static string BusName(string bus)
    {
        // Order matters: "SATA" is tested before "ATA", since the longer name contains the
        // shorter. Unmatched buses are returned unchanged.
        string b = bus.ToUpperInvariant();
        return b.Contains("SATA") ? "SATA"
             : b.Contains("USB") ? "USB"
             : b.Contains("NVME") ? "NVMe"
             : b.Contains("SAS") ? "SAS"
             : b.Contains("RAID") ? "RAID"
             : b.Contains("ATA") ? "ATA"
             : b.Contains("SCSI") ? "SCSI"
             : bus;
    }
}
