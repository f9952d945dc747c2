using MiviRix.Core.Repairs;

namespace MiviRix.Core.Tests;

public class RepairCatalogTests
{
    [Fact]
    public void RepairIdsAreUnique()
    {
        Assert.Equal(RepairCatalog.All.Count, RepairCatalog.All.Select(d => d.Id).Distinct().Count());
    }

    [Fact]
    public void RepairsThatTakeAValueShowItInTheirCommand()
    {
        // La página enseña la orden con el valor elegido en el lugar de {0}.
        Assert.All(RepairCatalog.All.Where(d => d.Parameter is not (RepairParameterKind.None or RepairParameterKind.Folder)),
            d => Assert.Contains("{0}", d.CommandText));
        Assert.All(RepairCatalog.All.Where(d => d.Parameter == RepairParameterKind.None),
            d => Assert.DoesNotContain("{0}", d.CommandText));
    }
}
