namespace Welnevan.ContentModelingFramework
{
    public static class HashCodeUtil
    {
        /// <summary>
        /// Combines the hash codes of the values in order; null counts as 0.
        /// </summary>
        public static int Hash(params object[] values)
        {
            unchecked
            {
                int hash = 17;
                foreach (var value in values)
                    hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
                return hash;
            }
        }
    }
}
