using MiviRix.Core.Maintenance;

namespace MiviRix.Core.Tests;

public sealed class CleanupManagerTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("mivirix-limpieza-").FullName;

    public void Dispose() => Directory.Delete(_root, true);

    private string File(string relative, int bytes, int daysOld)
    {
        var path = Path.Combine(_root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllBytes(path, new byte[bytes]);
        System.IO.File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
        return path;
    }

    [Fact]
    public void MeasureAndCleanOnlyTouchFilesOlderThanTheArea()
    {
        File("a.tmp", 1000, 3);
        File("instalador/b.tmp", 500, 2);
        var fresh = File("c.tmp", 200, 0);
        var area = new CleanupArea("prueba", "Prueba", "", [_root], false, 24);
        var reports = new List<(int, int)>();

        var before = CleanupManager.Measure(area);
        var result = CleanupManager.Clean(area, CancellationToken.None, (i, n) => reports.Add((i, n)));

        Assert.Equal((1500L, 2), before);
        Assert.Equal(new CleanupResult(1500, 2, 0), result);
        Assert.Equal((2, 2), reports[^1]);
        Assert.Equal((0L, 0), CleanupManager.Measure(area));
        Assert.True(System.IO.File.Exists(fresh));
        Assert.True(Directory.Exists(_root));
    }

    [Fact]
    public void AFilePatternOnlyMatchesThoseFilesAndMissingFoldersAreEmpty()
    {
        File("Explorer/thumbcache_256.db", 300, 0);
        File("Explorer/iconcache_16.db", 700, 0);
        var area = new CleanupArea("thumbs", "Miniaturas", "",
            [Path.Combine(_root, "Explorer", "thumbcache_*.db"), Path.Combine(_root, "no-existe")], false);

        Assert.Equal((300L, 1), CleanupManager.Measure(area));
        Assert.Equal(new CleanupResult(300, 1, 0), CleanupManager.Clean(area, CancellationToken.None, null));
        Assert.True(System.IO.File.Exists(Path.Combine(_root, "Explorer", "iconcache_16.db")));
    }

    [Fact]
    public void CleanStopsWhenCancelled()
    {
        var file = File("a.tmp", 10, 0);
        var area = new CleanupArea("prueba", "Prueba", "", [_root], false);

        Assert.Throws<OperationCanceledException>(() => CleanupManager.Clean(area, new CancellationToken(true), null));
        Assert.True(System.IO.File.Exists(file));
    }
}
