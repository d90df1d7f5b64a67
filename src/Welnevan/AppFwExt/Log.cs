/*
 * Sends application log messages through one shared TraceSource, which is created with the default
 * name on first use unless Init ran first. The static methods forward to a lazily created Default
 * instance that has an empty name. Instances from ForClass or Create add a timestamp and their
 * name to each message, then trace through whatever source is current at call time. Calling Init
 * again builds a new source that carries over the old listeners and switch level. Exception
 * overloads build a multi-line text from the whole inner-exception chain, and errors thrown while
 * tracing are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Welnevan.AppFwExt
{
	public class Log : ILog
	{
		/// <summary>
		/// Source name used when the first log call happens before any Init.
		/// </summary>
		public const string DefaultTraceSourceName = "Vendor";
		private static ILog _default;

		/// <summary>
		/// Every instance traces through this field when it logs, so a later Init also redirects
		/// instances that already exist.
		/// </summary>
		private static TraceSource _source = null;

		public static TraceSource Source
		{
			get
			{
				CheckSource();
				return _source;
			}
		}

		/// <summary>
		/// If no source exists yet, CheckSource runs Init here, and Init logs its startup line
		/// through Default before this assignment finishes.
		/// </summary>
		public static ILog Default
		{
			get
			{
				if (_default == null)
				{
					CheckSource();
					_default = Create();
				}
				return _default;
			}
		}

		public static SourceLevels Level
		{
			get
			{
				CheckSource();
				return _source.Switch.Level;
			}
			set
			{
				CheckSource();
				_source.Switch.Level = value;
			}
		}

		private static void NotifyApplicationStarted()
		{
			Info("******** Application started! *********");
		}

		public static void Init(string appName)
		{
			InitImpl(appName);
			NotifyApplicationStarted();
		}

		public static void Init(string appName, string logFileName)
		{
			InitImpl(appName);
			AppendLogFileListener(logFileName);
			NotifyApplicationStarted();
		}

		/// <summary>
		/// Listeners and level are copied from the previous source, so listeners added before a
		/// second Init still receive output. On the first call the switch level stays at whatever
		/// the new TraceSource starts with.
		/// </summary>
		private static void InitImpl(string appName)
		{
			TraceSource oldsource = _source;
			_source = new TraceSource(appName);
			// Drops the listener named "Default", so output goes only to listeners that are added
			// or copied here.
			_source.Listeners.Remove("Default");

			if (oldsource != null)
			{
				_source.Listeners.AddRange(oldsource.Listeners);
				_source.Switch.Level = oldsource.Switch.Level;
			}
		}

		public static void AppendLogFileListener(string logFileName)
		{
			Source.Listeners.Add(new TextWriterTraceListener(logFileName));
		}

		public static void AppendConsoleListener()
		{
			Source.Listeners.Add(new ConsoleTraceListener());
		}

		public static void AppendDefaultLinstener()
		{
			Source.Listeners.Add(new DefaultTraceListener());
		}
		/// <summary>
		/// Each listener is closed before removal, so files opened by AppendLogFileListener are
		/// released.
		/// </summary>
		public static void ClearListeners()
		{
			foreach (TraceListener listener in Source.Listeners)
				listener.Close();
			Source.Listeners.Clear();
		}

		/// <summary>
		/// Because Init logs the startup line, the first log call in the process writes that line
		/// before its own message.
		/// </summary>
		private static void CheckSource()
		{
			if (_source == null)
			{
				Init(DefaultTraceSourceName);
			}
		}

		public static void Trace(TraceEventType eventType, string msg, params object[] args)
		{
			Default.Trace(eventType, msg, args);
		}
		public static void Debug(string msg, params object[] args)
		{
			Default.Debug(msg, args);
		}
		public static void Warning(string msg, params object[] args)
		{
			Default.Warning(msg, args);
		}
		public static void Info(string msg, params object[] args)
		{
			Default.Info(msg, args);
		}
		public static void Error(string msg, params object[] args)
		{
			Default.Error(msg, args);
		}
		public static void Error(Exception ex, string msg, params object[] args)
		{
			Default.Error(ex, msg, args);
		}
		public static void Error(Exception ex)
		{
			Default.Error(ex);
		}
		public static void Warning(Exception ex, string msg, params object[] args)
		{
			Default.Warning(ex, msg, args);
		}
		public static void Warning(Exception ex)
		{
			Default.Warning(ex);
		}
		public static void Flush()
		{
			Source.Flush();
		}

		/// <summary>
		/// When true, the source is flushed after every message this instance writes.
		/// </summary>
		public bool AutoFlush { get; set; }
		public string Name { get; private set; }

		private Log(string name, bool autoFlush)
		{
			Name = name;
			AutoFlush = autoFlush;
		}
		/// <summary>
		/// The prefix is the full type name: a type Foo in namespace A.B gives "A.B.Foo : ".
		/// </summary>
		public static ILog ForClass<T>(bool autoFlush = false)
		{
			return new Log(typeof(T).FullName, autoFlush);
		}
		public static ILog Create(string name = "", bool autoFlush = false)
		{
			return new Log(name, autoFlush);
		}

		/// <summary>
		/// With Name "Svc" and msg "x={0}", this builds "[time] Svc : x={0}", and TraceEvent then
		/// applies args. The timestamp uses the invariant culture. Any exception from the source or
		/// its listeners is swallowed, so logging never throws to the caller.
		/// </summary>
		private void TraceImpl(TraceEventType eventType, string msg, params object[] args)
		{
			if (!string.IsNullOrEmpty(Name))
			{
				msg = string.Concat(Name, " : ", msg);
			}

			// The timestamp is added after the name, so it ends up first in the line.
			msg = string.Format(CultureInfo.InvariantCulture, "[{0}] ", DateTime.Now) + msg;
			try
			{
				Source.TraceEvent(eventType, 0, msg, args);

				if (AutoFlush)
				{
					Source.Flush();
				}
			}
			catch (Exception)
			{
				// Ide nem lehet exception mert minden application logol és akkor érdekes lenne gondolom!
			}
		}

		/// <summary>
		/// This method formats msg with args itself, then calls TraceImpl with null args so the
		/// finished text is written as is. If formatting throws, whatever was appended so far is
		/// still logged.
		/// </summary>
		private void TraceExceptionImpl(Exception ex, string msg, TraceEventType et, params object[] args)
		{
			StringBuilder bld = new StringBuilder();
			try
			{
				if (!string.IsNullOrEmpty(msg))
				{
					bld.AppendFormat(CultureInfo.InvariantCulture, msg, args);
					bld.Append("\n");
				}
				if (ex != null)
				{
					bld.AppendFormat(" An exception of type {0} occured!\n", ex.GetType().FullName);
					AppendExceptionInfo(ex, bld);
				}
			}
			catch
			{
				// Semmi baja nem megy kuka csak ne legyen exception!
			}
			msg = bld.ToString();
			TraceImpl(et, msg, null);
		}

		/// <summary>
		/// Works recursively down the InnerException chain. With one inner exception, the output is
		/// the outer message, the outer stack, an "InnerException: type" header, the inner message
		/// and the inner stack.
		/// </summary>
		private static void AppendExceptionInfo(Exception ex, StringBuilder bld)
		{
			bld.Append(ex.Message);
			bld.Append("\n");
			bld.Append(ex.StackTrace);
			bld.Append("\n");
			if (ex.InnerException != null)
			{
				try
				{
					bld.AppendFormat("\nInnerException: {0}\n", ex.InnerException.GetType().FullName);
				}
				catch
				{
				}
				AppendExceptionInfo(ex.InnerException, bld);
			}
		}



		#region ILog implementation
		void ILog.Trace(TraceEventType eventType, string msg, params object[] args)
		{
			TraceImpl(eventType, msg, args);
		}

		void ILog.Debug(string msg, params object[] args)
		{
			// Debug messages are traced at the Verbose level.
			TraceImpl(TraceEventType.Verbose, msg, args);
		}

		void ILog.Warning(string msg, params object[] args)
		{
			TraceImpl(TraceEventType.Warning, msg, args);
		}

		void ILog.Info(string msg, params object[] args)
		{
			TraceImpl(TraceEventType.Information, msg, args);
		}

		void ILog.Error(string msg, params object[] args)
		{
			TraceImpl(TraceEventType.Error, msg, args);
		}

		void ILog.Error(Exception ex, string msg, params object[] args)
		{
			TraceExceptionImpl(ex, msg, TraceEventType.Error, args);
		}

		void ILog.Error(Exception ex)
		{
			TraceExceptionImpl(ex, null, TraceEventType.Error);
		}

		void ILog.Warning(Exception ex, string msg, params object[] args)
		{
			TraceExceptionImpl(ex, msg, TraceEventType.Warning, args);
		}

		void ILog.Warning(Exception ex)
		{
			TraceExceptionImpl(ex, null, TraceEventType.Warning);
		}

		void ILog.Flush()
		{
			Source.Flush();
		}

		#endregion
	}
}
