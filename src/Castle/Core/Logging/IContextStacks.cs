namespace Castle.Core.Logging
{
  /// <summary>
  /// Key based access to contextual logging stacks.
  /// </summary>
  public interface IContextStacks
  {
    /// <summary>
    /// Get-only, so a key's stack cannot be replaced through this indexer.
    /// </summary>
    IContextStack this[string key] { get; }
  }
}
