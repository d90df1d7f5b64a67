/*
 * Argument guards that throw a plain Exception, with a message built from the given name, on a
 * null, empty or default value. Every check funnels into CheckImpl, which derived classes can also
 * call. Which overload applies follows the argument's static type: strings, object arrays and
 * List<T> also reject empty, Guid rejects Guid.Empty, and anything else is checked only for null.
 */
namespace Welnevan.AppFwExt
{
    using System;
    using System.Collections.Generic;

    public class Validator
    {
        public static void Check(object pObj, string pName)
        {
            CheckImpl(pObj != null, String.Format("{0} can't be null.", pName));
        }

         public static void Check(IntPtr pPtr, string pName)
        {
            CheckImpl(pPtr != IntPtr.Zero, String.Format("{0} can't be IntPtr.Zero.", pName));
        }

        /// <summary>
        /// Only the length is checked, so a whitespace-only string passes.
        /// </summary>
        public static void Check(String pStr, string pName)
        {
            if (pStr == null)
            {
                CheckImpl(false, String.Format("{0} can't be null.", pName));
            }
            else if (pStr.Length <= 0)
            {
                CheckImpl(false, String.Format("{0} can't be an empty string.", pName));
            }
        }

        /// <summary>
        /// Reference-type arrays such as string[] bind here through array covariance. int[] cannot
        /// convert to object[], so it falls to the object overload and is checked only for null.
        /// </summary>
        public static void Check(object[] pArray, string pName)
        {
            if (pArray == null)
            {
                CheckImpl(false, String.Format("{0} can't be null.", pName));
            }
            else if (pArray.Length <= 0)
            {
                CheckImpl(false, String.Format("{0} can't be an empty array.", pName));
            }
        }

        public static void Check<T>(List<T> pList, string pName)
        {
            if (pList == null)
            {
                CheckImpl(false, String.Format("{0} can't be null.", pName));
            }
            else if (pList.Count <= 0)
            {
                CheckImpl(false, String.Format("{0} can't be an empty list.", pName));
            }
        }

        /// <summary>
        /// Checks in order that the id is not Guid.Empty, the dictionary is not null (through the
        /// object overload) and the key is present; the first failure throws.
        /// </summary>
        public static void ContainsKey<T>(Guid pId, string pNameId, Dictionary<Guid, T> pDictionary, string pNameDictionary)
        {
            Check(pId, pNameId);
            Check(pDictionary, pNameDictionary);
            CheckImpl(pDictionary.ContainsKey(pId), String.Format("{0} key is not contained by the dictionary {1}.", pNameId, pNameDictionary));
        }

        /// <summary>
        /// Same order as ContainsKey, but fails when the key is already present.
        /// </summary>
        public static void DoesntContainKey<T>(Guid pId, string pNameId, Dictionary<Guid, T> pDictionary, string pNameDictionary)
        {
            Check(pId, pNameId);
            Check(pDictionary, pNameDictionary);
            CheckImpl(!pDictionary.ContainsKey(pId), String.Format("{0} key is already contained by the dictionary {1}.", pNameId, pNameDictionary));
        }

        public static void Check(Guid pId, string pName)
        {
            CheckImpl(pId != Guid.Empty, String.Format("{0} can't be Guid.Empty.", pName));
        }

        protected static void CheckImpl(Boolean pCondition, String pMessage)
        {
            if (!pCondition) throw new Exception(pMessage);
        }
    }

}
