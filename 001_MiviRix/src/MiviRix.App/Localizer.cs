using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MiviRix.Core.Localization;

namespace MiviRix.App;

/// <summary>
/// Traducción en vivo de las ventanas. Los textos fijos de la interfaz (los que no vienen de un
/// binding: TextBlock, contenido de botones y etiquetas, cabeceras y tooltips) se pasan por Tr al
/// cargarse cada elemento, y al cambiar de idioma se vuelven a traducir desde el original en español.
/// Lo que llega por binding (títulos, estados) se traduce al pintarse: el binding se vuelve a poner igual,
/// con Tr como último paso, así que cada valor nuevo llega traducido; en español vuelve el binding original.
/// </summary>
public static class Localizer
{
    private static readonly List<Window> Windows = [];

    /// <summary>Por elemento y propiedad: el texto original en español y el que se ha pintado.</summary>
    private static readonly ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, (string Original, string Shown)>> Texts = new();

    /// <summary>Por elemento y propiedad: el binding original y el idioma con el que se ha vuelto a poner.</summary>
    private static readonly ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, (Binding Original, AppLanguage Language)>> Bound = new();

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
        // En español, lo que nunca se ha traducido se queda como está: no se apunta nada.
        if (!Tr.IsTranslated && !Texts.TryGetValue(d, out _) && !Bound.TryGetValue(d, out _)) return;
        if (BindingOperations.GetBinding(d, property) is { } binding)
        {
            ApplyBound(d, property, binding);
            return;
        }
        if (string.IsNullOrWhiteSpace(current) || !IsFixedText(d, property)) return;
        var texts = Texts.GetOrCreateValue(d);
        // Si el texto ya no es el que se pintó, lo ha cambiado el código: ese es el nuevo original.
        var original = texts.TryGetValue(property, out var known) && known.Shown == current ? known.Original : current;
        var shown = Tr.T(original);
        texts[property] = (original, shown);
        if (shown != current) d.SetValue(property, shown);
    }

    /// <summary>Texto que llega por binding: sin tocar la fuente ni el camino, se pinta traducido.</summary>
    private static void ApplyBound(DependencyObject d, DependencyProperty property, Binding current)
    {
        var bound = Bound.GetOrCreateValue(d);
        // En español, lo que nunca se ha tocado se queda como está.
        if (bound.TryGetValue(property, out var known) ? known.Language == Tr.Language : !Tr.IsTranslated) return;
        var original = known.Original ?? current;
        bound[property] = (original, Tr.Language);
        BindingOperations.SetBinding(d, property, Tr.IsTranslated ? Translated(original) : original);
    }

    /// <summary>El mismo binding, con la traducción detrás de su conversor y el formato traducido.</summary>
    private static Binding Translated(Binding b)
    {
        var t = new Binding
        {
            Path = b.Path, Mode = b.Mode, UpdateSourceTrigger = b.UpdateSourceTrigger, IsAsync = b.IsAsync,
            FallbackValue = b.FallbackValue, TargetNullValue = b.TargetNullValue, Delay = b.Delay,
            Converter = new TrConverter(b.Converter), ConverterParameter = b.ConverterParameter,
            ConverterCulture = b.ConverterCulture,
            StringFormat = b.StringFormat is null ? null : Tr.T(b.StringFormat)
        };
        // Solo uno de los tres puede ponerse.
        if (b.ElementName is not null) t.ElementName = b.ElementName;
        else if (b.RelativeSource is not null) t.RelativeSource = b.RelativeSource;
        else if (b.Source is not null) t.Source = b.Source;
        return t;
    }

    /// <summary>Pasa por Tr lo que sale del conversor original (o el valor tal cual) si es texto.</summary>
    private sealed class TrConverter(IValueConverter? inner) : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var v = inner is null ? value : inner.Convert(value, targetType, parameter, culture);
            return v is string s ? Tr.T(s) : v;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            inner is null ? value : inner.ConvertBack(value, targetType, parameter, culture);
    }
}
