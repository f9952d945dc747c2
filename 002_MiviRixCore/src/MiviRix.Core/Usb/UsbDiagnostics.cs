namespace MiviRix.Core.Usb;

/// <summary>Lo mínimo que la UI necesita de un dispositivo.</summary>
public sealed record UsbDeviceInfo(string Name, string InstanceId, string Status, int ErrorCode)
{
    /// <summary>
    /// Code zero shows the bare name. Any other code follows after two spaces.
    /// </summary>
    public override string ToString() => ErrorCode == 0 ? Name : $"{Name}  (error {ErrorCode})";
}
