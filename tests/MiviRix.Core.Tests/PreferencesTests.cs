using MiviRix.Core.Settings;

namespace MiviRix.Core.Tests;

public class PreferencesTests
{
    [Fact]
    public void DashboardLayoutIsSavedAndReadBack()
    {
        var dir = Directory.CreateTempSubdirectory("mivirix-prefs-");
        try
        {
            var file = Path.Combine(dir.FullName, "ajustes.txt");
            var prefs = new Preferences(new SettingsStore(file));
            var changed = new List<string>();
            prefs.Changed += changed.Add;

            // Como lo guarda la página Personalización; un bloque que no existe no se conserva.
            prefs.DashboardOrder = ["cpu", "tarjetas", "desconocido"];
            prefs.DashboardHidden = ["bateria"];

            var reread = new Preferences(new SettingsStore(file));
            Assert.Equal(["cpu", "tarjetas", "temperaturas", "graficas", "bateria", "unidades"], reread.DashboardOrder);
            Assert.Equal(["bateria"], reread.DashboardHidden);
            Assert.Equal(["panel", "panel"], changed);
        }
        finally { dir.Delete(true); }
    }

    [Fact]
    public void ChangeWhileTheFileIsLockedKeepsTheStoredSettings()
    {
        var dir = Directory.CreateTempSubdirectory("mivirix-prefs-");
        try
        {
            var file = Path.Combine(dir.FullName, "ajustes.txt");
            File.WriteAllText(file, "tema=claro\nescala=125\n");
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                new Preferences(new SettingsStore(file)).Density = Density.Compact;

            var reread = new Preferences(new SettingsStore(file));
            Assert.Equal(125, reread.Scale);
            Assert.Equal("claro", reread.Store.Get("tema"));
        }
        finally { dir.Delete(true); }
    }
}
