/*
 * Abstract base for per-type XML serializers. Serialize and Deserialize wrap the abstract
 * implementations in debugger push/pop, and Serialize also records the runtime type in the
 * context. Static helpers parse invariant-culture numbers, attach simplified type-name attributes,
 * create instances through a cached constructor plan, and manage reference holders in
 * SerializationContext so a shared object is written as one element. SerializesToAttribute tells
 * SerializationProfile whether to pair a serializer with an attribute wrapper.
 */
namespace Welnevan.AppFwExt.Serialization {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Welnevan.DebugUtils;
    using Welnevan.Serialization.Attributes;

    public abstract class XmlSerializer {
        /// <summary>
        /// A shared empty result returned by the default GetAvailableObjects.
        /// </summary>
        protected static readonly Tuple<object, NodeType>[] NoObjects = new Tuple<object, NodeType>[0];

        /// <summary>
        /// Static cache of constructor plans per type, shared by all serializers. A type with no
        /// usable constructor is never cached, so it throws on every attempt.
        /// </summary>
        private static Dictionary<Type, ConstructorInvocationInfo> _ctrInvocationData = new Dictionary<Type, ConstructorInvocationInfo>();

        public IXmlNodeHolder Serialize(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters) {
            // pObject must be non-null because GetType is called on it.
            Type concreteType = pObject.GetType();
            pContext.Debugger.Push(pNodeName, concreteType.ToString());
            pContext.RememberType(concreteType);
            IXmlNodeHolder holder = this.SerializeImpl(pObject, pContext, pNodeName, pParameters);
            pContext.Debugger.Pop();
            return holder;
        }

        protected abstract IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters);

        public object Deserialize(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters) {
            // Only element nodes have an attribute collection; attribute nodes return null here,
            // so no type is read from them.
            XmlAttribute typeAttr = pNode.Attributes != null ? SpecialNames.GetTypeAttribute(pNode) : null;
            pContext.Debugger.Push(pNode.Name, typeAttr != null ? typeAttr.Value : null);
            var result = this.DeserializeImpl(pNode, pContext, pConcreteType, pParameters);
            pContext.Debugger.Pop();
            return result;
        }

        protected abstract object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters);

        public abstract bool SerializesToAttribute { get; }
        /// <summary>
        /// Returning false keeps the plain attribute form even when the runtime type differs from
        /// the declared field type.
        /// </summary>
        public virtual bool WrapAmbiguousAttributes { get { return true; } }

        public virtual IEnumerable<Tuple<object, NodeType>> GetAvailableObjects(object obj, NodeType nodeType, SerializationContext ctx) {
            return NoObjects;
        }

        public IEnumerable<object> GetChildObjects(object obj, NodeType nodeType, SerializationContext ctx) {
            // Keeps only the pairs tagged NodeType.Child and returns just the objects.
            return this.GetAvailableObjects(obj, nodeType, ctx).Where(t => t.Item2 == NodeType.Child).Select(t => t.Item1);
        }

        private static readonly Regex TypeVersionRemover = 
            new Regex(@"(\[[^,]*?,\s*[^,]*?)(,[^\]]*?)(\])");

        protected internal static bool IsDelegate(Object obj) {
            return obj != null && IsDelegate(obj.GetType());
        }


        protected internal static bool IsDelegate(Type type) {
            // Checks only the direct base type: ordinary delegate types pass, while
            // MulticastDelegate and Delegate themselves do not.
            return type.BaseType == typeof (MulticastDelegate);
        }


        /// <summary>
        /// Parses with the invariant culture so that "1.5" reads the same under any current
        /// culture. Bad input throws FormatException.
        /// </summary>
        protected static double D(string s) { return Double.Parse(s, CultureInfo.InvariantCulture); }
        protected static float F(string s) { return Single.Parse(s, CultureInfo.InvariantCulture); }
        protected static int I(string s) { return Int32.Parse(s, CultureInfo.InvariantCulture); }
        protected static string Format(string s, params object[] pars) { return String.Format(CultureInfo.InvariantCulture, s, pars); }

        protected internal static void AddTypeInfo(SerializationContext pContext, Type concreteType, XmlNode childNode) {
            // Attribute nodes have no Attributes collection, so a type attribute cannot be
            // attached to them.
            if (childNode.Attributes == null) throw new Exception("Something is accidently serialized to an attribute :(");
            var typeAttr = SpecialNames.CreateTypeAttribute(pContext.Document);
            // The simplified name written here is what
            // SerializationProfile.GetTypeBySimplifiedName resolves back into a type.
            var typeName = SimplyfiedTypeName(concreteType);
            typeAttr.Value = typeName;
            childNode.Attributes.Append(typeAttr);
        }


        private class ConstructorInvocationInfo
        {
            private Type _type;
            private object[] _defaultValues;
            private ConstructorInfo _ctrInfo;

            public ConstructorInvocationInfo(Type type)
            {
                _type = type;
                // A parameterless constructor of any visibility leaves _ctrInfo null, so Invoke
                // uses Activator.
                var needsDefault = 
                    GetAllConstructors(type).
                    Any(ctor => ctor.GetParameters().Length == 0);
                // Value types always have an implicit default, so they never need a declared
                // constructor.
                if (!needsDefault && !type.IsValueType)
                {
                    needsDefault =
                        GetAllConstructors(type).
                        Any(ctor => ctor.GetParameters().All(p => p.IsOptional));
                    if (needsDefault)
                    {
                        // Picks the first constructor whose parameters are all optional and passes
                        // their declared defaults. Foo(int a = 3, string b = null) is invoked with
                        // [3, null].
                        _ctrInfo = GetAllConstructors(type).
                            Where(ctor => ctor.GetParameters().All(p => p.IsOptional)).First();
                        _defaultValues = _ctrInfo.GetParameters().
                            Select(p => p.DefaultValue).ToArray();
                    }
                    else
                        throw new Exception(string.Format(
                            "Type {0} has no appropriate constructor for deserialization! (parameterless ctr. or a ctr. with all default values set)",
                            type));
                }

            }

            public object Invoke()
            {
                if (_ctrInfo == null)
                    return Activator.CreateInstance(_type, true);
                return _ctrInfo.Invoke(_defaultValues);
            }
        }

        private static ConstructorInfo[] GetAllConstructors(Type type) {
            return type.GetConstructors((BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
        }

        protected static object CreateInstance(Type pConcreteType) {
            ConstructorInvocationInfo info;
            // The plan is built once per type, so the reflection scan runs only on a type's first
            // deserialization.
            if (!_ctrInvocationData.TryGetValue(pConcreteType, out info))
            {
                info = new ConstructorInvocationInfo(pConcreteType);
                _ctrInvocationData[pConcreteType] = info;
            }
            return info.Invoke();
        }

        protected static RefXmlElementHolder FindOrCreateRefHolder(object pObject, SerializationContext pContext, string pNodeName) {
            Assert.NotNull(pObject);
            // Always creates a fresh element. An existing holder, such as a stub left by an
            // earlier forward reference, takes that element through Unstub; otherwise a new holder
            // is registered for the object.
            var node = pContext.Document.CreateElement(pNodeName);
            var refHolder = pContext[pObject];
            if (refHolder != null)
                refHolder.Unstub(node);
            else {
                refHolder = new RefXmlElementHolder(node, pObject);
                pContext[pObject] = refHolder;
            }
            return refHolder;
        }
        //this code is a bit messy but it helps to avoid downcasting to RefXmlNodeHolder
        //in most of the serializer implementations.
        //Hence, I accepts this ugliness as a cost to avoid
        //hundereds of lines of ugly downcasting code
        internal protected static RefXmlElementHolder PrepareRefResultHolder(object pObject, SerializationContext pContext, string pNodeName) {
            // There are three cases: with no holder, a new element is created and registered; a
            // stub gets a new element; a complete holder keeps its node. Both existing-holder
            // cases call NotifyReferencedTwice, which marks the object as reached more than once.
            var holder = pContext[pObject];
            XmlElement node;
            if (holder == null) {
                node = pContext.Document.CreateElement(pNodeName);
                holder = new RefXmlElementHolder(node, pObject);
                pContext[pObject] = holder;
            }
            else {
                if (holder.IsStub) {
                    node = pContext.Document.CreateElement(pNodeName);
                    holder.Unstub(node);
                }
                else
                    node = holder.Node;
                holder.NotifyReferencedTwice();
            }
            return holder;
        }

        static protected void StoreResultOnNeed(XmlNode pNode, DeserializationContext pContext, Object result) {
            // With an id attribute, the object is stored under that Guid so later references can
            // find it; the Guid constructor throws on a malformed value. Without one, it is stored
            // with no id.
            var idAttr = SpecialNames.GetIdAttribute(pNode);
            if (idAttr != null) {
                Guid referenceId = new Guid(idAttr.Value);
                pContext.StoreObject(result, referenceId);
            }
            else
                pContext.StoreObject(result);
        }


        internal static string SimplyfiedTypeName(Type type)
        {
            // Works from FullName, so nested and generic types keep their full-name form before it
            // is simplified.
            return MiscUtils.GetSimplyfiedTypeName(type.FullName);
        }
    }
}
