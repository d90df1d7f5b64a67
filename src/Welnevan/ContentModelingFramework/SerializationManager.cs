namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// Holds the XML serializer that a manager's objects are written and read with.
    /// </summary>
    public class SerializationManager
    {
        public IObjectManager Manager { get; private set; }

        public IXmlSerializer CurrentXmlSerializer { get; set; }

        public SerializationManager(IObjectManager manager)
        {
            Manager = manager;
        }
    }
}
