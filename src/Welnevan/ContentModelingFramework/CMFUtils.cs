using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Castle.DynamicProxy;
using Welnevan.ContentModelingFramework.Implementation;

namespace Welnevan.ContentModelingFramework
{
    public static class CMFUtils
    {
        /// <summary>
        /// A new managed proxy of T, bound to the library as its container.
        /// </summary>
        public static T CreateUninitialized<T>(Library library)
        {
            return (T)library.GetManager<T>().CreateUninitialized(library);
        }

        public static object CreateGenericInstance(Type genericTypeDefinition, params Type[] typeArguments)
        {
            return Activator.CreateInstance(genericTypeDefinition.MakeGenericType(typeArguments), true);
        }

        public static T DuplicateObject<T>(T obj, Library library)
        {
            return new DuplicationContext(library).Duplicate(obj);
        }

        /// <summary>
        /// Gives every null property whose type has a manager in the library a new object of that
        /// type; with recursive, those objects are filled too, and with overwrite, set properties
        /// are replaced as well. A recursive fill leaves a property null whose type is already
        /// being filled, so a type that links back to itself ends.
        /// </summary>
        public static void FillWithDefaults(IObjectManager manager, IObjectContainer container, object obj, bool recursive, bool overwrite)
        {
            FillWithDefaults(manager, container, obj, recursive, overwrite, new HashSet<Type>());
        }

        private static void FillWithDefaults(IObjectManager manager, IObjectContainer container, object obj, bool recursive, bool overwrite, HashSet<Type> filling)
        {
            filling.Add(manager.ObjectType);
            foreach (var property in manager.PropertyData)
            {
                if (property == manager.IdPropertyData)
                    continue;
                if (!overwrite && property.GetMethod.Invoke(obj, null) != null)
                    continue;

                var propertyManager = manager.Library.GetManager(property.PropertyInfo.PropertyType);
                if (propertyManager == null || !propertyManager.IsObjectManaged || (recursive && filling.Contains(propertyManager.ObjectType)))
                    continue;

                var value = propertyManager.CreateUninitialized(container);
                if (recursive)
                    FillWithDefaults(propertyManager, container, value, true, overwrite, filling);
                property.SetMethod.Invoke(obj, new[] { value });
            }
            filling.Remove(manager.ObjectType);
        }

        /// <summary>
        /// The closed form of openGenericType that type is or derives from, or null.
        /// </summary>
        public static Type GetBoundType(Type type, Type openGenericType)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == openGenericType)
                    return t;
            }
            return null;
        }

        public static IManagedObjectInterceptor GetInterceptor(object obj)
        {
            var accessor = obj as IProxyTargetAccessor;
            if (accessor == null)
                return null;
            return accessor.GetInterceptors().OfType<IManagedObjectInterceptor>().FirstOrDefault();
        }

        /// <summary>
        /// The property that method is the get or set accessor of, or null.
        /// </summary>
        public static PropertyInfo GetPropertyFromMethod(MethodInfo method)
        {
            if (!method.IsSpecialName || !(method.Name.StartsWith("get_") || method.Name.StartsWith("set_")))
                return null;

            var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            return method.DeclaringType.GetProperties(flags).FirstOrDefault(p => p.Name == method.Name.Substring(4));
        }

        public static bool Implements<T>(Type type)
        {
            return typeof(T).IsAssignableFrom(type);
        }

        public static bool IsProxy(object obj)
        {
            return obj is IProxyTargetAccessor;
        }

        /// <summary>
        /// The managed type behind a proxy type; any other type comes back as it is.
        /// </summary>
        public static Type Unproxy(Type type)
        {
            while (type != null && typeof(IProxyTargetAccessor).IsAssignableFrom(type))
                type = type.BaseType;
            return type;
        }

        /// <summary>
        /// True when the file lies in directory or in one of its subdirectories.
        /// </summary>
        public static bool IsInDirectory(DirectoryInfo directory, FileInfo file)
        {
            return IsSameDirectoryOrSubdirectory(directory, file.Directory);
        }

        public static bool IsSameDirectoryOrSubdirectory(DirectoryInfo directory, DirectoryInfo candidate)
        {
            string parent = directory.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string child = candidate.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return child == parent || child.StartsWith(parent + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Writes obj through the manager's XML serializer; without a name the element is named
        /// after the object's type.
        /// </summary>
        public static XObject Serialize(IObjectManager manager, object obj, ManagedSerializationContext ctx, string name, params object[] args)
        {
            return manager.Serialization.CurrentXmlSerializer.Serialize(obj, ctx, name ?? Unproxy(obj.GetType()).Name, args);
        }

        public static string TryGetString(object[] args, int index)
        {
            if (args == null || index < 0 || index >= args.Length)
                return null;
            return args[index] as string;
        }

        /// <summary>
        /// Moves obj to its new id in the cache, if the cache held it under prevId.
        /// </summary>
        public static void ChangeIdOfManagedObject(IObjectCache cache, IObjectManager manager, object obj, string prevId)
        {
            var type = manager.ObjectType;
            if (prevId == null || !ReferenceEquals(cache.GetObject(type, prevId), obj))
                return;

            cache.RemoveObject(type, prevId);
            var newId = manager.GetObjectId(obj);
            if (newId != null)
                cache.StoreObject(type, obj, newId);
        }
    }
}
