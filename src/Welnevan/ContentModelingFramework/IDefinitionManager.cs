/*
 * Declares a manager that is itself an IObjectManager and also exposes separate managers for
 * product and parameter objects, plus operations that test cacheability, create empty or real
 * parameter objects, and build products from a definition.
 */
using System.Windows.Forms;
using Welnevan.AppFwExt;
using Welnevan.AppFwExt.Serialization;


namespace Welnevan.ContentModelingFramework
{
  public interface IDefinitionManager : IObjectManager, IRegistratable
  {
    IObjectManager ProductObjectManager { get; }

    IObjectManager ParameterObjectManager { get; }

    bool IsProductCacheable(object definition, object parameters, ICreationContext creationContext);

    object CreateEmptyParameterObject(object definition);

    object TryCreateRealParameterObject(object definition, object maybeProxyParameters, ICreationContext creationContext);

    object CreateProductObject(object definition, object parameters, ICreationContext creationContext);
  }
}
