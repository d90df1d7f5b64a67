namespace Welnevan.ContentModelingFramework.Implementation
{
    using System.Reflection;

    public class SetInvocation : ManagedPropertyInvocation
    {
        public object Value { get; set; }
        public override MethodInfo Method
        {
            get
            {
                return PropertyData.SetMethod;
            }
        }

        public override object[] Arguments
        {
            // A new one-element array is built from Value on every read.
            get { return new[] { Value }; }
        }

        /// <summary>
        ///  CALLED FROM INTERCEPTOR ONLY
        /// </summary>
        /// <param name="value">val;ie to set the property to</param>
        public virtual void DoSet(object value)
        {
            // Value is stored before the chain runs, so the chain and Arguments see the new value.
            Value = value;
            PropertyData.SetInvocationProcessor.Process(this, Interceptor);

            IStaticProxy baseProxy = (IStaticProxy)Proxy;
            // Proxy must implement IStaticProxy. The notice is raised after every DoSet, whether
            // or not the value changed.
            baseProxy.InvokePropertyChanged(PropertyData.PropertyName);
        }
    }
}
