/*
 * Builds the customer-facing diagnostic PDF with QuestPDF from a DiagnosticReport. Build first has
 * ClientReportComposer.Compose turn the report into a ClientReportDocument, then picks one of two
 * layouts. The short variant has two pages. The full report has an overview, a per-component
 * analysis, problems, a conclusion, a glossary and, optionally, a technical annex. Every page goes
 * through Page, which adds the shared header (brand, product logo and name, generation time) and
 * the footer (contact links, page counter), then hands its content column to a body callback. The
 * rendering helpers are stateless and share only the palette constants and the Col/Tint
 * severity-to-colour maps, and much of the static text is passed through Tr.T before it is drawn.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using MiviRix.Core.Localization;
using MiviRix.Core.Models;

namespace MiviRix.Core.Reports;

/// <summary>Informe cliente generado con QuestPDF. Diseño revisado:
/// la decisión es grande y clara (sello + 100), los datos en tarjetas con
/// icono, las barras de uso y el glosario traducido
/// en formato tabla (lado concepto / lado definición / hairline gris claro).
///
/// Las cadenas estáticas se traducen (con Tr.T o al escribirlas en el PDF)
/// para que el PDF salga en el idioma que el técnico haya elegido en el
/// selector de la app. Los valores dinámicos (nombres de componente,
/// capacidades, números) no se traducen: son datos reales, no texto que la
/// app escribe.</summary>
internal static class ClientPdf
{
    /// <summary>
    /// Es is an expression-bodied property, so Tr.Culture is read on every access: dates in the
    /// header and the repairs list follow whatever culture Tr holds when the PDF is composed, not
    /// one captured earlier.
    /// </summary>
    static CultureInfo Es => Tr.Culture;

    // Paleta reducida: tres tonos de estado, un gris editorial y el azul
    // de MiviRix como único color corporativo.
    private const string Blue = "#1D4ED8", Ink = "#0F172A", Muted = "#64748B",
                         Line = "#E2E8F0", Soft = "#F8FAFC",
                         Ok = "#16A34A", Warn = "#D97706", Bad = "#DC2626", Gray = "#94A3B8";
    /// <summary>
    /// Col maps a severity to its strong colour, used for borders, text, pills and legend squares.
    /// Critical, Warning and Info have explicit colours; any other value, Ok included, falls
    /// through to green.
    /// </summary>
    private static string Col(CheckSeverity s) => s switch
    {
        CheckSeverity.Critical => Bad, CheckSeverity.Warning => Warn, CheckSeverity.Info => Gray, _ => Ok,
    };
    /// <summary>
    /// Tint is the pale background for the same severities and follows the same switch order, so a
    /// pill with Col text on a Tint background stays in one colour family.
    /// </summary>
    private static string Tint(CheckSeverity s) => s switch
    {
        CheckSeverity.Critical => "#FEF2F2", CheckSeverity.Warning => "#FFFBEB", CheckSeverity.Info => "#F1F5F9", _ => "#F0FDF4",
    };

    /// <summary>
    /// Short alias that forwards to Tr.T, so that calls inside the layout code stay compact.
    /// </summary>
    private static string T(string s) => Tr.T(s);

    // Glosario explicativo, en formato tabla: left = término, right = definición.
    private static readonly (string, string)[] Terms =
    [
        ("Procesador (CPU)", "El cerebro del ordenador: hace los cálculos de todos los programas. Si se calienta demasiado, el equipo va lento o se apaga."),
        ("Memoria RAM", "La mesa de trabajo: guarda lo que tienes abierto ahora. Con poca RAM, abrir varios programas hace que todo vaya lento."),
        ("Disco SSD", "Disco moderno sin piezas móviles: muy rápido y resistente a golpes. Se desgasta poco a poco con el uso."),
        ("Disco HDD", "Disco mecánico de los de siempre: más lento y sensible a golpes. Si hace ruidos raros, conviene copiar los datos cuanto antes."),
        ("SMART", "El autodiagnóstico que hace cada disco. Avisa antes de que falle: si sale en rojo, hay que hacer copia de los datos ya."),
        ("Gráfica (GPU)", "La pieza que dibuja la imagen en la pantalla. Es la más importante para juegos, diseño y video."),
        ("Placa base", "La pieza donde se conecta todo lo demas (procesador, memoria, discos)."),
        ("BIOS / UEFI", "El programa interno de la placa base que arranca el equipo antes que Windows."),
        ("Driver (controlador)", "El programa que explica a Windows como usar cada pieza. Si falta o es viejo, la pieza falla o va mal."),
        ("Temperatura", "Por encima de 85-90 °C el procesador se frena para protegerse. Suele deberse a polvo o pasta térmica seca."),
        ("Windows Update", "Las actualizaciones de Windows. Corrigen fallos y agujeros de seguridad: conviene tenerlas al día."),
        ("Pantallazo azul", "Cierre de Windows por un error grave. Si se repite, suele ser un driver, la memoria o el disco."),
        ("Punto de restauración", "Una foto de Windows para volver atrás si algo sale mal. No guarda tus documentos."),
        ("Antivirus", "Protege de virus y programas maliciosos. Windows trae uno (Microsoft Defender) que basta para la mayoria."),
        ("Batería", "En portátiles, pierde capacidad con los años. Por debajo del 60 % de su capacidad original conviene cambiarla."),
        ("Puntuación de salud", "Nota de 0 a 100 de MiviRix: cada aviso resta un poco y cada problema grave resta más."),
    ];

    // ----- Documento --------------------------------------------------------

    public static IDocument Build(DiagnosticReport r, byte[]? logo)
    {
        // The composed document decides everything that follows: whether the basic layout is used,
        // whether the technical annex is added, and which cards, sections, problems and counters
        // are drawn.
        var d = ClientReportComposer.Compose(r);
        // When the composed document is flagged Basic, the short layout is returned instead and
        // none of the full-report pages below are created.
        if (d.Basic) return BuildBasic(r, d, logo);

        // Pages are added in the order of the Page calls. Each call defines a page section whose
        // content can overflow onto several physical pages, all of which repeat the same header
        // and footer.
        return Document.Create(doc =>
        {
            // First page: the identity and health-score overview, the spec cards, optional usage
            // bars, an optional temperature chart and the plain-language summary.
            Page(doc, r, logo, "Informe de diagnóstico del equipo", "Resumen completo del estado de tu ordenador", col =>
            {
                col.Item().Element(c => Overview(c, d));
                col.Item().Element(c => Title(c, "cpu", "Especificaciones principales"));
                col.Item().Element(c => Cards(c, d.Cards));
                // The usage block is only drawn when the composer produced at least one bar, so an
                // empty list leaves no empty frame behind.
                if (d.Usage.Count > 0) col.Item().Element(c => UsageBars(c, d.Usage));
                // The chart needs at least 10 history points. With 9 or fewer readings the whole
                // temperature block is skipped rather than plotting a near-empty line.
                if (r.TempHistory.Count >= 10) col.Item().Element(c => TempChart(c, r.TempHistory));
                col.Item().Element(c => Callout(c, "info", "¿Cómo está el equipo?", d.Summary, "#EFF6FF", Blue));
            });

            Page(doc, r, logo, "Análisis por componentes", "Cada componente explicado de forma sencilla", col =>
            {
                // One bordered block per composed section. Section itself keeps each block
                // together with EnsureSpace.
                foreach (var s in d.Sections) col.Item().Element(c => Section(c, s));
            });

            Page(doc, r, logo, "Problemas detectados y recomendaciones", "Qué hemos encontrado y qué conviene hacer ahora", col =>
            {
                // Problems page: severity counters first, then either the "no problems" callout or
                // one full card per problem.
                col.Item().Element(c => Counters(c, d));
                if (d.Problems.Count == 0)
                    col.Item().Element(c => Callout(c, "check", "No se han detectado problemas",
                        "Todas las comprobaciones realizadas son correctas.", "#F0FDF4", Ok));
                foreach (var p in d.Problems) col.Item().Element(c => Problem(c, p));
                // The numbered action list is only added when there is at least one problem to
                // rank.
                if (d.Problems.Count > 0) col.Item().Element(c => Priorities(c, d.Problems));
                if (d.Repairs.Count > 0) col.Item().Element(c => Repairs(c, d.Repairs));
                // The property pattern matches only a non-null Comparison whose Rows list is
                // non-empty, so a missing or empty comparison adds nothing to the page.
                if (d.Comparison is { Rows.Count: > 0 } cmp) col.Item().Element(c => Info(c, cmp));
            });

            // Conclusion takes the column directly. Glossary is passed as a method group because
            // it already matches Action<ColumnDescriptor>.
            Page(doc, r, logo, "Conclusión", "Lo que necesitas saber en un minuto", col => Conclusion(col, d));
            Page(doc, r, logo, "Cómo leer este informe", "Los colores y las palabras técnicas, explicadas", Glossary);

            // The technical annex page exists only when the composed document is flagged
            // Technical.
            if (d.Technical)
            {
                Page(doc, r, logo, "Anexo técnico", "Detalle completo para el técnico", col =>
                {
                    // The annex lists every health check first, then each annex info section,
                    // rendered through Info with its own row cap.
                    col.Item().Element(c => Checks(c, d.AllChecks));
                    foreach (var s in d.Annex) col.Item().Element(c => Info(c, s));
                });
            }
        });
    }

    // ----- Variante sencilla ------------------------------------------------

    private static IDocument BuildBasic(DiagnosticReport r, ClientReportDocument d, byte[]? logo)
    {
        // The short variant has two pages: the same first page without the temperature chart, and
        // a compact page of findings, notes, contact details and a colour legend.
        return Document.Create(doc =>
        {
            // Same blocks and order as the full report's first page, except that the temperature
            // history is never drawn here.
            Page(doc, r, logo, "Informe de tu equipo", "Resumen sencillo del estado de tu ordenador", col =>
            {
                col.Item().Element(c => Overview(c, d));
                col.Item().Element(c => Title(c, "cpu", "Especificaciones principales"));
                col.Item().Element(c => Cards(c, d.Cards));
                if (d.Usage.Count > 0) col.Item().Element(c => UsageBars(c, d.Usage));
                col.Item().Element(c => Callout(c, "info", "¿Cómo está el equipo?", d.Summary, "#EFF6FF", Blue));
            });

            Page(doc, r, logo, "Qué hemos encontrado y qué hacer", "Lo importante, sin palabras técnicas", col =>
            {
                col.Item().Element(c => Counters(c, d));
                if (d.Problems.Count == 0)
                    col.Item().Element(c => Callout(c, "check", "No se han detectado problemas",
                        "Todas las comprobaciones realizadas son correctas.", "#F0FDF4", Ok));
                // Problems are sorted by severity in descending numeric order of CheckSeverity,
                // and only the first six are shown. OrderByDescending is stable, so problems of
                // equal severity keep the order the composer gave them.
                foreach (var p in d.Problems.OrderByDescending(a => a.Severity).Take(6))
                    col.Item().Element(c => ProblemCompact(c, p));
                // Counts the problems left out: with 9 problems, six cards are shown and the line
                // reads "+ 3" followed by the translated note pointing to the full report.
                if (d.Problems.Count > 6)
                    col.Item().Text($"+ {d.Problems.Count - 6} {T("aviso(s) menos importantes: están en el informe completo.")}").FontSize(8.5f).FontColor(Muted);
                // The closing hint depends on whether any problems exist: with problems it tells
                // the reader to start from the top of the sorted list, without them it gives
                // general upkeep advice.
                col.Item().Text(T(d.Problems.Count > 0
                    ? "Los problemas están ordenados del más al menos importante: empieza por el primero."
                    : "Mantener el equipo limpio y actualizado ayuda a que siga funcionando bien."))
                    .FontSize(9f).FontColor(Muted);

                // Notes that are empty or only whitespace are not shown. Notes longer than 380
                // characters are cut to the first 380, trailing spaces are trimmed, and an
                // ellipsis is added; a 500-character note therefore shows its first 380 characters
                // plus "…".
                if (!string.IsNullOrWhiteSpace(d.TechNotes))
                    col.Item().Element(c => Callout(c, "chat", "Observaciones del técnico",
                        d.TechNotes.Length > 380 ? d.TechNotes[..380].TrimEnd() + "…" : d.TechNotes, Soft, Blue));

                // Contacto comercial: ya pasa en el informe técnico DOCUMENTO
                // COMPLETO; en la variante sencilla, donde llega a pie de
                // cajón, debe figurar igual (el cliente no debe tener que
                // guardarse el WhatsApp de otro documento).
                col.Item().Element(c => Callout(c, "chat", "¿Necesitas ayuda?",
                    $"{CompanyInfo.Name} · Tel. / WhatsApp {CompanyInfo.Phone} · {CompanyInfo.Email} · {CompanyInfo.WebHardware}", "#EFF6FF", Blue));

                // Leyenda de estados: sin ella aviso y crítico son "un cuadrado
                // de un tono" que un cliente de taller no sabe distinguir.
                col.Item().Row(row =>
                {
                    // The legend explains only the three states that the compact cards and
                    // counters use; Info has no entry here.
                    foreach (var (sev, name) in new[]
                    {
                        (CheckSeverity.Ok, "Correcto"), (CheckSeverity.Warning, "Aviso: revisar pronto"), (CheckSeverity.Critical, "Crítico: actuar ya"),
                    })
                    {
                        // Each legend entry is sized to its content and followed by 14 points of
                        // space, so the three entries sit on one line.
                        row.AutoItem().PaddingRight(14).Row(x =>
                        {
                            // A 9-point colour square, pushed down 1.5 points so that it lines up
                            // with the 8-point label next to it.
                            x.ConstantItem(9).PaddingTop(1.5f).Height(9).Background(Col(sev));
                            x.AutoItem().PaddingLeft(4).Text(T(name)).FontSize(8).FontColor(Muted);
                        });
                    }
                });
            });
        });
    }

    /// <summary>Fila compacta de un problema para la variante sencilla:
    /// título, severidad, descripción breve y lo que conviene hacer, sin
    /// las consecuencias.</summary>
    private static void ProblemCompact(IContainer c, ClientProblem p)
    {
        // The colour is computed once and reused for the border, the alert icon and, through Pill,
        // the badge.
        var color = Col(p.Severity);
        // ShowEntire keeps the whole card on one page instead of letting QuestPDF split it across
        // a page break.
        c.ShowEntire().Border(0.8f).BorderColor(color).Background(Tint(p.Severity)).Padding(8).Row(r =>
        {
            r.ConstantItem(18).Height(18).Svg(ReportIcons.Get("alert", color));
            r.RelativeItem().PaddingLeft(7).Column(x =>
            {
                x.Item().Row(h =>
                {
                    h.RelativeItem().Text(T(p.Title)).Bold().FontSize(10.5f);
                    // The badge text has only two options: any severity other than Critical, Info
                    // and Ok included, reads "AVISO".
                    h.AutoItem().Element(y => Pill(y, p.Severity, p.Severity == CheckSeverity.Critical ? "CRÍTICO" : "AVISO"));
                });
                if (p.What.Length > 0)
                    x.Item().PaddingTop(2).Text(T(p.What)).FontSize(8.5f).ClampLines(2, "…");
                // The "what to do" line is omitted when the recommendation is empty, so no bare
                // label is left behind.
                if (p.Recommendation.Length > 0)
                    x.Item().PaddingTop(2).Text(t =>
                    {
                        t.Span(T("Que hacer:") + " ").Bold().FontSize(8.5f).FontColor(Blue);
                        t.Span(T(p.Recommendation)).FontSize(8.5f);
                    });
            });
        });
    }

    // ----- Página, cabecera, pie -------------------------------------------

    private static void Page(IDocumentContainer doc, DiagnosticReport r, byte[]? logo, string title, string subtitle, Action<ColumnDescriptor> body)
    {
        // Every page uses A4, a 26-point margin and 9.5-point Ink text as the default; the helpers
        // override size and colour only where they need to.
        doc.Page(page =>
        {
            page.Size(PageSizes.A4); page.Margin(26); page.DefaultTextStyle(t => t.FontSize(9.5f).FontColor(Ink));
            // The header gets this page's title and subtitle. The footer is identical on every
            // page.
            page.Header().Element(c => Header(c, r, logo, title, subtitle));
            page.Footer().Element(Footer);
            // The body callback fills a column whose items are spaced 12 points apart, which sets
            // the vertical rhythm between blocks on every page.
            page.Content().PaddingVertical(10).Column(col => { col.Spacing(12); body(col); });
        });
    }

    /// <summary>
    /// The header has two rows: a brand bar with a bottom rule, then the page title on the left and
    /// the generation date and time on the right.
    /// </summary>
    private static void Header(IContainer c, DiagnosticReport r, byte[]? logo, string title, string subtitle)
    {
        c.Column(col =>
        {
            col.Item().BorderBottom(1).BorderColor(Line).PaddingBottom(8).Row(row =>
            {
                // Marca de la empresa a la izquierda, con el logo a tamaño fijo.
                row.RelativeItem().Row(left =>
                {
                    // The Brand.InfoRounded image is drawn in a 30×30 box with FitArea when it is
                    // present. When it is null the company name column simply starts at the left
                    // edge.
                    var info = Brand.InfoRounded;
                    if (info != null)
                        left.ConstantItem(30).Height(30).Image(info).FitArea();
                    left.RelativeItem().PaddingLeft(8).AlignMiddle().Column(x =>
                    {
                        x.Item().Text(CompanyInfo.Name).FontSize(14).Bold().FontColor(Ink);
                        x.Item().Text("Soluciones informáticas para tu día a día").FontSize(7).FontColor(Muted).LetterSpacing(0.1f);
                    });
                });
                // Logo y nombre del producto a la derecha, también a altura fija.
                row.RelativeItem().AlignRight().Row(right =>
                {
                    // The product logo passed to Build is scaled to a fixed 30-point height with
                    // FitHeight, so its width follows its aspect ratio. A null logo leaves only
                    // the product name.
                    if (logo != null)
                        right.AutoItem().Height(30).Image(logo).FitHeight();
                    right.AutoItem().PaddingLeft(8).AlignMiddle().Column(x =>
                    {
                        // A null Product prints as empty text rather than failing.
                        x.Item().AlignRight().Text(r.Product ?? "").FontSize(16).Bold().FontColor(Blue);
                        x.Item().AlignRight().Text("Diagnóstico · Optimización · Confianza").FontSize(7).FontColor(Muted);
                    });
                });
            });
            col.Item().PaddingTop(8).Row(row =>
            {
                row.RelativeItem().Column(x =>
                {
                    x.Item().Text(title).FontSize(19).Bold();
                    x.Item().Text(subtitle).FontSize(11).FontColor(Blue);
                });
                // A fixed 130-point column holds the generation timestamp, so long titles wrap
                // instead of pushing the date off the page.
                row.ConstantItem(130).AlignRight().AlignMiddle().Column(x =>
                {
                    x.Item().AlignRight().Text("Generado el").FontSize(8).FontColor(Muted);
                    // The date pattern goes through T, so a translation can reorder it. The quoted
                    // 'de' parts are literal text, and the month name comes from the Es culture.
                    x.Item().AlignRight().Text(r.GeneratedAt.ToString(T("d 'de' MMMM 'de' yyyy"), Es)).SemiBold();
                    // The time uses the 24-hour HH:mm pattern, independent of the language chosen.
                    x.Item().AlignRight().Text(r.GeneratedAt.ToString("HH:mm", Es)).FontColor(Muted);
                });
            });
        });
    }

    /// <summary>
    /// The footer carries four contact links on the left and the page counter on the right, with
    /// all text 8-point and Muted.
    /// </summary>
    private static void Footer(IContainer c) => c.BorderTop(0.5f).BorderColor(Line).PaddingTop(6).Row(row =>
    {
        row.RelativeItem().Text(t =>
        {
            t.DefaultTextStyle(x => x.FontSize(8).FontColor(Muted));
            // Each link shows a plain value but targets a built URL: mailto for the address, and
            // wa.me with WhatsAppNumber (not the displayed Phone) for the phone entry.
            t.Hyperlink(CompanyInfo.Email, "mailto:" + CompanyInfo.Email);
            t.Span("   ·   ");
            t.Hyperlink(CompanyInfo.Phone, "https://wa.me/" + CompanyInfo.WhatsAppNumber);
            t.Span("   ·   ");
            // The https scheme is prepended to both web entries, so their values are used as bare
            // host text both for display and in the link.
            t.Hyperlink(CompanyInfo.WebHardware, "https://" + CompanyInfo.WebHardware);
            t.Span("   ·   ");
            t.Hyperlink(CompanyInfo.WebSoftware, "https://" + CompanyInfo.WebSoftware);
        });
        row.ConstantItem(80).AlignRight().Text(t =>
        {
            t.DefaultTextStyle(x => x.FontSize(8).FontColor(Muted));
            // QuestPDF fills CurrentPageNumber and TotalPages during layout, producing "Página 3
            // de 6" style text with the words translated.
            t.Span(T("Página") + " "); t.CurrentPageNumber(); t.Span(" " + T("de") + " "); t.TotalPages();
        });
    });

    // ----- Resumen ----------------------------------------------------------

    private static void Overview(IContainer c, ClientReportDocument d)
    {
        // Una sola fila: el recuadro de datos algo más ancho que el marcador
        // del resumen (3 cifras + leyenda «/ 100»), ambos con la misma altura.
        var color = Col(d.Overall);
        // The overview is a single row: an identity box with weight 1.15 and a score box with
        // weight 1 around a 10-point gap, so the left box gets about 53% of the remaining width.
        c.Row(row =>
        {
            // Identificación y estado del servicio
            row.RelativeItem(1.15f).Border(0.8f).BorderColor(Line).Background(Soft).Padding(12).Column(x =>
            {
                // KindLabel and DisplayName are printed as the composer gave them, without passing
                // through T.
                x.Item().Text(d.KindLabel).FontSize(8).Bold().FontColor(Blue).LetterSpacing(0.08f);
                x.Item().Text(d.DisplayName).FontSize(13).Bold();

                x.Item().PaddingTop(6).Table(t =>
                {
                    t.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(105);
                        cd.RelativeColumn();
                    });

                    // Identity rows come first, then service rows, in a two-column table with a
                    // fixed 105-point label column and a light rule under each row.
                    foreach (var item in d.Identity.Concat(d.Service))
                    {
                        t.Cell().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(3)
                         .Text(item.Label).FontColor(Muted);

                        t.Cell().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(3)
                         .Text(item.Value).SemiBold();
                    }
                });
            });

            // Fixed 10-point spacer between the two boxes.
            row.ConstantItem(10);

            // Marcador del resumen
            row.RelativeItem().Border(0.8f).BorderColor(Line).Padding(12).Column(x =>
            {
                x.Item().Row(h =>
                {
                    h.ConstantItem(16).Height(16).Svg(ReportIcons.Get("shield", Blue));
                    h.RelativeItem().PaddingLeft(6).Text("Salud general del equipo").Bold().FontSize(11);
                });

                x.Item().PaddingTop(8).Row(h =>
                {
                    // The 92×92 score badge stacks two layers: the ring SVG in the background and
                    // the number with "/ 100" on the primary layer, centred over it.
                    h.ConstantItem(92).Height(92).Layers(l =>
                    {
                        // ReportIcons.Ring receives the score and the overall severity colour, so
                        // the ring and the number share the same colour.
                        l.Layer().Svg(ReportIcons.Ring(d.Score, color));

                        l.PrimaryLayer().AlignCenter().AlignMiddle().Column(n =>
                        {
                            n.Item().AlignCenter().Text($"{d.Score}").FontSize(26).Bold().FontColor(color);
                            n.Item().AlignCenter().Text("/ 100").FontSize(8).FontColor(Muted);
                        });
                    });

                    h.RelativeItem().PaddingLeft(10).AlignMiddle().Column(n =>
                    {
                        // The verdict and its explanation use the same overall colour as the
                        // score.
                        n.Item().Text(d.Verdict).FontSize(14).Bold().FontColor(color);
                        n.Item().PaddingTop(3).Text(d.VerdictText).FontSize(8.5f).FontColor(Muted);
                    });
                });

                x.Item().PaddingTop(8).Row(h =>
                {
                    // The same three counters as the problems page, but with 5-point gaps so they
                    // fit inside the narrower score box.
                    Counter(h.RelativeItem(), "alert", d.Critical, "críticos", CheckSeverity.Critical);
                    h.ConstantItem(5);
                    Counter(h.RelativeItem(), "alert", d.Warnings, "avisos", CheckSeverity.Warning);
                    h.ConstantItem(5);
                    Counter(h.RelativeItem(), "check", d.Correct, "correctos", CheckSeverity.Ok);
                });
            });
        });
    }

    /// <summary>
    /// A counter is a tinted box with a severity-coloured icon, the count in large type, and the
    /// label underneath in Muted.
    /// </summary>
    private static void Counter(IContainer c, string icon, int n, string label, CheckSeverity sev)
    {
        c.Background(Tint(sev)).Padding(6).Row(r =>
        {
            r.ConstantItem(16).Height(16).AlignMiddle().Svg(ReportIcons.Get(icon, Col(sev)));
            r.RelativeItem().PaddingLeft(5).Column(x =>
            {
                x.Item().Text($"{n}").FontSize(13).Bold().FontColor(Col(sev));
                x.Item().Text(label).FontSize(7.5f).FontColor(Muted);
            });
        });
    }

    /// <summary>
    /// The spec cards are laid out in a table with five equal columns. Cells fill row by row, so 7
    /// cards give one full row of five and a second row with two.
    /// </summary>
    private static void Cards(IContainer c, IReadOnlyList<SpecCard> cards)
    {
        c.Table(t =>
        {
            t.ColumnsDefinition(cd => { for (var i = 0; i < 5; i++) cd.RelativeColumn(); });

            foreach (var card in cards)
            {
                // Padding(2) before the border acts as a gutter between cards, and Padding(5)
                // after it is the inner spacing.
                t.Cell().Padding(2).Border(0.8f).BorderColor(Line).Padding(5).Column(x =>
                {
                    x.Item().AlignCenter().Height(16).Width(16).Svg(ReportIcons.Get(card.Icon, Blue));
                    x.Item().PaddingTop(3).AlignCenter().Text(card.Title).FontSize(8).FontColor(Muted);
                    x.Item().AlignCenter().Text(card.Main).FontSize(8.5f).Bold();
                    // The sub-line is only added when it has text, so cards without one are
                    // shorter.
                    if (card.Sub.Length > 0) x.Item().AlignCenter().Text(card.Sub).FontSize(7.5f).FontColor(Muted);
                });
            }
        });
    }

    /// <summary>
    /// Each usage row has a fixed 110-point label, a flexible bar, a 36-point percentage and a
    /// 150-point detail column.
    /// </summary>
    private static void UsageBars(IContainer c, IReadOnlyList<UsageBar> bars)
    {
        c.Border(0.8f).BorderColor(Line).Padding(10).Column(col =>
        {
            col.Item().Text("Uso de memoria y almacenamiento").Bold().FontSize(10.5f);
            foreach (var b in bars)
                col.Item().PaddingTop(3).Row(row =>
                {
                    row.ConstantItem(110).Text(b.Label).SemiBold();
                    // The bar turns amber at a raw value of 90 or more. Because the label rounds
                    // with "0", a value of 89.6 prints as "90%" but keeps a blue bar.
                    row.RelativeItem().AlignMiddle().Element(x => Bar(x, b.Percent, b.Percent >= 90 ? Warn : Blue));
                    row.ConstantItem(36).AlignRight().Text($"{b.Percent:0}%").Bold();
                    row.ConstantItem(150).PaddingLeft(8).Text(b.Detail).FontSize(8).FontColor(Muted);
                });
        });
    }

    /// <summary>Barra de uso en un único color sobre fondo gris claro.</summary>
    private static void Bar(IContainer c, double percent, string color)
    {
        // The percent is clamped to 0–100 and split into two relative parts that add up to 100: a
        // value of 37 gives a coloured part of weight 37 and a grey part of weight 63.
        var p = (float)Math.Clamp(percent, 0, 100);
        c.Height(7).Row(r =>
        {
            // Each part is only added when its width is positive, so 0% draws only grey and 100%
            // draws only colour.
            if (p > 0) r.RelativeItem(p).Background(color);
            if (p < 100) r.RelativeItem(100 - p).Background(Line);
        });
    }

    // ----- Glosario ---------------------------------------------------------

    private static void Glossary(ColumnDescriptor col)
    {
        // The colour legend has four tinted tiles, Info included, each followed by a 6-point
        // spacer (the last one too).
        col.Item().Element(c => Title(c, "info", "Que significa cada color"));
        col.Item().Row(row =>
        {
            foreach (var (sev, name, text) in new[]
            {
                (CheckSeverity.Ok, "Correcto", "Funciona bien. No hay que hacer nada."),
                (CheckSeverity.Warning, "Aviso", "Funciona, pero conviene revisarlo pronto."),
                (CheckSeverity.Critical, "Crítico", "Hay que actuar ya: riesgo de fallo o de perder datos."),
                (CheckSeverity.Info, "Información", "Dato útil, sin problema."),
            })
            {
                row.RelativeItem().Background(Tint(sev)).Padding(8).Column(x =>
                {
                    x.Item().Text(T(name)).Bold().FontColor(Col(sev));
                    x.Item().PaddingTop(2).Text(T(text)).FontSize(8.5f);
                });
                row.ConstantItem(6);
            }
        });

        // A second titled block follows, with the glossary of technical terms.
        col.Item().PaddingTop(4).Element(c => Title(c, "tool", "Palabras técnicas explicadas"));

        // Glosario editorial: dos columnas (concepto y definición) separadas
        // por líneas muy suaves.
        col.Item().Table(t =>
        {
            // A fixed 130-point term column, with the definition taking the rest of the width.
            t.ColumnsDefinition(cd =>
            {
                cd.ConstantColumn(130);
                cd.RelativeColumn();
            });

            // Both the term and its definition go through T, so the glossary follows the selected
            // language entry by entry.
            foreach (var (head, body) in Terms)
            {
                t.Cell().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(5)
                    .Text(T(head)).Bold();
                t.Cell().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(5)
                    .Text(T(body));
            }
        });

        // The closing invitation is translated, and then the phone number and email are appended
        // untranslated.
        col.Item().Element(c => Callout(c, "chat", "¿Tienes dudas?",
            $"{T("Escribenos o llamanos y te lo explicamos sin compromiso")}: {CompanyInfo.Phone} · {CompanyInfo.Email}", "#EFF6FF", Blue));
    }

    // ----- Recomendaciones para el cliente ---------------------------------

    // Aviso coloreado con icono. Se reutiliza entre secciones para que el
    // informe diga algo (p.ej. "no se han detectado problemas")
    // en lugar de silenciar la seccion.
    private static void Callout(IContainer c, string icon, string title, string text, string bg, string color)
    {
        // A callout is a coloured background with a 22-point icon on the left, and a title and
        // body on the right. Callers choose both the background and the accent colour.
        c.Background(bg).Padding(12).Row(row =>
        {
            row.ConstantItem(22).Height(22).Svg(ReportIcons.Get(icon, color));
            row.RelativeItem().PaddingLeft(10).Column(x =>
            {
                x.Item().Text(title).Bold().FontSize(11.5f).FontColor(color);
                x.Item().PaddingTop(2).Text(text);
            });
        });
    }

    // Temperaturas de las últimas horas (histórico que MiviRix acumula con
    // la app abierta). Gráfico SVG + media y máxima de cada sensor.
    private static void TempChart(IContainer c, IReadOnlyList<TempPoint> points)
    {
        // ShowEntire keeps the chart, its legend and the note on the same page.
        c.ShowEntire().Border(0.8f).BorderColor(Line).Padding(12).Column(x =>
        {
            x.Item().Element(t => Title(t, "cpu", "Temperaturas de las últimas horas"));
            // The chart SVG is produced by ReportIcons.TempChart from all points, called with 520
            // and 150, and drawn into a 130-point-high slot.
            x.Item().PaddingTop(6).Height(130).Svg(ReportIcons.TempChart(points, 520, 150));

            // Each sensor keeps only the readings that are present, so points missing a CPU or GPU
            // value don't count toward that sensor's average or maximum.
            var cpu = points.Where(p => p.Cpu != null).Select(p => p.Cpu!.Value).ToList();
            var gpu = points.Where(p => p.Gpu != null).Select(p => p.Gpu!.Value).ToList();
            x.Item().PaddingTop(6).Row(row =>
            {
                // A sensor's legend entry is only drawn when it has at least one reading, which
                // also keeps Average and Max from running on an empty list.
                if (cpu.Count > 0) row.AutoItem().PaddingRight(16).Row(k =>
                {
                    k.ConstantItem(10).PaddingTop(3).Height(3).Background("#F59E0B");
                    // Tr.F fills a translated template: the sensor name, then the average and the
                    // maximum rounded to whole degrees.
                    k.AutoItem().PaddingLeft(5).Text(Tr.F("{0}: media {1:0} °C · máxima {2:0} °C", T("Procesador"), cpu.Average(), cpu.Max()))
                     .FontSize(8.5f);
                });
                if (gpu.Count > 0) row.AutoItem().Row(k =>
                {
                    k.ConstantItem(10).PaddingTop(3).Height(3).Background("#8B5CF6");
                    k.AutoItem().PaddingLeft(5).Text(Tr.F("{0}: media {1:0} °C · máxima {2:0} °C", T("Gráfica"), gpu.Average(), gpu.Max()))
                     .FontSize(8.5f);
                });
            });
            x.Item().PaddingTop(3).Text(T("Datos registrados por MiviRix mientras estaba abierto (una lectura por minuto).")).FontSize(8).FontColor(Muted);
        });
    }

    /// <summary>
    /// A section heading is an 18-point blue icon followed by 12.5-point bold text. The title is
    /// drawn as passed, so translation is up to the caller.
    /// </summary>
    private static void Title(IContainer c, string icon, string title) => c.Row(r =>
    {
        r.ConstantItem(18).Height(18).Svg(ReportIcons.Get(icon, Blue));
        r.RelativeItem().PaddingLeft(6).Text(title).FontSize(12.5f).Bold();
    });

    private static void Section(IContainer c, ClientSection s)
    {
        // The worst status counts Info as Ok, so informational devices never raise the badge. Max
        // follows CheckSeverity's numeric order, and an empty device list yields Info.
        var worst = s.Devices.Count == 0 ? CheckSeverity.Info : s.Devices.Max(d => d.Status == CheckSeverity.Info ? CheckSeverity.Ok : d.Status);
        // All returns true when every device is Info, and also for an empty list, so the badge
        // reads "Sin datos suficientes" unless at least one device reports a real state.
        if (s.Devices.All(d => d.Status == CheckSeverity.Info)) worst = CheckSeverity.Info;

        // EnsureSpace(220) moves the section to the next page when less than 220 points remain, so
        // the heading is never left alone at the bottom of a page.
        c.EnsureSpace(220).Border(0.8f).BorderColor(Line).Padding(12).Column(col =>
        {
            col.Item().Row(r =>
            {
                r.ConstantItem(24).Height(24).Svg(ReportIcons.Get(s.Icon, Blue));
                r.RelativeItem().PaddingLeft(8).AlignMiddle().Text(s.Title).FontSize(13).Bold();
                // The badge text is chosen from the worst status. Anything that is not Critical,
                // Warning or Info reads "Correcto".
                r.AutoItem().AlignMiddle().Element(x => Pill(x, worst, worst switch
                {
                    CheckSeverity.Critical => "Problema",
                    CheckSeverity.Warning => "Atención",
                    CheckSeverity.Info => "Sin datos suficientes",
                    _ => "Correcto",
                }));
            });
            col.Item().PaddingTop(4).Text(t =>
            {
                t.Span(T("¿Qué es?") + " ").Bold().FontColor(Blue);
                t.Span(T(s.WhatIs)).FontColor(Muted);
            });

            // Each device gets its own shaded block, 8 points below the previous one.
            foreach (var d in s.Devices) col.Item().PaddingTop(8).Element(x => Device(x, d));
        });
    }

    private static void Device(IContainer c, ClientDevice d)
    {
        // ShowEntire keeps each device block whole on one page.
        c.ShowEntire().Background(Soft).Padding(10).Column(col =>
        {
            col.Item().Row(r =>
            {
                r.RelativeItem().Column(x =>
                {
                    x.Item().Text(d.Name).Bold().FontSize(11);
                    if (d.Subtitle.Length > 0) x.Item().Text(d.Subtitle).FontColor(Muted);
                });
                // The status badge uses the device's own text rather than a label derived from its
                // severity.
                r.AutoItem().AlignMiddle().Element(x => Pill(x, d.Status, d.StatusText));
            });

            if (d.Specs.Count > 0)
                col.Item().PaddingTop(5).Table(t =>
                {
                    // Four columns (150 / flexible / 150 / flexible) put two label–value pairs on
                    // each row; 5 specs give three rows, the last one half filled.
                    t.ColumnsDefinition(cd => { cd.ConstantColumn(150); cd.RelativeColumn(); cd.ConstantColumn(150); cd.RelativeColumn(); });
                    foreach (var s in d.Specs)
                    {
                        t.Cell().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(2.5f).Text(s.Label).FontColor(Muted).FontSize(8.5f);
                        // A value is drawn in its severity colour only for Warning or Critical;
                        // every other severity stays Ink.
                        t.Cell().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(2.5f).PaddingRight(6).Text(s.Value).SemiBold().FontSize(8.5f).FontColor(s.Severity is CheckSeverity.Warning or CheckSeverity.Critical ? Col(s.Severity) : Ink);
                    }
                });

            // The meaning and the recommendation are always printed, even when empty, and both go
            // through T.
            col.Item().PaddingTop(6).Text(t =>
            {
                t.Span(T("¿Qué significa?") + " ").Bold();
                t.Span(T(d.Meaning));
            });
            col.Item().PaddingTop(3).Text(t =>
            {
                t.Span(T("Recomendación:") + " ").Bold().FontColor(Blue);
                t.Span(T(d.Recommendation)).FontColor(Blue);
            });
        });
    }

    /// <summary>
    /// A pill is a small tinted badge whose text colour and background both derive from one
    /// severity.
    /// </summary>
    private static void Pill(IContainer c, CheckSeverity s, string text)
        => c.Background(Tint(s)).PaddingVertical(2).PaddingHorizontal(8).Text(text).FontSize(8.5f).Bold().FontColor(Col(s));

    // ----- Problemas y recomendaciones --------------------------------------

    private static void Counters(IContainer c, ClientReportDocument d) => c.Row(h =>
    {
        // The same three counters as in the overview, but spread across the full page width with
        // 8-point gaps.
        Counter(h.RelativeItem(), "alert", d.Critical, "críticos", CheckSeverity.Critical);
        h.ConstantItem(8); Counter(h.RelativeItem(), "alert", d.Warnings, "avisos", CheckSeverity.Warning);
        h.ConstantItem(8); Counter(h.RelativeItem(), "check", d.Correct, "correctos", CheckSeverity.Ok);
    });

    private static void Problem(IContainer c, ClientProblem p)
    {
        var color = Col(p.Severity);
        // The full problem card is bordered and tinted by severity and kept whole on one page with
        // ShowEntire.
        c.ShowEntire().Border(0.8f).BorderColor(color).Background(Tint(p.Severity)).Padding(10).Column(col =>
        {
            col.Item().Row(r =>
            {
                r.ConstantItem(22).Height(22).Svg(ReportIcons.Get("alert", color));
                r.RelativeItem().PaddingLeft(8).Column(x =>
                {
                    x.Item().Text(p.Title).Bold().FontSize(11);
                    // A single text line combines the translated area and priority, with the
                    // priority coloured by severity.
                    x.Item().Text(t => { t.Span(T("Afecta a:") + " ").FontColor(Muted); t.Span(T(p.Area)).SemiBold(); t.Span("   ·   " + T("Prioridad:") + " ").FontColor(Muted); t.Span(T(p.Priority)).Bold().FontColor(color); });
                });
                // As in the compact card, any severity other than Critical reads "AVISO".
                r.AutoItem().Element(x => Pill(x, p.Severity, p.Severity == CheckSeverity.Critical ? "CRÍTICO" : "AVISO"));
            });
            if (p.What.Length > 0) col.Item().PaddingTop(5).Text(p.What);
            // Consequences and recommended action sit side by side in two white boxes with a
            // 6-point gap.
            col.Item().PaddingTop(6).Row(r =>
            {
                r.RelativeItem().Background(Colors.White).Padding(7).Column(x =>
                {
                    x.Item().Text("Posibles consecuencias").Bold().FontColor(color);
                    x.Item().Text(p.Consequence).FontSize(8.5f);
                });
                r.ConstantItem(6);
                r.RelativeItem().Background(Colors.White).Padding(7).Column(x =>
                {
                    x.Item().Text("Acción recomendada").Bold().FontColor(Blue);
                    x.Item().Text(p.Recommendation).FontSize(8.5f);
                });
            });
            // The pending-tests line is only added when there is text for it.
            if (p.PendingTests.Length > 0)
                col.Item().PaddingTop(4).Text(t =>
                {
                    t.Span(T("Pruebas pendientes:") + " ").Bold().FontColor(Muted);
                    t.Span(T(p.PendingTests)).FontColor(Muted);
                });
        });
    }

    private static void Priorities(IContainer c, IReadOnlyList<ClientProblem> problems) => c.Column(col =>
    {
        col.Item().Element(x => Title(x, "check", "¿Qué debería hacer ahora?"));
        // The counter is captured by each row callback and incremented when that callback runs,
        // which numbers the rows in loop order.
        var n = 1;
        // Uses the same severity-descending top six as the basic page, so both layouts rank
        // problems the same way.
        foreach (var p in problems.OrderByDescending(a => a.Severity).Take(6))
            col.Item().PaddingTop(4).Row(r =>
            {
                // A 20-point square in the severity colour holds the step number in white.
                r.ConstantItem(20).Height(20).Background(Col(p.Severity)).AlignCenter().AlignMiddle().Text($"{n++}").FontColor(Colors.White).Bold();
                r.RelativeItem().PaddingLeft(8).AlignMiddle().Text(t =>
                {
                    // Falls back to the problem title when no recommendation text exists.
                    t.Span(T(p.Recommendation.Length > 0 ? p.Recommendation : p.Title)).SemiBold();
                    // The priority is translated first and lowercased afterwards, so the
                    // lowercasing applies to the translated word.
                    t.Span($"  ({T("prioridad")} {T(p.Priority).ToLowerInvariant()})").FontColor(Muted).FontSize(8);
                });
            });
    });

    /// <summary>
    /// Each repair row shows the time, the action name, and its result coloured by severity, with
    /// the result column weighted 1.4 against 1 for the name.
    /// </summary>
    private static void Repairs(IContainer c, IReadOnlyList<ReportAction> repairs) => c.Column(col =>
    {
        col.Item().Element(x => Title(x, "tool", "Reparaciones efectuadas"));
        foreach (var a in repairs)
            col.Item().PaddingTop(3).BorderBottom(0.5f).BorderColor(Line).PaddingVertical(3).Row(r =>
            {
                // Only hour and minute are shown, formatted with the Es culture.
                r.ConstantItem(40).Text(a.When.ToString("HH:mm", Es)).FontColor(Muted);
                r.RelativeItem().Text(a.Name).SemiBold();
                r.RelativeItem(1.4f).Text(a.Result).FontColor(Col(a.Severity));
            });
    });

    // ----- Conclusión -------------------------------------------------------

    private static void Conclusion(ColumnDescriptor col, ClientReportDocument d)
    {
        // The conclusion has three numbered question boxes (state, problems, next steps), followed
        // by the technician's notes and the contact callout.
        var color = Col(d.Overall);
        col.Item().Element(c => Question(c, "1", "¿Cómo esta mi ordenador?", color, x =>
        {
            x.Item().Text(d.Verdict).Bold().FontSize(12).FontColor(color);
            x.Item().Text(d.Summary);
            if (d.WorkingOk.Count > 0)
            {
                x.Item().PaddingTop(4).Text("Funciona correctamente:").Bold().FontColor(Ok);
                // Working components are translated one by one and joined with spaced middle dots
                // into a single line.
                x.Item().Text(string.Join("  ·  ", d.WorkingOk.Select(T))).FontSize(8.5f);
            }
        }));
        col.Item().Element(c => Question(c, "2", "¿Qué problemas tiene?", Warn, x =>
        {
            // With no problems, a single reassurance line replaces the list.
            if (d.Problems.Count == 0) x.Item().Text("Ninguno en las comprobaciones realizadas.");
            foreach (var p in d.Problems)
                x.Item().Text(t =>
                {
                    // The bullet takes the severity colour and the area is shown in brackets after
                    // the title.
                    t.Span("•  ").FontColor(Col(p.Severity));
                    t.Span(T(p.Title)).SemiBold();
                    t.Span($"  ({T(p.Area)})").FontColor(Muted);
                });
        }));
        col.Item().Element(c => Question(c, "3", "¿Qué debería hacer ahora?", Blue, x =>
        {
            // With no actions, a default upkeep line is shown. The priority line below is printed
            // in both cases.
            if (d.Actions.Count == 0) x.Item().Text("Nada urgente: mantener el equipo limpio y actualizado.");
            foreach (var a in d.Actions) x.Item().Text("•  " + T(a));
            x.Item().PaddingTop(4).Text(t =>
            {
                t.Span(T("Prioridad de reparación:") + " ").Bold();
                t.Span(T(d.Priority));
            });
        }));
        // Unlike the basic page, the notes here are shown in full, without truncation.
        if (!string.IsNullOrWhiteSpace(d.TechNotes))
            col.Item().Element(c => Callout(c, "chat", "Observaciones del técnico", d.TechNotes, Soft, Blue));

        col.Item().Element(c => Callout(c, "chat", "¿Necesitas ayuda?",
            $"{CompanyInfo.Name} · Tel. / WhatsApp {CompanyInfo.Phone} · {CompanyInfo.Email} · {CompanyInfo.WebHardware}", "#EFF6FF", Blue));
    }

    /// <summary>
    /// A question box has a numbered coloured square on the left, and the question with its body on
    /// the right; the caller's callback fills the body column.
    /// </summary>
    private static void Question(IContainer c, string n, string q, string color, Action<ColumnDescriptor> body)
    {
        c.ShowEntire().Border(0.8f).BorderColor(Line).Padding(12).Row(r =>
        {
            r.ConstantItem(26).Height(26).Background(color).AlignCenter().AlignMiddle().Text(n).FontColor(Colors.White).Bold().FontSize(13);
            r.RelativeItem().PaddingLeft(10).Column(x =>
            {
                x.Item().Text(q).FontSize(13).Bold();
                x.Item().PaddingTop(3).Column(body);
            });
        });
    }

    // ----- Anexo técnico ----------------------------------------------------

    private static void Checks(IContainer c, IReadOnlyList<HealthCheck> checks) => c.Column(col =>
    {
        // The annex lists every health check with a severity pill, its title and an optional muted
        // detail.
        col.Item().Element(x => Title(x, "shield", "Todas las comprobaciones"));
        foreach (var k in checks)
            col.Item().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(3).Row(r =>
            {
                // The 70-point pill column maps each severity to a short uppercase tag; any value
                // that is not Critical, Warning or Info reads "OK".
                r.ConstantItem(70).Element(x => Pill(x, k.Severity, k.Severity switch
                {
                    CheckSeverity.Critical => "CRÍTICO",
                    CheckSeverity.Warning => "AVISO",
                    CheckSeverity.Info => "INFO",
                    _ => "OK",
                }));
                r.RelativeItem().PaddingLeft(6).Column(x =>
                {
                    x.Item().Text(k.Title).SemiBold();
                    if (k.Detail.Length > 0) x.Item().Text(k.Detail).FontColor(Muted).FontSize(8.5f);
                });
            });
    });

    private static void Info(IContainer c, InfoSection s)
    {
        // An info section without rows draws nothing at all, not even its title.
        if (s.Rows.Count == 0) return;

        c.Column(col =>
        {
            // The subtitle is translated and appended after a separator only when it has text. The
            // title itself is drawn as given.
            col.Item().Text(s.Title + (s.Subtitle.Length > 0 ? "  ·  " + T(s.Subtitle) : "")).Bold().FontColor(Blue);

            // At most ReportMaxRows rows are printed, each with a fixed 180-point label and its
            // value.
            foreach (var r in s.Rows.Take(s.ReportMaxRows))
                col.Item().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(2.5f).Row(row =>
                {
                    // Etiqueta de ancho fijo a la izquierda y el valor pegado
                    // a ella, para leer cada fila de un vistazo.
                    row.ConstantItem(180).Text(r.Label).FontColor(Muted).FontSize(8.5f);
                    // As with device specs, only Warning and Critical values are coloured.
                    row.RelativeItem().Text(r.Value).FontSize(8.5f).SemiBold().FontColor(r.Severity is CheckSeverity.Warning or CheckSeverity.Critical ? Col(r.Severity) : Ink);
                });

            // Reports the rows left out: with 25 rows and ReportMaxRows 20, twenty rows are drawn
            // and the note reads "... y 5 más (ver la app)." after translation.
            if (s.Rows.Count > s.ReportMaxRows)
                col.Item().Text(string.Format(T("... y {0} más (ver la app)."), s.Rows.Count - s.ReportMaxRows)).FontSize(8).FontColor(Muted);
        });
    }
}
