// Stand-in de DiskInfoToolkit para MiviRix: solo los miembros que usa SmartReader.
// La biblioteca real lee cada disco físico (IDENTIFY, S.M.A.R.T.) con el dispositivo abierto;
// este sustituto no encuentra discos: StorageManager.Storages queda vacío.
using DiskInfoToolkit.Enums.Interop;

namespace DiskInfoToolkit;

/// <summary>Los discos del equipo: sin acceso a los dispositivos, ninguno.</summary>
public static class StorageManager
{
    public static List<Storage> Storages { get; } = new();
}

/// <summary>Un disco físico con su S.M.A.R.T. y sus particiones.</summary>
public sealed class Storage
{
    public string? Model { get; set; }
    public string? SerialNumber { get; set; }
    public string? Firmware { get; set; }
    public bool IsNVMe { get; set; }
    public bool IsSSD { get; set; }
    public bool IsTrimSupported { get; set; }
    public ulong TotalSize { get; set; }
    public ulong? TotalFreeSize { get; set; }
    public int DriveNumber { get; set; } = -1;
    public StorageBusType BusType { get; set; }
    public ATAInfo? ATAInfo { get; set; }
    public SmartInfo Smart { get; set; } = new();
    public List<Partition>? Partitions { get; set; }

    /// <summary>Vuelve a leer el disco: aquí no hay dispositivo que leer.</summary>
    public void Update() { }
}

public enum StorageBusType { Unknown, Scsi, Ata, Usb, Raid, Sas, Sata, Nvme }

public sealed class ATAInfo
{
    public TransferMode TransferMode { get; set; }
}

public enum TransferMode { Unknown, TransferModeUltraDma133, TransferModeSata150, TransferModeSata300, TransferModeSata600 }

public sealed class Partition
{
    public char? DriveLetter { get; set; }
}

/// <summary>Lectura S.M.A.R.T. de un disco.</summary>
public sealed class SmartInfo
{
    public int? Temperature { get; set; }
    public sbyte? Life { get; set; }
    public ulong MeasuredPowerOnHours { get; set; }
    public ulong DetectedPowerOnHours { get; set; }
    public ulong PowerOnCount { get; set; }
    public ulong? HostReads { get; set; }
    public ulong? HostWrites { get; set; }
    public DiskStatus DiskStatus { get; set; }
    public List<SmartAttribute>? SmartAttributes { get; set; }
}

public sealed class SmartAttribute
{
    public SmartAttributeInfo Info { get; set; } = new();
    public SmartAttributeStructure Attribute { get; set; } = new();
}

public sealed class SmartAttributeInfo
{
    public byte ID { get; set; }
    public string? Name { get; set; }
}

public sealed class SmartAttributeStructure
{
    public byte CurrentValue;
    public byte WorstValue;
    public byte Threshold;
    public ulong RawValueULong { get; set; }
}
