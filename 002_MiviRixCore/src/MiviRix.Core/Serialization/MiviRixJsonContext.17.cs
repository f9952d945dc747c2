/*
 * Supplies System.Text.Json metadata for the ProblemDriver and SecurityStatus models as part of
 * the MiviRixJsonContext partial class. Each Create_ method first checks whether the options
 * supply a runtime converter for the type. If they do not, it builds a JsonObjectInfoValues
 * description that combines a constructor delegate, property and constructor-parameter
 * initializers and a direct write handler. That description is turned into a JsonTypeInfo that is
 * stamped with this context as its resolver. The public SecurityStatus property reaches that
 * metadata through the options and caches it in a field.
 */
#pragma warning disable CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
namespace MiviRix.Core.Serialization
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;
    using global::MiviRix.Core.Maintenance;
    using global::MiviRix.Core.Models;
    using global::MiviRix.Core.Reports;
    using global::MiviRix.Core.Tools;

    public sealed partial class MiviRixJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Returns the ProblemDriver contract, either from a runtime converter or from the object
        /// description assembled below.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.ProblemDriver> Create_ProblemDriver(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the options hold a converter for ProblemDriver added at runtime, that path
            // yields the type info and none of the object metadata below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Models.ProblemDriver>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.ProblemDriver> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::MiviRix.Core.Models.ProblemDriver> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::MiviRix.Core.Models.ProblemDriver>()
                {
                    // No parameterless creator is given, so reading JSON always goes through the
                    // three-argument constructor. The args slots 0, 1 and 2 are Name, Code and
                    // Description, matching the positions declared in ProblemDriverCtorParamInit.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::MiviRix.Core.Models.ProblemDriver((string)args[0], (int)args[1], (string)args[2]),
                    PropertyMetadataInitializer = _ => ProblemDriverPropInit(options),
                    ConstructorParameterMetadataInitializer = ProblemDriverCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.ProblemDriver).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[]{typeof(string), typeof(int), typeof(string)}, null),
                    SerializeHandler = ProblemDriverSerializeHandler
                };

                // CreateObjectInfo joins the options and the description into the live contract;
                // the initializers above run on demand, not here.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null value leaves number handling to whatever the options specify rather than
                // overriding it for this type.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches, so even converter-backed metadata reports this context as the
            // resolver it came from.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the three property descriptors in declaration order; they are used for writing
        /// and for matching JSON members to constructor parameters.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ProblemDriverPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                // The properties are init-only, so the setter throws; values reach the object only
                // through the constructor arguments.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.ProblemDriver),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.ProblemDriver)obj).Name,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.ProblemDriver).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            // Name is flagged non-nullable for both get and set, which the serializer can enforce
            // when nullable annotations are respected.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int> info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.ProblemDriver),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.ProblemDriver)obj).Code,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Code",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.ProblemDriver).GetProperty("Code", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null)
            };
            // Code is an int and cannot hold null, so no nullability flags are set for it.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info1);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::MiviRix.Core.Models.ProblemDriver),
                Converter = null,
                Getter = static obj => ((global::MiviRix.Core.Models.ProblemDriver)obj).Description,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Description",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.ProblemDriver).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            // Description gets the same non-nullable flags as Name.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Writes a ProblemDriver straight to the writer without going through the property
        /// metadata, using the property-name fields of the context.
        /// </summary>
        private void ProblemDriverSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::MiviRix.Core.Models.ProblemDriver value)
        {
            // A null instance becomes a JSON null literal instead of an empty object.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The type pattern fails for null, so a null Name drops the member from the output.
            // For example, Name null, Code 5 and Description "x" produce an object with only the
            // code and description entries.
            if (value.Name is string nameValue)
            {
                writer.WriteString(PropName_name, nameValue);
            }

            // Code is always written, because an int has no null case to skip.
            writer.WriteNumber(PropName_code, value.Code);

            // Description follows the same rule as Name: it is omitted when null, never written as
            // null.
            if (value.Description is string descriptionValue)
            {
                writer.WriteString(PropName_description, descriptionValue);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the constructor parameters. Name matching and Position tie each JSON member to
        /// the args slot that the constructor delegate reads.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ProblemDriverCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                // Position 0 must stay aligned with args[0] in the creator lambda; reordering one
                // without the other casts the wrong value.
                Name = "Name",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Code",
                ParameterType = typeof(int),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                // None of the three parameters has a default value, and all are marked
                // non-nullable.
                Name = "Description",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            }
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.SecurityStatus> SecurityStatus
        {
            // The first read asks the options for the metadata and stores it in _SecurityStatus,
            // and later reads return the cached instance. Because ??= assigns only when the field
            // is null, a racing first read can at most repeat the lookup.
            get => _SecurityStatus ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.SecurityStatus>)Options.GetTypeInfo(typeof(global::MiviRix.Core.Models.SecurityStatus));
        }

        /// <summary>
        /// Same shape as Create_ProblemDriver, but for a model filled through init-only properties
        /// instead of constructor parameters.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.SecurityStatus> Create_SecurityStatus(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MiviRix.Core.Models.SecurityStatus>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::MiviRix.Core.Models.SecurityStatus> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::MiviRix.Core.Models.SecurityStatus> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::MiviRix.Core.Models.SecurityStatus>()
                {
                    // There is again no parameterless creator, so deserialization is routed
                    // through the argument-array delegate below.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::MiviRix.Core.Models.SecurityStatus()
                    {
                        // The delegate calls the empty constructor and uses the 16 args slots as
                        // values for init-only properties. Slot order 0 through 15 must match
                        // SecurityStatusCtorParamInit, and nullable flags such as DefenderEnabled
                        // unbox as bool? so an absent value can stay null.
                        CollectedAt = (global::System.DateTimeOffset)args[0],
                        DefenderAvailable = (bool)args[1],
                        DefenderEnabled = (bool?)args[2],
                        RealTimeProtection = (bool?)args[3],
                        BehaviorMonitor = (bool?)args[4],
                        TamperProtection = (bool?)args[5],
                        DefenderMode = (string)args[6],
                        SignatureAgeDays = (int?)args[7],
                        QuickScanAgeDays = (int?)args[8],
                        AntivirusProducts = (global::System.Collections.Generic.IReadOnlyList<global::MiviRix.Core.Models.AntivirusProduct>)args[9],
                        FirewallProfiles = (global::System.Collections.Generic.IReadOnlyDictionary<string, bool>)args[10],
                        SecureBoot = (bool?)args[11],
                        UacEnabled = (bool?)args[12],
                        RebootPending = (bool?)args[13],
                        ControlledFolderAccess = (bool?)args[14],
                        License = (global::MiviRix.Core.Models.WindowsLicense)args[15]
                    },
                    PropertyMetadataInitializer = _ => SecurityStatusPropInit(options),
                    ConstructorParameterMetadataInitializer = SecurityStatusCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::MiviRix.Core.Models.SecurityStatus).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = SecurityStatusSerializeHandler
                };

                // This builds the contract from the options and the description, with the property
                // and parameter initializers deferred.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Leaving NumberHandling null keeps the options' setting in force for
                // SecurityStatus.
                jsonTypeInfo.NumberHandling = null;
            }

            // Links the result back to this context on both the converter path and the built path
            // before it is returned.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
