using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using MiviRix.Core.Models;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Lectura directa de los atributos SMART del disco vía <c>DeviceIoControl</c> sobre
/// <c>\\.\PhysicalDriveN</c>, sin dependencias externas (ni herramientas ni drivers de terceros).
/// Requiere administrador.
///
/// Se emite ATA IDENTIFY DEVICE y el comando ATA SMART READ DATA (B0 D0), y se PARSEAN a mano los
/// 30 atributos de la tabla de SMART: el número de identificador, la normalizada actual, la normalizada
/// PEOR vista, el raw como entero de 48 bits, y —leído aparte con SMART READ THRESHOLD (B0 D1)— el umbral
/// de fallo de cada uno. A partir de los atributos <b>estándar</b> se deriva la ficha del disco:
///
/// | Id─dec | Atributo estándar                                | uso                                  |
/// |-------:|---------------------------------------------------|--------------------------------------|
/// |      5 | Reallocated Sectors Count                         | salud, atributo crítico              |
/// |      9 | Power-On Hours                                    | horas de funcionamiento              |
/// |     12 | Power Cycle Count                                 | número de encendidos                 |
/// |    190 | Airflow Temperature                               | temperatura (si no hay 194)          |
/// |    194 | Temperature Celsius                               | temperatura                          |
/// |    197 | Current Pending Sector Count                      | salud, atributo crítico              |
/// |    198 | Offline Uncorrectable Sector Count                | salud, atributo crítico              |
/// |    231 | SSD Life Remaining (SSD)                          | SSD: % de vida restante              |
/// |    233 | SSD Wear Indicator / Media Wearout (SSD)          | SSD: indicador de desgaste           |
/// |    241 | Total LBA Written                                 | escrituras totales                   |
/// |    242 | Total LBA Read                                    | lecturas totales                     |
///
/// Si por esta vía no se obtienen atributos, se recurre a la telemetría SMART de WMI (<c>root\wmi</c>).
/// </summary>
public sealed class AtaSmartReader
{
    private readonly Dictionary<int, (DateTime At, StorageTelemetry? Value)> _cache = new();
    private static readonly TimeSpan CacheTime = TimeSpan.FromSeconds(10);

    /// <summary>
    /// IDs de atributo cuyo valor NO CERO es algo malo y nunca debería tenerse: sectores reasignados,
    /// pendientes de reasignar y no corregibles. Son los que se marcan como críticos.
    /// </summary>
    private static readonly HashSet<byte> CautionIds = new() { 5, 197, 198 };

    /// <summary>
    /// Lectura de todos los atributos SMART de un disco.
    /// <paramref name="usb"/> indica que el disco cuelga de un puente USB-SATA: en ese caso se usa
    /// la variante SAT de ATA Pass-Through, únicas dos cosas que cambian (<c>ScsiPassThrough</c>,
    /// el bloque CDB encapsulando el mismo opcode), el resto son los mismos atributos, la misma derivación.
    /// </summary>
    public StorageTelemetry? Read(int diskNumber, bool usb = false)
    {
        if (_cache.TryGetValue(diskNumber, out var cached) && DateTime.UtcNow - cached.At < CacheTime)
            return cached.Value;

        StorageTelemetry? t = null;
        try { t = ReadDisk(diskNumber, usb); } catch (Exception ex) { Diagnostics.Report($"ata-smart:disk{diskNumber}", ex); }

        // Plan B: la telemetría SMART del firmware (clases `MSStorageDriver_*`, espacio `root\wmi`),
        // un canal ortogonal a cómo está conectado el disco.
        // Se usa cuando el ATA-Pass-Through directo no dio atributos (disco rotulado USB
        // con otro driver, o un disco NVMe con el miniport StorNVMe que no lo soporta).
        if (t is null || t.SmartAttributes.Count == 0)
        {
            try { t = WmiSmart(diskNumber) ?? t; }
            catch (Exception ex) { Diagnostics.Report($"wmi-smart:disk{diskNumber}", ex); }
        }

        _cache[diskNumber] = (DateTime.UtcNow, t);
        return t;
    }

    /// <summary>
    /// SMART vía WMI: `MSStorageDriver_FailurePredictData` y `_Thresholds` (propiedad VendorSpecific,
    /// mismo formato que el data output de ATA SMART READ DATA: 2 + 30×12 = 362 bytes) bajo
    /// `root\wmi`, instancia elegida por el PNPDeviceID del disco. Las cifras vienen
    /// decodificadas igual que en `Build()`: temperatura, horas de encendido, ciclos, datos
    /// escritos/leídos y porcentaje de vida restante del SSD.
    /// La cabecera (marca, modelo, serie, firmware, interfaz, capacidad, TRIM, modo de transferencia)
    /// va en blanco: este canal no da IDENTIFY.
    /// </summary>
    private static StorageTelemetry? WmiSmart(int disk)
    {
        var pnp = SystemInventory
            .Query($"SELECT PNPDeviceID FROM Win32_DiskDrive WHERE Index = {disk}", "root\\CIMV2")
            .Select(d => SystemInventory.Str(d, "PNPDeviceID"))
            .FirstOrDefault();
        if (string.IsNullOrEmpty(pnp)) return null;

        if (ReadAtaSmartChunk("MSStorageDriver_FailurePredictData", "VendorSpecific", pnp) is not { } data) return null;
        var thr = ReadAtaSmartChunk("MSStorageDriver_FailurePredictThresholds", "VendorSpecific", pnp);

        var dataBuf = new byte[512];
        Array.Copy(data, dataBuf, Math.Min(data.Length, 512));
        byte[]? thrBuf = null;
        if (thr is not null)
        {
            thrBuf = new byte[512];
            Array.Copy(thr, thrBuf, Math.Min(thr.Length, 512));
        }

        // Marca/modelo/serie/firmware, interfaz, capacidad, TRIM y modo de transferencia no llegan
        // por este canal: se dejan en blanco.
        return Build(new byte[512], dataBuf, thrBuf) with
        {
            Name = "",
            Model = "",
            Serial = "",
            Firmware = "",
            Interface = "",
            CapacityGb = null,
            TrimSupported = null,
            TransferMode = "",
        };
    }

    /// <summary>
    /// Devuelve el byte[] de una propiedad byte de una clase de `root\wmi`, eligiendo la instancia
    /// (cada entrada ↔ un Physical Drive) cuyo `InstanceName` arranca por el `PnpDeviceId`
    /// del disco y que trae al menos 362 bytes. `null` si no hay instancia casando.
    /// </summary>
    internal static byte[]? ReadAtaSmartChunk(string cls, string prop, string pnp)
    {
        using var s = new System.Management.ManagementObjectSearcher("root\\wmi", "SELECT InstanceName, " + prop + " FROM " + cls);
        foreach (System.Management.ManagementObject o in s.Get())
            using (o)
            {
                if ((o["InstanceName"] as string ?? "").StartsWith(pnp, StringComparison.OrdinalIgnoreCase)
                    && o[prop] is byte[] b && b.Length >= 362) return b;
            }
        return null;
    }

    /// <summary>
    /// Abre <c>\\.\PhysicalDriveN</c> y parsea SMART + Identify. <paramref name="usb"/> = el disco
    /// cuelga de un puente USB-SATA y se usa SAT (ATA PASS-THROUGH encapsulado en un CDB SCSI);
    /// si no, el SMART IOCTL del driver con ATA Pass-Through clásico como respaldo.
    /// Devuelve <c>null</c> si IDENTIFY no responde.
    /// </summary>
    private static StorageTelemetry? ReadDisk(int disk, bool usb)
    {
        using var handle = CreateFile($@"\\.\PhysicalDrive{disk}",
            GenericRead | GenericWrite, FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
        if (handle.IsInvalid)
            throw new Win32Exception(Marshal.GetLastWin32Error(), $"No se puede abrir PhysicalDrive{disk} (se necesita administrador)");

        Func<AtaCommand, byte[]?> send = usb ? cmd => Sat(handle, cmd) : cmd => SmartCommand(handle, disk, cmd) ?? PassThrough(handle, cmd);
        var id = send(Identify);
        if (id is null || id.All(b => b == 0)) return null;

        var data = send(ReadData);
        var thr = send(ReadThresholds);
        var t = Build(id, data, thr);
        return usb ? t with {Interface = "USB"} : t;
    }

    // ---------------------------------------------------------------------
    //  Vías de transmisión: SMART IOCTL del driver (con ATA Pass-Through clásico como
    //  respaldo) para discos internos, y SAT para discos tras un puente USB-SATA.
    // ---------------------------------------------------------------------

    /// <summary>Ruta directa: SMART IOCTL (<c>SMART_RCV_DRIVE_DATA</c>).</summary>
    private static byte[]? SmartCommand(SafeFileHandle h, int disk, AtaCommand cmd)
    {
        // SENDCMDINPARAMS: cBufferSize + IDEREGS + bDriveNumber + reservados.
        var inParams = new byte[0x21];                // (sin padding; el struct acaba en bBuffer[1])
        BitConverter.GetBytes(512u).CopyTo(inParams, 0x00); // (buffer IDENTIFY/READ DATA)
        inParams[0x04] = cmd.Features;
        inParams[0x05] = cmd.SectorCount;
        inParams[0x06] = cmd.SectorNumber;
        inParams[0x07] = cmd.CylLow;
        inParams[0x08] = cmd.CylHigh;
        inParams[0x09] = (byte)(0xA0 | ((disk & 1) << 4));  // drive/head: maestro o esclavo según el disco
        inParams[0x0A] = cmd.Command;
        inParams[0x0C] = (byte)disk;

        var outBuf = new byte[16 + 512];
        if (!DeviceIoControl(h, SmartRcvDriveData, inParams, inParams.Length, outBuf, outBuf.Length,
                out var returned, IntPtr.Zero) || returned < 16 + 512)
            return null;
        if (outBuf[4] != 0) return null;              // DriverStatus.bDriverError
        return outBuf.AsSpan(16, 512).ToArray();
    }

    /// <summary>ATA Pass-Through clásico (<c>IOCTL_ATA_PASS_THROUGH</c>): fallback cuando el SMART IOCTL no responde.</summary>
    private static byte[]? PassThrough(SafeFileHandle h, AtaCommand cmd)
    {
        var x64 = IntPtr.Size == 8;
        int taskOff = x64 ? 48 : 40;
        int bufOff = x64 ? 40 : 32;

        var buf = new byte[taskOff + 512];
        BitConverter.GetBytes((ushort)taskOff).CopyTo(buf, 0);     // Length
        BitConverter.GetBytes((ushort)(AtaFlagsDrdyRequired | AtaFlagsDataIn)).CopyTo(buf, 2); // AtaFlags
        BitConverter.GetBytes(512u).CopyTo(buf, 8);                // DataTransferLength = un sector de 512 bytes
        BitConverter.GetBytes(5u).CopyTo(buf, 12);                 // TimeOutValue = 5 s
        if (x64) BitConverter.GetBytes((ulong)taskOff).CopyTo(buf, 24);
        else BitConverter.GetBytes((uint)taskOff).CopyTo(buf, 20);

        buf[bufOff] = cmd.Features;
        buf[bufOff + 1] = cmd.SectorCount;
        buf[bufOff + 2] = cmd.SectorNumber;
        buf[bufOff + 3] = cmd.CylLow;
        buf[bufOff + 4] = cmd.CylHigh;
        buf[bufOff + 5] = 0xA0;
        buf[bufOff + 6] = cmd.Command;

        if (!DeviceIoControl(h, AtaPassThrough, buf, buf.Length, buf, buf.Length, out var returned, IntPtr.Zero)
            || returned < taskOff)
            return null;
        if ((buf[bufOff + 6] & 0x01) != 0) return null;            // bit ERR del registro de estado
        return buf.AsSpan(taskOff, 512).ToArray();
    }

    /// <summary>
    /// SAT ATA PASS-THROUGH (12) sobre <c>IOCTL_SCSI_PASS_THROUGH</c> para discos detrás de un
    /// puente USB-SATA: CDB SCSI de 12 bytes con opcode 0xA1 que encapsula el comando ATA,
    /// protocolo PIO Data-In y un sector de datos tras el área de sentido.
    /// </summary>
    private static byte[]? Sat(SafeFileHandle h, AtaCommand cmd)
    {
        var x64 = IntPtr.Size == 8;
        int sptLen = x64 ? 56 : 44, senseLen = 32, dataOff = sptLen + senseLen;
        int bufferOffsetField = x64 ? 24 : 20;
        int senseOffsetField = x64 ? 32 : 24;
        int cdbOff = x64 ? 36 : 28;
        var buf = new byte[dataOff + 512];
        BitConverter.GetBytes((ushort)sptLen).CopyTo(buf, 0);                  // Length
        buf[6] = 12;                                                           // CdbLength
        buf[7] = (byte)senseLen;                                               // SenseInfoLength
        buf[8] = 1;                                                            // DataIn = SCSI_IOCTL_DATA_IN
        BitConverter.GetBytes(512u).CopyTo(buf, 12);                           // DataTransferLength
        BitConverter.GetBytes(5u).CopyTo(buf, 16);                             // TimeOutValue
        if (x64) BitConverter.GetBytes((ulong)dataOff).CopyTo(buf, bufferOffsetField);
        else BitConverter.GetBytes((uint)dataOff).CopyTo(buf, bufferOffsetField);     // DataBufferOffset
        BitConverter.GetBytes((uint)sptLen).CopyTo(buf, senseOffsetField);     // SenseInfoOffset
        // CDB: ATA PASS-THROUGH (12), PIO Data-In, T_DIR=1 (IN), BYT_BLOK=1, T_LENGTH en Sector Count
        new byte[] { 0xA1, 0x08, 0x0E, cmd.Features, cmd.SectorCount, cmd.SectorNumber,
            cmd.CylLow, cmd.CylHigh, 0xA0, cmd.Command, 0, 0 }.CopyTo(buf, cdbOff);

        if (!DeviceIoControl(h, ScsiPassThrough, buf, buf.Length, buf, buf.Length, out var returned, IntPtr.Zero)
            || returned < sptLen)
            return null;
        if (buf[2] != 0) return null;                                          // ScsiStatus
        var data = buf.AsSpan(dataOff, 512).ToArray();
        // Algunos puentes aceptan el CDB pero devuelven el buffer a cero: eso no es una respuesta válida.
        return data.All(b => b == 0) ? null : data;
    }

    /// <param name="id">512 bytes de ATA IDENTIFY DEVICE.</param>
    /// <param name="data">512 bytes del ATA SMART READ DATA (B0 D0).</param>
    /// <param name="thr">512 bytes del ATA SMART READ THRESHOLD (B0 D1), o <c>null</c> si ausente.</param>
    private static StorageTelemetry Build(byte[] id, byte[]? data, byte[]? thr)
    {
        string Gen(int g) => g switch { 3 => "SATA/600", 2 => "SATA/300", 1 => "SATA/150", _ => "" };
        ushort W(int word) => BitConverter.ToUInt16(id, word * 2);

        // --- IDENTIFY DEVICE ---
        // Rotación (word 217): 0001h = SSD; de 0401h a FFFEh, las RPM nominales.
        int nominalRpm = W(217);
        bool nominalSsd = nominalRpm == 1;
        int? rpm = nominalRpm is >= 1025 and < 65535 ? nominalRpm : null;
        int majorVer = W(76);
        int gen = (majorVer & 0x8) != 0 ? 3 : (majorVer & 0x4) != 0 ? 2 : (majorVer & 0x2) != 0 ? 1 : 0;
        int cur = (W(77) >> 1) & 0x7;
        string xfer = gen == 0 ? "" : cur is > 0 and <= 3 ? $"{Gen(cur)} | {Gen(gen)}" : Gen(gen);
        ulong totalSectors = (ulong)W(100) | ((ulong)W(101) << 16) | ((ulong)W(102) << 32) | ((ulong)W(103) << 48);
        if (totalSectors == 0) totalSectors = (ulong)W(60) | ((ulong)W(61) << 16);

        // --- atributos SMART + umbrales ---
        var list = new List<SmartAttribute>();
        double? nTemp = null, nPOH = null, nStarts = null, nWritten = null, nRead = null, nHealth = null;
        if (data is not null)
        {
            var thrByte = new Dictionary<byte, byte>();
            if (thr is not null)
                for (int i = 0; i < 30; i++)
                {
                    int o = 2 + i * 12;
                    if (thr[o] != 0) thrByte[thr[o]] = thr[o + 1];
                }

            for (int i = 0; i < 30; i++)
            {
                int o = 2 + i * 12;
                byte aid = data[o];
                if (aid == 0) continue;
                byte norm = data[o + 3], worst = data[o + 4];
                ulong raw = 0;
                for (int j = 5; j >= 0; j--) raw = (raw << 8) | data[o + 5 + j];
                thrByte.TryGetValue(aid, out var thV);

                list.Add(new SmartAttribute
                {
                    Id = aid.ToString("X2"),
                    Name = AttributeName(aid, nominalSsd),
                    Current = norm,
                    Worst = worst,
                    Threshold = thV,
                    RawValue = $"{raw:X12}",
                    IsCritical = CautionIds.Contains(aid) && raw > 0,
                });

                switch (aid)
                {
                    case 0xC2: nTemp = data[o + 5]; break;
                    case 0xBE when nTemp is null: nTemp = data[o + 5]; break;        // Airflow Temperature
                    case 0x09: nPOH = raw & 0xFFFFFFFF; break;
                    case 0x0C: nStarts = raw & 0xFFFFFFFF; break;
                    case 0xF1: nWritten = (raw & 0xFFFFFFFFFFFF) * 512.0 / 1e9; break;
                    case 0xF2: nRead = (raw & 0xFFFFFFFFFFFF) * 512.0 / 1e9; break;
                    case 0xE7 when nominalSsd: nHealth = norm; break;
                    case 0xE9: if (nominalSsd) nHealth ??= norm; break;              // SSD Wear Indicator
                }
            }
        }

        // --- resumen ---
        return new StorageTelemetry
        {
            Name = AtaString(id, 27, 20),
            Model = AtaString(id, 27, 20),
            Serial = AtaString(id, 10, 10),
            Firmware = AtaString(id, 23, 4),
            Interface = "SATA",
            MediaType = nominalSsd ? "SSD" : rpm is not null ? "HDD" : "",
            CapacityGb = totalSectors > 0 ? Math.Round(totalSectors * 512.0 / 1e9, 1) : null,
            Temperature = nTemp is { } t && t > 0 && t < 120 ? t : null,
            PowerOnHours = nPOH is > 0 ? nPOH : null,
            PowerCycles = nStarts is > 0 ? nStarts : null,
            DataWrittenGb = nWritten is > 0 ? Math.Round(nWritten.Value) : null,
            DataReadGb = nRead is > 0 ? Math.Round(nRead.Value) : null,
            HealthPercent = nHealth is { } h && h > 0 && h <= 100 ? h : null,
            RotationRpm = rpm,
            TransferMode = xfer,
            TrimSupported = (W(169) & 0x01) != 0,
            // Un atributo en su umbral de fallo o por debajo es un fallo anunciado; los críticos con valor, a vigilar.
            Health = list.Count == 0 ? DriveHealth.Unknown
                   : list.Any(a => a.Threshold > 0 && a.Current <= a.Threshold) ? DriveHealth.Bad
                   : list.Any(a => a.IsCritical) ? DriveHealth.Caution : DriveHealth.Good,
            SmartAttributes = list,
        };
    }

    /// <summary>Texto ASCII embebido en los words de Identify DEVICE (invertidos por palabra).</summary>
    private static string AtaString(byte[] id, int word, int words)
    {
        var sb = new StringBuilder(words * 2);
        for (int i = 0; i < words; i++)
        {
            sb.Append((char)id[(word + i) * 2 + 1]);
            sb.Append((char)id[(word + i) * 2]);
        }
        return sb.ToString().Replace("\0", "").Trim();
    }

    private static string AttributeName(byte id, bool ssd)
        => id switch
        {
            0x01 => "Tasa de errores de lectura",
            0x02 => "Rendimiento",
            0x03 => "Tiempo de arranque",
            0x04 => "N.º de ciclos de arranque/parada",
            0x05 => "N.º de sectores reasignados",
            0x07 => "Tasa de errores de busqueda",
            0x08 => "Rendimiento de busqueda",
            0x09 => "Horas de encendido",
            0x0A => "N.º de reintentos de giro",
            0x0B => "Reintentos de calibración",
            0x0C => "N.º de ciclos de encendido",
            0xAA => "Bloques reservados disponibles",
            0xAB => "Fallos de programación",
            0xAC => "Fallos de borrado",
            0xAD => "Nivelación de desgaste",
            0xAE => "Cortes de energía inesperados",
            0xB1 => "Nivelación de desgaste",
            0xB3 => "Bloques reservados usados",
            0xB5 => "Fallos de programación",
            0xB6 => "Fallos de borrado",
            0xB7 => "Errores SATA de bajada de velocidad",
            0xB8 => "Errores de extremo a extremo",
            0xBB => "Errores no corregibles reportados",
            0xBC => "Tiempos de espera de comando",
            0xBD => "Escrituras elevadas",
            0xBE => "Temperatura del flujo de aire",
            0xBF => "Tasa de errores por golpe (G-sense)",
            0xC0 => "N.º apagados por replegado",
            0xC1 => "N.º de ciclos de carga/descarga",
            0xC2 => "Temperatura",
            0xC3 => "ECC recuperados por hardware",
            0xC4 => "N.º de eventos de reasignación",
            0xC5 => "N.º de sectores pendientes",
            0xC6 => "N.º de sectores no corregibles",
            0xC7 => "N.º de errores de CRC UltraDMA",
            0xC8 => ssd ? "Tasa de errores de escritura" : "Tasa de errores de escritura",
            0xCA => "Porcentaje de vida usada",
            0xE7 => "Vida restante del SSD",
            0xE8 => "Espacio de reserva disponible",
            0xE9 => "Indicador de desgaste",
            0xF1 => "Total de LBA escritos",
            0xF2 => "Total de LBA leidos",
            _ => $"Atributo específico del fabricante ({id:X2})",
        };

    // --- Win32 / structs -------------------------------------------------

    private const uint GenericRead = 0x80000000, GenericWrite = 0x40000000;
    private const uint FileShareRead = 1, FileShareWrite = 2;
    private const uint OpenExisting = 3;
    private const uint SmartRcvDriveData = 0x0007C088;   // SMART_RCV_DRIVE_DATA
    private const uint AtaPassThrough = 0x0004D02C;      // IOCTL_ATA_PASS_THROUGH
    private const uint ScsiPassThrough = 0x0004D004;     // IOCTL_SCSI_PASS_THROUGH
    private const ushort AtaFlagsDrdyRequired = 0x0001, AtaFlagsDataIn = 0x0002;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeFileHandle CreateFile(string name, uint access, uint share,
        IntPtr security, uint creation, uint flags, IntPtr template);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DeviceIoControl(SafeFileHandle device, uint code,
        byte[] inBuffer, int inSize, byte[] outBuffer, int outSize, out int returned, IntPtr overlapped);

    /// <summary>Comando ATA a emitir: los campos del registro de tarea (PT clásico, CDB SAT, SMART IOCTL).</summary>
    private readonly record struct AtaCommand(byte Features, byte SectorCount, byte SectorNumber,
        byte CylLow, byte CylHigh, byte Command);

    private static readonly AtaCommand Identify = new(0x00, 0x01, 0x01, 0x00, 0x00, 0xEC);
    private static readonly AtaCommand ReadData = new(0xD0, 0x01, 0x01, 0x4F, 0xC2, 0xB0);
    private static readonly AtaCommand ReadThresholds = new(0xD1, 0x01, 0x01, 0x4F, 0xC2, 0xB0);
}
