/*
 * Parameterless marker whose instances all compare equal and share one hash code, so they act as a
 * single dictionary key.
 */
namespace Welnevan.ContentModelingFramework.Utils
{
    public class VoidParameters
    {
        public override bool Equals(object obj)
        {
            return obj is VoidParameters;
        }

        public override int GetHashCode()
        {
            return typeof(VoidParameters).GetHashCode();
        }
    }
}
