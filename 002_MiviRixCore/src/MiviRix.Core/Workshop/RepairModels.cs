using System.Text.Json.Serialization;

namespace MiviRix.Core.Workshop;

/// <summary>Estados de la reparación, en el orden del flujo del taller.</summary>
public enum WorkStatus { Recibido, Diagnostico, EsperandoAprobacion, Reparando, Listo, Entregado, Cancelado }

/// <summary>Línea del desglose de mano de obra y piezas del presupuesto.</summary>
public sealed class WorkLine
{
    public string Concept { get; set; } = "";
    public int WarrantyMonths { get; set; } = 3;
    public decimal Price { get; set; }
}

/// <summary>
/// Un hallazgo del diagnóstico (criterio MiviRix), guardado en la Ficha.
/// </summary>
public sealed class DiagFinding
{
    public MiviRix.Core.Models.CheckSeverity Severity { get; set; }
    public string Title { get; set; } = "";
    public string Detail { get; set; } = "";
}

public sealed class StatusChange
{
    public WorkStatus Status { get; set; }
    public DateTime At { get; set; }
}

/// <summary>
/// Un equipo en reparación — la Ficha. Carpeta propia (el código): ficha.json + fotos\.
/// </summary>
public sealed class RepairOrder
{
    public string Number { get; set; } = "";            // R-240311-A7K
    public DateTime Created { get; set; } = DateTime.Now;
    public WorkStatus Status { get; set; } = WorkStatus.Recibido;
    public List<StatusChange> History { get; set; } = new();

    // Cliente
    public string ClientName { get; set; } = "";
    public string ClientPhone { get; set; } = "";
    public string ClientEmail { get; set; } = "";

    // Equipo
    public string DeviceType { get; set; } = "Portátil";
    public string Brand { get; set; } = "";
    public string Model { get; set; } = "";
    public string Serial { get; set; } = "";
    public string AccessPassword { get; set; } = "";
    public string Accessories { get; set; } = "";        // cargador, maletín, ratón…
    public string Condition { get; set; } = "";          // rayaduras, golpes, suciedad
    public string Problem { get; set; } = "";            // lo que trae

    public string Technician { get; set; } = "";
    public DateTime? DiagDate { get; set; }
    public string DiagLevel { get; set; } = "";          // rápido / normal / profundo
    public int? DiagScore { get; set; }
    /// <summary>Hallazgos del diagnóstico (criterio MiviRix).</summary>
    public List<DiagFinding> Findings { get; set; } = new();
    public string TechNotes { get; set; } = "";          // por qué este precio

    // Presupuesto
    public List<WorkLine> Lines { get; set; } = new();
    [JsonIgnore] public decimal Total => Lines.Sum(l => l.Price);
    public bool PricesIncludeVat { get; set; } = true;
    public DateTime? ApprovedAt { get; set; }
    public DateTime? DeliveredAt { get; set; }

    // Fotos: nombres relativos dentro de la carpeta fotos\
    public List<string> Photos { get; set; } = new();

    [JsonIgnore] public string Folder => RepairStore.FolderOf(Number);
    [JsonIgnore] public string PhotoFolder => Path.Combine(Folder, "fotos");
    [JsonIgnore] public IEnumerable<string> PhotoPaths =>
        Photos.Select(p => Path.Combine(PhotoFolder, p)).Where(File.Exists);

    public void SetStatus(WorkStatus s)
    {
        if (Status == s) return;
        Status = s;
        History.Add(new StatusChange { Status = s, At = DateTime.Now });
        if (s == WorkStatus.Entregado) DeliveredAt = DateTime.Now;
    }

    public static string StatusText(WorkStatus s) => s switch
    {
        WorkStatus.Recibido => "Recibido",
        WorkStatus.Diagnostico => "En diagnóstico",
        WorkStatus.EsperandoAprobacion => "Esperando aprobación",
        WorkStatus.Reparando => "En reparación",
        WorkStatus.Listo => "Listo para recoger",
        WorkStatus.Entregado => "Entregado",
        _ => "Cancelado"
    };

    /// <summary>Texto de la garantía tal como sale en el presupuesto y en la factura.</summary>
    public static string WarrantyText(int months) => months switch
    {
        <= 0 => "Sin garantía",
        1 => "1 mes",
        _ => $"{months} meses"
    };
}
