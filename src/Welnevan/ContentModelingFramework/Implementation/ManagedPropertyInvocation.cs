namespace Welnevan.ContentModelingFramework.Implementation
{
    using Castle.DynamicProxy;
    using Welnevan.ContentModelingFramework.Utils;
    using System;
    using System.Reflection;

    /// <summary>
    /// abstract as derived classes define the Method and Arguments...
    /// </summary>
    public abstract class ManagedPropertyInvocation : IInvocation
    {
        public IManagedObjectInterceptor Interceptor { get; private set; }
        /// <summary>
        /// Always empty, which is also why the concrete-method getters below just return Method.
        /// </summary>
        public Type[] GenericArguments { get { return Type.EmptyTypes; } }

        public object InvocationTarget { get; private set; }
        public abstract object[] Arguments { get; }
        public PropertyData PropertyData { get; private set; }
        public MethodInfo MethodInvocationTarget { get { return Method; } }
        public object Proxy { get; private set; }
        public object ReturnValue { get; set; }

        public Type TargetType { get; private set; }

        /// <summary>
        /// unused, but could be useful
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public object GetArgumentValue(int index)
        {
            return Arguments[index];
        }

        /// <summary>
        /// No generic methods, so we could cache this on a PropertyData object but for sake of simplicity
        /// </summary>
        /// <returns></returns>
        public MethodInfo GetConcreteMethod()
        {
            return Method;
        }

        /// <summary>
        /// Ib this implementation same as normal method but provided in case we hit a generic method
        /// </summary>
        /// <returns></returns>
        public MethodInfo GetConcreteMethodInvocationTarget()
        {
            return Method;
        }

        /// <summary>
        /// shouldn't be called
        /// </summary>
        public void Proceed()
        {
            // The get and set chains are run by the PropertyData processors. The real accessor is
            // reached only through InvokeMethodOnTarget, so there is no next step to proceed to.
            throw new InvalidOperationException("ManagedPropertyInvocator.Proceed() Must not be called!");
        }

        public abstract MethodInfo Method { get; }
        public virtual void InvokeMethodOnTarget()
        {
            // The accessor is invoked on InvocationTarget rather than Proxy, using whatever
            // Arguments returns at this moment.
            ReturnValue = Method.Invoke(InvocationTarget, Arguments);
        }

        public void SetArgumentValue(int index, object value)
        {
            Arguments[index] = value;
        }

        /// <summary>
        /// Inner class, and each Get and Set is called separately, so init for each.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="proxy"></param>
        /// <param name="interceptor"></param>
        /// <param name="propertyName"></param>
        public void Init(object target, IStaticProxy proxy, IManagedObjectInterceptor interceptor, string propertyName)
        {
            // Init must run before Method, Arguments or ToString are used, because they all read
            // PropertyData. Each instance serves one property of one target.
            Interceptor = interceptor;
            // The property data is looked up by name, so interceptor must not be null.
            PropertyData = interceptor.GetManagedProperyData(propertyName);
            InvocationTarget  = target;
            Proxy = proxy;
        }

        public override string ToString()
        {
            return String.Format("!INVOKE {0} !", Method.Name);
        }

        public static void CreateGetSet<TGet, TSet>(object target, IStaticProxy proxy, IManagedObjectInterceptor interceptor, string propertyName, out TGet customGet, out TSet customSet) where TGet : GetInvocation
                                                                                                                                      where TSet : SetInvocation
        {
            // Activator.CreateInstance<T> needs a public parameterless constructor on both TGet
            // and TSet.
            customGet = Activator.CreateInstance<TGet>();
            customSet = Activator.CreateInstance<TSet>();
            customGet.Init(target, proxy, interceptor, propertyName);
            customSet.Init(target, proxy, interceptor, propertyName);
        }

        public static void CreateGetSet<TGet, TSet>(object target, IStaticProxy proxy, IManagedObjectInterceptor interceptor, string propertyName, out TGet customGet, out TSet customSet, out PropertyData propertyData) where TGet : GetInvocation
                                                                                                                                                                                                      where TSet : SetInvocation
        {
            CreateGetSet(target,proxy,interceptor,propertyName, out customGet, out customSet);
            // Both invocations were initialised with the same interceptor and name, so the get
            // side's PropertyData stands for both.
            propertyData = customGet.PropertyData;
        }
    }
}
