namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// Marks what a Library takes through Register: managed types, managers, definitions and
    /// static proxies.
    /// </summary>
    public interface IRegistratable
    {
    }
}
