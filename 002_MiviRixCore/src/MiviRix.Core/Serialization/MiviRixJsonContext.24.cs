#pragma warning disable CS0618
#pragma warning disable CS0612
using System.Text.Json.Serialization;
using MiviRix.Core.Hardware;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Serialization;

/// <summary>
/// JSON source-generation context for the types the application serializes.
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
public sealed partial class MiviRixJsonContext : JsonSerializerContext
{
}
