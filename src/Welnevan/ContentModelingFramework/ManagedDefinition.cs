/*
 * Base classes for managed definitions that build product objects, either from a separate
 * parameter object or from nothing but the definition. Each class implements
 * IManagedDefinitionObject explicitly and forwards to protected virtual members, so a subclass
 * overrides only the typed methods. Product creation falls from the context overload to the
 * parameterless overload, which throws unless overridden. DefinitionId is the parameter object of
 * definitions without parameters and carries only the definition's id.
 */
namespace Welnevan.ContentModelingFramework
{
    public abstract class ManagedDefinition<TParameters, TProduct> : ManagedObject, IManagedDefinitionObject
        where TParameters : class
        where TProduct : class
    {
        protected abstract TParameters CreateEmptyParameterObject();

        protected virtual TParameters TryCreateRealParameterObject(object maybeProxyParameters, ICreationContext creationContext)
        {
            // The default yields null for any input.
            return null;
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

        /// <summary>
        /// By default a product may be cached only if its type implements IDuplicatable, so a
        /// cached product can be handed out as a copy.
        /// </summary>
        protected virtual bool IsProductCacheable(TParameters parameters, ICreationContext creationContext)
        {
            return CMFUtils.Implements<IDuplicatable>(typeof(TProduct));
        }

        object IManagedDefinitionObject.CreateEmptyParameterObject(string id)
        {
            // The id is ignored, and every call returns a fresh empty parameter object from the
            // subclass.
            return CreateEmptyParameterObject();
        }

        object IManagedDefinitionObject.TryCreateRealParameterObject(string id, object maybeProxyParameters, ICreationContext creationContext)
        {
            return TryCreateRealParameterObject(maybeProxyParameters, creationContext);
        }

        object IManagedDefinitionObject.CreateProductObject(object parameters, ICreationContext creationContext)
        {
            // The cast throws InvalidCastException when parameters is not a TParameters; null
            // passes through.
            return CreateProductObject((TParameters)parameters, creationContext);
        }

        bool IManagedDefinitionObject.IsProductCacheable(object parameters, ICreationContext creationContext)
        {
            return IsProductCacheable((TParameters)parameters, creationContext);
        }
    }

    /// <summary>
    /// Value object: two ids are equal when their strings are equal. The hash mixes in the type's
    /// hash, so it differs from the bare string's hash. Duplicate returns an equal new instance and
    /// does not use the context.
    /// </summary>
    internal sealed class DefinitionId : IDuplicatable
    {
        public string Value
        {
            get;
            private set;
        }

        public DefinitionId(string value)
        {
            this.Value = value;
        }

        public override bool Equals(object obj)
        {
            DefinitionId other = obj as DefinitionId;
            return other != null && this.Value == other.Value;
        }

        public override int GetHashCode()
        {
            return HashCodeUtil.Hash(typeof(DefinitionId).GetHashCode(), this.Value);
        }

        public object Duplicate(DuplicationContext ctx)
        {
            return new DefinitionId(this.Value);
        }

        public override string ToString()
        {
            return string.Format("[ID={0}]", this.Value);
        }
    }


    public abstract class ManagedDefinition<TProduct> : ManagedObject, IManagedDefinitionObject
        where TProduct : class
    {
        protected virtual TProduct CreateProductObject(ICreationContext creationContext)
        {
            return CreateProductObject();
        }

        protected virtual TProduct CreateProductObject()
        {
            throw new DefinitionImplementationException(this.GetType());
        }

        protected virtual bool IsProductCacheable(ICreationContext creationContext)
        {
            return CMFUtils.Implements<IDuplicatable>(typeof(TProduct));
        }


        #region phase out

        object IManagedDefinitionObject.CreateEmptyParameterObject(string id)
        {
            // A parameterless definition uses its own id, wrapped in a DefinitionId, as its
            // parameter object. This matches DefinitionManager.GetParameterType.
            return new DefinitionId(id);
        }

        object IManagedDefinitionObject.TryCreateRealParameterObject(string id, object maybeParameters, ICreationContext creationContext)
        {
            // These definitions have no parameters to convert, so this path always throws.
            throw new CMFException("TryCreateRealParameterObject called for a parameterless definition", null);
        }

        object IManagedDefinitionObject.CreateProductObject(object parameters, ICreationContext creationContext)
        {
            // The parameters argument is ignored; the product depends only on the definition and
            // the creation context.
            return CreateProductObject(creationContext);
        }

        bool IManagedDefinitionObject.IsProductCacheable(object parameters, ICreationContext creationContext)
        {
            return IsProductCacheable(creationContext);
        }

        #endregion
    }
}
