namespace MiviRix.Core.Serialization
{
    using global::System;
    using global::System.Buffers;
    using global::System.Collections.Generic;
    using global::System.Collections.Immutable;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Dynamic;
    using global::System.Linq;
    using global::System.Net;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Nodes;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;
    using global::MiviRix.Core.Maintenance;
    using global::MiviRix.Core.Models;
    using global::MiviRix.Core.Reports;
    using global::MiviRix.Core.Tools;

    public sealed partial class MiviRixJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SpeedTestResultPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[10];

            var info19 = new JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Tools.SpeedTestResult),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Tools.SpeedTestResult)obj).Date,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Date",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.SpeedTestResult).GetProperty("Date", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info19);

            var property20 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Tools.SpeedTestResult),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Tools.SpeedTestResult)obj).Server,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Server",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.SpeedTestResult).GetProperty("Server", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, property20);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info24 = new JsonPropertyInfoValues<double?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Tools.SpeedTestResult),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Tools.SpeedTestResult)obj).PingMinMs,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PingMinMs",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.SpeedTestResult).GetProperty("PingMinMs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<double?>(options, info24);

            var info25 = new JsonPropertyInfoValues<double?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Tools.SpeedTestResult),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Tools.SpeedTestResult)obj).PingAvgMs,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PingAvgMs",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.SpeedTestResult).GetProperty("PingAvgMs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<double?>(options, info25);

            var info26 = new JsonPropertyInfoValues<double?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Tools.SpeedTestResult),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Tools.SpeedTestResult)obj).PingMaxMs,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PingMaxMs",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.SpeedTestResult).GetProperty("PingMaxMs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<double?>(options, info26);

            var info27 = new JsonPropertyInfoValues<double?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Tools.SpeedTestResult),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Tools.SpeedTestResult)obj).JitterMs,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "JitterMs",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.SpeedTestResult).GetProperty("JitterMs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<double?>(options, info27);

            var property28 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Tools.SpeedTestResult),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Tools.SpeedTestResult)obj).LossPercent,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LossPercent",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.SpeedTestResult).GetProperty("LossPercent", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<double>(options, property28);

            var info29 = new JsonPropertyInfoValues<double?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Tools.SpeedTestResult),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Tools.SpeedTestResult)obj).DownloadMbps,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DownloadMbps",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.SpeedTestResult).GetProperty("DownloadMbps", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo<double?>(options, info29);

            var info30 = new JsonPropertyInfoValues<double?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Tools.SpeedTestResult),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Tools.SpeedTestResult)obj).UploadMbps,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UploadMbps",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.SpeedTestResult).GetProperty("UploadMbps", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo<double?>(options, info30);

            var property31 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Tools.SpeedTestResult),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Tools.SpeedTestResult)obj).Error,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Error",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.SpeedTestResult).GetProperty("Error", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo<string>(options, property31);
            properties[9].IsGetNullable = false;
            properties[9].IsSetNullable = false;

            return properties;
        }

        private void SpeedTestResultSerializeHandler(Utf8JsonWriter writer, global::MiviRix.Core.Tools.SpeedTestResult? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            var __value_Date = value.Date;
            writer.WriteString(PropName_date, __value_Date);
            var __value_Server = value.Server;
            if (__value_Server != null)
            {
                writer.WriteString(PropName_server, __value_Server);
            }

            var __value_PingMinMs = value.PingMinMs;
            if (__value_PingMinMs.HasValue)
            {
                writer.WritePropertyName(PropName_pingMinMs);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_PingMinMs, NullableDouble);
            }

            var __value_PingAvgMs = value.PingAvgMs;
            if (__value_PingAvgMs.HasValue)
            {
                writer.WritePropertyName(PropName_pingAvgMs);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_PingAvgMs, NullableDouble);
            }

            var __value_PingMaxMs = value.PingMaxMs;
            if (__value_PingMaxMs.HasValue)
            {
                writer.WritePropertyName(PropName_pingMaxMs);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_PingMaxMs, NullableDouble);
            }

            var __value_JitterMs = value.JitterMs;
            if (__value_JitterMs.HasValue)
            {
                writer.WritePropertyName(PropName_jitterMs);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_JitterMs, NullableDouble);
            }

            var __value_LossPercent = value.LossPercent;
            writer.WriteNumber(PropName_lossPercent, __value_LossPercent);

            var __value_DownloadMbps = value.DownloadMbps;
            if (__value_DownloadMbps.HasValue)
            {
                writer.WritePropertyName(PropName_downloadMbps);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_DownloadMbps, NullableDouble);
            }

            var __value_UploadMbps = value.UploadMbps;
            if (__value_UploadMbps.HasValue)
            {
                writer.WritePropertyName(PropName_uploadMbps);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_UploadMbps, NullableDouble);
            }

            var __value_Error = value.Error;
            if (__value_Error != null)
            {
                writer.WriteString(PropName_error, __value_Error);
            }

            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] SpeedTestResultCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "Date",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new JsonParameterInfoValues
            {
                Name = "Server",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new JsonParameterInfoValues
            {
                Name = "PingMinMs",
                ParameterType = typeof(double?),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true,
            },

            new JsonParameterInfoValues
            {
                Name = "PingAvgMs",
                ParameterType = typeof(double?),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true,
            },

            new JsonParameterInfoValues
            {
                Name = "PingMaxMs",
                ParameterType = typeof(double?),
                Position = 4,
                IsNullable = true,
                IsMemberInitializer = true,
            },

            new JsonParameterInfoValues
            {
                Name = "JitterMs",
                ParameterType = typeof(double?),
                Position = 5,
                IsNullable = true,
                IsMemberInitializer = true,
            },

            new JsonParameterInfoValues
            {
                Name = "LossPercent",
                ParameterType = typeof(double),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },

            new JsonParameterInfoValues
            {
                Name = "DownloadMbps",
                ParameterType = typeof(double?),
                Position = 7,
                IsNullable = true,
                IsMemberInitializer = true,
            },

            new JsonParameterInfoValues
            {
                Name = "UploadMbps",
                ParameterType = typeof(double?),
                Position = 8,
                IsNullable = true,
                IsMemberInitializer = true,
            },

            new JsonParameterInfoValues
            {
                Name = "Error",
                ParameterType = typeof(string),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        public JsonTypeInfo<global::MiviRix.Core.Tools.StressTestResult> StressTestResult => _StressTestResult ??= (JsonTypeInfo<global::MiviRix.Core.Tools.StressTestResult>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Tools.StressTestResult));
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Tools.StressTestResult> Create_StressTestResult(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Tools.StressTestResult>(options, out JsonTypeInfo<global::MiviRix.Core.Tools.StressTestResult> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::MiviRix.Core.Tools.StressTestResult>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::MiviRix.Core.Tools.StressTestResult
                    {
                        StartedAt = (global::System.DateTimeOffset)args[0],
                        Duration = (global::System.TimeSpan)args[1],
                        Threads = (int)args[2],
                        Completed = (bool)args[3],
                        Score = (double)args[4],
                        ScorePerThread = (double)args[5],
                        MaxTemperature = (double?)args[6],
                        StartTemperature = (double?)args[7],
                        MaxPower = (double?)args[8],
                        AverageClockMhz = (double?)args[9],
                        MinClockUnderLoadMhz = (double?)args[10],
                        ThermalThrottlingSuspected = (bool)args[11],
                        Verdict = (string)args[12],
                    },

                    PropertyMetadataInitializer = _ => StressTestResultPropInit(options),
                    ConstructorParameterMetadataInitializer = StressTestResultCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::MiviRix.Core.Tools.StressTestResult).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = StressTestResultSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::MiviRix.Core.Tools.StressTestResult>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
