using System.Text.Json.Serialization;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Serialization;

/// <summary>
/// Contexto de serialización JSON con source-generation (System.Text.Json). Provee metadata
/// en compile-time para todos los tipos serializados por la app: sin reflection en runtime y
/// compatible con NativeAOT / trimming. Uso: <c>JsonSerializer.Serialize(obj, MiviRixJsonContext.Default.DiagnosticReport)</c>.
/// Se serializa con WriteIndented; propiedades en camelCase; enums por su nombre (valores del
/// modelo están en español/inglés legible) y nulls omitidos.
/// </summary>
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(HardwareSnapshot))]
[JsonSerializable(typeof(SystemSpecs))]
[JsonSerializable(typeof(DiagnosticReport))]
[JsonSerializable(typeof(StressTestResult))]
[JsonSerializable(typeof(SecurityStatus))]
[JsonSerializable(typeof(HealthReport))]
[JsonSerializable(typeof(EquipmentRecord))]
[JsonSerializable(typeof(List<BackupJob>))]
public sealed partial class MiviRixJsonContext : JsonSerializerContext;
