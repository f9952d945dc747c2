/*
 * Builds a BatteryTelemetry snapshot from WMI on each Read call. Win32_Battery under root\CIMV2
 * supplies presence, charge, runtime, status and chemistry, and BatteryStatus under root\WMI
 * supplies live power state and rate. Capacity, cycle and identity data come from ReadStatic and
 * are cached in instance fields for five minutes. Once Win32_Battery returns nothing, later calls
 * return null without querying again.
 */
using System;
using System.Linq;
using System.Management;
using MiviRix.Core.Models;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Batería real vía WMI: Win32_Battery (presencia, carga) + las clases WMI BatteryStatus /
/// BatteryStaticData / BatteryFullChargedCapacity / BatteryCycleCount. Los datos estáticos se
/// leen una vez y se cachean; el estado vivo, cada <see cref="Read"/>.
/// </summary>
public sealed class BatteryInventory
{
    private static readonly TimeSpan StaticRefresh = TimeSpan.FromMinutes(5);
    private (double? design, double? full, double? cycles, string fab, string model, string sn) _static;
    /// <summary>
    /// MinValue makes the first Read load static data, because any current time exceeds it by more
    /// than StaticRefresh.
    /// </summary>
    private DateTime _staticAt = DateTime.MinValue;
    /// <summary>
    /// Null until the first query. False stays set for this instance, so a battery that appears
    /// later is not detected.
    /// </summary>
    private bool? _present;

    public BatteryTelemetry? Read()
    {
        if (_present == false) return null;                       // sobremesa: ni se intenta
        var b = SystemInventory.QueryFirst(
            "SELECT Name, EstimatedChargeRemaining, EstimatedRunTime, BatteryStatus, Chemistry FROM Win32_Battery",
            @"root\CIMV2");
        if (b == null) { _present = false; return null; }
        _present = true;

        if (DateTime.UtcNow - _staticAt > StaticRefresh)
        {
            _static = ReadStatic();
            _staticAt = DateTime.UtcNow;
        }

        var bs = SystemInventory.QueryFirst(
            "SELECT PowerOnline, Charging, ChargeRate, DischargeRate FROM BatteryStatus",
            @"root\WMI");

        int status = SystemInventory.Int(b, "BatteryStatus");
        int runtime = SystemInventory.Int(b, "EstimatedRunTime");

        // Wear is the share of design capacity lost, floored at zero. For example, design 50000
        // and full 42500 give 100 − 85 = 15.0, and a full capacity above design gives 0.
        double? wear = (_static.design is > 0 && _static.full is > 0)
            ? Math.Round(Math.Max(0, 100d - _static.full.Value / _static.design.Value * 100d), 1) : null;
        double? rateW = null;
        if (bs != null)
        {
            // A positive ChargeRate wins. Otherwise a positive DischargeRate becomes a negative
            // value, so 12500 gives −12.5. When both are zero, the rate stays null.
            long charge = SystemInventory.Long(bs, "ChargeRate"), discharge = SystemInventory.Long(bs, "DischargeRate");
            if (charge > 0) rateW = charge / 1000d;
            else if (discharge > 0) rateW = -discharge / 1000d;
        }

        // Without a BatteryStatus row, status codes 6–9 count as online and charging, and 2 counts
        // as online only. Out-of-range charge or runtime values become null, and unknown chemistry
        // codes become an empty string.
        return new BatteryTelemetry
        {
            Name = SystemInventory.Str(b, "Name"),
            Manufacturer = _static.fab, Model = _static.model, Serial = _static.sn,
            ChargePercent = SystemInventory.Int(b, "EstimatedChargeRemaining") is int p and >= 0 and <= 100 ? p : null,
            DesignCapacityMwh = _static.design, FullChargeCapacityMwh = _static.full,
            WearPercent = wear, CycleCount = _static.cycles,
            PowerOnline = bs != null ? SystemInventory.Bool(bs, "PowerOnline")
                : (status == 2 || status is 6 or 7 or 8 or 9),
            Charging = bs != null ? SystemInventory.Bool(bs, "Charging") : (status is 6 or 7 or 8 or 9),
            ChargeRateW = rateW,
            EstimatedMinutes = runtime is > 0 and < 71582788 ? runtime : null,
            Chemistry = SystemInventory.Int(b, "Chemistry") switch
            {
                3 => "Plomo", 4 => "NiCd", 5 => "NiMH", 6 => "Ion-litio", 7 => "Zinc-aire", 8 => "Polimero de litio", _ => ""
            },
        };
    }

    private static (double? design, double? full, double? cycles, string fab, string model, string sn) ReadStatic()
    {
        var st = SystemInventory.QueryFirst(
            "SELECT DesignedCapacity, ManufactureName, DeviceName, SerialNumber FROM BatteryStaticData", @"root\WMI");
        var full = SystemInventory.QueryFirst(
            "SELECT FullChargedCapacity FROM BatteryFullChargedCapacity", @"root\WMI");
        var cc = SystemInventory.QueryFirst("SELECT CycleCount FROM BatteryCycleCount", @"root\WMI");
        long design = SystemInventory.Long(st, "DesignedCapacity"),
             fc = SystemInventory.Long(full, "FullChargedCapacity"),
             cycles = SystemInventory.Long(cc, "CycleCount");
        // Non-positive numbers become null, so the wear calculation treats them as unknown.
        return (design > 0 ? design : null, fc > 0 ? fc : null, cycles > 0 ? cycles : null,
            SystemInventory.Str(st, "ManufactureName"), SystemInventory.Str(st, "DeviceName"),
            SystemInventory.Str(st, "SerialNumber"));
    }
}
