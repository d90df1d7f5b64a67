using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Welnevan.ContentModelingFramework
{
    public class ManagedSerializationContext
    {
        /// <summary>
        /// May be null; objects then write themselves.
        /// </summary>
        public Library Library { get; private set; }

        public ManagedSerializationContext(Library library = null)
        {
            Library = library;
        }

        /// <summary>
        /// Writes each item through its manager's serializer, or itself when it has none.
        /// </summary>
        public IEnumerable<XObject> SerializeAll(IEnumerable items, string name, params object[] args)
        {
            var result = new List<XObject>();
            foreach (var item in items)
            {
                var manager = Library == null ? null : Library.GetManager(item.GetType());
                if (manager != null && manager.Serialization != null && manager.Serialization.CurrentXmlSerializer != null)
                    result.Add(CMFUtils.Serialize(manager, item, this, name, args));
                else
                    result.Add(((IXmlObject)item).Serialize(this, name, args));
            }
            return result;
        }
    }
}
