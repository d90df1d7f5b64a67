/*
 * A manager that acts as the definition itself: every IDefinitionManager call ignores its
 * definition argument and lets the typed protected virtuals decide. The product and parameter
 * managers are plain ObjectManagers built for TProduct and TParameters. There is no empty
 * parameter object, so that call always throws.
 */
namespace Welnevan.ContentModelingFramework
{
    public abstract class StaticDefinitionManager<TParameters, TProduct> :
        ObjectManager, IDefinitionManager
        where TParameters : class
        where TProduct : class
    {
        public IObjectManager ProductObjectManager
        {
            get;
            private set;
        }

        public IObjectManager ParameterObjectManager
        {
            get;
            private set;
        }

        public StaticDefinitionManager()
            : base (typeof(StaticDefinitionManager<TParameters, TProduct>))
        {
            ProductObjectManager = new ObjectManager(typeof(TProduct));
            ParameterObjectManager = new ObjectManager(typeof(TParameters));
        }

        protected virtual TParameters TryCreateRealParameterObject(object maybeParameters, ICreationContext creationContext)
        {
            // Any value that is not a TParameters, including null, yields null.
            return maybeParameters as TParameters;
        }

        protected virtual TProduct CreateProductObject(TParameters parameters, ICreationContext creationContext)
        {
            return CreateProductObject(parameters);
        }

        protected virtual TProduct CreateProductObject(TParameters parameters)
        {
            // Reached only when a subclass overrides neither CreateProductObject overload.
            throw new DefinitionImplementationException(this.GetType());
        }

        protected virtual bool IsProductCacheable(TParameters parameters, ICreationContext creationContext)
        {
            return CMFUtils.Implements<IDuplicatable>(typeof(TProduct));
        }

        #region IDefinitionManager members

        object IDefinitionManager.CreateEmptyParameterObject(object definition)
        {
            throw new CMFException("StaticDefinitionManager.CreateEmptyParameterObject() called", null);
        }

        object IDefinitionManager.TryCreateRealParameterObject(object definition, object maybeParameters, ICreationContext creationContext)
        {
            return TryCreateRealParameterObject(maybeParameters, creationContext);
        }

        object IDefinitionManager.CreateProductObject(object definition, object parameters, ICreationContext creationContext)
        {
            return CreateProductObject((TParameters)parameters, creationContext);
        }

        bool IDefinitionManager.IsProductCacheable(object definition, object parameters, ICreationContext creationContext)
        {
            return IsProductCacheable((TParameters)parameters, creationContext);
        }

        #endregion

        public override string ToString()
        {
            // Prints the runtime type's name, so a subclass shows its own class name instead of
            // the base format "[Name Manager]".
            return GetType().Name;
        }
    }
}
