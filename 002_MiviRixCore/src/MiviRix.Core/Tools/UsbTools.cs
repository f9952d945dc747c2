/*
 * Records for an external drive and its measured write and read speeds.
 */
namespace MiviRix.Core.Tools;

/// <summary>Memoria USB / disco externo.</summary>
public sealed record UsbDriveInfo(string Root, string Label, long TotalBytes, long FreeBytes, string Format)
{
    /// <summary>
    /// Drops the root's trailing backslash and shows "USB" when the label is empty.
    /// </summary>
    public string Display => $"{Root.TrimEnd('\\')}  {(Label.Length > 0 ? Label : "USB")}  ·  {MiviRix.Core.Hardware.DiskUsage.Size(TotalBytes)}";
}

public sealed record UsbSpeedResult(double WriteMBs, double ReadMBs, long TestBytes);
