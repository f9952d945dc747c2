using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using MiviRix.Core.Repairs;
using MiviRix.Core.Tools;

namespace MiviRix.App.ViewModels;

/// <summary>Una categoría con sus herramientas (encabezado + tiles agrupados).</summary>
public sealed record ProToolGroup(string Name, IReadOnlyList<ProTool> Tools);

/// <summary>
/// Herramientas pro: lanzadores al software de servicio técnico de los proveedores, agrupados
/// por categoría. Solo abre el enlace de cada herramienta.
/// El catálogo vive en <see cref="ProTools.All"/>.
/// </summary>
public sealed partial class ProToolsViewModel : PageViewModel
{
    public override string Title => "Herramientas pro";
    public override string Glyph => "\uE8B1";
    public override string Group => "SERVICIO TÉCNICO";

    /// <summary>Catálogo agrupado por categoría, en el orden en que están declarados.</summary>
    public IReadOnlyList<ProToolGroup> Groups { get; } = ProTools.All
        .GroupBy(t => t.Category)
        .Select(g => new ProToolGroup(g.Key, g.ToList()))
        .ToList();

    [RelayCommand]
    private void Open(ProTool? tool)
    {
        // The command parameter can arrive null from the binding. In that case nothing is opened.
        if (tool is null)
        {
            return;
        }

        // A link that fails to open is only logged, so the exception never escapes the command.
        try
        {
            DriverSources.Open(tool.Url);
        }
        catch (System.Exception ex)
        {
            App.Log(ex);
        }
    }
}
