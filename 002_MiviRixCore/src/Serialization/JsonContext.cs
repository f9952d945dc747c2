using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using MiviRix.Core.Models;

namespace MiviRix.Core.Serialization
{
	/// <summary>
	/// Fuente generada para que <see cref="SystemReport"/> pueda serializarse
	/// sin usar reflexion en runtime. Cualquier tipo nuevo que se serialice
	/// (export, save, comparacion) debe agregarse aca.
	/// </summary>
	[JsonSourceGenerationOptions(
		WriteIndented = true,
		PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
		DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
		UseStringEnumConverter = true)]
	[JsonSerializable(typeof(HardwareSnapshot))]
	[JsonSerializable(typeof(SystemSpecs))]
	[JsonSerializable(typeof(Reports.DiagnosticReport))]
	[JsonSerializable(typeof(Tools.StressTestResult))]
	[JsonSerializable(typeof(SecurityStatus))]
	[JsonSerializable(typeof(HealthReport))]
	[JsonSerializable(typeof(Reports.EquipmentRecord))]
	[JsonSerializable(typeof(List<Maintenance.BackupJob>))]
	public sealed partial class MiviRixJsonContext : JsonSerializerContext
	{
	}
}
