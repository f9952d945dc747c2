#nullable enable

namespace MiviRix.Core.Serialization
{
    using global::System;
    using global::System.Buffers;
    using global::System.Collections.Generic;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::MiviRix.Core.Models;
    using global::MiviRix.Core.Reports;
    using global::MiviRix.Core.Tools;

    public sealed partial class MiviRixJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CpuTelemetryCtorParamInit()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    Name = "Name",
                    ParameterType = typeof(string),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "TotalLoad",
                    ParameterType = typeof(double?),
                    Position = 1,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "PackageTemperature",
                    ParameterType = typeof(double?),
                    Position = 2,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "TemperatureSource",
                    ParameterType = typeof(string),
                    Position = 3,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "PackagePower",
                    ParameterType = typeof(double?),
                    Position = 4,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "CoreVoltage",
                    ParameterType = typeof(double?),
                    Position = 5,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "AverageClockMhz",
                    ParameterType = typeof(double?),
                    Position = 6,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "MaxClockMhz",
                    ParameterType = typeof(double?),
                    Position = 7,
                    IsNullable = true,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Cores",
                    ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.CoreReading>),
                    Position = 8,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
            };
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.DriveHealth> DriveHealth
        {
            get => _DriveHealth ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.DriveHealth>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Models.DriveHealth));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.DriveHealth> Create_DriveHealth(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Models.DriveHealth>(options, out JsonTypeInfo<global::MiviRix.Core.Models.DriveHealth> jsonTypeInfo))
            {
                JsonConverter converter = ExpandConverter(typeof(global::MiviRix.Core.Models.DriveHealth), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::MiviRix.Core.Models.DriveHealth>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::MiviRix.Core.Models.DriveHealth>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.EventSummary> EventSummary
        {
            get => _EventSummary ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.EventSummary>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Models.EventSummary));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.EventSummary> Create_EventSummary(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Models.EventSummary>(options, out JsonTypeInfo<global::MiviRix.Core.Models.EventSummary> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::MiviRix.Core.Models.EventSummary> objectInfo = new JsonObjectInfoValues<global::MiviRix.Core.Models.EventSummary>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::MiviRix.Core.Models.EventSummary() { Available = (bool)args[0], Days = (int)args[1], BlueScreens = (int)args[2], LastBlueScreen = (global::System.DateTimeOffset?)args[3], LastBlueScreenCode = (string)args[4], UnexpectedShutdowns = (int)args[5], LastUnexpectedShutdown = (global::System.DateTimeOffset?)args[6], DiskErrors = (int)args[7], DiskErrorsCapped = (bool)args[8], LastDiskError = (global::System.DateTimeOffset?)args[9], HardwareErrors = (int)args[10], AppCrashes = (global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, int>>)args[11] },
                    PropertyMetadataInitializer = _ => EventSummaryPropInit(options),
                    ConstructorParameterMetadataInitializer = EventSummaryCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = static (writer, value) => EventSummarySerializeHandler(writer, value),
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::MiviRix.Core.Models.EventSummary>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] EventSummaryPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[12];

            var info0 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).Available,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Available",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("Available", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).Days,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Days",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("Days", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).BlueScreens,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "BlueScreens",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("BlueScreens", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).LastBlueScreen,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastBlueScreen",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("LastBlueScreen", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.DateTimeOffset?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).LastBlueScreenCode,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastBlueScreenCode",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("LastBlueScreenCode", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            var info5 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).UnexpectedShutdowns,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "UnexpectedShutdowns",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("UnexpectedShutdowns", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            var info6 = new JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).LastUnexpectedShutdown,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastUnexpectedShutdown",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("LastUnexpectedShutdown", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.DateTimeOffset?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);

            var info7 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).DiskErrors,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "DiskErrors",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("DiskErrors", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);

            var info8 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).DiskErrorsCapped,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "DiskErrorsCapped",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("DiskErrorsCapped", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);

            var info9 = new JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).LastDiskError,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastDiskError",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("LastDiskError", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.DateTimeOffset?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);

            var info10 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).HardwareErrors,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "HardwareErrors",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("HardwareErrors", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[10] = JsonMetadataServices.CreatePropertyInfo(options, info10);

            var info11 = new JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, int>>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.EventSummary),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.EventSummary)obj).AppCrashes,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AppCrashes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.EventSummary).GetProperty("AppCrashes", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, int>>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[11] = JsonMetadataServices.CreatePropertyInfo(options, info11);
            properties[11].IsGetNullable = false;
            properties[11].IsSetNullable = false;

            return properties;
        }
    }
}
