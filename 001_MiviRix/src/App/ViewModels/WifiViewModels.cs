using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Localization;
using MiviRix.Core.Tools;

namespace MiviRix.App.ViewModels;

// Una fila de la lista: muestra u oculta la contraseña sin touchar el servicio.
public sealed partial class WifiRow : ObservableObject
{
    private readonly WifiProfile _p;
    public WifiRow(WifiProfile p)
    {
        _p = p;
        Name = p.Name; Security = Tr.T(p.Security); Password = p.Password;
    }
    public string Name { get; }
    public string Security { get; }
    /// <summary>
    /// When hidden, this shows 8 to 12 dots: a 5-character password gives 8 and a 20-character one
    /// 12.
    /// </summary>
    public string Password { get; }
    public bool HasPassword => _p.HasPassword;

    // Texto a mostrar en la columna contraseña.
    public string Shown => HasPassword
        ? (IsVisible ? Password : new string('•', System.Math.Min(12, System.Math.Max(8, Password.Length))))
        : Tr.T("Sin contraseña");

    [ObservableProperty] private bool _isVisible;        // Mostrar / Ocultar
    /// <summary>
    /// Shown is computed, so each visibility change must raise its notification or the bound column
    /// keeps the old text.
    /// </summary>
    partial void OnIsVisibleChanged(bool value) => OnPropertyChanged(nameof(Shown));
}
