using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using MiviRix.Core.Events;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Serialization;

/// <summary>
/// Source-generated <c>System.Text.Json</c> context. Every serialized type in
/// the app should be added here so encode/decode runs through compile-time generated
/// glue instead of reflection. <c>PropertyNamingPolicy</c> is explicit because source-gen
/// contexts do NOT inherit the ambient
/// <see cref="JsonSerializerOptions"/> policy the way reflection-based serializers do.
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
