using System.Runtime.InteropServices;

namespace MiviRix.Core.Tools;

public sealed partial class DiskBenchmark
{
    // Sin caché (FILE_FLAG_NO_BUFFERING) Windows exige búferes alineados al sector: se alinean a 4 KB.
    private const int Alignment = 4096;

    /// <summary>Búfer fijo en memoria de <paramref name="size"/> bytes que empieza en una dirección múltiplo de 4 KB.</summary>
    internal static Memory<byte> AlignedBuffer(int size)
    {
        var array = GC.AllocateUninitializedArray<byte>(size + Alignment, pinned: true);
        var address = Marshal.UnsafeAddrOfPinnedArrayElement(array, 0);
        var offset = (int)((Alignment - (address.ToInt64() % Alignment)) % Alignment);
        return array.AsMemory(offset, size);
    }
}
