using System.IO;
using System.Net.Http;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MiviRix.App;

/// <summary>Logos de las apps por dominio, cacheados en disco para no tenerlos que bajar cada vez.</summary>
public static class AppIcons
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(8) };
    private static readonly SemaphoreSlim Gate = new(6);
    private static string Folder => Path.Combine(App.DataFolder, "Iconos");

    public static async Task<ImageSource?> GetAsync(string domain)
    {
        if (domain.Length is 0) return null;
        string file = Path.Combine(Folder, string.Concat(domain.Select(c => char.IsLetterOrDigit(c) ? c : '_')) + ".png");
        try
        {
            if (!File.Exists(file) || new FileInfo(file).Length < 100)
            {
                await Gate.WaitAsync();
                try
                {
                    Directory.CreateDirectory(Folder);
                    byte[] data = await Http.GetByteArrayAsync("https://www.google.com/s2/favicons?domain="
                                                               + Uri.EscapeDataString(domain) + "&sz=64");
                    if (data.Length < 100) return null;
                    await File.WriteAllBytesAsync(file, data);
                }
                finally { Gate.Release(); }
            }
            var img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = new Uri(file);
            img.DecodePixelWidth = 64;
            img.EndInit();
            img.Freeze();
            return img;
        }
        catch { return null; }
    }

    /// <summary>Pincel de un color, con la opacidad indicada.</summary>
    public static Brush Tint(string hex, byte alpha = 255)
    {
        var c = (Color)ColorConverter.ConvertFromString(hex);
        var brush = new SolidColorBrush(Color.FromArgb(alpha, c.R, c.G, c.B));
        brush.Freeze();
        return brush;
    }

    /// <summary>Icono real de un programa, a partir de su línea de comandos (para sustituir las iniciales).</summary>
    public static ImageSource? FromCommand(string command)
    {
        try
        {
            string text = Environment.ExpandEnvironmentVariables(command.Trim());
            string path;
            if (text.StartsWith('"'))
                path = text.Substring(1, Math.Max(1, text.IndexOf('"', 1)) - 1);
            else
            {
                int exe = text.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                path = exe > 0 ? text[..(exe + 4)] : text.Split(' ')[0];
            }
            if (!File.Exists(path)) return null;
            using var icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
            if (icon is null) return null;
            var img = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle,
                System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            img.Freeze();
            return img;
        }
        catch { return null; }
    }

    /// <summary>Color calculado del nombre: cada programa, uno propio y siempre el mismo.</summary>
    public static Brush ColorFor(string name)
    {
        var palette = new[] { "#2F7BFF", "#0EA5E9", "#10B981", "#8B5CF6", "#F59E0B", "#EF4444", "#EC4899", "#14B8A6" };
        int hash = 0;
        foreach (char c in name) hash = (hash * 31 + c) & int.MaxValue;
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette[hash % palette.Length]));
        brush.Freeze();
        return brush;
    }
}
