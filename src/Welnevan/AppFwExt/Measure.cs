/*
 * Times an operation for use in a using block: it writes "name ..." on construction and the
 * elapsed milliseconds on Dispose. When no handler is given, it writes with Console.WriteLine.
 */
using System;
using System.Diagnostics;

namespace Welnevan.AppFwExt
{
    public class Measure : IDisposable
    {
        private Stopwatch _stopwatch = new Stopwatch();
        private MessageHandler Msg;
        private string _operationName;

        public long ElapsedMilliseconds { get { return _stopwatch.ElapsedMilliseconds; } }

        public Measure(string operationName) : this(operationName, Console.WriteLine) { }

        public delegate void MessageHandler(string msg, params object[] args);

        /// <summary>
        /// The start message is written before the stopwatch starts, so the time the handler takes
        /// is not counted.
        /// </summary>
        public Measure(string operationName, MessageHandler messageHandler)
        {
            Msg = messageHandler;
            Msg("{0} ...", operationName);
            _stopwatch.Start();
            _operationName = operationName;
        }

        #region IDisposable Members

        /// <summary>
        /// A second Dispose writes the message again with the same elapsed time.
        /// </summary>
        public void Dispose()
        {
            _stopwatch.Stop();
            Msg("\t{0} comlete in {1} ms", _operationName, _stopwatch.ElapsedMilliseconds);
        }

        #endregion
    }
}
