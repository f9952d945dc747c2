using MiviRix.Core.Localization;

namespace MiviRix.App.ViewModels;

/// <summary>Opción de un selector: el valor que se guarda y el texto que se muestra (se traduce al mostrarla).</summary>
public sealed record Choice<T>(T Value, string Text)
{
    /// <summary>
    /// Translated on each call, so it follows the current language.
    /// </summary>
    public override string ToString() => Tr.T(Text);
}
