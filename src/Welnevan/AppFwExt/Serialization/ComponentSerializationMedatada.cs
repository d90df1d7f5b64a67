/*
 * Builds and caches, per component name, the serialization settings that an assembly carries in an
 * embedded XML resource, together with its legacy deserializer data. Before each lookup, Find and
 * All refill a static cache from SerializationProfile.GetAssemblies, constructing one instance per
 * assembly that has a file location. Each constructor reads the resource, collects per-version
 * serializer overrides, and records old type names in two maps: its own, and a static one shared
 * by all components that TryGetTypeByLegacyTypeName reads. CreateXmlNodeForSerializationFile then
 * describes a component as an element for a serialization file.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;

namespace Welnevan.AppFwExt.Serialization
{
    /// <summary>
    /// Provides a parsed and flattened representation of 
    /// a xml metadata file of the add-in.
    /// </summary>
    class ComponentSerializationMedatada
    {
        /// <summary>
        /// Keyed by component name, which may come from the resource rather than the assembly name,
        /// so when two assemblies resolve to the same component name only the later one is kept.
        /// </summary>
        private static Dictionary<string, ComponentSerializationMedatada> mAllMetadata = new Dictionary<string, ComponentSerializationMedatada>();
        private string mComponentName;
        private Version mSerializationVersion;
        /// <summary>
        /// Shared across all components: a later mapping of the same old type name replaces an
        /// earlier one, and InvalidateAll does not clear it.
        /// </summary>
        private static Dictionary<string, Type> mAllLegacyTypeMappings = new Dictionary<string, Type>();
        private Dictionary<string, Type> mLegacyTypeMappings = new Dictionary<string, Type>();

        public string ComponentName { get { return mComponentName; } }
        public Version SerializationVersion { get { return mSerializationVersion; } }
        public Assembly Assembly { get; private set; }
        public Version AssemblyVersion { get { return Assembly.GetName().Version; } }
        /// <summary>
        /// Last write time of the assembly file, written later into the buildTime attribute.
        /// </summary>
        internal DateTime BuildTime;

        internal static void InvalidateAll()
        {
            // Setting null makes the next InitAllInfosOnNeed start from an empty dictionary, which
            // drops components whose assemblies are no longer returned.
            mAllMetadata = null;
        }

        private static void InitAllInfosOnNeed()
        {
            // The rebuild below runs on every call, not only after invalidation, so each Find or
            // All creates fresh instances that replace the earlier ones.
            if (mAllMetadata == null)
                mAllMetadata = new Dictionary<string, ComponentSerializationMedatada>();

            ComponentSerializationMedatada newMetadata;
            foreach (Assembly a in SerializationProfile.GetAssemblies(true))
            {
                // Assemblies with no file location are skipped because the constructor reads the
                // file's last write time.
                if (!String.IsNullOrEmpty(a.Location))
                {
                    newMetadata = new ComponentSerializationMedatada(a);
                    mAllMetadata[newMetadata.ComponentName] = newMetadata;
                }
            }
        }


        /// <summary>
        /// Overrides keyed by the serializationVersion of each OverrideDefaults element; each value
        /// maps a resolved type to a serializer instance.
        /// </summary>
        private Dictionary<Version, Dictionary<Type, XmlSerializer>> mOverridenSerializers = new Dictionary<Version, Dictionary<Type, XmlSerializer>>();

        /// <summary>
        /// NEVER CALL MANUALLY TO INIT, as this is done automatically during access operations.
        /// To get an instance of this class, use find method, which in turn
        /// itself always calls this constructor.
        /// </summary>
        /// <param name="assembly"></param>
        public ComponentSerializationMedatada(Assembly assembly)
        {
            Assembly = assembly;
            this.BuildTime = System.IO.File.GetLastWriteTime(assembly.Location);

            // The resource name is matched case-insensitively as a substring and only the first
            // match is read; if none matches, SerializationVersion stays null and no overrides
            // exist.
            string resName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.ToLower().Contains("serializationmetadata.xml"));

            // Set before ReadXmlMetadata so that a componentName attribute in the resource can
            // replace the assembly name.
            mComponentName = Assembly.GetName().Name;

            if (resName != null)
                using (Stream s = assembly.GetManifestResourceStream(resName))
                    ReadXmlMetadata(s);

            // Materialized once, so LegacyDeserializers enumerates the same data on every call.
            _legacyDeserializerDataCollection = LegacyDeserializerData.FindAll(assembly).ToArray();

            foreach (var lt in _legacyDeserializerDataCollection)
            {
                // Entries without an old type name add no mapping but still appear in
                // LegacyDeserializers.
                if (lt.OldTypeName != null)
                {
                    mLegacyTypeMappings[lt.OldTypeName] = lt.Type;
                    mAllLegacyTypeMappings[lt.OldTypeName] = lt.Type;
                }
            }
        }

        public static ComponentSerializationMedatada Find(string pComponentName)
        {
            InitAllInfosOnNeed();
            ComponentSerializationMedatada metadata;
            // Returns null for an unknown component name.
            mAllMetadata.TryGetValue(pComponentName, out metadata);
            return metadata;
        }

        public static IEnumerable<ComponentSerializationMedatada> All
        {
            get
            {
                InitAllInfosOnNeed();
                return mAllMetadata.Values;
            }
        }

        /// <summary>
        /// Returns a mapping object (name -> serializer) for the given version.
        /// </summary>
        /// <param name="pVersion"></param>
        /// <returns>NULL if version not found</returns>
        public IDictionary<Type, XmlSerializer> GetOverrides(Version pVersion)
        {
            Dictionary<Type, XmlSerializer> newMapping;
            // Lookup uses Version equality, so "1.0" and "1.0.0" are different keys.
            if (mOverridenSerializers.TryGetValue(pVersion, out newMapping))
            {
                return newMapping;
            }
            return null;
        }

        internal IDictionary<string, Type> TypeMappings
        {
            get
            {
                return mLegacyTypeMappings;
            }
        }

        internal static Type TryGetTypeByLegacyTypeName(string typeName)
        {
            Type result;
            // Returns null when no constructed component has mapped the name; the map fills only
            // as instances are built.
            mAllLegacyTypeMappings.TryGetValue(typeName, out result);
            return result;
        }

        private void ReadXmlMetadata(Stream pXmlStream)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, external entities and DTDs are not fetched.
            document.XmlResolver = null;
            document.Load(pXmlStream);

            var componentNameAttribute = document.DocumentElement.Attributes["componentName"];
            if (componentNameAttribute != null)
            {
                mComponentName = componentNameAttribute.Value;
            }

            // The root's serializationVersion attribute is required; without it the indexer
            // returns null and reading Value throws.
            mSerializationVersion = new Version(document.DocumentElement.Attributes["serializationVersion"].Value);

            XmlNodeList overrideRoots = document.DocumentElement.SelectNodes("OverrideDefaults");
            foreach (XmlElement overrideRoot in overrideRoots)
            {
                Version newSerializationVersion = new Version(overrideRoot.Attributes["serializationVersion"].Value);
                XmlNodeList serializerNodes = overrideRoot.SelectNodes("Type");

                var newSerializerMapping = new Dictionary<Type, XmlSerializer>();

                foreach (XmlElement typeNode in serializerNodes)
                {
                    string typeName = typeNode.Attributes["name"].Value;
                    var mappedTypeAttribute = typeNode.Attributes["mappedType"];
                    // With mappedType, name is an old type name: the serializer is keyed by the
                    // mapped type and name is recorded as an alias. Example: name="OldShape"
                    // mappedType="Shape" maps OldShape to Shape and stores the serializer under
                    // Shape.
                    Type type = mappedTypeAttribute != null ?
                        SerializationProfile.GetTypeBySimplifiedName(mappedTypeAttribute.Value, true)
                        : SerializationProfile.GetTypeBySimplifiedName(typeName, true);


                    if (mappedTypeAttribute != null)
                    {
                        mLegacyTypeMappings[typeName] = type;
                        mAllLegacyTypeMappings[typeName] = type;
                    }

                    string serializerName = typeNode.Attributes["serializer"].Value;

                    // The serializer type needs a public parameterless constructor, and each Type
                    // element gets its own instance.
                    XmlSerializer serializer = (XmlSerializer)Activator.CreateInstance(SerializationProfile.GetTypeBySimplifiedName(serializerName, true));

                    newSerializerMapping[type] = serializer;
                }

                // A repeated serializationVersion replaces the map of the earlier block.
                mOverridenSerializers[newSerializationVersion] = newSerializerMapping;
            }
        }

        private LegacyDeserializerData[] _legacyDeserializerDataCollection;

        internal IEnumerable<LegacyDeserializerData> LegacyDeserializers
        {
            get { return _legacyDeserializerDataCollection; }
        }

        public XmlElement CreateXmlNodeForSerializationFile(XmlDocument document)
        {
            // The element is created in the given document but not appended; the caller places it.
            XmlElement root = document.CreateElement("Component");

            XmlAttribute compNameAttribut = document.CreateAttribute("name");
            compNameAttribut.Value = ComponentName;
            root.Attributes.Append(compNameAttribut);

            XmlAttribute assemblyVersionAttribute = document.CreateAttribute("assemblyVersion");
            assemblyVersionAttribute.Value = AssemblyVersion.ToString();
            root.Attributes.Append(assemblyVersionAttribute);

            // Omitted when the assembly has no metadata resource.
            if (mSerializationVersion != null)
            {
                XmlAttribute serVersionAttribute;
                serVersionAttribute = document.CreateAttribute("serializationVersion");
                serVersionAttribute.Value = mSerializationVersion.ToString();
                root.Attributes.Append(serVersionAttribute);
            }

            XmlAttribute buildTimeAttribute = document.CreateAttribute("buildTime");
            // Invariant culture keeps the timestamp format independent of the machine's locale.
            buildTimeAttribute.Value = this.BuildTime.ToString(CultureInfo.InvariantCulture);
            root.Attributes.Append(buildTimeAttribute);

            return root;
        }
    }
}
