using CommunityToolkit.Mvvm.ComponentModel;

namespace MiviRix.App.ViewModels;

/// <summary>Un correo disponible en el menú «Más…»: si admite el mensaje escrito, se abre con él;
/// si no, pegas el mensaje que ya va copiado en el portapapeles.</summary>
public sealed partial class MailOption(string key, string name, string domain, bool prefilled) : ObservableObject
{
    public string Key { get; } = key;
    public string Name { get; } = name;
    public string Domain { get; } = domain;
    public bool Prefilled { get; } = prefilled;
    public string Hint => Prefilled ? "Se abre con el mensaje escrito" : "Se abre y pegas el mensaje (ya copiado)";

    [ObservableProperty]
    private System.Windows.Media.ImageSource? _icon;
    /// <summary>
    /// HasIcon is computed from Icon, so its change has to be raised by hand here, or bindings to
    /// it would never refresh once the icon loads.
    /// </summary>
    partial void OnIconChanged(System.Windows.Media.ImageSource? value) => OnPropertyChanged(nameof(HasIcon));
    public bool HasIcon => Icon is not null;
}
