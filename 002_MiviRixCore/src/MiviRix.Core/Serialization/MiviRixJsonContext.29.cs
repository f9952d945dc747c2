using System.Collections.Generic;
using System.Text.Json.Serialization;
using MiviRix.Core.Events;
using MiviRix.Core.Hardware;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Serialization;

// Source-generated JSON metadata for the serialized report, snapshot and
// backup types, so serialization does not depend on runtime reflection.
//
// Options: camelCase property names, ignore nulls, indented writes, and
// enums serialized as strings (UseStringEnumConverter).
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
