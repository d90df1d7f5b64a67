/*
 * Holds a Random seeded from the hash code of any object, so the same seed hash gives the same
 * sequence, and forwards value requests to RandomValue, which receives this randomizer back.
 */
using System;

namespace Welnevan.ContentModelingFramework.Utils
{
    public class ValueRandomizer
    {
        internal static readonly Random GlobalRandom = new Random();

        internal Random Random { get; private set; }

        public ValueRandomizer(object seed)
        {
            Random = new Random(seed.GetHashCode());
        }

        public double GetDoubleValue(RandomValue value)
        {
            return value.GetDoubleValue(this);
        }

        public Single GetSingleValue(RandomValue value)
        {
            return value.GetSingleValue(this);
        }
    }
}
