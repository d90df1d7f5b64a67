using System.Reflection;
using Castle.DynamicProxy;
using Welnevan.ContentModelingFramework.Implementation;

namespace Welnevan.ContentModelingFramework.Utils
{
    /// <summary>
    /// One read/write property of a managed type with the processor chains that its intercepted
    /// get and set calls run through. The default processors call the target's accessor.
    /// </summary>
    public class PropertyData
    {
        public PropertyInfo PropertyInfo { get; private set; }
        public string PropertyName { get { return PropertyInfo.Name; } }
        public MethodInfo GetMethod { get; private set; }
        public MethodInfo SetMethod { get; private set; }

        /// <summary>
        /// True for a virtual property, whose accessors a proxy can override.
        /// </summary>
        public bool IsInterceptedProperty { get; private set; }

        public IInvocationProcessor GetInvocationProcessor { get; set; }
        public IInvocationProcessor SetInvocationProcessor { get; set; }

        public PropertyData(PropertyInfo property, bool isId)
        {
            PropertyInfo = property;
            GetMethod = property.GetGetMethod(true);
            SetMethod = property.GetSetMethod(true);
            IsInterceptedProperty = GetMethod.IsVirtual && !GetMethod.IsFinal && SetMethod.IsVirtual && !SetMethod.IsFinal;
            GetInvocationProcessor = TargetInvocationProcessor.Instance;
            SetInvocationProcessor = isId ? (IInvocationProcessor)new IdSetProcessor(this) : TargetInvocationProcessor.Instance;
        }

        internal static void ProceedToTarget(IInvocation invocation)
        {
            var managedInvocation = invocation as ManagedPropertyInvocation;
            if (managedInvocation != null)
                managedInvocation.InvokeMethodOnTarget();
            else
                invocation.Proceed();
        }

        private class TargetInvocationProcessor : IInvocationProcessor
        {
            public static readonly TargetInvocationProcessor Instance = new TargetInvocationProcessor();

            public void Process(IInvocation invocation, IManagedObjectInterceptor interceptor)
            {
                ProceedToTarget(invocation);
            }
        }

        /// <summary>
        /// Sets the id on the target, then lets the current container re-key the object.
        /// </summary>
        private class IdSetProcessor : IInvocationProcessor
        {
            private PropertyData _property;

            public IdSetProcessor(PropertyData property)
            {
                _property = property;
            }

            public void Process(IInvocation invocation, IManagedObjectInterceptor interceptor)
            {
                var prevId = (string)_property.GetMethod.Invoke(invocation.InvocationTarget, null);
                ProceedToTarget(invocation);
                var newId = (string)_property.GetMethod.Invoke(invocation.InvocationTarget, null);

                if (prevId != newId && interceptor.CurrentContainer != null)
                    interceptor.CurrentContainer.ObjectIdChanged(interceptor.Manager, invocation.Proxy, prevId);
            }
        }
    }
}
