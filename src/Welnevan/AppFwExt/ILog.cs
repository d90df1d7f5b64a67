/*
 * Declares a logging contract with one format-string method per severity, Error and Warning
 * overloads taking an exception, a Trace method whose level comes from TraceEventType, and Flush.
 */
using System;
using System.Diagnostics;

namespace Welnevan.AppFwExt
{
  public interface ILog
  {
    void Trace(TraceEventType eventType, string msg, params object[] args);

    void Debug(string msg, params object[] args);

    void Warning(string msg, params object[] args);

    void Info(string msg, params object[] args);

    void Error(string msg, params object[] args);

    void Error(Exception ex, string msg, params object[] args);

    void Error(Exception ex);

    void Warning(Exception ex, string msg, params object[] args);

    void Warning(Exception ex);

    void Flush();
  }
}
