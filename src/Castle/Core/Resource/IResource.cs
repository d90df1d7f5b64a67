namespace Castle.Core.Resource
{
  using System;
  using System.IO;
  using System.Text;

  /// <summary>
  /// A parameterless factory, so a stream is opened only when it is invoked. The IResource below is
  /// distinct from Welnevan.AppFwExt.MaterialManager.IResource, which only has a Name. Qualify it by
  /// namespace when both are in scope, or the wrong one may bind.
  /// </summary>
  public delegate Stream StreamFactory();

  /// <summary>
  /// Abstraction over implementation language source resources 
  /// like files or remote http sources.
  /// </summary>
  public interface IResource : IDisposable
  {
    /// <summary>
    /// Returns the file base path.                
    /// </summary>
    /// <value>The relative file path.</value>
    string FileBasePath { get; }

    /// <summary>
    /// Returns a textreader
    /// </summary>
    /// <example>
    /// using(TextReader reader = resource.GetStreamReader())
    /// {
    ///   // do something
    /// }
    /// </example>
    /// <returns>A <see cref="System.IO.TextReader" /> for reading from the resource</returns>
    TextReader GetStreamReader();

    /// <summary>
    /// Returns a textreader
    /// </summary>
    /// <example>
    /// using(TextReader reader = resource.GetStreamReader())
    /// {
    ///   // do something
    /// }
    /// </example>
    /// <param name="encoding"><see cref="Encoding" /> that will be used when constructing the reader.</param>
    /// <returns>A <see cref="System.IO.TextReader" /> for reading from the resource</returns>
    TextReader GetStreamReader(Encoding encoding);

    /// <summary>
    /// Creates a relative resource to the current one.
    /// </summary>
    /// <param name="relativePath">The relative path.</param>
    /// <returns>
    /// A new resource that has path based on the current one.
    /// </returns>
    /// <remarks>
    /// This methods allows the retrieval of relative resources
    /// <para>
    /// c:\project
    /// </para>
    /// <para>
    /// resource.CreateRelative("src\file.cs");
    /// </para>
    /// This method should returns a resource that points to the file 
    /// <para>
    /// c:\project\src\file.cs
    /// </para>
    /// </remarks>
    IResource CreateRelative(string relativePath);
  }
}
