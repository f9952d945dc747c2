using MiviRix.Core.Licensing;

namespace MiviRix.Core.Tests;

public class LicenseTests
{
    [Fact]
    public void KeySignedWithAnotherKeyIsRefused()
    {
        var (otherPrivate, _) = License.CreateKeyPair();
        var key = License.Issue(new LicenseInfo { Name = "Taller", Expires = "2099-12-31" }, otherPrivate);

        Assert.Null(License.Verify(key));
    }

    [Theory]
    [InlineData("sin-punto")]
    [InlineData("aaaa.bbbb")]
    public void MalformedKeyIsRefused(string key) => Assert.Null(License.Verify(key));
}
