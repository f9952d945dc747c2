using System;
using CommunityToolkit.Mvvm.Input;

namespace MiviRix.App.ViewModels;

/// <summary>
/// Base de las páginas de herramientas embebidas. Expone el contexto compartido
/// (<see cref="ToolsViewModel"/>).
/// </summary>
public abstract class ToolsPage : PageViewModel
{
    protected ToolsPage(ToolsViewModel tools) => Tools = tools;

    public ToolsViewModel Tools { get; }
}

/// <summary>Pruebas: red y audio.</summary>
public sealed partial class TestsPageViewModel : ToolsPage
{
    public TestsPageViewModel(
        ToolsViewModel tools,
        NetworkViewModel network,
        AudioTestViewModel audio,
        Action goFullCheck,
        Action goPrinters)
        : base(tools)
    {
        Network      = network;
        Audio        = audio;
        // Navigation comes in as callbacks, so this page never references its target pages; a null
        // callback fails only when its command runs, with NullReferenceException.
        _goFullCheck = goFullCheck;
        _goPrinters  = goPrinters;
    }

    public NetworkViewModel   Network { get; }
    public AudioTestViewModel Audio   { get; }

    private readonly Action _goFullCheck;
    private readonly Action _goPrinters;

    // Atajos a la página competente (sin duplicar lógica).
    [RelayCommand]
    private void GoToFullCheck() => _goFullCheck();

    /// <summary>
    /// The toolkit generates GoToPrintersCommand from this method, so the class must stay partial.
    /// </summary>
    [RelayCommand]
    private void GoToPrinters() => _goPrinters();

    public override string Title    => "Pruebas";
    public override string Glyph    => "\uE9D9";
    public override string Group    => "DIAGNÓSTICO";
}
