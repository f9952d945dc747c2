/*
 * Wraps a guide page for binding, passing its fields through and building two accent brushes from
 * the page colour once at construction.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MiviRix.App.ViewModels;

/// <summary>Referencia sencilla a una página de la guía.</summary>
public sealed partial class GuidePageItem(Guide.GuidePage page) : ObservableObject
{
    public Guide.GuidePage Page { get; } = page;

    public string Glyph => Page.Glyph;

    /// <summary>
    /// The same page colour is tinted with 255 here and 46 for AccentSoft.
    /// </summary>
    public System.Windows.Media.Brush Accent { get; } = AppIcons.Tint(page.Color, 255);

    public System.Windows.Media.Brush AccentSoft { get; } = AppIcons.Tint(page.Color, 46);

    public string Title => Page.Title;

    public string Text => Page.Text;

    public System.Collections.Generic.IReadOnlyList<string> Bullets => Page.Bullets;

    public bool HasTarget => Page.Target is not null;

    public string TargetLabel => Page.TargetLabel;

    /// <summary>
    /// A plain property with no change notification, so setting it after binding won't update the
    /// view.
    /// </summary>
    public bool IsNew { get; set; }

    /// <summary>
    /// The only generated property here, so highlighting the current page updates bound views.
    /// </summary>
    [ObservableProperty]
    private bool _isCurrent;
}
