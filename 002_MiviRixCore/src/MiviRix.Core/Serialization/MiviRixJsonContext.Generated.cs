/*
 * Supplies System.Text.Json contract metadata and fast-path writers for the hardware report types
 * BootInfo, DeviceCategory, DeviceNode and DeviceProperty, under the options listed in the class
 * remarks. Each public JsonTypeInfo property caches the first result of Options.GetTypeInfo for
 * its type. The Create_ methods build object metadata from three pieces: a property-metadata
 * initializer, a constructor-parameter initializer, and a serialize handler that writes the object
 * directly. Reading goes through a parameterized creator because every property setter shown
 * throws, and writing recurses through list handlers, so a category writes its nodes and each node
 * writes its properties.
 */
#pragma warning disable CS0162 // JsonSerializerOptions.UnknownTypeHandling may always evaluate to a constant value after inlining
#pragma warning disable CS0219 // A variable is assigned but never used when no JsonSourceGenerationOptionsAttribute is specified
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#pragma warning disable IL2026 // RequiresUnreferencedCodeAttribute
#pragma warning disable IL3050 // RequiresDynamicCodeAttribute
#pragma warning disable SYSLIB1200 // JsonSerializerContext activation is not supported on this platform
#pragma warning disable SYSLIB1223 // JsonMetadataServices exposes runtime-specific APIs that are not available on this platform
#nullable enable

namespace MiviRix.Core.Serialization
{
    using global::System.CodeDom.Compiler;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    /// <remarks>
    /// <para>The JsonSerializerContext associated with this context can be configured using the <seealso cref="global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute"/>.</para>
    /// <para>The following <seealso cref="global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute"/> settings are being used:</para>
    /// <para>PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = True, WriteIndented = True</para>
    /// </remarks>
    public sealed partial class MiviRixJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
#pragma warning disable SYSLIB1104 // Filter-scoped JsonSourceGenerationOptionsAttribute is ignored for the specified type.
        /// <summary>
        /// Builds the three property descriptors for BootInfo. The array index is the order the
        /// serializer sees, so it must stay aligned with BootInfoCtorParamInit, where LastSeconds,
        /// AverageSeconds and Samples take positions 0, 1 and 2.
        /// </summary>
        private static JsonPropertyInfo[] BootInfoPropInit(JsonSerializerOptions options)
        {
            // The size is fixed at three, one slot per described property. Adding a property means
            // growing this array and adding a matching constructor parameter entry.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

            // LastSeconds is a double?, so the descriptor is typed on Nullable<double>. A null
            // Converter leaves converter lookup to the options, so no custom number format is
            // applied here.
            JsonPropertyInfoValues<global::System.Nullable<double>> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Hardware.BootInfo),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Hardware.BootInfo)obj).LastSeconds,
                Setter = static (obj, value) =>
                {
                    // The property is init-only and cannot be assigned after construction. Reading
                    // therefore never calls this setter: values arrive as constructor arguments
                    // and are applied through the object initializer instead.
                    throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
                },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastSeconds",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.BootInfo).GetProperty("LastSeconds", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Nullable<double>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // CreatePropertyInfo binds the descriptor to these options, which is where the
            // camelCase naming policy and the null-ignore condition are applied.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<double>>(options, info0);

            // AverageSeconds is set up the same way as LastSeconds. Both are nullable, so either
            // can be absent from the JSON without failing the read.
            JsonPropertyInfoValues<global::System.Nullable<double>> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Hardware.BootInfo),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Hardware.BootInfo)obj).AverageSeconds,
                Setter = static (obj, value) =>
                {
                    throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
                },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AverageSeconds",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.BootInfo).GetProperty("AverageSeconds", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Nullable<double>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Unlike the string properties of the other types, the nullable doubles get no
            // IsGetNullable or IsSetNullable overrides, because null is a legal value for them.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<double>>(options, info1);

            // Samples is a plain int, so it cannot be null and is never dropped by the null-ignore
            // rule.
            JsonPropertyInfoValues<int> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Hardware.BootInfo),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Hardware.BootInfo)obj).Samples,
                Setter = static (obj, value) =>
                {
                    throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
                },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Samples",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.BootInfo).GetProperty("Samples", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // This is the last slot, index 2, and it matches Position 2 in the constructor
            // parameter list.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<int>(options, info2);

            return properties;
        }

        /// <summary>
        /// Writes a BootInfo without consulting property metadata, emitting the same shape the
        /// metadata describes. Worked example: LastSeconds null, AverageSeconds 12.5 and Samples 0
        /// give an object holding only averageSeconds 12.5 and samples 0.
        /// </summary>
        private void BootInfoSerializeHandler(Utf8JsonWriter writer, global::MiviRix.Core.Hardware.BootInfo? value)
        {
            // A null BootInfo becomes a JSON null rather than an empty object, so callers reading
            // the output must accept null at this position.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                // The value is copied to a local once so the getter runs a single time for both
                // the null test and the write.
                global::System.Nullable<double> __value_LastSeconds = value.LastSeconds;
                // Skipping null here is how the WhenWritingNull setting is honoured on this fast
                // path. A missing key on read then leaves LastSeconds at its default of null.
                if (__value_LastSeconds is not null)
                {
                    writer.WritePropertyName(PropName_lastSeconds);
                    // The value is written through the NullableDouble type info rather than
                    // WriteNumber, so any converter or number handling configured for double? in
                    // the options still applies.
                    JsonSerializer.Serialize(writer, __value_LastSeconds, NullableDouble);
                }
            }

            {
                global::System.Nullable<double> __value_AverageSeconds = value.AverageSeconds;
                if (__value_AverageSeconds is not null)
                {
                    writer.WritePropertyName(PropName_averageSeconds);
                    // AverageSeconds follows the same null-skipping path as LastSeconds.
                    JsonSerializer.Serialize(writer, __value_AverageSeconds, NullableDouble);
                }
            }

            {
                // Samples is written unconditionally, because an int is never null, so zero
                // samples still appear as 0.
                writer.WriteNumber(PropName_samples, value.Samples);
            }

            // Closes the object opened above. Every early return happens before WriteStartObject,
            // so the writer is never left with an unclosed object.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes how BootInfo is built on read. IsMemberInitializer true means each value is
        /// assigned through an init accessor rather than passed to a real constructor parameter.
        /// </summary>
        private static JsonParameterInfoValues[] BootInfoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Name must equal the CLR property name, not the camelCase JSON name, because it
                // links this parameter to the property descriptor of the same name.
                Name = "LastSeconds",
                ParameterType = typeof(global::System.Nullable<double>),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "AverageSeconds",
                ParameterType = typeof(global::System.Nullable<double>),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Samples",
                ParameterType = typeof(int),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };
#pragma warning restore SYSLIB1104

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
#pragma warning disable SYSLIB1104 // Filter-scoped JsonSourceGenerationOptionsAttribute is ignored for the specified type.
        public JsonTypeInfo<global::MiviRix.Core.Hardware.DeviceCategory> DeviceCategory
        {
            // The first access asks the options for metadata and stores it in the backing field,
            // and later calls reuse it. The cast assumes the options resolve DeviceCategory to a
            // JsonTypeInfo of exactly that type.
            get => _DeviceCategory ??= (JsonTypeInfo<global::MiviRix.Core.Hardware.DeviceCategory>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Hardware.DeviceCategory));
        }

        /// <summary>
        /// Returns the contract for DeviceCategory: either one taken from a converter registered on
        /// the options at runtime, or one built from the metadata below.
        /// </summary>
        private JsonTypeInfo<global::MiviRix.Core.Hardware.DeviceCategory> Create_DeviceCategory(JsonSerializerOptions options)
        {
            // If the options carry a custom converter for DeviceCategory, that converter's type
            // info is used as is, and the creators, initializers and handler below are skipped
            // entirely.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Hardware.DeviceCategory>(options, out JsonTypeInfo<global::MiviRix.Core.Hardware.DeviceCategory> jsonTypeInfo))
            {
                // ObjectCreator is null, so there is no parameterless construction path. The
                // parameterized creator fills Key, Name and Nodes from args[0], args[1] and
                // args[2], indexes that must match the Position values in
                // DeviceCategoryCtorParamInit.
                JsonObjectInfoValues<global::MiviRix.Core.Hardware.DeviceCategory> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::MiviRix.Core.Hardware.DeviceCategory() { Key = (string)args[0], Name = (string)args[1], Nodes = (global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceNode>)args[2] },
                    PropertyMetadataInitializer = _ => DeviceCategoryPropInit(options),
                    ConstructorParameterMetadataInitializer = DeviceCategoryCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.DeviceCategory).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = DeviceCategorySerializeHandler
                };

                // The options are captured here and in the property initializer lambda, so the
                // property descriptors are built against the same options as the object.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::MiviRix.Core.Hardware.DeviceCategory>(options, objectInfo);
                // Number handling is left at its default, so numbers nested in this type are read
                // and written as the options decide.
                jsonTypeInfo.NumberHandling = default;
            }

            // Both paths mark this context as the source of the metadata, including the
            // custom-converter path.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the Key, Name and Nodes descriptors in the order used by the constructor
        /// parameters and by the creator's args indexes.
        /// </summary>
        private static JsonPropertyInfo[] DeviceCategoryPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

            JsonPropertyInfoValues<string> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Hardware.DeviceCategory),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Hardware.DeviceCategory)obj).Key,
                Setter = static (obj, value) =>
                {
                    throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
                },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.DeviceCategory).GetProperty("Key", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Marks Key as non-nullable in both directions. When the options enforce nullable
            // annotations, reading a null Key or writing one through metadata can then be rejected
            // instead of passing silently.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            JsonPropertyInfoValues<string> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Hardware.DeviceCategory),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Hardware.DeviceCategory)obj).Name,
                Setter = static (obj, value) =>
                {
                    throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
                },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.DeviceCategory).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Name receives the same non-nullable marking as Key.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceNode>> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Hardware.DeviceCategory),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Hardware.DeviceCategory)obj).Nodes,
                Setter = static (obj, value) =>
                {
                    throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
                },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Nodes",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.DeviceCategory).GetProperty("Nodes", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceNode>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Nodes is typed as IReadOnlyList of DeviceNode, so reading needs a list type that can
            // stand in for that interface, and writing goes through the list handler.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceNode>>(options, info2);
            // A null Nodes list is declared non-nullable like the strings, even though the
            // fast-path writer below simply skips a null list.
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Writes a DeviceCategory directly. Key and Name are written as JSON strings, and Nodes is
        /// written as an array through a dedicated list handler.
        /// </summary>
        private void DeviceCategorySerializeHandler(Utf8JsonWriter writer, global::MiviRix.Core.Hardware.DeviceCategory? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                // Key is declared non-nullable but is still checked: a null value is omitted
                // rather than written, so a reader can receive a category with no key field.
                string __value_Key = value.Key;
                if (__value_Key is not null)
                {
                    writer.WriteString(PropName_key, __value_Key);
                }
            }

            {
                string __value_Name = value.Name;
                if (__value_Name is not null)
                {
                    // Name is skipped when null in the same way as Key.
                    writer.WriteString(PropName_name, __value_Name);
                }
            }

            {
                // The list reference is read once and reused for both the null test and the write.
                global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceNode> __value_Nodes = value.Nodes;
                if (__value_Nodes is not null)
                {
                    writer.WritePropertyName(PropName_nodes);
                    // The nested list handler is called directly instead of going through
                    // JsonSerializer, which keeps nested device nodes on the fast path.
                    IReadOnlyListDeviceNodeSerializeHandler(writer, __value_Nodes);
                }
            }

            // Closes the category object after all three fields, or after whichever of them were
            // present.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Key, Name and Nodes take positions 0 to 2 and are all marked non-nullable, which lets
        /// nullable-annotation checks on read report a null argument.
        /// </summary>
        private static JsonParameterInfoValues[] DeviceCategoryCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Key",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Nodes",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceNode>),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };
#pragma warning restore SYSLIB1104

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
#pragma warning disable SYSLIB1104 // Filter-scoped JsonSourceGenerationOptionsAttribute is ignored for the specified type.
        public JsonTypeInfo<global::MiviRix.Core.Hardware.DeviceNode> DeviceNode
        {
            // Cached the same way as DeviceCategory: the first call resolves the type info through
            // the options and later calls return the stored value.
            get => _DeviceNode ??= (JsonTypeInfo<global::MiviRix.Core.Hardware.DeviceNode>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Hardware.DeviceNode));
        }

        /// <summary>
        /// Builds the contract for DeviceNode, with the same runtime-converter check as
        /// DeviceCategory.
        /// </summary>
        private JsonTypeInfo<global::MiviRix.Core.Hardware.DeviceNode> Create_DeviceNode(JsonSerializerOptions options)
        {
            // A converter registered for DeviceNode on the options takes over both reading and
            // writing of nodes, including those nested inside categories that go through metadata.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Hardware.DeviceNode>(options, out JsonTypeInfo<global::MiviRix.Core.Hardware.DeviceNode> jsonTypeInfo))
            {
                // The creator maps args[0] to Name, args[1] to Subtitle and args[2] to Properties.
                // Reordering DeviceNodeCtorParamInit without changing these indexes would put
                // values into the wrong properties.
                JsonObjectInfoValues<global::MiviRix.Core.Hardware.DeviceNode> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::MiviRix.Core.Hardware.DeviceNode() { Name = (string)args[0], Subtitle = (string)args[1], Properties = (global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceProperty>)args[2] },
                    PropertyMetadataInitializer = _ => DeviceNodePropInit(options),
                    ConstructorParameterMetadataInitializer = DeviceNodeCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.DeviceNode).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = DeviceNodeSerializeHandler
                };

                // The object info ties the property initializer, constructor parameters and
                // SerializeHandler together under these options.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::MiviRix.Core.Hardware.DeviceNode>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            // Marks this context as the resolver that produced the DeviceNode contract, whichever
            // branch above supplied it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the Name, Subtitle and Properties descriptors for DeviceNode. Index order matches
        /// the constructor parameter positions.
        /// </summary>
        private static JsonPropertyInfo[] DeviceNodePropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

            JsonPropertyInfoValues<string> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Hardware.DeviceNode),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Hardware.DeviceNode)obj).Name,
                Setter = static (obj, value) =>
                {
                    throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
                },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.DeviceNode).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Name on a node is marked non-nullable in both directions, the same as on a category.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            JsonPropertyInfoValues<string> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Hardware.DeviceNode),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Hardware.DeviceNode)obj).Subtitle,
                Setter = static (obj, value) =>
                {
                    throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
                },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Subtitle",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.DeviceNode).GetProperty("Subtitle", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Subtitle is also marked non-nullable, so every string on a node is expected to be
            // present.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceProperty>> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Hardware.DeviceNode),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Hardware.DeviceNode)obj).Properties,
                Setter = static (obj, value) =>
                {
                    throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode.");
                },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Properties",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Hardware.DeviceNode).GetProperty("Properties", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceProperty>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Properties holds DeviceProperty items, so each node's contents are resolved through
            // the DeviceProperty contract.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceProperty>>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Writes a DeviceNode directly. Worked example: a node with Name "CPU", a null Subtitle
        /// and an empty Properties list is written as name "CPU" and properties [], with subtitle
        /// omitted.
        /// </summary>
        private void DeviceNodeSerializeHandler(Utf8JsonWriter writer, global::MiviRix.Core.Hardware.DeviceNode? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                // A null Name is omitted rather than written as null.
                string __value_Name = value.Name;
                if (__value_Name is not null)
                {
                    writer.WriteString(PropName_name, __value_Name);
                }
            }

            {
                string __value_Subtitle = value.Subtitle;
                // A null Subtitle is dropped in the same way, even though the property is marked
                // non-nullable.
                if (__value_Subtitle is not null)
                {
                    writer.WriteString(PropName_subtitle, __value_Subtitle);
                }
            }

            {
                // An empty list is not null, so it is still written as an empty array. Only a null
                // reference removes the field.
                global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceProperty> __value_Properties = value.Properties;
                if (__value_Properties is not null)
                {
                    writer.WritePropertyName(PropName_properties);
                    // Each item is written through the DeviceProperty list handler, which
                    // completes the category, node and property chain of nested writes.
                    IReadOnlyListDevicePropertySerializeHandler(writer, __value_Properties);
                }
            }

            // Closes the node object, matching the WriteStartObject reached only for a non-null
            // node.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Positions 0, 1 and 2 here are exactly the args indexes used by the DeviceNode creator,
        /// and all three parameters are marked non-nullable.
        /// </summary>
        private static JsonParameterInfoValues[] DeviceNodeCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Subtitle",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Properties",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Hardware.DeviceProperty>),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };
#pragma warning restore SYSLIB1104

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
#pragma warning disable SYSLIB1104 // Filter-scoped JsonSourceGenerationOptionsAttribute is ignored for the specified type.
        public JsonTypeInfo<global::MiviRix.Core.Hardware.DeviceProperty> DeviceProperty
        {
            // Cached on first use like the other contract properties. The cast relies on the
            // options returning a JsonTypeInfo of DeviceProperty for this type.
            get => _DeviceProperty ??= (JsonTypeInfo<global::MiviRix.Core.Hardware.DeviceProperty>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Hardware.DeviceProperty));
        }
#pragma warning restore SYSLIB1104
    }
}
#pragma warning restore CS0162
#pragma warning restore CS0219
#pragma warning restore CS1591
#pragma warning restore IL2026
#pragma warning restore IL3050
#pragma warning restore SYSLIB1200
#pragma warning restore SYSLIB1223
#nullable restore
