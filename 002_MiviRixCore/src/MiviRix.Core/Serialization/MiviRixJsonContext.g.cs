#pragma warning disable CS8776
#nullable enable annotations

namespace MiviRix.Core.Serialization
{
    public sealed partial class MiviRixJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.LocalAccount>> Create_IReadOnlyListLocalAccount(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.LocalAccount>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.LocalAccount>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.LocalAccount>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListLocalAccountSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.LocalAccount>, global::MiviRix.Core.Hardware.LocalAccount>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListLocalAccountSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.LocalAccount>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::MiviRix.Core.Hardware.LocalAccount value_i in value)
            {
                LocalAccountSerializeHandler(writer, value_i);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for type <code>IReadOnlyList&lt;PrinterInfo&gt;</code>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.PrinterInfo>> IReadOnlyListPrinterInfo
        {
            get => _IReadOnlyListPrinterInfo ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.PrinterInfo>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.PrinterInfo>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.PrinterInfo>> Create_IReadOnlyListPrinterInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.PrinterInfo>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.PrinterInfo>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.PrinterInfo>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListPrinterInfoSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.PrinterInfo>, global::MiviRix.Core.Hardware.PrinterInfo>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListPrinterInfoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.PrinterInfo>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::MiviRix.Core.Hardware.PrinterInfo value_i in value)
            {
                PrinterInfoSerializeHandler(writer, value_i);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for type <code>IReadOnlyList&lt;AntivirusProduct&gt;</code>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.AntivirusProduct>> IReadOnlyListAntivirusProduct
        {
            get => _IReadOnlyListAntivirusProduct ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.AntivirusProduct>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.AntivirusProduct>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.AntivirusProduct>> Create_IReadOnlyListAntivirusProduct(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.AntivirusProduct>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.AntivirusProduct>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.AntivirusProduct>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListAntivirusProductSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.AntivirusProduct>, global::MiviRix.Core.Models.AntivirusProduct>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListAntivirusProductSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.AntivirusProduct>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::MiviRix.Core.Models.AntivirusProduct value_i in value)
            {
                AntivirusProductSerializeHandler(writer, value_i);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for type <code>IReadOnlyList&lt;CleanupItem&gt;</code>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CleanupItem>> IReadOnlyListCleanupItem
        {
            get => _IReadOnlyListCleanupItem ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CleanupItem>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CleanupItem>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CleanupItem>> Create_IReadOnlyListCleanupItem(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CleanupItem>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CleanupItem>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CleanupItem>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListCleanupItemSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CleanupItem>, global::MiviRix.Core.Models.CleanupItem>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListCleanupItemSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CleanupItem>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::MiviRix.Core.Models.CleanupItem value_i in value)
            {
                CleanupItemSerializeHandler(writer, value_i);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for type <code>IReadOnlyList&lt;CoreReading&gt;</code>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CoreReading>> IReadOnlyListCoreReading
        {
            get => _IReadOnlyListCoreReading ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CoreReading>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CoreReading>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CoreReading>> Create_IReadOnlyListCoreReading(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CoreReading>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CoreReading>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CoreReading>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListCoreReadingSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CoreReading>, global::MiviRix.Core.Models.CoreReading>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListCoreReadingSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CoreReading>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::MiviRix.Core.Models.CoreReading value_i in value)
            {
                CoreReadingSerializeHandler(writer, value_i);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for type <code>IReadOnlyList&lt;GpuSpecs&gt;</code>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuSpecs>> IReadOnlyListGpuSpecs
        {
            get => _IReadOnlyListGpuSpecs ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuSpecs>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuSpecs>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuSpecs>> Create_IReadOnlyListGpuSpecs(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuSpecs>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuSpecs>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuSpecs>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListGpuSpecsSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuSpecs>, global::MiviRix.Core.Models.GpuSpecs>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListGpuSpecsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuSpecs>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::MiviRix.Core.Models.GpuSpecs value_i in value)
            {
                GpuSpecsSerializeHandler(writer, value_i);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for type <code>IReadOnlyList&lt;GpuTelemetry&gt;</code>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuTelemetry>> IReadOnlyListGpuTelemetry
        {
            get => _IReadOnlyListGpuTelemetry ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuTelemetry>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuTelemetry>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuTelemetry>> Create_IReadOnlyListGpuTelemetry(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuTelemetry>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuTelemetry>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuTelemetry>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListGpuTelemetrySerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuTelemetry>, global::MiviRix.Core.Models.GpuTelemetry>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListGpuTelemetrySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.GpuTelemetry>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::MiviRix.Core.Models.GpuTelemetry value_i in value)
            {
                GpuTelemetrySerializeHandler(writer, value_i);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for type <code>IReadOnlyList&lt;HealthCheck&gt;</code>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.HealthCheck>> IReadOnlyListHealthCheck
        {
            get => _IReadOnlyListHealthCheck ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.HealthCheck>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.HealthCheck>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.HealthCheck>> Create_IReadOnlyListHealthCheck(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.HealthCheck>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.HealthCheck>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.HealthCheck>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListHealthCheckSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.HealthCheck>, global::MiviRix.Core.Models.HealthCheck>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListHealthCheckSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.HealthCheck>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::MiviRix.Core.Models.HealthCheck value_i in value)
            {
                HealthCheckSerializeHandler(writer, value_i);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for type <code>IReadOnlyList&lt;InfoRow&gt;</code>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InfoRow>> IReadOnlyListInfoRow
        {
            get => _IReadOnlyListInfoRow ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InfoRow>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InfoRow>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InfoRow>> Create_IReadOnlyListInfoRow(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InfoRow>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InfoRow>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InfoRow>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListInfoRowSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InfoRow>, global::MiviRix.Core.Models.InfoRow>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListInfoRowSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InfoRow>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::MiviRix.Core.Models.InfoRow value_i in value)
            {
                InfoRowSerializeHandler(writer, value_i);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for type <code>IReadOnlyList&lt;InstalledProgram&gt;</code>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InstalledProgram>> IReadOnlyListInstalledProgram
        {
            get => _IReadOnlyListInstalledProgram ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InstalledProgram>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InstalledProgram>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InstalledProgram>> Create_IReadOnlyListInstalledProgram(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InstalledProgram>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InstalledProgram>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InstalledProgram>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListInstalledProgramSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InstalledProgram>, global::MiviRix.Core.Models.InstalledProgram>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void IReadOnlyListInstalledProgramSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.InstalledProgram>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::MiviRix.Core.Models.InstalledProgram value_i in value)
            {
                InstalledProgramSerializeHandler(writer, value_i);
            }
            writer.WriteEndArray();
        }
    }
}
#pragma warning restore CS8776
