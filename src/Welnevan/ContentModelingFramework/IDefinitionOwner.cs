namespace Welnevan.ContentModelingFramework
{
  /// <summary>
  /// An object that exposes the definition it was created from
  /// </summary>
  public interface IDefinitionOwner
  {
    /// <summary>
    /// Typed as object, so callers cast to the definition type they expect.
    /// </summary>
    object Definition { get; }
  }
}
