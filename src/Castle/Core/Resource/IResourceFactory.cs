namespace Castle.Core.Resource
{
  /// <summary>
  /// Allows for external resource types to be added to resource loading engine.
  /// </summary>
  public interface IResourceFactory
  {
    /// <summary>
    /// Returns a value indicating whether the specified
    /// uri scheme is supported or not.
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <returns><c>true</c> if the specified uri scheme is supported; otherwise, <c>false</c>.</returns>
    bool Accept(CustomUri uri);

    /// <summary>
    /// Creates the specified resource.
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <returns>
    /// A resource
    /// </returns>
    IResource Create(CustomUri uri);

    /// <summary>
    /// Creates the specified resource 
    /// </summary>
    /// <param name="uri">The uri.</param>
    /// <param name="basePath">A base resource path, that can be used
    /// for resolving a relative path location</param>
    /// <returns>A resource
    /// </returns>
    IResource Create(CustomUri uri, string basePath);
  }
}
