#pragma warning disable CS8669 // https://github.com/dotnet/roslyn/issues/80749
#pragma warning disable CS1591 // Disable warning for missing XML comments
#pragma warning disable CS0162 // Disable warning for unreachable code, should it be generated in a branch that will never be reached
#nullable enable annotations

namespace MiviRix.Core.Serialization
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    public sealed partial class MiviRixJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private void EventSummarySerializeHandler(Utf8JsonWriter writer, global::MiviRix.Core.Models.EventSummary? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteBoolean(PropName_available, value.Available);
            writer.WriteNumber(PropName_days, value.Days);
            writer.WriteNumber(PropName_blueScreens, value.BlueScreens);
            System.Nullable<global::System.DateTimeOffset> __value_LastBlueScreen = value.LastBlueScreen;
            if (__value_LastBlueScreen != null)
            {
                writer.WritePropertyName(PropName_lastBlueScreen);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_LastBlueScreen, NullableDateTimeOffset);
            }
            string? __value_LastBlueScreenCode = value.LastBlueScreenCode;
            if (__value_LastBlueScreenCode != null)
            {
                writer.WriteString(PropName_lastBlueScreenCode, __value_LastBlueScreenCode);
            }
            writer.WriteNumber(PropName_unexpectedShutdowns, value.UnexpectedShutdowns);
            System.Nullable<global::System.DateTimeOffset> __value_LastUnexpectedShutdown = value.LastUnexpectedShutdown;
            if (__value_LastUnexpectedShutdown != null)
            {
                writer.WritePropertyName(PropName_lastUnexpectedShutdown);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_LastUnexpectedShutdown, NullableDateTimeOffset);
            }
            writer.WriteNumber(PropName_diskErrors, value.DiskErrors);
            writer.WriteBoolean(PropName_diskErrorsCapped, value.DiskErrorsCapped);
            System.Nullable<global::System.DateTimeOffset> __value_LastDiskError = value.LastDiskError;
            if (__value_LastDiskError != null)
            {
                writer.WritePropertyName(PropName_lastDiskError);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_LastDiskError, NullableDateTimeOffset);
            }
            writer.WriteNumber(PropName_hardwareErrors, value.HardwareErrors);
            global::System.Collections.Generic.IReadOnlyList<(string, int)> __value_AppCrashes = value.AppCrashes;
            if (__value_AppCrashes != null)
            {
                writer.WritePropertyName(PropName_appCrashes);
                IReadOnlyListValueTupleStringInt32SerializeHandler(writer, __value_AppCrashes);
            }

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] EventSummaryCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Available",
                ParameterType = typeof(bool),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Days",
                ParameterType = typeof(int),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BlueScreens",
                ParameterType = typeof(int),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LastBlueScreen",
                ParameterType = typeof(global::System.Nullable<global::System.DateTimeOffset>),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LastBlueScreenCode",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "UnexpectedShutdowns",
                ParameterType = typeof(int),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LastUnexpectedShutdown",
                ParameterType = typeof(global::System.Nullable<global::System.DateTimeOffset>),
                Position = 6,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DiskErrors",
                ParameterType = typeof(int),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DiskErrorsCapped",
                ParameterType = typeof(bool),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LastDiskError",
                ParameterType = typeof(global::System.Nullable<global::System.DateTimeOffset>),
                Position = 9,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "HardwareErrors",
                ParameterType = typeof(int),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AppCrashes",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<(string, int)>),
                Position = 11,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        public JsonTypeInfo<global::MiviRix.Core.Models.GpuSpecs> GpuSpecs { get => _GpuSpecs ??= (JsonTypeInfo<global::MiviRix.Core.Models.GpuSpecs>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Models.GpuSpecs)); }

        private JsonTypeInfo<global::MiviRix.Core.Models.GpuSpecs> Create_GpuSpecs(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Models.GpuSpecs>(options, out JsonTypeInfo<global::MiviRix.Core.Models.GpuSpecs>? jsonTypeInfo))
            {
                JsonObjectInfoValues<global::MiviRix.Core.Models.GpuSpecs> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new MiviRix.Core.Models.GpuSpecs
                    {
                        Name = (string)args[0],
                        Vendor = (string)args[1],
                        BoardPartner = (string)args[2],
                        DriverVersion = (string)args[3],
                        DriverDate = (global::System.Nullable<global::System.DateTimeOffset>)args[4],
                        MemoryGb = (global::System.Nullable<double>)args[5],
                        Resolution = (string)args[6],
                        RefreshRateHz = (global::System.Nullable<int>)args[7],
                    },
                    PropertyMetadataInitializer = _ => GpuSpecsPropInit(options),
                    ConstructorParameterMetadataInitializer = GpuSpecsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(MiviRix.Core.Models.GpuSpecs).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = GpuSpecsSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::MiviRix.Core.Models.GpuSpecs>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] GpuSpecsPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[8];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.GpuSpecs),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.GpuSpecs)obj).Name,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(MiviRix.Core.Models.GpuSpecs).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.GpuSpecs),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.GpuSpecs)obj).Vendor,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Vendor",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(MiviRix.Core.Models.GpuSpecs).GetProperty("Vendor", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.GpuSpecs),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.GpuSpecs)obj).BoardPartner,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BoardPartner",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(MiviRix.Core.Models.GpuSpecs).GetProperty("BoardPartner", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.GpuSpecs),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.GpuSpecs)obj).DriverVersion,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DriverVersion",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(MiviRix.Core.Models.GpuSpecs).GetProperty("DriverVersion", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            var info4 = new JsonPropertyInfoValues<global::System.Nullable<global::System.DateTimeOffset>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.GpuSpecs),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.GpuSpecs)obj).DriverDate,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DriverDate",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(MiviRix.Core.Models.GpuSpecs).GetProperty("DriverDate", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.Nullable<global::System.DateTimeOffset>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.DateTimeOffset>>(options, info4);

            var info5 = new JsonPropertyInfoValues<global::System.Nullable<double>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.GpuSpecs),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.GpuSpecs)obj).MemoryGb,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MemoryGb",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(MiviRix.Core.Models.GpuSpecs).GetProperty("MemoryGb", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.Nullable<double>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<double>>(options, info5);

            var info6 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.GpuSpecs),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.GpuSpecs)obj).Resolution,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Resolution",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(MiviRix.Core.Models.GpuSpecs).GetProperty("Resolution", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<string>(options, info6);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            var info7 = new JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.GpuSpecs),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.GpuSpecs)obj).RefreshRateHz,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RefreshRateHz",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(MiviRix.Core.Models.GpuSpecs).GetProperty("RefreshRateHz", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<int>>(options, info7);

            return properties;
        }

        private void GpuSpecsSerializeHandler(Utf8JsonWriter writer, global::MiviRix.Core.Models.GpuSpecs? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();

            string? __value_Name = value.Name;
            if (__value_Name != null)
            {
                writer.WriteString(PropName_name, __value_Name);
            }

            string? __value_Vendor = value.Vendor;
            if (__value_Vendor != null)
            {
                writer.WriteString(PropName_vendor, __value_Vendor);
            }

            string? __value_BoardPartner = value.BoardPartner;
            if (__value_BoardPartner != null)
            {
                writer.WriteString(PropName_boardPartner, __value_BoardPartner);
            }

            string? __value_DriverVersion = value.DriverVersion;
            if (__value_DriverVersion != null)
            {
                writer.WriteString(PropName_driverVersion, __value_DriverVersion);
            }
            System.Nullable<global::System.DateTimeOffset> __value_DriverDate = value.DriverDate;
            if (__value_DriverDate != null)
            {
                writer.WritePropertyName(PropName_driverDate);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_DriverDate, NullableDateTimeOffset);
            }
            System.Nullable<double> __value_MemoryGb = value.MemoryGb;
            if (__value_MemoryGb != null)
            {
                writer.WritePropertyName(PropName_memoryGb);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_MemoryGb, NullableDouble);
            }

            string? __value_Resolution = value.Resolution;
            if (__value_Resolution != null)
            {
                writer.WriteString(PropName_resolution, __value_Resolution);
            }
            System.Nullable<int> __value_RefreshRateHz = value.RefreshRateHz;
            if (__value_RefreshRateHz != null)
            {
                writer.WritePropertyName(PropName_refreshRateHz);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_RefreshRateHz, NullableInt32);
            }

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] GpuSpecsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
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
                Name = "Vendor",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BoardPartner",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DriverVersion",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DriverDate",
                ParameterType = typeof(global::System.Nullable<global::System.DateTimeOffset>),
                Position = 4,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "MemoryGb",
                ParameterType = typeof(global::System.Nullable<double>),
                Position = 5,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Resolution",
                ParameterType = typeof(string),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "RefreshRateHz",
                ParameterType = typeof(global::System.Nullable<int>),
                Position = 7,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };
        public JsonTypeInfo<global::MiviRix.Core.Models.GpuTelemetry> GpuTelemetry { get => _GpuTelemetry ??= (JsonTypeInfo<global::MiviRix.Core.Models.GpuTelemetry>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Models.GpuTelemetry)); }

        private JsonTypeInfo<global::MiviRix.Core.Models.GpuTelemetry> Create_GpuTelemetry(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Models.GpuTelemetry>(options, out JsonTypeInfo<global::MiviRix.Core.Models.GpuTelemetry>? jsonTypeInfo))
            {
                JsonObjectInfoValues<global::MiviRix.Core.Models.GpuTelemetry> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new MiviRix.Core.Models.GpuTelemetry
                    {
                        Name = (string)args[0],
                        Vendor = (string)args[1],
                        CoreLoad = (global::System.Nullable<double>)args[2],
                        Temperature = (global::System.Nullable<double>)args[3],
                        HotSpotTemperature = (global::System.Nullable<double>)args[4],
                        CoreClockMhz = (global::System.Nullable<double>)args[5],
                        MemoryClockMhz = (global::System.Nullable<double>)args[6],
                        Power = (global::System.Nullable<double>)args[7],
                        FanRpm = (global::System.Nullable<double>)args[8],
                        MemoryUsedMb = (global::System.Nullable<double>)args[9],
                        MemoryTotalMb = (global::System.Nullable<double>)args[10],
                    },
                    PropertyMetadataInitializer = _ => GpuTelemetryPropInit(options),
                    ConstructorParameterMetadataInitializer = GpuTelemetryCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(MiviRix.Core.Models.GpuTelemetry).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = GpuTelemetrySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::MiviRix.Core.Models.GpuTelemetry>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS9113
#pragma warning restore CS0649
#pragma warning restore CS0169
#pragma warning restore SYSLIB1220
#pragma warning restore CS8669
#pragma warning restore IDE0059 // https://github.com/dotnet/roslyn/issues/79168
#pragma warning restore IDE1006 // https://github.com/dotnet/roslyn/issues/79792
