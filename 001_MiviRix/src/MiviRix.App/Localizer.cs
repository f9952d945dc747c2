using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MiviRix.Core.Localization;

namespace MiviRix.App;

/// <summary>
/// Traducción en vivo de las ventanas. Los textos fijos de la interfaz (los que no vienen de un
/// binding: TextBlock, contenido de botones y etiquetas, cabeceras y tooltips) se pasan por Tr al
/// cargarse cada elemento, y al cambiar de idioma se vuelven a traducir desde el original en español.
/// Lo que llega por binding ya lo traduce su ViewModel.
/// </summary>
public static class Localizer
{
    private static readonly List<Window> Windows = [];

    /// <summary>Por elemento y propiedad: el texto original en español y el que se ha pintado.</summary>
    private static readonly ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, (string Original, string Shown)>> Texts = new();

    private static bool _initialized;

    /// <summary>Traduce cada elemento al cargarse y vuelve a traducir las ventanas al cambiar el idioma.</summary>
    public static void Initialize()
    {
        if (_initialized) return;
        _initialized = true;
        // Cada elemento se traduce solo él al cargarse: así entran también las páginas y las filas de
        // las listas que se crean después.
        EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.LoadedEvent,
            new RoutedEventHandler((sender, _) => Translate((DependencyObject)sender)));
        Tr.LanguageChanged += () =>
        {
            foreach (var window in Windows.ToList())
                window.Dispatcher.Invoke(() => Walk(window));
        };
    }

    /// <summary>La ventana queda traducida y se retraduce entera cada vez que cambia el idioma.</summary>
    public static void Attach(Window window)
    {
        if (Windows.Contains(window)) return;
        Windows.Add(window);
        window.Closed += (_, _) => Windows.Remove(window);
        Walk(window);
    }

    /// <summary>Recorre el árbol visual y el lógico (lo que aún no se ha pintado, como las pestañas ocultas).</summary>
    private static void Walk(DependencyObject root)
    {
        var seen = new HashSet<DependencyObject>();
        var pending = new Stack<DependencyObject>();
        pending.Push(root);
        while (pending.Count > 0)
        {
            var d = pending.Pop();
            if (!seen.Add(d)) continue;
            Translate(d);
            if (d is TextBlock) continue; // sus Run los trata Translate
            if (d is Visual or Visual3D)
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
                    pending.Push(VisualTreeHelper.GetChild(d, i));
            foreach (var child in LogicalTreeHelper.GetChildren(d))
                if (child is DependencyObject c) pending.Push(c);
        }
    }

    private static void Translate(DependencyObject d)
    {
        switch (d)
        {
            case TextBlock tb:
                // Sin Text puesto, el texto va escrito como contenido (Run, Bold…): se traduce cada trozo.
                if (DependencyPropertyHelper.GetValueSource(tb, TextBlock.TextProperty).BaseValueSource == BaseValueSource.Default)
                    TranslateInlines(tb.Inlines);
                else Apply(tb, TextBlock.TextProperty, tb.Text);
                break;
            // El contenido que es el propio dato (filas de una lista de textos) no es texto de la interfaz.
            case HeaderedContentControl h when h.Header is string header && !ReferenceEquals(h.Header, h.DataContext):
                Apply(h, HeaderedContentControl.HeaderProperty, header);
                if (h.Content is string hc && !ReferenceEquals(hc, h.DataContext)) Apply(h, ContentControl.ContentProperty, hc);
                break;
            case ContentControl c when c.Content is string content && !ReferenceEquals(content, c.DataContext):
                Apply(c, ContentControl.ContentProperty, content);
                break;
            case HeaderedItemsControl hi when hi.Header is string header && !ReferenceEquals(header, hi.DataContext):
                Apply(hi, HeaderedItemsControl.HeaderProperty, header);
                break;
        }
        if (d is FrameworkElement fe && fe.ToolTip is string tip)
            Apply(fe, FrameworkElement.ToolTipProperty, tip);
    }

    private static void TranslateInlines(InlineCollection inlines)
    {
        foreach (var inline in inlines.ToList())
        {
            if (inline is Run run) Apply(run, Run.TextProperty, run.Text);
            else if (inline is Span span) TranslateInlines(span.Inlines);
        }
    }

    /// <summary>Texto fijo: escrito en la ventana o en una plantilla, no un binding ni lo que pone la
    /// plantilla de un control con el contenido que le llega (eso ya viene traducido).</summary>
    private static bool IsFixedText(DependencyObject d, DependencyProperty property)
    {
        var source = DependencyPropertyHelper.GetValueSource(d, property);
        return !source.IsExpression && source.BaseValueSource is BaseValueSource.Local or BaseValueSource.ParentTemplate;
    }

    private static void Apply(DependencyObject d, DependencyProperty property, string? current)
    {
        if (string.IsNullOrWhiteSpace(current) || !IsFixedText(d, property)) return;
        var texts = Texts.GetOrCreateValue(d);
        // Si el texto ya no es el que se pintó, lo ha cambiado el código: ese es el nuevo original.
        var original = texts.TryGetValue(property, out var known) && known.Shown == current ? known.Original : current;
        var shown = Tr.T(original);
        texts[property] = (original, shown);
        if (shown != current) d.SetValue(property, shown);
    }
}
