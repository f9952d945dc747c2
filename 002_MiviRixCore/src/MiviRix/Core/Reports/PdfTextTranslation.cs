using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using MiviRix.Core.Localization;

namespace MiviRix.Core.Reports;

/// <summary>
/// Translates PDF literals as they flow through QuestPDF text composition.
/// </summary>
internal static class PdfTextTranslation
{
    /// <summary>
    /// Calls TextExtensions directly, because container.Text here would resolve back to this
    /// method.
    /// </summary>
    public static TextBlockDescriptor Text(this IContainer container, string text)
        => TextExtensions.Text(container, Tr.T(text));
}
