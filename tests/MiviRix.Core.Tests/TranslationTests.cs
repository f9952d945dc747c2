using MiviRix.Core.Localization;

namespace MiviRix.Core.Tests;

// Tr cambia el idioma (y la cultura) de todo el proceso: estas pruebas van solas, después de las demás.
[CollectionDefinition("Idioma", DisableParallelization = true)]
public sealed class LanguageCollection;

[Collection("Idioma")]
public class TranslationTests
{
    [Fact]
    public void EnglishResourceTranslatesTitlesAndTemplatesAndSpanishComesBack()
    {
        Assert.Contains(AppLanguage.En, Tr.Available);
        try
        {
            Tr.SetLanguage(AppLanguage.En);
            Assert.Equal("Restore point", Tr.T("Punto de restauración"));
            Assert.Equal("Every day at 08:30", Tr.F("Cada día a las {0}", "08:30"));
            Assert.Equal("Texto que no está en el archivo", Tr.T("Texto que no está en el archivo"));
        }
        finally { Tr.SetLanguage(AppLanguage.Es); }
        Assert.Equal("Punto de restauración", Tr.T("Punto de restauración"));
        Assert.Equal("Cada día a las 08:30", Tr.F("Cada día a las {0}", "08:30"));
    }
}
