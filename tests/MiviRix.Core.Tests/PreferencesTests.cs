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
}
