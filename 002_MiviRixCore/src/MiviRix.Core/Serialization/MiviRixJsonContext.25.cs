using System.Text.Json.Serialization;

using MiviRix.Core.Maintenance;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Serialization;

// Contexto de source-generation para serializar nuestros modelos sin reflexión en
// runtime: imprescindible para AOT/trimming. Se registran los tipos raíz; los tipos
// que contienen se incluyen automáticamente en los metadatos generados.
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(HardwareSnapshot))]
[JsonSerializable(typeof(SystemSpecs))]
[JsonSerializable(typeof(HealthReport))]
[JsonSerializable(typeof(DiagnosticReport))]
[JsonSerializable(typeof(StressTestResult))]
[JsonSerializable(typeof(SecurityStatus))]
[JsonSerializable(typeof(EquipmentRecord))]
[JsonSerializable(typeof(List<BackupJob>))]
public sealed partial class MiviRixJsonContext : JsonSerializerContext;
