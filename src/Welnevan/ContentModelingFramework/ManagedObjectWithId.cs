/*
 * A managed object whose only data is a string Id, stored as an id attribute, copied into clones
 * and returned by ToString.
 */
using System;
using System.Xml.Linq;

namespace Welnevan.ContentModelingFramework
{
    [Managed]
    public class ManagedObjectWithId : ManagedObject
    {
        [Id]
        public virtual string Id { get; set; }

        protected override void Deserialize(XElement xml, ManagedDeserializationContext ctx, params object[] args)
        {
            // Attribute returns null when id is missing, so an element without it causes a
            // NullReferenceException.
            Id = xml.Attribute("id").Value;
        }

        protected override XElement Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            // A null Id makes the XAttribute constructor throw.
            return new XElement(name, new XAttribute("id", Id));
        }

        protected override void CopyDataIntoClone(object clone, DuplicationContext ctx)
        {
            base.CopyDataIntoClone(clone, ctx);

            var clnObject = (ManagedObjectWithId)clone;
            clnObject.Id = Id;
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
