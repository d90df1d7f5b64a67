/*
 * Gathers cache usage statistics. The cache calls CacheStats.Notify, which acts only while
 * Enabled: it updates the totals kept in HasLookupStats, creates a TypeStats for each type on
 * first use, and forwards the event to it. TypeStats keeps the same counts and, when asked, a list
 * of CacheUsageEntry records. Notify also calls ICacheListener callbacks on the key parameters or
 * on the product, whichever implements that interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Welnevan.ContentModelingFramework.Utils {
	/// <summary>
	/// Results of a hit or a store
	/// </summary>
	public class CacheUsageEntry {
		public DateTime Time { get; private set; }
		public CacheUsageEntryType EntryType { get; private set; }
		public TypeIdParameters Parameters { get; private set; }
		public object Product { get; private set; }
		public CacheUsageEntry(TypeIdParameters parameters, CacheUsageEntryType entryType, object product = null) {
			// DateTime.Now records local time.
			Time = DateTime.Now;
			Parameters = CMFUtils.DuplicateObject<TypeIdParameters>(parameters, null);
			EntryType = entryType;
			Product = product;
		}

		public override string ToString() {
			string typeStr = "";
			// A value other than Store, Hit or Miss leaves the type text empty.
			switch (EntryType) {
				case CacheUsageEntryType.Store:
					typeStr = "Store";
					break;
				case CacheUsageEntryType.Hit:
					typeStr = "Hit";
					break;
				case CacheUsageEntryType.Miss:
					typeStr = "Miss";
					break;
			}
			return String.Format("({0} {1} params: {2})", this.Time, typeStr, this.Parameters);
		}
	}

	public class HasLookupStats {
		public int StoreCount { get; private set; }
		public int LookupCount { get; private set; }
		public int HitCount { get; private set; }
		public int MissCount { get; private set; }
		/// <summary>
		/// Floating-point division: 3 hits out of 4 lookups gives 0.75, and with no lookups 0/0
		/// gives NaN.
		/// </summary>
		public double HitRatio { get { return HitCount / (double)LookupCount; } }

		protected void Notify(CacheUsageEntryType usageType) {
			// Stores are counted separately; any other value counts as a lookup, and anything that
			// is not a Hit counts as a miss, so LookupCount equals HitCount plus MissCount.
			if (usageType == CacheUsageEntryType.Store) {
				StoreCount++;
				return;
			}
			LookupCount++;
			if (usageType == CacheUsageEntryType.Hit) {
				HitCount++;
			} else {
				MissCount++;
			}
		}

		public override string ToString() {
			return String.Format("(Store:{0} Lookup:{1} Hit:{2} Miss:{3} Ratio:{4})", this.StoreCount, LookupCount, HitCount, MissCount, HitRatio);
		}
	}

	/// <summary>
	/// Keeps runtime statistics for parameters per type.
	/// </summary>
	public class TypeStats : HasLookupStats {
		public Type Type { get; private set; }
		private List<CacheUsageEntry> _usageEntries = new List<CacheUsageEntry>();
		/// <summary>
		/// Defaults to false, so only counts are kept until a caller turns collection on.
		/// </summary>
		public bool CollectUsageEntries { get; set; }
		public IEnumerable<CacheUsageEntry> UsageEntries { get { return _usageEntries; } }
		public TypeStats(Type type) {
			this.Type = type;
		}

		public void Notify(CacheUsageEntryType usageType, TypeIdParameters parameters, object product = null) {
			// Counters update even when no entry is kept.
			Notify(usageType);
			if (CollectUsageEntries) {
				var usageEntry = new CacheUsageEntry(parameters, usageType, product);
				_usageEntries.Add(usageEntry);
			}
		}

		public CacheUsageEntry[] Hits {
			// Each call filters and copies the list again.
			get { return (from e in _usageEntries where e.EntryType == CacheUsageEntryType.Hit select e).ToArray(); }
		}

		public CacheUsageEntry[] Misses {
			get { return (from e in _usageEntries where e.EntryType == CacheUsageEntryType.Miss select e).ToArray(); }
		}

		public CacheUsageEntry[] Stores {
			get { return (from e in _usageEntries where e.EntryType == CacheUsageEntryType.Store select e).ToArray(); }
		}

		public override string ToString() {
			return String.Format("([{5}] Store:{0} Lookup:{1} Hit:{2} Miss:{3} Ratio:{4})", this.StoreCount, LookupCount, HitCount, MissCount, HitRatio, this.Type.Name);
		}
	}

	public class CacheStats : HasLookupStats {
		public bool Enabled { get; set; }
		private IObjectCache _cache;
		private Dictionary<Type, TypeStats> _allTypeStats = new Dictionary<Type, TypeStats>();

		public CacheStats(IObjectCache cache) {
			_cache = cache;
			// The cache builds its stats in its constructor, so nothing is recorded until a caller
			// sets Enabled.
			Enabled = false;
		}

		public IEnumerable<TypeStats> AllTypeStats {
			get { return _allTypeStats.Values; }
		}

		/// <summary>
		/// Returns null if there's no stats. 
		/// </summary>
		public TypeStats GetTypeStats(Type type) {
			TypeStats ret;
			_allTypeStats.TryGetValue(type, out ret);
			return ret;
		}

		public void Notify(CacheUsageEntryType usageType, TypeIdParameters parameters, object product = null) {
			if (Enabled) {
				Notify(usageType);
				TypeStats typeStats;
				Type type = parameters.Type;
				// A TypeStats is created on the first event for each type.
				if (!_allTypeStats.TryGetValue(type, out typeStats)) {
					typeStats = new TypeStats(type);
					_allTypeStats[type] = typeStats;
				}
				typeStats.Notify(usageType, parameters, product);
				// The key is checked first and then the product. A null product on a miss fails
				// the cast, so no listener is called for it.
				TryCallCacheListener(usageType, parameters, product, parameters);
				TryCallCacheListener(usageType, product, product, parameters);
			}
		}

		void TryCallCacheListener(CacheUsageEntryType usageType, object target, object product, TypeIdParameters p) {
			var cl = target as ICacheListener;
			if (cl != null) {
				// Store and Hit listener calls receive the product; a miss gets only the id and
				// parameters from the key.
				if (usageType == CacheUsageEntryType.Store) {
					cl.AddedToFuckingCache(_cache, product, p.Id, p.Parameters);
				} else if (usageType == CacheUsageEntryType.Hit) {
					cl.FoundInFuckingCache(_cache, product, p.Id, p.Parameters);
				} else {
					cl.MissedInFuckingCache(_cache, p.Id, p.Parameters);
				}
			}
		}

		public void Clear() {
			// Only the per-type stats are dropped; the totals here have private setters and keep
			// their values.
			_allTypeStats.Clear();
		}

		public string PrintAll() {
			StringBuilder resultStr = new StringBuilder();
			resultStr.AppendLine("Total cache stats:");
			resultStr.AppendLine(this.ToString());
			resultStr.AppendLine("Stats per type:");
			// One line per type follows the totals line, in the dictionary's enumeration order.
			foreach (var c in _allTypeStats.Values) {
				resultStr.AppendLine(c.ToString());
			}
			return resultStr.ToString();
		}
	}
}
