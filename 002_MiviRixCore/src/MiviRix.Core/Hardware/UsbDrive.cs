using System.IO;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Tells internal drives from USB ones. The kind comes from DriveType and, failing that, the storage provider's BusType.
/// </summary>
public static class UsbDrive
{
    private const int BusTypeUsb = 7;
    private const string StorageNamespace = @"root\Microsoft\Windows\Storage";

    public static bool IsUsb(string path)
    {
        try
        {
            // GetFullPath resolves relative paths first, so the root looks like "E:\" or
            // "\\server\share".
            var root = Path.GetPathRoot(Path.GetFullPath(path));
            if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\")) return false; // network shares are not USB
            if (new DriveInfo(root).DriveType == DriveType.Removable) return true;

            // NVMe-over-USB enclosures report Fixed, so ask the storage provider which bus the disk is on.
            var letter = char.ToUpperInvariant(root[0]);
            var part = SystemInventory.QueryFirst($"SELECT DiskNumber FROM MSFT_Partition WHERE DriveLetter='{letter}'", StorageNamespace);
            // No partition carries this drive letter, so the drive counts as not USB.
            if (part == null) return false;
            var n = SystemInventory.Int(part, "DiskNumber");
            var disk = SystemInventory.QueryFirst($"SELECT BusType FROM MSFT_Disk WHERE Number={n}", StorageNamespace);
            return SystemInventory.Int(disk, "BusType") == BusTypeUsb;
        }
        catch
        {
            // Any failure, such as an invalid path or a failed storage query, reads as not USB, so
            // this method never throws.
            return false;
        }
    }
}
