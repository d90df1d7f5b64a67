/*
 * Assertion helper: returns true unless the object's interceptor reports a Library as its current
 * container; a null container also yields true.
 */
using Welnevan.ContentModelingFramework.Implementation;

namespace Welnevan.ContentModelingFramework.Implementation
{
    public static class CMFAssertations
    {
        public static bool LookupContextIsNotLibrary(object obj)
        {
            return !(CMFUtils.GetInterceptor(obj).CurrentContainer is Library);
        }
    }
}
