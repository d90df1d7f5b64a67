/*
 * Maps .NET types to XML serializers, turns simplified type names back into types, and keeps a
 * two-way table of named global objects. The constructor first registers the built-in serializers,
 * then builds a static table of simplified type names by scanning loaded assemblies (once per
 * process), then adds the registered serializer types that table lacks. The second constructor
 * also reads per-component versions from an XML holder and applies version-specific serializer
 * overrides, type mappings and legacy deserializers. GetSerializer walks a type's base chain, then
 * its interfaces, and may swap in an attribute-wrapping serializer. Global objects are stored
 * under '#'-prefixed names, and "#null" always stands for null.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using Welnevan.AppFwExt.Serialization.Serializers;
using Welnevan.AppFwExt.Serialization.Serializers.Geometry;
using Welnevan.ContentModelingFramework;
using Welnevan.Math.Geometry;
using Welnevan.Math.LinearAlgebra;
using System.Reflection;
using System.Xml;
using Welnevan.Serialization.Attributes;
using Welnevan.DebugUtils;
using Image=System.Drawing.Image;

namespace Welnevan.AppFwExt.Serialization
{
    public class SerializationProfile
    {
        /// <summary>
        /// Keys are exact types or open generic definitions. Lookups climb the base chain, so an
        /// entry for a base class also covers its subclasses.
        /// </summary>
        private Dictionary<Type, XmlSerializer> mSerializers = new Dictionary<Type, XmlSerializer>();
        /// <summary>
        /// Holds an AttributeWrapperSerializer for each registered serializer that writes to an
        /// attribute. Only RegisterSerializer fills it, which keeps it in step with mSerializers.
        /// </summary>
        private Dictionary<Type, XmlSerializer> mWrapperSerializers = new Dictionary<Type, XmlSerializer>();
        /// <summary>
        /// Maps old or component-specific type names to types. FindType checks it before the
        /// simplified-name table.
        /// </summary>
        protected Dictionary<string, Type> mTypeMappings = new Dictionary<string, Type>();
        /// <summary>
        /// Holds the version read for each component name. GetComponentSerializationVersion uses
        /// the dictionary indexer, so a component with no version attribute throws
        /// KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, Version> mComponentVersions = new Dictionary<string, Version>();

        private Dictionary<string, object> mGlobalNames2Objects = new Dictionary<string, object>();
        /// <summary>
        /// Uses ObjComparer so reference types match by identity rather than by an overridden
        /// Equals.
        /// </summary>
        private Dictionary<object, string> mGlobalObjects2Names = new Dictionary<object, string>(new ObjComparer());
        /// <summary>
        /// Static and shared by every profile, and null until the first constructor builds it.
        /// ExtendSimplifyedTypeMap adds to it per instance, so entries added by one profile remain
        /// for later ones.
        /// </summary>
        private static Dictionary<string, Type> mSimplifiedTypeNames2Types = null;
        /// <summary>
        /// Simple assembly names that GetAssemblies excludes from scanning.
        /// </summary>
        private static HashSet<string> mSkipAssemblies = new HashSet<string>();

        /// <summary>
        /// Value types compare with Equals and hash with their own hash code. Reference types
        /// compare by identity and hash with RuntimeHelpers, so two distinct string instances "a"
        /// are separate keys while two boxed ints 5 are one key.
        /// </summary>
        class ObjComparer : IEqualityComparer<object>
        {
            public bool Equals(object x, object y)
            {
                var type = x.GetType();
                // Objects of different runtime types never match, so a boxed int 1 and a boxed
                // long 1 are different keys.
                if (type != y.GetType()) return false;
                if (type.IsValueType) return x.Equals(y);
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                var type = obj.GetType();
                if (type.IsValueType) return obj.GetHashCode();
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }

        protected static readonly Type TObject = typeof(object);
        protected static readonly Type TCustomSerialzable = typeof (ICustomSerializable);
        protected static readonly Type TEnum = typeof(Enum);
        /// <summary>
        /// One shared instance, returned for every ICustomSerializable type.
        /// </summary>
        private static readonly CustomSerializer CustomSerializer = new CustomSerializer();

        public static bool TracingEnabled = false;

        public SerializationProfile()
        {
            // This must run first because ExtendSimplifyedTypeMap reads the keys of mSerializers.
            // Since the method is virtual, a subclass override runs before the subclass
            // constructor body.
            RegisterBaseSerializers();
            // The name table is built only by the first profile, so assemblies loaded later are
            // never scanned.
            if (mSimplifiedTypeNames2Types == null)
                LoadSimplifiedTypeNames();
            
            ExtendSimplifyedTypeMap();
        }

        void ExtendSimplifyedTypeMap()
        {
            // Existing entries win, so a scanned type keeps its simplified name even when a
            // serializer key shares it.
            foreach (var type in mSerializers.Keys)
            {
                var simpleName = XmlSerializer.SimplyfiedTypeName(type);
                if (!mSimplifiedTypeNames2Types.ContainsKey(simpleName))
                    mSimplifiedTypeNames2Types[simpleName] = type;
            }
        }

        /// <summary>
        /// Calls InvalidateAll before adding the names. The static name table is not rebuilt here,
        /// so names already loaded stay in it.
        /// </summary>
        public static void SkipAssemblies(params string[] names)
        {
            ComponentSerializationMedatada.InvalidateAll();
            mSkipAssemblies.UnionWith(names);
        }

        public SerializationProfile(XmlElement componentsHolder, XmlElement rootObjectElement)
            : this()
        {
            // Runs after this(), so the base serializers already exist and the component overrides
            // replace them.
            OverrideSerializersByComponentInfo(componentsHolder, rootObjectElement);
        }
        
        internal static bool ContainsSerializableTypes(Assembly ass, bool checkUserAssembliesOnly = false)
        {
            // Applies only in user-only mode: it rejects assemblies whose full name starts with
            // System, mscorlib or Microsoft, except names that contain System.Drawing, where the
            // registered Image serializer's type lives.
            bool wrongRoot = checkUserAssembliesOnly && 
                (ass.FullName.StartsWith("System") || 
                ass.FullName.StartsWith("mscorlib") || 
                ass.FullName.StartsWith("Microsoft"))
                && ! ass.FullName.Contains("System.Drawing");
            // An assembly passes only when it is not in the skip list, not dynamic, not the
            // dynamic-method host, not rejected above, and not marked ContainsNoSerializableTypes
            // (inherited attributes count).
            bool toContinue = (!mSkipAssemblies.Contains(ass.GetName().Name) && !ass.IsDynamic && !wrongRoot
                && !ass.FullName.Contains("Anonymously Hosted DynamicMethods Assembly") &&
                ass.GetCustomAttributes(typeof(ContainsNoSerializableTypesAttribute), true).Length == 0);
            return toContinue;
        }

        internal static IEnumerable<Assembly> GetAssemblies(bool userAssembliesOnly = false)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(ass => ContainsSerializableTypes(ass, userAssembliesOnly));
        }

        private static void Trace(string msg)
        {
            if (SerializationProfile.TracingEnabled)
                System.Diagnostics.Trace.WriteLine(msg);
        }

        internal static IEnumerable<Type> GetAllSerializableTypes()
        {
            try
            {
                Trace("getting assemblies...");
                // Called without userAssembliesOnly, so framework assemblies are scanned as well.
                // Their types are dropped later by type name.
                var assemblies = GetAssemblies().ToArray();
                Trace("GOT");
                var lst = new List<Type>();
                foreach (var ass in assemblies)
                {
                    Trace("Checking assembly " + ass.FullName);
                    // GetTypes throws ReflectionTypeLoadException if any type fails to load; the
                    // catch below handles it.
                    lst.AddRange(ass.GetTypes());
                    Trace("CHECKED");
                }
                // Keeps every type whose full name does not start with System, plus System.Drawing
                // types. Where is deferred and runs over the finished list.
                return lst.Where(type => !type.FullName.StartsWith("System") || type.FullName.StartsWith("System.Drawing"));
            }
            catch (ReflectionTypeLoadException e)
            {
                Trace("Type loading failed :(");
                // Loader messages are written only when TracingEnabled is set; the exception is
                // then rethrown.
                foreach (var loaderException in e.LoaderExceptions)
                    Trace(loaderException.Message);
                throw e;
            }
        }
        private static void LoadSimplifiedTypeNames()
        {
            mSimplifiedTypeNames2Types = new Dictionary<string, Type>();
            foreach (var type in GetAllSerializableTypes())
            {
                // A later type with the same simplified name overwrites an earlier one, so
                // assembly enumeration order decides which type wins.
                mSimplifiedTypeNames2Types[XmlSerializer.SimplyfiedTypeName(type)] = type;
            }
        }

        internal static Type GetTypeBySimplifiedName(string name, bool exceptionOnFault = true)
        {
            // Type.GetType handles names it can resolve directly, such as assembly-qualified ones,
            // before the table is consulted.
            var type = Type.GetType(name);
            if (type != null) return type;
            // Only one array rank is handled. "Foo[]" becomes "Foo", which is found and then
            // turned into Foo[] by MakeArrayType. "Foo[][]" is looked up as "Foo[]".
            var isArray = name.EndsWith("[]");
            if(isArray)
                name = name.Remove(name.Length - 2);
            if (!mSimplifiedTypeNames2Types.TryGetValue(name, out type))
            {
                if(exceptionOnFault)
                    throw new SerializationTypeLoadingException(name);
                return null;
            }
            return isArray ? type.MakeArrayType() : type;
        }

        public  Version GetComponentSerializationVersion(string pComponentName)
        {
            // The indexer throws KeyNotFoundException for a component that had no version
            // attribute.
            return mComponentVersions[pComponentName];
        }

        public Type FindType(string name)
        {
            Type type;
            // Mappings take priority. A name found in neither place throws
            // SerializationTypeLoadingException.
            if (mTypeMappings.TryGetValue(name, out type)) return type;
            return GetTypeBySimplifiedName(name);
        }

        static IEnumerable<ComponentSerializationMedatada> EnumerateAllComponentMetadataByTypeNames(IEnumerable<string> typeNames)
        {
            // Each name is resolved through _FindType, which throws on an unknown name. The
            // metadata is then fetched once per distinct assembly.
            return typeNames.Select(tn => _FindType(tn).Assembly).Distinct()
                .Select(ass => ComponentSerializationMedatada.Find(ass.GetName().Name));
        }

        private static Type _FindType(string name)
        {
            // Tries the simplified-name table without throwing, then the legacy names known to
            // component metadata, and throws only when both fail.
            var type = GetTypeBySimplifiedName(name, false);
            if (type == null)
            {
                type = ComponentSerializationMedatada.TryGetTypeByLegacyTypeName(name);
                if (type == null)
                {
                    throw new SerializationTypeLoadingException(name);
                }
            }
            return type;
        }

        protected void OverrideSerializersByComponentInfo(XmlElement componentsHolder, XmlElement rootObjectElement)
        {
            var componentInfos = componentsHolder.SelectNodes("Component");
            // Iterates every known component metadata entry, not the Component nodes present in
            // the holder.
            foreach (var componentMetadata in ComponentSerializationMedatada.All)
            {
                var componentName = componentMetadata.ComponentName;
                var compInfoNode = componentsHolder.SelectSingleNode(string.Format("Component[@name='{0}']", componentName));
                XmlAttribute verAttr = null;
                if (compInfoNode != null)
                {
                    // serializationVersion is preferred and assemblyVersion is the fallback, so
                    // serializationVersion="2.1" gives version 2.1 even when assemblyVersion is
                    // present.
                    verAttr = compInfoNode.Attributes["serializationVersion"];
                    if(verAttr == null)
                        verAttr = compInfoNode.Attributes["assemblyVersion"];
                }
                // Without a version, no overrides or type mappings apply for this component, but
                // legacy deserializers are still checked below.
                if (verAttr != null)
                {
                    // Version's constructor throws on a malformed string such as "abc".
                    var version = new Version(verAttr.Value);
                    mComponentVersions[componentName] = version;
                    var serializerOverrides = componentMetadata.GetOverrides(version);
                    if (serializerOverrides != null)
                    {
                        foreach (var pair in serializerOverrides)
                        {
                            RegisterSerializer(pair.Key, pair.Value);
                        }
                    }
                    foreach (var pair in componentMetadata.TypeMappings)
                    {
                        mTypeMappings[pair.Key] = pair.Value;
                    }
                }

                Version assemblyVersion;
                // Only assemblyVersion is read here, independent of serializationVersion. It can
                // be null, and AppliesOnVersion receives it as is.
                verAttr = compInfoNode != null ? compInfoNode.Attributes["assemblyVersion"] : null;
                assemblyVersion = verAttr != null ? new Version(verAttr.Value) : null;
                foreach (var legacyDeserializerData in componentMetadata.LegacyDeserializers)
                {
                    if (legacyDeserializerData.AppliesOnVersion(assemblyVersion))
                    {
                        // Registered after the overrides, so a legacy deserializer replaces an
                        // override for the same type. Later components also replace earlier ones.
                        RegisterSerializer(legacyDeserializerData.Type, legacyDeserializerData.Deserializer);
                        if (legacyDeserializerData.OldTypeName != null)
                            mTypeMappings[legacyDeserializerData.OldTypeName] = legacyDeserializerData.Type;
                    }
                }
            }
        }

        public XmlSerializer GetSerializer(Type pObjectType, Type pFieldType)
        {
            var result = GetSerializerImpl(pObjectType, mSerializers);
            // The wrapper is used only when the runtime type differs from the declared field type,
            // the serializer writes to an attribute, and the serializer opts into wrapping. The
            // wrapper is found by the same base-chain walk.
            if (pObjectType != pFieldType && result.SerializesToAttribute && result.WrapAmbiguousAttributes)
            {
                return GetSerializerImpl(pObjectType, mWrapperSerializers);
            }
            return result;
        }

        public XmlSerializer GetSerializer(Type pObjectType)
        {
            return GetSerializerImpl(pObjectType, mSerializers);
        }

        private XmlSerializer GetSerializerImpl(Type pObjectType, Dictionary<Type, XmlSerializer> serializers)
        {
            // ICustomSerializable types bypass both tables, so they never get a wrapper.
            if (TCustomSerialzable.IsAssignableFrom(pObjectType))
                return CustomSerializer;
            // A closed generic is looked up by its definition, so List<int> searches List<> and
            // then the base chain of that definition.
            if (pObjectType.IsGenericType)
                pObjectType = pObjectType.GetGenericTypeDefinition();
            XmlSerializer result = null;
            // The loop stops at the first hit, at a null base, or at object. TryGetValue runs for
            // object before the loop stops there, so a class with no closer entry ends on object's
            // DefaultSerializer.
            for (var cls = pObjectType; cls != null && !serializers.TryGetValue(cls, out result) && cls != TObject; cls = cls.BaseType)
            { }
            // A DefaultSerializer result is treated as weak, and the first registered interface in
            // GetInterfaces order wins. For List<int>, the base walk yields DefaultSerializer, and
            // the IList<> interface then yields ListSerializer.
            if (result == null || result.GetType() == typeof(DefaultSerializer)) {
                XmlSerializer res2 = null;
                foreach (var iface in pObjectType.GetInterfaces()) {
                    var t = iface;
                    if (t.IsGenericType)
                        t = t.GetGenericTypeDefinition();
                    if (serializers.TryGetValue(t, out res2)) {
                        break;
                    }
                }
                if (res2 != null)
                    result = res2;
            }
            // Reached only when neither the base chain nor any interface matches, for example an
            // interface type with no entry of its own.
            if (result == null) throw new Exception("Serializer not found for Type " + pObjectType);
            return result;
        }

        public void RegisterSerializer<T>(XmlSerializer serializer)
        {
            RegisterSerializer(typeof (T),serializer);
        }

        public void RegisterSerializer(Type type, XmlSerializer serializer)
        {
            // Replaces any earlier serializer registered for the same type.
            mSerializers[type] = serializer;
            if (serializer.SerializesToAttribute)
            {
                mWrapperSerializers[type] = new AttributeWrapperSerializer(serializer);
            }
        }
        
        public void RegisterGlobalObject(string name, object obj)
        {
            Assert.NotNull(obj);
            // Names are stored with a '#' prefix: RegisterGlobalObject("Root", x) stores "#Root",
            // and the lookup methods expect that prefixed form.
            name = '#' + name;
            mGlobalNames2Objects[name] = obj;
            mGlobalObjects2Names[obj] = name;
        }

        public bool IsGlobalObjectName(string name)
        {
            // "#null" is reserved and always counts as global, even though it is never stored.
            if (name == "#null") return true;
            return mGlobalNames2Objects.ContainsKey(name);
        }

        public bool IsGlobalObject(object obj)
        {
            if (obj == null) return true;
            return mGlobalObjects2Names.ContainsKey(obj);
        }

        public string GetGlobalObjectName(object obj)
        {
            // Returns "#null" for null and null for a non-null object that was never registered.
            if (obj == null) return "#null";
            string result;
            mGlobalObjects2Names.TryGetValue(obj, out result);
            return result;
        }

        public bool TryGetGlobalObject(string name, out object obj)
        {
            if (name == "#null")
            {
                obj = null;
                return true;
            }
            return mGlobalNames2Objects.TryGetValue(name, out obj);
        }

        public bool TrySerializeGlobalObjectInto(XmlElement element, object obj, string attrName, SerializationContext context)
        {
            // Only a null name means "not global"; the method then returns false so the caller
            // serializes the object normally.
            var name = GetGlobalObjectName(obj);
            if (name != null)
            {
                var attr = context.Document.CreateAttribute(attrName);
                attr.Value = name;
                element.Attributes.Append(attr);
                return true;
            }
            return false;
        }

        protected virtual void RegisterBaseSerializers()
        {
            // object gets DefaultSerializer, the final fallback of the base-chain walk. Open
            // generic types below are registered by definition to match the lookup in
            // GetSerializerImpl.
            RegisterSerializer<object>(new DefaultSerializer());
            RegisterSerializer<Type>(new TypeSerializer());
            RegisterSerializer<ManagedObject>(new ManagedObjectSerializer());
            RegisterSerializer<Enum>(new EnumSerializer());
            RegisterSerializer<Guid>(new GuidSerializer());
            RegisterSerializer<string>(new StringSerializer());
            RegisterSerializer<Int64>(new Int64Serializer());
            RegisterSerializer<UInt64>(new UInt64Serializer());
            RegisterSerializer<Int32>(new Int32Serializer());
            RegisterSerializer<UInt32>(new UInt32Serializer());
            RegisterSerializer<Int16>(new Int16Serializer());
            RegisterSerializer<UInt16>(new UInt16Serializer());
            RegisterSerializer<float>(new FloatSerializer());
            RegisterSerializer<double>(new DoubleSerializer());
            RegisterSerializer<bool>(new BooleanSerializer());
            RegisterSerializer(typeof(IList<>), new ListSerializer());
            RegisterSerializer(typeof(Array), new ArraySerializer());
            RegisterSerializer(typeof (IDictionary<,>), new DictionarySerializer());
            RegisterSerializer(typeof(SortedDictionary<,>), new SortedDictionarySerializer());
            RegisterSerializer(typeof(HashSet<>), new HashSetSerializer());
            RegisterSerializer<ObjectDictionary>(new ObjectDictionarySerializer());
            RegisterSerializer<Vect2>(new Vect2Serializer());
            RegisterSerializer<Vect3>(new Vect3Serializer());
            RegisterSerializer<Matrix3x3>(new Matrix3x3Serializer());
            RegisterSerializer<Matrix4x4>(new Matrix4x4Serializer());
            RegisterSerializer<Welnevan.Math.Geometry.SimplePolygon2>(new SimplePolygon2Serializer());
            RegisterSerializer<Welnevan.Math.Geometry.AABB2>(new AABB2Serializer());
            RegisterSerializer<Welnevan.Math.Geometry.AABB3>(new AABB3Serializer());
            RegisterSerializer<Welnevan.Math.Geometry.LineSegment2>(new LineSegment2Serializer());
            RegisterSerializer<Welnevan.Math.Geometry.LineSegment3>(new LineSegment3Serializer());
            RegisterSerializer<Welnevan.Math.Geometry.Line2>(new Line2Serializer());
            RegisterSerializer<Welnevan.Math.Geometry.Arc>(new ArcSerializer());
            RegisterSerializer<Image>(new ImageAttachmentSerializer());
            RegisterSerializer<Byte[]>(new ByteArrayAttachmentSerializer());
        }
    }
}
