using System.Globalization;
using System.Text;
using MiviRix.Core.Hardware;
using MiviRix.Core.Health;
using MiviRix.Core.Models;

namespace MiviRix.Core.Reports;

/// <summary>
/// El informe de diagnóstico como una página HTML sola (estilos dentro, sin archivos aparte), para
/// abrir en cualquier navegador o adjuntar cuando el PDF no se puede generar. Todos los datos del
/// equipo se escapan: un nombre de programa o de red con "&lt;" no puede romper la página.
/// </summary>
public static class HtmlReportGenerator
{
    private static CultureInfo Es => Localization.Tr.Culture;

    private const string Css = """
        body{font-family:'Segoe UI',Arial,sans-serif;color:#0F172A;background:#F1F5F9;margin:0}
        main{max-width:960px;margin:0 auto;padding:24px}
        header{border-bottom:3px solid #0B5FD1;padding-bottom:12px;margin-bottom:16px}
        h1{color:#0B5FD1;font-size:22px;margin:4px 0} h2{font-size:15px;color:#0B5FD1;margin:0 0 8px}
        .muted{color:#64748B;font-size:13px}
        .card{background:#fff;border:1px solid #E2E8F0;border-radius:8px;padding:14px 16px;margin-bottom:14px}
        table{width:100%;border-collapse:collapse;font-size:13px} td,th{padding:5px 6px;border-bottom:1px solid #E2E8F0;text-align:left;vertical-align:top}
        th{color:#64748B;font-weight:600} td.l{color:#64748B;width:34%}
        .score{font-size:40px;font-weight:700} .sev{font-weight:600;white-space:nowrap}
        .Ok{color:#059669} .Info{color:#0B5FD1} .Warning{color:#D97706} .Critical{color:#DC2626}
        footer{color:#64748B;font-size:12px;text-align:center;margin-top:20px}
        """;

    public static string Generate(DiagnosticReport r)
    {
        var health = r.Health ?? HealthEvaluator.Evaluate(r.Snapshot, r.Specs, r.Security!, r.Extras);
        var s = r.Specs;
        var sb = new StringBuilder();
        var title = r.Technical ? "Informe técnico de diagnóstico" : "Informe de diagnóstico";

        sb.Append("<!DOCTYPE html>\n<html lang=\"es\"><head><meta charset=\"utf-8\">")
          .Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">")
          .Append($"<title>{E(title)} · {E(s.DisplayName)}</title><style>{Css}</style></head><body><main>\n");

        sb.Append("<header>").Append(Brand.HtmlLogos())
          .Append($"<div class=\"muted\">{E(CompanyInfo.Name)}</div><h1>{E(title)}</h1>")
          .Append($"<div class=\"muted\">{E(s.DisplayName)} · {E(r.GeneratedAt.ToString("dd/MM/yyyy HH:mm", Es))} · {E(r.Product)} {E(r.ProductVersion)}</div></header>\n");

        // Resumen: la nota y los recuentos, como en el PDF.
        var crit = health.Checks.Count(k => k.Severity == CheckSeverity.Critical);
        var warn = health.Checks.Count(k => k.Severity == CheckSeverity.Warning);
        var overall = crit > 0 ? CheckSeverity.Critical : warn > 0 ? CheckSeverity.Warning : CheckSeverity.Ok;
        sb.Append("<section class=\"card\"><h2>Resumen</h2>")
          .Append($"<div class=\"score {overall}\">{health.Score}/100</div>")
          .Append($"<div class=\"{overall}\"><b>{E(crit > 0 ? "Requiere atención" : warn > 0 ? "Hay aspectos a revisar" : "Equipo en buen estado")}</b></div>")
          .Append($"<div class=\"muted\">{crit} críticos · {warn} avisos · {health.Checks.Count(k => k.Severity == CheckSeverity.Ok)} correctos</div>");
        if (r.Reason.Length > 0) sb.Append($"<p class=\"Warning\">{E(r.Reason)}</p>");
        sb.Append("</section>\n");

        Rows(sb, "Equipo",
        [
            ("Marca", VendorNames.Short(s.SystemManufacturer)),
            ("Modelo", s.SystemFamily.Length > 0 ? $"{s.SystemFamily} ({s.SystemModel})" : s.SystemModel),
            ("N.º de serie", s.SystemSerial),
            ("Nombre del equipo", s.ComputerName),
            ("Sistema operativo", $"{s.Os.Name} {s.Os.Architecture}".Trim() + (s.Os.Build.Length > 0 ? $" · build {s.Os.Build}" : "")),
            ("Procesador", s.Cpu.Name),
            ("Memoria RAM", s.Memory.TotalGb > 0 ? $"{s.Memory.TotalGb:0.#} GB {s.Memory.Type}".Trim() : ""),
            ("Gráfica", string.Join(" + ", s.Gpus.Select(g => g.Name))),
            ("Placa base", $"{VendorNames.Short(s.Motherboard.Manufacturer)} {s.Motherboard.Model}".Trim()),
            ("BIOS", $"{s.Motherboard.BiosVendor} {s.Motherboard.BiosVersion}".Trim()),
        ]);
        Rows(sb, "Servicio", [("Cliente", r.Customer), ("Técnico", r.Technician), ("Notas", r.Notes)]);

        if (r.ActiveAlerts.Count > 0)
            Table(sb, "Avisos durante la sesión", ["Estado", "Aviso", "Detalle"],
                r.ActiveAlerts.Select(a => (a.Severity, new[] { a.Title, a.Detail })));

        // Sin el anexo técnico solo se enseña lo que falla.
        var checks = r.Technical ? health.Checks : health.Checks.Where(k => k.Severity is CheckSeverity.Warning or CheckSeverity.Critical).ToList();
        Table(sb, r.Technical ? "Comprobaciones" : "Fallos detectados", ["Estado", "Comprobación", "Detalle", "Recomendación"],
            checks.Select(k => (k.Severity, new[] { k.Title, k.Detail, k.Recommendation })),
            "No se han detectado fallos.");

        if (r.Repairs.Count > 0)
            Table(sb, "Reparaciones efectuadas", ["Estado", "Reparación", "Cuándo", "Resultado"],
                r.Repairs.Select(a => (a.Severity, new[] { a.Name, a.When.ToString("dd/MM/yyyy HH:mm", Es), a.Result })));

        if (r.StressTest is { } st)
            Rows(sb, "Prueba de estrés de la CPU",
            [
                ("Duración", $"{st.Duration.TotalMinutes:0.#} min · {st.Threads} hilos"),
                ("Puntuación", st.Score.ToString("0.#", Es)),
                ("Temperatura máxima", st.MaxTemperature is { } t ? $"{t:0} °C" : ""),
                ("Estrangulamiento térmico", st.ThermalThrottlingSuspected ? "Probable" : "No"),
                ("Resultado", st.Verdict),
            ]);
        if (r.Throttle is { } th)
            Rows(sb, "Velocidad bajo carga",
            [
                ("Frecuencia base / bajo carga", $"{th.BaseMhz:0} / {th.LoadMhz:0} MHz ({th.LoadPercentOfBase:0} %)"),
                ("Plan de energía", th.PowerPlan),
                ("Resultado", th.Verdict),
            ]);
        if (r.WindowsErrors is { Available: true } ev && ev.Issues.Count > 0)
            Table(sb, $"Errores de Windows (últimos {ev.Days} días)", ["Estado", "Problema", "Veces", "Qué hacer"],
                ev.Issues.Select(i => (i.Severity, new[] { i.Title, i.Count.ToString(Es), i.WhatToDo })));

        if (r.Technical)
        {
            foreach (var section in r.ExtraSections())
                Table(sb, section.Title + (section.Subtitle.Length > 0 ? " · " + section.Subtitle : ""), ["Estado", "Dato", "Valor"],
                    section.Rows.Take(section.ReportMaxRows).Select(x => (x.Severity, new[] { x.Label, x.Value })));
            foreach (var category in r.Devices)
                Rows(sb, category.Name, category.Nodes.Select(n => (n.Name, n.Subtitle)).ToList());
        }

        sb.Append($"<footer>{E(CompanyInfo.Name)} · {E(CompanyInfo.Phone)} · {E(CompanyInfo.Email)} · {E(CompanyInfo.WebHardware)}</footer>\n")
          .Append("</main></body></html>\n");
        return sb.ToString();
    }

    /// <summary>Texto escapado para HTML (los acentos se dejan tal cual: la página va en UTF-8).</summary>
    private static string E(string? text) => (text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
        .Replace("\"", "&quot;").Replace("'", "&#39;");

    private static string SeverityText(CheckSeverity s) => s switch
    {
        CheckSeverity.Critical => "Crítico",
        CheckSeverity.Warning => "Aviso",
        CheckSeverity.Info => "Info",
        _ => "Correcto",
    };

    /// <summary>Una tarjeta de pares etiqueta/valor; las filas sin valor no salen, y sin filas no sale la tarjeta.</summary>
    private static void Rows(StringBuilder sb, string title, IReadOnlyList<(string Label, string Value)> rows)
    {
        var shown = rows.Where(x => !string.IsNullOrWhiteSpace(x.Value)).ToList();
        if (shown.Count == 0) return;
        sb.Append($"<section class=\"card\"><h2>{E(title)}</h2><table>");
        foreach (var (label, value) in shown)
            sb.Append($"<tr><td class=\"l\">{E(label)}</td><td>{E(value)}</td></tr>");
        sb.Append("</table></section>\n");
    }

    /// <summary>Una tarjeta con una tabla cuya primera columna es el estado (con su color).</summary>
    private static void Table(StringBuilder sb, string title, string[] headers,
        IEnumerable<(CheckSeverity Severity, string[] Cells)> rows, string empty = "")
    {
        var list = rows.ToList();
        if (list.Count == 0 && empty.Length == 0) return;
        sb.Append($"<section class=\"card\"><h2>{E(title)}</h2>");
        if (list.Count == 0) sb.Append($"<p class=\"Ok\">{E(empty)}</p>");
        else
        {
            sb.Append("<table><tr>");
            foreach (var h in headers) sb.Append($"<th>{E(h)}</th>");
            sb.Append("</tr>");
            foreach (var (severity, cells) in list)
            {
                sb.Append($"<tr><td class=\"sev {severity}\">{E(SeverityText(severity))}</td>");
                foreach (var c in cells) sb.Append($"<td>{E(c)}</td>");
                sb.Append("</tr>");
            }
            sb.Append("</table>");
        }
        sb.Append("</section>\n");
    }
}
