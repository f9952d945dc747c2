using MiviRix.Core.Maintenance;

namespace MiviRix.Core.Tests;

public sealed class BackupManagerTests
{
    [Fact]
    public void TwoFoldersWithTheSameNameGoToDifferentTargets()
    {
        var job = new BackupJob { Name = "Documentos", Destination = "/copias", Sources = ["/home/ana/Documentos", "/home/luis/Documentos", "/home/ana/Fotos"] };

        var targets = job.Sources.Select(s => BackupManager.TargetFor(job, s)).ToList();

        Assert.Equal(3, targets.Distinct().Count());
        Assert.Equal("Documentos", Path.GetFileName(targets[0]));
        Assert.Equal("Fotos", Path.GetFileName(targets[2]));
    }
}
