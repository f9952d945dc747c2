using MiviRix.Core.Hardware;
using MiviRix.Core.Repairs;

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

    [Fact]
    public void CommandWithoutTimeoutGetsFiveMinutesAndOemOutput()
    {
        var spec = new CommandSpec("shutdown", ["/r", "/t", "60"]);
        Assert.Equal(TimeSpan.FromMinutes(5), spec.Timeout);
        Assert.Equal(OutputKind.Oem, spec.Output);
        Assert.Equal("shutdown /r /t 60", spec.Display);
    }
}
