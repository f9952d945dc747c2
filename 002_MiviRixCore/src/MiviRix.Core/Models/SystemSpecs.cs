using System;
using System.Collections.Generic;
using MiviRix.Core.Hardware;

namespace MiviRix.Core.Models;

/// <summary>Foto inmutable del hardware relevante de la máquina para que un técnico arme una reparación o decida un upgrade.</summary>
public sealed record SystemSpecs
{
    /// <summary>
    /// Defaults are evaluated for each new instance, so an unset value is the local time and
    /// machine name at construction, not at hardware read.
    /// </summary>
    public DateTimeOffset CollectedAt { get; init; } = DateTimeOffset.Now;
    public string ComputerName { get; init; } = Environment.MachineName;

    public OsSpecs Os { get; init; } = new();
    public CpuSpecs Cpu { get; init; } = new();

    /// <summary>Placa base del PC, clave para compatibilidad y upgrades.</summary>
    public BoardSpecs Motherboard { get; init; } = new();

    public MemorySpecs Memory { get; init; } = new();
    /// <summary>
    /// Empty arrays by default, so lists are not null unless a caller sets them to null.
    /// </summary>
    public IReadOnlyList<GpuSpecs> Gpus { get; init; } = Array.Empty<GpuSpecs>();
    public IReadOnlyList<MonitorSpecs> Monitors { get; init; } = Array.Empty<MonitorSpecs>();

    /// <summary>
    /// Fabricante/modelo según el chasis (DMI), que en notebooks es la marca visible del equipo. Vacíos
    /// si el firmware no los reporta (p.ej. PCs armados).
    /// </summary>
    public string SystemManufacturer { get; init; } = "";

    public string SystemModel { get; init; } = "";

    /// <summary>Línea de producto a la que pertenece el modelo (p.ej. "Vivobook" en "Vivobook X…").</summary>
    public string SystemFamily { get; init; } = "";

    /// <summary>Número de serie del chasis, trazabilidad directa del hardware.</summary>
    public string SystemSerial { get; init; } = "";

    /// <summary>Referencia comercial exacta con la que compraron el equipo (la "etiqueta" de una notebook).</summary>
    public string SystemSku { get; init; } = "";

    /// <summary>ChassisTypes ("Desktop", "Notebook", "Mini-Tower", "Portable"…); "" si no se reporta.</summary>
    public string ChassisType { get; init; } = "";

    /// <summary>True si el equipo es una notebook.</summary>
    public bool IsLaptop { get; init; }

    /// <summary>
    /// El modelo que conviene nombrar al técnico: en notebooks y en equipos de marca se usa el
    /// fabricante, la familia y el modelo del sistema; en PCs armados manda la placa base.
    /// </summary>
    public string DisplayName
    {
        get
        {
            // Both vendors go through the same VendorNames.Short, so the equality test below
            // compares shortened names, not raw firmware strings.
            var sysVendor = VendorNames.Short(SystemManufacturer);
            var boardVendor = VendorNames.Short(Motherboard.Manufacturer);
            // The board wins only on non-laptops that report a board model, and only when the
            // system model is empty, is contained in the board model (case-insensitive), or the
            // short vendors match and there is no family. Example: board model "B450M-A II" with
            // system model "B450M-A" gives the board line. Laptops never take this path.
            var trustBoard = !IsLaptop
                             && Motherboard.Model.Length > 0
                             && (SystemModel.Length == 0
                                 || Motherboard.Model.Contains(SystemModel, StringComparison.OrdinalIgnoreCase)
                                 || (sysVendor.Equals(boardVendor, StringComparison.OrdinalIgnoreCase) && SystemFamily.Length == 0));

            if (trustBoard)
                return $"PC montado · placa {boardVendor} {Motherboard.Model}";

            // Si la familia difiere del modelo se muestra "Familia (Modelo)"; si coinciden, solo el modelo.
            var identity = SystemFamily.Length > 0 && !SystemFamily.Equals(SystemModel, StringComparison.OrdinalIgnoreCase)
                ? $"{SystemFamily} ({SystemModel})"
                : SystemModel;

            // Trim drops the leading space when the short vendor is empty. If vendor and identity
            // are both empty, the result is "", and the computer name is returned instead, so the
            // result is not blank when the computer name is set.
            var named = $"{sysVendor} {identity}".Trim();
            return named.Length > 0 ? named : ComputerName;
        }
    }
}

public sealed record OsSpecs
{
    public string Name { get; init; } = "";
    public string Version { get; init; } = "";
    public string Build { get; init; } = "";
    public string Architecture { get; init; } = "";
    /// <summary>
    /// Null when not set; there is no sentinel date.
    /// </summary>
    public DateTimeOffset? InstallDate { get; init; }
    public DateTimeOffset? LastBoot { get; init; }
}

public sealed record CpuSpecs
{
    public string Name { get; init; } = "";
    public string Vendor { get; init; } = "";
    public string Socket { get; init; } = "";
    public int PhysicalCores { get; init; }
    public int LogicalProcessors { get; init; }
    public int Family { get; init; }
    public int Model { get; init; }
    public int Stepping { get; init; }
    public int ExtFamily { get; init; }
    public int ExtModel { get; init; }
    public double BaseClockMhz { get; init; }
    public double MaxClockMhz { get; init; }
    public int L2CacheKb { get; init; }
    public int L3CacheKb { get; init; }
    public string Architecture { get; init; } = "";
    public IReadOnlyList<string> Instructions { get; init; } = Array.Empty<string>();
    public bool VirtualizationEnabled { get; init; }
}

/// <summary>Placa base y BIOS/UEFI.</summary>
public sealed record BoardSpecs
{
    public string Manufacturer { get; init; } = "";
    public string Model { get; init; } = "";
    public string Version { get; init; } = "";
    public string Serial { get; init; } = "";
    public string BiosVendor { get; init; } = "";
    public string BiosVersion { get; init; } = "";
    public DateTimeOffset? BiosDate { get; init; }
}

/// <summary>Memoria instalada: total, tipo, ranuras y cada módulo.</summary>
public sealed record MemorySpecs
{
    public double TotalGb { get; init; }
    public string Type { get; init; } = "";
    public int SlotsTotal { get; init; }
    public int SlotsUsed { get; init; }

    /// <summary>"Doble canal", "Un canal"…; "" si no se puede saber.</summary>
    public string Channels { get; init; } = "";

    public IReadOnlyList<MemoryModule> Modules { get; init; } = Array.Empty<MemoryModule>();
}

/// <summary>Un módulo de memoria en su ranura.</summary>
public sealed record MemoryModule
{
    public string Slot { get; init; } = "";
    public string Bank { get; init; } = "";
    public string Manufacturer { get; init; } = "";
    public string PartNumber { get; init; } = "";
    public string Serial { get; init; } = "";
    public string Type { get; init; } = "";
    public string FormFactor { get; init; } = "";
    public double CapacityGb { get; init; }
    public int SpeedMts { get; init; }
    public int ConfiguredSpeedMts { get; init; }
    public double? VoltageV { get; init; }
}
