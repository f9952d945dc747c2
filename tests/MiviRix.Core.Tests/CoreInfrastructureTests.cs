using MiviRix.Core.Hardware;

namespace MiviRix.Core.Tests;

public class CoreInfrastructureTests
{
    [Fact]
    public void WmiReadersTolerateMissingObjects()
    {
        Assert.Equal("", SystemInventory.Str(null, "Name"));
        Assert.Equal(-1, SystemInventory.Int(null, "Status"));
        Assert.Equal(-1, SystemInventory.Long(null, "Size"));
        Assert.False(SystemInventory.Bool(null, "Enabled"));
        Assert.Null(SystemInventory.WmiDate(null, "DriverDate"));
    }
}
