namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// Caller state handed through to definitions while they build a product.
    /// </summary>
    public interface ICreationContext
    {
    }
}
