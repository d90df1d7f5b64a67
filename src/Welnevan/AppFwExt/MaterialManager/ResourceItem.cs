/*
 * Keeps a default value and an optional override. Value gives the override once UpdateValue has
 * been called, and the default again after ResetValue.
 */
namespace Welnevan.AppFwExt.MaterialManager
{
    public class ResourceItem<T>
    {
        bool mIsUpdated;
        T mDefaultValue;
        T mUpdatedValue;

        public T Value
        {
            get
            {
                if (mIsUpdated == false)
                    return mDefaultValue;
                else
                    return mUpdatedValue;
            }
        }

        public ResourceItem(T pDefaultValue)
        {
            mDefaultValue = pDefaultValue;
        }

        public void UpdateValue(T pValue)
        {
            mIsUpdated = true;
            mUpdatedValue = pValue;
        }

        public void SetDefaultValue(T pValue)
        {
            mDefaultValue = pValue;
        }

        /// <summary>
        /// The last override stays stored but is hidden until the next UpdateValue.
        /// </summary>
        public void ResetValue()
        {
            mIsUpdated = false;
        }
    }
}
