namespace Castle.Core.Logging
{
  /// <summary>
  /// Extended interface for logger which can actually
  /// support contextual logging information.
  /// </summary>
  public interface IExtendedLogger : ILogger
  {
    /// <summary>
    /// Shared by all threads; ThreadProperties and ThreadStacks are scoped per thread.
    /// </summary>
    IContextProperties GlobalProperties { get; }

    IContextProperties ThreadProperties { get; }

    IContextStacks ThreadStacks { get; }
  }

  /// <summary>
  /// These overloads hide ILoggerFactory's same-signature members, returning IExtendedLogger
  /// instead.
  /// </summary>
  public interface IExtendedLoggerFactory : ILoggerFactory
  {
    IExtendedLogger Create(System.Type type);

    IExtendedLogger Create(string name);

    IExtendedLogger Create(System.Type type, LoggerLevel level);

    IExtendedLogger Create(string name, LoggerLevel level);
  }
}
