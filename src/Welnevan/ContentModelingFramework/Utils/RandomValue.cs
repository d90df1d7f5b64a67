/*
 * Represents a numeric range from which random doubles or singles are drawn; it is parsed from and
 * printed as text such as grand(1,5). ValueRandomizer and RandomValue call into each other: the
 * randomizer forwards to GetDoubleValue, which reaches the virtual GetDoubleValueImpl, and the
 * base version ignores the randomizer and uses the shared GlobalRandom. Equality compares the
 * bounds and the exact runtime type.
 */
using System;
using System.Globalization;

namespace Welnevan.ContentModelingFramework.Utils
{
    public class RandomValue : IDuplicatable, IEquatable<RandomValue>
    {
        protected const double Deg2RadScale = System.Math.PI / 180.0;
        protected const double Rad2DegScale = 180.0 / System.Math.PI;

        /// <summary>
        /// Cached Max - Min; Min and Max are set only in the constructor, so this value stays
        /// consistent with them.
        /// </summary>
        protected double _diff;

        public double Min { get; private set; }
        public double Max { get; private set; }

        public RandomValue(double max)
            : this(0, max)
        {
        }

        public RandomValue(double min, double max)
        {
            Min = min;
            Max = max;
            _diff = Max - Min;
        }

        protected double GetDoubleValueImpl(Random random)
        {
            double val = random.NextDouble();
            // Rounding to 8 places can turn a draw just below 1 into 1.0, so Max itself can be
            // returned. Example: Min 10, Max 20 and draw 0.25 give 12.5; with Min above Max,
            // values fall from Min toward Max.
            val = System.Math.Round(val, 8);

            return Min + val * _diff;
        }

        protected virtual double GetDoubleValueImpl(ValueRandomizer randomizer)
        {
            // The base class draws from the process-wide generator, so the randomizer's seed has
            // no effect here; being virtual, this can be overridden to use it.
            return GetDoubleValueImpl(ValueRandomizer.GlobalRandom);
        }

        public double GetDoubleValue(ValueRandomizer randomizer)
        {
            return GetDoubleValueImpl(randomizer);
        }

        public Single GetSingleValue(ValueRandomizer randomizer)
        {
            // Narrowing to Single keeps only about 7 significant digits.
            return (Single)GetDoubleValueImpl(randomizer);
        }

        public virtual RandomValue ToRadian()
        {
            // Returns a base RandomValue; being virtual, a derived type can return its own kind
            // instead.
            return new RandomValue(Min * Deg2RadScale, Max * Deg2RadScale);
        }

        public virtual RandomValue ToDegree()
        {
            return new RandomValue(Min * Rad2DegScale, Max * Rad2DegScale);
        }

        public static RandomValue FromExpression(string expression)
        {
            // The text must contain '(' and must end with its first ')', so trailing spaces after
            // ')' make it invalid.
            int endIndex = expression.IndexOf('(');
            int valueEndIndex = expression.IndexOf(')');

            if (endIndex < 0 || valueEndIndex < 0 || valueEndIndex != expression.Length - 1)
                return null; // missing parenthesis - invalid expression

            // The source name is trimmed and lowered, so " GRand (1,2)" is accepted.
            string source = expression.Substring(0, endIndex).Trim().ToLower();
            string valueString = expression.Substring(endIndex + 1, valueEndIndex - endIndex - 1);

            string[] rangeStrings = valueString.Split(new char[] { ',' });
            if (rangeStrings.Length > 2)
                return null; // wrong number of range values

            bool success;
            double low, high = 0;
            // A single value is the upper bound with 0 as the lower: "grand(5)" gives 0 to 5.
            // Empty parentheses yield one empty string, which fails to parse.
            if (rangeStrings.Length == 1)
            {
                low = 0;
                success = double.TryParse(rangeStrings[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out high);
            }
            else
            {
                // Invariant culture fixes '.' as the decimal separator, since ',' already
                // separates the bounds.
                success = double.TryParse(rangeStrings[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out low) &&
                          double.TryParse(rangeStrings[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out high);
            }

            if (!success)
                return null; // invalid number format(s)

            // lrand yields a LocallyRandomValue and grand yields the base type; any other source
            // gives null.
            if (source == "lrand")
                return new LocallyRandomValue(low, high);
            else if (source == "grand")
                return new RandomValue(low, high);

            return null;
        }

        #region IDuplicateable Members

        public object Duplicate(DuplicationContext context)
        {
            // The context is unused; the copy comes from the virtual Clone.
            return Clone();
        }

        #endregion

        #region IEquatable<RandomValue>,IDuplicatable Members

        public virtual RandomValue Clone()
        {
            return new RandomValue(this.Min, this.Max);
        }

        public override bool Equals(object obj)
        {
            // Requires the same runtime type, so a RandomValue never equals a LocallyRandomValue
            // with the same bounds.
            if (obj == null || obj.GetType() != GetType()) return false;
            var other = (RandomValue)obj;
            return this.Min == other.Min && this.Max == other.Max;
        }
        public override int GetHashCode()
        {
            // Mixes in the type as Equals does, so equal objects hash alike.
            return (Min.GetHashCode() * 31 + Max.GetHashCode()) ^ GetType().GetHashCode();
        }
        public bool Equals(RandomValue other)
        {
            return this.Equals((Object)other);
        }
        public static bool operator ==(RandomValue x, RandomValue y)
        {
            // The null checks come before Equals so that comparing with null does not throw.
            if (Object.ReferenceEquals(x, null)) return Object.ReferenceEquals(y, null);
            if (Object.ReferenceEquals(y, null)) return false;
            return x.Equals(y);
        }
        public static bool operator !=(RandomValue x, RandomValue y)
        {
            if (Object.ReferenceEquals(x, null)) return !Object.ReferenceEquals(y, null);
            if (Object.ReferenceEquals(y, null)) return true;
            return !x.Equals(y);
        }
        #endregion

        public override string ToString()
        {
            // Always written with the grand prefix in invariant culture, so a base value
            // round-trips through FromExpression.
            return string.Format(CultureInfo.InvariantCulture, "grand({0},{1})", Min, Max);
        }
    }
}
