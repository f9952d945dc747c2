using System.Collections.Generic;
using System.Text.Json.Serialization;
using MiviRix.Core.Maintenance;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;

namespace MiviRix.Core.Serialization;

/// <summary>
/// Contexto de serialización JSON estático generado por el compilador (System.Text.Json
/// source generation). Reemplaza la reflexión genérica por código ya emitido en build.
/// <para>
/// Se enumeran explícitamente los tipos raíz serializados por la app. Un tipo no listado
/// lanzaría InvalidOperationException, así que esta lista se mantiene junta a cualquier
/// modelo nuevo que viaje por JSON (p. ej. resultados de herramientas, archivos de equipo
/// o trabajos de mantenimiento).
/// </para>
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
