/*
 * Reads drive health from a Windows physical disk through storage property queries. It turns
 * either the NVMe health log or the ATA IDENTIFY data plus device statistics pages into a
 * StorageTelemetry with SmartAttribute rows. Read is the entry point and caches one result per
 * disk number; ReadDisk opens the drive and picks the parser; ProtocolQuery builds the request and
 * response buffer that both parsers share. A temperature reported by the driver fills in when the
 * parsers provide none.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using MiviRix.Core.Models;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Lectura nativa de la salud del almacenamiento a través de IOCTL_STORAGE_QUERY_PROPERTY
/// con consultas específicas de protocolo: el log de salud en NVMe, y en ATA el IDENTIFY
/// y las páginas de estadísticas del dispositivo. Los resultados se guardan en caché
/// durante un minuto por disco.
/// </summary>
public sealed class NativeHealthReader
{
    private const int ProtocolAta = 2, ProtocolNvme = 3;
    private const int AtaDataIdentify = 1, AtaDataLogPage = 2, NvmeDataLogPage = 2;
    private const int StorageDeviceProtocolSpecificProperty = 50; // 0x32
    private const int StorageDeviceTemperatureProperty = 52;       // 0x34
    private const uint IoctlStorageQueryProperty = 0x002D1400;
    private const uint FileShareRead = 1, FileShareWrite = 2, OpenExisting = 3;
    private static readonly TimeSpan CacheTime = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Each entry holds the time of the last attempt and its result, which may be null, so a failed
    /// disk is not queried again until CacheTime has passed.
    /// </summary>
    private readonly Dictionary<int, (DateTime at, StorageTelemetry? data)> _cache = new();

    public StorageTelemetry? Read(int diskNumber, string busInterface)
    {
        // A hit younger than 60 seconds is returned as stored, even when it is null.
        if (_cache.TryGetValue(diskNumber, out var hit) && DateTime.UtcNow - hit.at < CacheTime)
            return hit.data;

        StorageTelemetry? result = null;
        // Any exception is reported and leaves the result null, and that null is still cached
        // below.
        try { result = ReadDisk(diskNumber, busInterface); }
        catch (Exception ex) { Diagnostics.Report($"native-health:disk{diskNumber}", ex); }
        _cache[diskNumber] = (DateTime.UtcNow, result);
        return result;
    }

    private static StorageTelemetry? ReadDisk(int disk, string bus)
    {
        // Desired access 0 asks for no read or write rights, only enough to send property queries.
        using var h = CreateFile($@"\\.\PhysicalDrive{disk}", 0, FileShareRead | FileShareWrite, 0, OpenExisting, 0, 0);
        if (h.IsInvalid) return null;

        var driver = DriverTemperature(h);
        // NVMe is tried only when the bus string is exactly "NVMe", and a null NVMe result falls
        // through to the ATA parser.
        StorageTelemetry? native = bus == "NVMe" ? Nvme(h) : null;
        native ??= Ata(h);
        // With no protocol data, the result carries only the driver temperature, or is null when
        // that is missing too.
        if (native is null) return driver is { } d ? new StorageTelemetry { Temperature = d } : null;

        // The driver reading only fills a missing native temperature and never replaces one; the
        // with-expression returns a modified copy.
        return native.Temperature is null && driver is { } t ? native with { Temperature = t } : native;
    }

    private static StorageTelemetry? Nvme(SafeFileHandle h)
    {
        // Requests NVMe log page 2, the SMART / health information log; an all-zero buffer counts
        // as no data.
        var log = ProtocolQuery(h, ProtocolNvme, NvmeDataLogPage, 2, 0);
        if (log is null || log.All(b => b == 0)) return null;
        ulong U64(int o) => BitConverter.ToUInt64(log, o);

        var critical = log[0];
        // The composite temperature is a 16-bit Kelvin value at offset 1, so 300 is shown as 27
        // °C.
        var composite = BitConverter.ToUInt16(log, 1);
        var available = log[3];
        var threshold = log[4];
        var used = log[5];
        // The counters count units of 1000 sectors of 512 bytes, so 2,000,000 units are 1024 GB.
        var readGb = U64(32) * 512000.0 / 1e9;
        var writtenGb = U64(48) * 512000.0 / 1e9;
        var cycles = U64(112);
        var hours = U64(128);
        var unsafeShutdowns = U64(144);
        var integrity = U64(160);
        var errors = U64(176);

        var attrs = new List<SmartAttribute>
        {
            Attr("01", "Advertencia crítica", critical.ToString("X2"), critical != 0),
            Attr("02", "Temperatura", composite > 0 ? $"{composite - 273} °C" : "—"),
            Attr("03", "Reserva disponible", $"{available} %", threshold > 0 && available < threshold),
            Attr("04", "Umbral de reserva", $"{threshold} %"),
            Attr("05", "Porcentaje de vida usado", $"{used} %"),
            Attr("06", "Datos leídos", $"{readGb:N0} GB"),
            Attr("07", "Datos escritos", $"{writtenGb:N0} GB"),
            Attr("0B", "Ciclos de encendido", cycles.ToString("N0")),
            Attr("0C", "Horas de encendido", hours.ToString("N0")),
            Attr("0D", "Apagados inesperados", unsafeShutdowns.ToString("N0")),
            Attr("0E", "Errores de medio y de integridad de datos", integrity.ToString("N0"), integrity != 0),
            Attr("0F", "Entradas en el registro de errores", errors.ToString("N0")),
        };
        // The temperature is kept only for 274 to 399 K, which is 1 to 126 °C. The used percentage
        // is capped at 100, so 130 gives a health of 0. Health is Bad on any critical warning bit
        // or when the spare falls below a nonzero threshold.
        return new StorageTelemetry
        {
            Interface = "NVMe",
            MediaType = "SSD",
            Temperature = composite is > 273 and < 400 ? composite - 273 : null,
            HealthPercent = Math.Max(0, 100 - Math.Min((int)used, 100)),
            PowerOnHours = hours > 0 ? hours : null,
            PowerCycles = cycles > 0 ? cycles : null,
            DataReadGb = readGb > 0 ? Math.Round(readGb) : null,
            DataWrittenGb = writtenGb > 0 ? Math.Round(writtenGb) : null,
            Health = critical != 0 || (threshold > 0 && available < threshold) ? DriveHealth.Bad : DriveHealth.Good,
            SmartAttributes = attrs,
        };
    }

    private static StorageTelemetry? Ata(SafeFileHandle h)
    {
        // IDENTIFY data is 256 little-endian 16-bit words, and W reads word n at byte n*2.
        var id = ProtocolQuery(h, ProtocolAta, AtaDataIdentify, 0, 0);
        if (id is null || id.All(b => b == 0)) return null;

        static string Gen(int sataGen) => sataGen switch { 3 => "SATA/600", 2 => "SATA/300", 1 => "SATA/150", _ => "" };
        ushort W(int word) => BitConverter.ToUInt16(id, word * 2);

        // A value of 1 in word 217 marks non-rotating media; only values from 1025 to 65534 are
        // taken as an rpm.
        var rpm = W(217);
        var isSsd = rpm == 1;
        int? rotation = rpm is >= 1025 and < 65535 ? rpm : null;

        // The 48-bit sector count in words 100 to 103 is used first; if it is zero, the 28-bit
        // count in words 60 and 61 is used.
        ulong sectors = W(100) | (ulong)W(101) << 16 | (ulong)W(102) << 32 | (ulong)W(103) << 48;
        if (sectors == 0) sectors = (ulong)W(60) | (ulong)W(61) << 16;

        var w76 = W(76);
        // The highest set bit among bits 3, 2 and 1 of word 76 picks the generation, so 0x000E
        // gives 3 (SATA/600).
        var active = (w76 & 8) != 0 ? 3 : (w76 & 4) != 0 ? 2 : (w76 & 2) != 0 ? 1 : 0;
        var modeBits = (W(77) >> 1) & 7;
        // With modeBits 2 and active 3, this yields "SATA/300 | SATA/600"; without any support bit
        // the mode stays empty.
        var mode = active == 0 ? "" : modeBits is > 0 and <= 3 ? Gen(modeBits) + " | " + Gen(active) : Gen(active);

        var pages = new Dictionary<int, byte[]>();
        foreach (var p in new[] { 1, 3, 4, 5, 7 })
        {
            // Reads pages of the device statistics log; a page is kept only if its byte 2 echoes
            // the requested page number.
            var page = ProtocolQuery(h, ProtocolAta, AtaDataLogPage, 4, p);
            if (page is not null && page[2] == p) pages[p] = page;
        }

        // Each statistic is a 64-bit field whose top bits flag it as supported and valid; without
        // both flags the value is null.
        ulong? B(int page, int offset, int bits = 48)
        {
            if (!pages.TryGetValue(page, out var d)) return null;
            ulong v = BitConverter.ToUInt64(d, offset);
            if ((v & (1UL << 63)) == 0 || (v & (1UL << 62)) == 0) return null;
            // The mask keeps the low bits, so bits = 32 keeps the lower 32 bits of the field.
            return v & ((1UL << bits) - 1);
        }

        var cycles = B(1, 8, 32);
        var hours = B(1, 16, 32);
        var sectorsWritten = B(1, 24);
        var sectorsRead = B(1, 40);
        var reallocated = B(3, 32, 32);
        var startFailures = B(3, 48, 32);
        var pending = B(3, 56, 32);
        var reportedUncorrectable = B(4, 8, 32);
        var tempC = B(5, 8, 8);
        var tempMax = B(5, 32, 8);
        // The percentage of life used is read only for non-rotating media.
        var percentUsed = isSsd ? B(7, 8, 8) : null;

        var attrs = new List<SmartAttribute>();

        // Null values are skipped, and a critical row is flagged only when its value is above
        // zero.
        void Add(string key, string name, ulong? value, bool critical = false, string unit = "")
        {
            if (value is not { } v) return;
            attrs.Add(Attr(key, name, v.ToString("N0") + unit, critical && v > 0));
        }

        Add("05", "Sectores reasignados", reallocated, true);
        Add("C5", "Sectores pendientes de reasignar", pending, true);
        Add("BB", "Errores no corregibles reportados", reportedUncorrectable, true);
        Add("09", "Horas de encendido", hours);
        Add("0C", "Ciclos de encendido", cycles);
        // The temperature rows bypass Add so that they get the 1 to 119 °C range check and the
        // unit.
        if (tempC is > 0 and < 120) attrs.Add(Attr("C2", "Temperatura", $"{tempC} °C"));
        if (tempMax is > 0 and < 120) attrs.Add(Attr("C2", "Temperatura máxima registrada", $"{tempMax} °C"));
        Add("0A", "Fallos de arranque del motor", startFailures);
        Add("F1", "Sectores escritos", sectorsWritten);
        Add("F2", "Sectores leídos", sectorsRead);
        if (percentUsed is { } pu) attrs.Add(Attr("E9", "Porcentaje de vida usado", $"{pu} %"));

        // Health is Unknown when no row was produced, Bad when any row is critical, and Good
        // otherwise.
        var anyCritical = attrs.Any(a => a.IsCritical);

        return new StorageTelemetry
        {
            Name = AtaString(id, 27, 20),
            Model = AtaString(id, 27, 20),
            Serial = AtaString(id, 10, 10),
            Firmware = AtaString(id, 23, 4),
            MediaType = isSsd ? "SSD" : rotation is not null ? "HDD" : "",
            CapacityGb = sectors > 0 ? Math.Round(sectors * 512.0 / 1e9, 1) : null,
            RotationRpm = rotation,
            TransferMode = mode,
            TrimSupported = (W(169) & 1) != 0,
            Temperature = tempC is > 0 and < 120 ? tempC : null,
            PowerOnHours = hours is > 0 ? hours : null,
            PowerCycles = cycles is > 0 ? cycles : null,
            DataWrittenGb = sectorsWritten is > 0 ? Math.Round(sectorsWritten.Value * 512.0 / 1e9) : null,
            DataReadGb = sectorsRead is > 0 ? Math.Round(sectorsRead.Value * 512.0 / 1e9) : null,
            HealthPercent = percentUsed is <= 100 ? 100 - (int)percentUsed.Value : null,
            Health = attrs.Count == 0 ? DriveHealth.Unknown
                   : anyCritical ? DriveHealth.Bad : DriveHealth.Good,
            SmartAttributes = attrs,
        };
    }

    // ------------------------------------------------------------ helpers

    private static SmartAttribute Attr(string id, string name, string raw, bool critical = false)
        => new() { Id = id, Name = name, RawValue = raw, IsCritical = critical };

    /// <summary>
    /// Each word of an ATA string stores its two characters with the bytes swapped, so the bytes
    /// are swapped back, then NULs are removed and padding is trimmed.
    /// </summary>
    private static string AtaString(byte[] id, int word, int words)
    {
        var sb = new System.Text.StringBuilder(words * 2);
        for (var i = 0; i < words; i++) { sb.Append((char)id[(word + i) * 2 + 1]); sb.Append((char)id[(word + i) * 2]); }
        return sb.ToString().Replace("\0", "").Trim();
    }

    private static byte[]? ProtocolQuery(SafeFileHandle h, int protocol, int dataType, int request, int sub)
    {
        // Layout: the property id is at offset 0, the query type at offset 4 stays 0, and the
        // protocol-specific block starts at offset 8, followed by 512 data bytes.
        var buf = new byte[48 + 512];
        BitConverter.GetBytes(StorageDeviceProtocolSpecificProperty).CopyTo(buf, 0);
        BitConverter.GetBytes(protocol).CopyTo(buf, 8);
        BitConverter.GetBytes(dataType).CopyTo(buf, 12);
        BitConverter.GetBytes(request).CopyTo(buf, 16);
        BitConverter.GetBytes(sub).CopyTo(buf, 20);
        // The data offset of 40 is relative to the protocol block at offset 8, which puts the data
        // at byte 48.
        BitConverter.GetBytes(40).CopyTo(buf, 24);
        BitConverter.GetBytes(512).CopyTo(buf, 28);

        // The same buffer is both input and output; a call that fails or returns fewer than 112
        // bytes gives null.
        if (!DeviceIoControl(h, IoctlStorageQueryProperty, buf, buf.Length, buf, buf.Length, out var returned, 0) || returned < 112)
            return null;
        return buf.AsSpan(48, 512).ToArray();
    }

    /// <summary>Temperatura que informa el propio driver del disco.</summary>
    private static double? DriverTemperature(SafeFileHandle h)
    {
        // Only the first 8 bytes, the property id and query type, are sent as input.
        var buf = new byte[512];
        BitConverter.GetBytes(StorageDeviceTemperatureProperty).CopyTo(buf, 0);
        if (!DeviceIoControl(h, IoctlStorageQueryProperty, buf, 8, buf, buf.Length, out var returned, 0) || returned < 32)
            return null;
        // Offset 12 holds the sensor count; when it is zero there is no reading.
        if (BitConverter.ToUInt16(buf, 12) == 0) return null;
        // The first sensor's signed temperature sits at offset 26, and only 1 to 119 °C is
        // accepted.
        var celsius = BitConverter.ToInt16(buf, 26);
        return celsius is > 0 and < 120 ? celsius : null;
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern SafeFileHandle CreateFile(string name, uint access, uint share, nint security,
        uint creation, uint flags, nint template);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DeviceIoControl(SafeFileHandle device, uint code,
        byte[] inBuffer, int inSize, byte[] outBuffer, int outSize, out int returned, nint overlapped);
}
