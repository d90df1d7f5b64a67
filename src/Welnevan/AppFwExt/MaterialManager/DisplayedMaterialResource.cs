namespace Welnevan.AppFwExt.MaterialManager
{
    // This class is a resource the represents a mateiral resource with a display nickname folloing the gemetry
    // naming convension prefixed on the materrial.
    // Sorted list must use string keys, this is similar to range key and makes it easier to glue things together
    // also provides a hook so get nickname part.
    public class DisplayedMaterialResource : IResource
    {
        // material
        private MaterialResource mResource;

        //nickname
        private string mDisplayName;

        /// <summary>
        /// Read-only; the wrapped material is fixed at construction.
        /// </summary>
        public MaterialResource Material
        {
            get { return mResource; }

        }
        public string DisplayName
        {
            get { return mDisplayName; }
            set { mDisplayName = value; }
        }

        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="pResource"></param>
        /// <param name="pDisplayName"></param>
        public DisplayedMaterialResource(MaterialResource pResource, string pDisplayName)
        {
            // There is no null check here. Name dereferences mResource, so a null resource fails
            // only when Name is read.
            mResource = pResource;
            mDisplayName = pDisplayName;
        }

        public string Name
        {
            // This is the material's own name, not DisplayName, so entries with different
            // nicknames for one material share a Name.
            get { return mResource.Name; }
        }
    }
}
