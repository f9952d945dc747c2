using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MiviRix.Core.Serialization;

[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(MiviRix.Core.Models.HardwareSnapshot))]
[JsonSerializable(typeof(MiviRix.Core.Models.SystemSpecs))]
[JsonSerializable(typeof(MiviRix.Core.Reports.DiagnosticReport))]
[JsonSerializable(typeof(MiviRix.Core.Tools.StressTestResult))]
[JsonSerializable(typeof(MiviRix.Core.Models.SecurityStatus))]
[JsonSerializable(typeof(MiviRix.Core.Models.HealthReport))]
[JsonSerializable(typeof(MiviRix.Core.Reports.EquipmentRecord))]
[JsonSerializable(typeof(List<MiviRix.Core.Maintenance.BackupJob>))]
public sealed partial class MiviRixJsonContext : JsonSerializerContext
{
}
