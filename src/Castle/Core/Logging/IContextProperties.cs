namespace Castle.Core.Logging
{
  /// <summary>
  /// Key based access to contextual logging properties.
  /// </summary>
  public interface IContextProperties
  {
    /// <summary>
    /// Values are typed as object, so any type may be stored under a key.
    /// </summary>
    object this[string key] { get; set; }
  }
}
