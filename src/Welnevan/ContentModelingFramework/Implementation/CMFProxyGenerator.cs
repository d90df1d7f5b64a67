namespace Welnevan.ContentModelingFramework.Implementation
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Reflection;

    using Castle.DynamicProxy;
    using Castle.DynamicProxy.Serialization;
    using Microsoft.CSharp;
    using Welnevan.ContentModelingFramework.Utils;

    /// <summary>
    /// Custom proxy generation 
    /// </summary>
    internal class CMFProxyGenerator : IProxyGenerationHook
    {
        /// <summary>
        /// intercetps property that get/set properties marked w/ PropertyAttribute
        /// </summary>
        private static ProxyGenerator _dynamicProxyGenerator = new ProxyGenerator();

        private IObjectManager _mgr;
        private TypeStalker _stalker;

        /// <summary>
        /// The manager is taken from the stalker once and kept for the life of this generator.
        /// </summary>
        public CMFProxyGenerator(TypeStalker stalker)
        {
            _stalker = stalker;
            _mgr = _stalker.Manager;
        }

        /// <summary>
        /// called by the object manager when constrcuting the proxy as 
        /// all model objects are always proxied
        /// </summary>
        /// <param name="container"></param>
        /// <param name="mgr"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public object CreateProxy(IObjectContainer container, IObjectManagerInternal mgr, object obj)
        {
            //base proxy
            ManagedObjectInterceptor finalInterceptor = new ManagedObjectInterceptor(mgr, container);
            
            // A static proxy type from the library takes precedence. Only when none is given is a
            // Castle class proxy built at runtime.
            Type spType = mgr.Library.GetStaticProxyType(mgr);
            object proxy;
            
            // Proxy version selection
            if (spType != null)
            {
                // On this path the interceptor is handed over through Init, and no PropertyChanged
                // mixin is added.
                proxy = CreateStaticProxy(spType, obj, finalInterceptor);
            }
            else
            {
                // The options carry this generator as the generation hook, so
                // ShouldInterceptMethod decides which members reach finalInterceptor. They also
                // add the PropertyChanged mixin.
                ProxyGenerationOptions options = CreateOptions(finalInterceptor);                
                // The proxy derives from mgr.ObjectType and forwards to obj. The generator is
                // static, so Castle's generated proxy types are cached across all instances.
                proxy = _dynamicProxyGenerator.CreateClassProxyWithTarget(mgr.ObjectType, 
                                                                             obj, 
                                                                             options, 
                                                                             finalInterceptor);
            }

            // Runs on both paths once the proxy exists, so the interceptor always learns both the
            // target and the proxy.
            finalInterceptor.OnProxyCreated(obj, proxy);
            return proxy;
        }

        /// <summary>
        /// Creates the options for the Generator. utility methods for getting proxy with interfaces that aren't directly supported
        /// </summary>
        /// <param name="interceptor"></param>
        /// <returns></returns>
        private ProxyGenerationOptions CreateOptions(ManagedObjectInterceptor interceptor)
        {
            ProxyGenerationOptions options = new ProxyGenerationOptions(this);
            options.AddMixinInstance(interceptor.PropertyChangedMixin);
            return options;
        }

        #region Default Get Set Stuff

        /// <summary>
        /// CActivator.CreateInstance must be a custom callback that takes the target object as an arg
        /// </summary>
        /// <param name="spType"></param>
        /// <param name="target"></param>
        /// <param name="interceptor"></param>
        /// <returns></returns>
        public object CreateStaticProxy(Type spType, object target, IManagedObjectInterceptor interceptor)
        {
            // spType needs a public parameterless constructor and must implement IStaticProxy,
            // otherwise the cast fails.
            IStaticProxy spObj = (IStaticProxy)Activator.CreateInstance(spType);
            spObj.Init(target, interceptor);
            return spObj;
        }

        public void MethodsInspected()
        {
            //nothing
        }

        /// <summary>
        /// Members Castle cannot proxy are ignored without any notice.
        /// </summary>
        public void NonProxyableMemberNotification(Type type, MemberInfo memberInfo)
        {
        }

        /// <summary>
        /// intercepts getter and setter for project atribute deconstructable
        /// </summary>
        /// <param name="type"></param>
        /// <param name="methodInfo"></param>
        /// <returns></returns>
        public bool ShouldInterceptMethod(Type type, MethodInfo methodInfo)
        {
            PropertyInfo pi = CMFUtils.GetPropertyFromMethod(methodInfo);
            // Only accessors of properties whose data is marked intercepted are routed. Every
            // other method calls straight through to the target.
            if (pi == null) return false;
            PropertyData pd = _stalker.GetPropertyData(pi);
            if (pd == null) return false;

            return pd.IsInterceptedProperty;
        }

        #endregion Default Get Set Stuff
    }
}
