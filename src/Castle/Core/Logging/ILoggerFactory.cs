namespace Castle.Core.Logging
{
  /// <summary>
  /// Contract that abstracts creation of new loggers
  /// </summary>
  public interface ILoggerFactory
  {
    /// <summary>
    /// Create a new logger instance using the type's name
    /// </summary>
    ILogger Create(System.Type type);

    /// <summary>
    /// Create a new logger instance using the full name
    /// </summary>
    ILogger Create(string name);

   /// <summary>
   /// Create a new logger instance for the provided type.
   /// Log will capture everything with severity above the provided one.
   /// </summary>
   ILogger Create( System.Type type, LoggerLevel level );

   /// <summary>
   /// Create a new logger instance with the provided name.
   /// Log will capture everything with severity above the provided one.
   /// </summary>
   ILogger Create( string name, LoggerLevel level );
  }

    /// <summary>
    /// Severity level.
    /// </summary>
    public enum LoggerLevel
    {
        /// <summary>
        /// Turn off logging
        /// </summary>
        Off,
        /// <summary>
        /// Log only the fatal events
        /// </summary>
        Fatal,
        /// <summary>
        /// Log error and above events severities
        /// </summary>
        Error,
        /// <summary>
        /// Log warn and above events severities
        /// </summary>
        Warn,
        /// <summary>
        /// Log info and above events severities
        /// </summary>
        Info,
        /// <summary>
        /// Log all messages
        /// </summary>
        Debug
    }
}
