using System.Runtime.InteropServices;

namespace MiviRix.Core.Tools;

public sealed partial class DiskBenchmark
{
    // Without caching (FILE_FLAG_NO_BUFFERING) Windows requires sector-aligned buffers: these align to 4 KB.
    private const int Alignment = 4096;

    /// <summary>A pinned buffer of <paramref name="size"/> bytes that starts at an address that is a multiple of 4 KB.</summary>
    internal static Memory<byte> AlignedBuffer(int size)
    {
        var array = GC.AllocateUninitializedArray<byte>(size + Alignment, pinned: true);
        var address = Marshal.UnsafeAddrOfPinnedArrayElement(array, 0);
        var offset = (int)((Alignment - (address.ToInt64() % Alignment)) % Alignment);
        return array.AsMemory(offset, size);
    }
}
