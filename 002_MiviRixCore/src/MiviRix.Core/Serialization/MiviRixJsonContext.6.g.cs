#nullable enable

namespace MiviRix.Core.Serialization
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(WriteIndented = true, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MiviRix.Core.Models.HardwareSnapshot))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MiviRix.Core.Models.SystemSpecs))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MiviRix.Core.Reports.DiagnosticReport))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MiviRix.Core.Tools.StressTestResult))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MiviRix.Core.Models.SecurityStatus))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::MiviRix.Core.Maintenance.BackupJob>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MiviRix.Core.Reports.EquipmentRecord))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::MiviRix.Core.Models.HealthReport))]
    public sealed partial class MiviRixJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
    }
}
