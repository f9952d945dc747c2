using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using MiviRix.Core.Maintenance;

namespace MiviRix.App.ViewModels;

/// <summary>Un programa del pack en la página Programas: marcado, ya instalado, visible con el filtro y su resultado.</summary>
public sealed partial class PackItem(WingetApp app) : ObservableObject
{
    public WingetApp App { get; } = app;
    public string Name => App.Name;
    public string Category => App.Category;
    public string Explanation => App.Explanation;
    public string Note => App.Note;
    public bool HasNote => Note.Length > 0;
    /// <summary>La web del programa, la del dominio del que sale su icono.</summary>
    public string WebUrl => HasWeb ? "https://" + App.Domain : "";
    public bool HasWeb => App.Domain.Length > 0;

    [ObservableProperty] private ImageSource? _icon;
    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private bool _isInstalled;
    [ObservableProperty] private bool _isVisible = true;
    [ObservableProperty] private string _result = "";
}

/// <summary>Una categoría del pack; se oculta cuando el filtro no deja ninguno de sus programas.</summary>
public sealed partial class PackGroup(string name, List<PackItem> items) : ObservableObject
{
    public string Name { get; } = name;
    public List<PackItem> Items { get; } = items;

    [ObservableProperty] private bool _isVisible = true;
}

/// <summary>Un perfil de instalación (Oficina, Gaming…): los programas que marca y si es el aplicado.</summary>
public sealed partial class PackProfile(string name, string desc, IReadOnlyCollection<string> ids) : ObservableObject
{
    public string Name { get; } = name;
    public string Desc { get; } = desc;
    public IReadOnlyCollection<string> Ids { get; } = ids;

    [ObservableProperty] private bool _isActive;
}

/// <summary>Un programa con versión nueva: de qué versión a cuál, si se está actualizando y cómo acabó.</summary>
public sealed partial class AppUpdateItem(WingetUpdate update) : ObservableObject
{
    public WingetUpdate Update { get; } = update;
    public string Name => Update.Name;

    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private string _result = "";
}
