/*
 * Turns the version-constraint strings of a UseLegacyDeserializerAttribute into version checkers
 * and keeps them with the deserializer the attribute names. A legacy deserializer applies to an
 * assembly version only when every checker accepts it. FindAll scans every type of an assembly and
 * builds one entry per attribute instance found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welnevan.Serialization.Attributes;

namespace Welnevan.AppFwExt.Serialization
{
	class VersionChecker: IVersionChecker
	{
		private Version _refVersion;
		private Func<Version, Version, bool> _check;

		public VersionChecker(Version refVersion, Func<Version, Version, bool> check)
		{
			_refVersion = refVersion;
			_check = check;
		}

		public bool Check(Version v)
		{
			// A null version fails every comparison checker, so only a "?" constraint can accept
			// an unknown version.
			return (v != null && _check(v, _refVersion));
		}
	}

	class DetectUnknownVersionChecker: IVersionChecker
	{
		public bool Check(Version v)
		{
			return (v == null);
		}
	}

	class LegacyDeserializerData
	{
		public string OldTypeName { get; private set; }
		public Type Type { get; private set; }
		public XmlSerializer Deserializer { get; private set; }

		private IVersionChecker[] _versionCheckers;

		/// <summary>
		/// Activator creates a new deserializer instance for each attribute, so the deserializer
		/// type needs a public parameterless constructor.
		/// </summary>
		public LegacyDeserializerData(Type type, UseLegacyDeserializerAttribute att) : this (type, att.OldTypeName, (XmlSerializer)Activator.CreateInstance(att.DeserializerType), att.VersionConstraints) {}

		public LegacyDeserializerData(Type type, string oldTypeName, XmlSerializer deserializer, string[] versionConstraints)
		{
			Type = type;
			OldTypeName = oldTypeName;
			Deserializer = deserializer;

			// The two-character operators must be tested before their one-character prefixes:
			// "<=1.2" would otherwise match "<" and leave "=1.2", which Version cannot parse. For
			// example, ">=2.0" gives reference 2.0 with v >= 2.0, and "1.5" with no operator means
			// exact equality.
			_versionCheckers = versionConstraints.Select<string, IVersionChecker>(c => {
				if (c.StartsWith("<=")) return CreateVersionChecker(c, 2, (v1, v2) => v1 <= v2);
				if (c.StartsWith("<")) return CreateVersionChecker(c, 1, (v1, v2) => v1 < v2);
				if (c.StartsWith(">=")) return CreateVersionChecker(c, 2, (v1, v2) => v1 >= v2);
				if (c.StartsWith(">")) return CreateVersionChecker(c, 1, (v1, v2) => v1 > v2);
				if (c == "?") return new DetectUnknownVersionChecker();
				return CreateVersionChecker(c, 0, (v1, v2) => v1 == v2);
			}).ToArray();
		}

		private static VersionChecker CreateVersionChecker(string s, int startIdx, Func<Version, Version, bool> check)
		{
			Version refV = new Version(s.Substring(startIdx));
			return new VersionChecker(refV, check);
		}

		public bool AppliesOnVersion(Version assemblyVersion)
		{
			// With no constraints the array is empty and All returns true, so the entry applies to
			// every version, including null.
			return _versionCheckers.All(vc => vc.Check(assemblyVersion));
		}

		// Find all LegacyDeserialiserData for the given Assembly
		public static IEnumerable<LegacyDeserializerData> FindAll(Assembly assembly)
		{
			var res = new List<LegacyDeserializerData>();
			foreach (var type in assembly.GetTypes())
			{
				foreach (var att in type.GetCustomAttributes(typeof(UseLegacyDeserializerAttribute), false))
				{
					var data = new LegacyDeserializerData(type, (UseLegacyDeserializerAttribute)att);
					res.Add(data);
				}
			}
			return res;
		}
	}
}
