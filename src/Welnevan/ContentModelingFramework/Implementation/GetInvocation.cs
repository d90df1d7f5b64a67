namespace Welnevan.ContentModelingFramework.Implementation
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The get chain must leave its result in ReturnValue. DoGet casts it to T, so a mismatched
    /// type, or null with a value-type T, throws.
    /// </summary>
    public class GetInvocation : ManagedPropertyInvocation
    {
        /// <summary>
        /// A getter takes no arguments, so one shared zero-length array serves every get.
        /// </summary>
        protected static readonly object[] EmptyArgs = new object[0];

        public override MethodInfo Method
        {
            get
            {
                 // Read on every access, so Init must have set PropertyData first.
                 return PropertyData.GetMethod;
            }
        }

        public override object[] Arguments
        {
            get { return EmptyArgs; }
        }

        /// <summary>
        /// call from interceptor - jsut process jsut like sit was called
        /// proceed automatically back to proxy...
        /// </summary>
        /// <exception cref="InvalidCastException">If ReturnValue.Value is not of type T</exception>
        /// <typeparam name="T">Same type as the Property.Value</typeparam>
        /// <returns>Result of custom get</returns>
        public virtual T DoGet<T>()
        {
            // We don't allow customm getter to call the base get to prevent recursion
            PropertyData.GetInvocationProcessor.Process(this, Interceptor); // do chain of customM for custom getter
            // Return Value updated iin custom get 
            return (T)ReturnValue;
        }

    }
}
