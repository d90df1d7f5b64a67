/*
 * Works out a manager's facts about its object type in two stages: the constructor reads the
 * type's attributes, and Init2 builds a name-keyed table of the type's read/write properties and
 * picks the id property. GetObjectId and OnAttachedToDocument go through that id property, so
 * before Init2 has run they return null or do nothing. ProcessInvocation maps an intercepted
 * accessor back to its property in the same table and hands it to that property's get or set
 * processor chain. Any call whose property is not in the table proceeds unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Castle.DynamicProxy;
using Welnevan.ContentModelingFramework.Implementation;
using Welnevan.ContentModelingFramework.Utils;

namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// Reads what a manager needs to know about its object type from the type's attributes and
    /// properties, and runs intercepted property calls.
    /// </summary>
    internal class TypeStalker
    {
        /// <summary>
        /// Keyed by property name, so once a name is in the table, a later property of the same
        /// name returned by GetProperties is skipped.
        /// </summary>
        private Dictionary<string, PropertyData> _properties = new Dictionary<string, PropertyData>();
        /// <summary>
        /// Null when the type lacks the attribute; OnAttachedToDocument then returns at once.
        /// </summary>
        private IdDefinedByDocumentNameAttribute _idByDocumentName;

        public IObjectManager Manager { get; private set; }
        public bool IsTypeManaged { get; private set; }
        public bool IsTypeDuplicatable { get; private set; }
        public bool EnableStaticProxy { get; private set; }
        public PropertyData IdPropertyData { get; private set; }

        public IEnumerable<PropertyData> ManagedProperties
        {
            get { return _properties.Values; }
        }

        public TypeStalker(IObjectManager manager)
        {
            Manager = manager;
            var type = manager.ObjectType;

            // A NonManaged attribute outweighs Managed, so a type carrying both, directly or
            // through inheritance, is not managed.
            IsTypeManaged = type.IsDefined(typeof(ManagedAttribute), true) && !type.IsDefined(typeof(NonManagedAttribute), true);
            // Decided by implementing the interface, not by an attribute.
            IsTypeDuplicatable = typeof(IDuplicatable).IsAssignableFrom(type);
            EnableStaticProxy = type.IsDefined(typeof(EnableStaticProxyGenerationAttribute), true);
            _idByDocumentName = (IdDefinedByDocumentNameAttribute)type.GetCustomAttributes(typeof(IdDefinedByDocumentNameAttribute), true).FirstOrDefault();
        }

        /// <summary>
        /// Collects the read/write properties not marked NonManaged; the one marked Id holds the
        /// object's id.
        /// </summary>
        public void Init2()
        {
            // NonPublic is included, so properties with private or protected accessors are
            // collected as well.
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var property in Manager.ObjectType.GetProperties(flags))
            {
                // Indexers, properties lacking either accessor (a private accessor still counts)
                // and NonManaged properties are left out.
                if (_properties.ContainsKey(property.Name) || property.GetIndexParameters().Length > 0
                    || property.GetGetMethod(true) == null || property.GetSetMethod(true) == null
                    || Attribute.IsDefined(property, typeof(NonManagedAttribute), true))
                    continue;

                bool isId = Attribute.IsDefined(property, typeof(IdAttribute), true);
                var data = new PropertyData(property, isId);
                _properties[property.Name] = data;

                // Only the first [Id] property found becomes the id property. Any later [Id]
                // property still gets an id set processor, because PropertyData picks the
                // processor from isId alone.
                if (isId && IdPropertyData == null)
                    IdPropertyData = data;
            }
        }

        public PropertyData GetPropertyData(string propertyName)
        {
            PropertyData data;
            // TryGetValue leaves data null on a miss, so an unknown or skipped property yields
            // null.
            _properties.TryGetValue(propertyName, out data);
            return data;
        }

        public PropertyData GetPropertyData(PropertyInfo property)
        {
            return GetPropertyData(property.Name);
        }

        public string GetObjectId(object obj)
        {
            if (IdPropertyData == null)
                return null;
            // The id property's value is cast straight to string.
            return (string)IdPropertyData.GetMethod.Invoke(obj, null);
        }

        /// <summary>
        /// An [IdDefinedByDocumentName] type takes its id from the document's file name.
        /// </summary>
        public void OnAttachedToDocument(object obj, ManagedDocument document)
        {
            if (document == null || _idByDocumentName == null || IdPropertyData == null || document.FileInfo == null)
                return;

            // For a file named "Hero.xml" the id is "Hero", or "Hero.xml" when IncludeExtension is
            // set.
            string id = _idByDocumentName.IncludeExtension ? document.FileName : Path.GetFileNameWithoutExtension(document.FileName);
            IdPropertyData.SetMethod.Invoke(obj, new object[] { id });
        }

        /// <summary>
        /// Runs the property's get or set chain; a set is then reported as a property change.
        /// </summary>
        public void ProcessInvocation(IInvocation invocation, IManagedObjectInterceptor interceptor)
        {
            var property = CMFUtils.GetPropertyFromMethod(invocation.Method);
            var data = property == null ? null : GetPropertyData(property);
            // Ordinary methods and accessors of properties that are not in the table run as if no
            // interceptor were present.
            if (data == null)
            {
                invocation.Proceed();
                return;
            }

            // Only the "get_" prefix selects the get chain; every other accessor of a collected
            // property takes the set path.
            if (invocation.Method.Name.StartsWith("get_"))
            {
                data.GetInvocationProcessor.Process(invocation, interceptor);
            }
            else
            {
                data.SetInvocationProcessor.Process(invocation, interceptor);
                // Raised after every set chain returns, whether or not the value actually changed.
                interceptor.NotifyPropertyChanged(data.PropertyName);
            }
        }
    }
}
