namespace MiviRix.Core.Serialization
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    public sealed partial class MiviRixJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.CleanupItem> Create_CleanupItem(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Models.CleanupItem>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.CleanupItem> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::MiviRix.Core.Models.CleanupItem> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::MiviRix.Core.Models.CleanupItem>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::MiviRix.Core.Models.CleanupItem((global::System.String)args[0], (global::System.String)args[1], (global::System.Double)args[2], (global::System.Boolean)args[3]),
                    PropertyMetadataInitializer = _ => CleanupItemPropInit(options),
                    ConstructorParameterMetadataInitializer = CleanupItemCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CleanupItem).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, [typeof(global::System.String), typeof(global::System.String), typeof(global::System.Double), typeof(global::System.Boolean)], modifiers: null),
                    SerializeHandler = CleanupItemSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::MiviRix.Core.Models.CleanupItem>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CleanupItemPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.CleanupItem),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.CleanupItem)obj).Name,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CleanupItem).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.String), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.CleanupItem),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.CleanupItem)obj).Path,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Path",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CleanupItem).GetProperty("Path", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.String), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.CleanupItem),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.CleanupItem)obj).SizeMb,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SizeMb",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CleanupItem).GetProperty("SizeMb", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Double), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Double>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.CleanupItem),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.CleanupItem)obj).Approximate,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Approximate",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CleanupItem).GetProperty("Approximate", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Boolean), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info3);

            return properties;
        }

        private void CleanupItemSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::MiviRix.Core.Models.CleanupItem? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                string? propValue = value.Name;
                if (propValue is not null)
                {
                    writer.WriteString(PropName_name, propValue);
                }
            }

            {
                string? propValue = value.Path;
                if (propValue is not null)
                {
                    writer.WriteString(PropName_path, propValue);
                }
            }

            {
                double propValue = value.SizeMb;
                writer.WriteNumber(PropName_sizeMb, propValue);
            }

            {
                bool propValue = value.Approximate;
                writer.WriteBoolean(PropName_approximate, propValue);
            }

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CleanupItemCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Name",
                ParameterType = typeof(global::System.String),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Path",
                ParameterType = typeof(global::System.String),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "SizeMb",
                ParameterType = typeof(global::System.Double),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Approximate",
                ParameterType = typeof(global::System.Boolean),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Gets the JSON-serializable type metadata for <see cref="global::MiviRix.Core.Models.CoreReading"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.CoreReading> CoreReading
        {
            get => _CoreReading ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.CoreReading>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Models.CoreReading));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.CoreReading> Create_CoreReading(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Models.CoreReading>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.CoreReading> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::MiviRix.Core.Models.CoreReading> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::MiviRix.Core.Models.CoreReading>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::MiviRix.Core.Models.CoreReading { Index = (global::System.Int32)args[0], Name = (global::System.String)args[1], Load = (global::System.Nullable<global::System.Double>)args[2], Temperature = (global::System.Nullable<global::System.Double>)args[3], ClockMhz = (global::System.Nullable<global::System.Double>)args[4] },
                    PropertyMetadataInitializer = _ => CoreReadingPropInit(options),
                    ConstructorParameterMetadataInitializer = CoreReadingCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CoreReading).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, [], modifiers: null),
                    SerializeHandler = CoreReadingSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::MiviRix.Core.Models.CoreReading>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoreReadingPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.CoreReading),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.CoreReading)obj).Index,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Index",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CoreReading).GetProperty("Index", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Int32), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.CoreReading),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.CoreReading)obj).Name,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CoreReading).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.String), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Double>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.CoreReading),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.CoreReading)obj).Load,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Load",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CoreReading).GetProperty("Load", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Nullable<global::System.Double>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.Double>>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Double>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.CoreReading),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.CoreReading)obj).Temperature,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Temperature",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CoreReading).GetProperty("Temperature", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Nullable<global::System.Double>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.Double>>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Double>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.CoreReading),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.CoreReading)obj).ClockMhz,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ClockMhz",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CoreReading).GetProperty("ClockMhz", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Nullable<global::System.Double>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.Double>>(options, info4);

            return properties;
        }

        private void CoreReadingSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::MiviRix.Core.Models.CoreReading? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                int propValue = value.Index;
                writer.WriteNumber(PropName_index, propValue);
            }

            {
                string? propValue = value.Name;
                if (propValue is not null)
                {
                    writer.WriteString(PropName_name, propValue);
                }
            }

            {
                double? propValue = value.Load;
                if (propValue != null)
                {
                    writer.WritePropertyName(PropName_load);
                    global::System.Text.Json.JsonSerializer.Serialize(writer, propValue, NullableDouble);
                }
            }

            {
                double? propValue = value.Temperature;
                if (propValue != null)
                {
                    writer.WritePropertyName(PropName_temperature);
                    global::System.Text.Json.JsonSerializer.Serialize(writer, propValue, NullableDouble);
                }
            }

            {
                double? propValue = value.ClockMhz;
                if (propValue != null)
                {
                    writer.WritePropertyName(PropName_clockMhz);
                    global::System.Text.Json.JsonSerializer.Serialize(writer, propValue, NullableDouble);
                }
            }

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CoreReadingCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Index",
                ParameterType = typeof(global::System.Int32),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Name",
                ParameterType = typeof(global::System.String),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Load",
                ParameterType = typeof(global::System.Nullable<global::System.Double>),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Temperature",
                ParameterType = typeof(global::System.Nullable<global::System.Double>),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ClockMhz",
                ParameterType = typeof(global::System.Nullable<global::System.Double>),
                Position = 4,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Gets the JSON-serializable type metadata for <see cref="global::MiviRix.Core.Models.CpuSpecs"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.CpuSpecs> CpuSpecs
        {
            get => _CpuSpecs ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.CpuSpecs>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Models.CpuSpecs));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.CpuSpecs> Create_CpuSpecs(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Models.CpuSpecs>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.CpuSpecs> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::MiviRix.Core.Models.CpuSpecs> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::MiviRix.Core.Models.CpuSpecs>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::MiviRix.Core.Models.CpuSpecs { Name = (global::System.String)args[0], Vendor = (global::System.String)args[1], Socket = (global::System.String)args[2], PhysicalCores = (global::System.Int32)args[3], LogicalProcessors = (global::System.Int32)args[4], Family = (global::System.Int32)args[5], Model = (global::System.Int32)args[6], Stepping = (global::System.Int32)args[7], ExtFamily = (global::System.Int32)args[8], ExtModel = (global::System.Int32)args[9], BaseClockMhz = (global::System.Double)args[10], MaxClockMhz = (global::System.Double)args[11], L2CacheKb = (global::System.Int32)args[12], L3CacheKb = (global::System.Int32)args[13], Architecture = (global::System.String)args[14], Instructions = (global::System.Collections.Generic.IReadOnlyList<global::System.String>)args[15], VirtualizationEnabled = (global::System.Boolean)args[16] },
                    PropertyMetadataInitializer = _ => CpuSpecsPropInit(options),
                    ConstructorParameterMetadataInitializer = CpuSpecsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.CpuSpecs).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, [], modifiers: null),
                    SerializeHandler = CpuSpecsSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::MiviRix.Core.Models.CpuSpecs>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
