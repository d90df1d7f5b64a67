namespace Welnevan.ContentModelingFramework.Implementation
{
    using System.Reflection;

    public class SetInvocation : ManagedPropertyInvocation
    {
        /// <summary>
        /// One array per invocation, so SetArgumentValue in the set chain changes Value.
        /// </summary>
        private readonly object[] _arguments = new object[1];

        public object Value { get { return _arguments[0]; } set { _arguments[0] = value; } }
        public override MethodInfo Method
        {
            get
            {
                return PropertyData.SetMethod;
            }
        }

        public override object[] Arguments
        {
            get { return _arguments; }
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
