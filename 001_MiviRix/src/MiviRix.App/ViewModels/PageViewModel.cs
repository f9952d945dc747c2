using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Models;

namespace MiviRix.App.ViewModels;

/// <summary>Página (pestaña) del dashboard. Cada vista contribuye con su propio view-model;
/// <see cref="IsActive"/> indica si es la pestaña visible.</summary>
public abstract class PageViewModel : ObservableObject
{
    /// <summary>Título de la página.</summary>
    public abstract string Title { get; }

    /// <summary>Glifo de Segoe <c>Fluent</c> Icons.</summary>
    public abstract string Glyph { get; }

    /// <summary>
    /// Sección del menú a la que pertenece la página.
    /// </summary>
    public virtual string Group => "MONITORIZACIÓN";

    /// <summary>
    /// Plain auto-property with no change notification, so bindings are not told when another page
    /// becomes active.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>Recibe cada lectura del backend.</summary>
    public virtual void OnSnapshot(HardwareSnapshot snapshot) { }

    /// <summary>
    /// Does nothing by default; pages that show system specs override it.
    /// </summary>
    public virtual void OnSpecs(SystemSpecs specs) { }
}
