using System;
using System.Threading;

namespace Welnevan.ContentModelingFramework.Utils {
	/// <summary>
	/// A syntax break to the using statement.
	/// </summary>
	public class ConditionalLock : IDisposable {
		object _object;

		/// <summary>
		/// Enters the monitor only when needLock is true, so a using block can be locked or
		/// unlocked by one flag. Dispose must run on the thread that entered.
		/// </summary>
		public ConditionalLock(object obj, bool needLock) {
			_object = needLock ? obj : null;
			if (_object != null)
				Monitor.Enter(_object);
		}

		public void Dispose() {
			if (_object != null)
				Monitor.Exit(_object);
		}
	}
}
