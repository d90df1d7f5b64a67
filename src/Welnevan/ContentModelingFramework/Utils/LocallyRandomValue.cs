/*
 * Describes a random value bounded by Min and Max and drawn from the generator carried by the
 * given ValueRandomizer; conversions and cloning each build a new instance from the bounds.
 */
using System;
using System.Globalization;

namespace Welnevan.ContentModelingFramework.Utils
{
    /// <summary>
    /// A subclass of RandomValue producing values in the range [min,max]
    /// using a locally defined random generator.
    /// </summary>
	public class LocallyRandomValue : RandomValue
	{
		public LocallyRandomValue (double max) : base (max) {}

		public LocallyRandomValue (double min, double max) : base (min, max) {}

		protected override double GetDoubleValueImpl (ValueRandomizer randomizer)
		{
			// Passes the randomizer's Random to the overload that draws from a generator.
			return GetDoubleValueImpl (randomizer.Random);
		}			

		public override RandomValue ToRadian ()
		{
			// Both bounds scale by one factor, and this instance stays unchanged.
			return new LocallyRandomValue (Min * Deg2RadScale, Max * Deg2RadScale);
		}

		public override RandomValue ToDegree ()
		{
			return new LocallyRandomValue (Min * Rad2DegScale, Max * Rad2DegScale);
		}

		public override RandomValue Clone ()
		{
			return new LocallyRandomValue (Min, Max);
		}

		public override string ToString ()
		{
			// Invariant culture keeps a dot as the decimal separator, so bounds 0.5 and 2 give
			// "lrand(0.5,2)".
			return string.Format (CultureInfo.InvariantCulture, "lrand({0},{1})", Min, Max);		
		}
	}
}
