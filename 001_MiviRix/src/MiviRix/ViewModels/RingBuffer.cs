/*
 * Keeps the last Capacity readings in a fixed array, overwriting the oldest once full, and returns
 * them oldest first.
 */
namespace MiviRix.App.ViewModels;

/// <summary>Buffer circular de tamaño fijo para el histórico de cada sensor.</summary>
public sealed class RingBuffer
{
    private readonly double[] _data;
    private int _start;
    private int _count;

    public RingBuffer(int capacity) => _data = new double[capacity];

    public int Capacity => _data.Length;

    public void Add(double? value)
    {
        // Missing readings are stored as NaN so they keep their place in the history.
        double v = value ?? double.NaN;
        if (_count < _data.Length)
        {
            _data[(_start + _count) % _data.Length] = v;
            _count++;
        }
        else
        {
            _data[_start] = v;
            // With capacity 3, adding 1,2,3,4 leaves [4,2,3] with start 1, so ToArray gives
            // [2,3,4].
            _start = (_start + 1) % _data.Length;
        }
    }

    public double[] ToArray()
    {
        var result = new double[_count];
        for (int i = 0; i < _count; i++)
        {
            result[i] = _data[(_start + i) % _data.Length];
        }
        return result;
    }

    public void Clear()
    {
        _start = 0;
        _count = 0;
    }
}
