/*
 * Element holder that can start as a stub, before its XML element exists. It gets an id attribute
 * holding its Guid once the object is referenced twice. The attribute is written when both the
 * element and the second reference exist, whichever comes last, and only once. The orphan subclass
 * always carries an id and refuses to be placed under a parent.
 */
using System;
using System.Linq;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization
{
    public class RefXmlElementHolder : XmlElementHolder
    {
        public Guid Id { get { return mId; } }
        public new XmlElement Node { get { return mNode; } }
        public object SerializedObject { get; private set; }
        /// <summary>
        /// Each holder gets a new Guid, and its text becomes the id attribute value.
        /// </summary>
        private Guid mId = Guid.NewGuid();
        private bool mReferencedTwice = false;

        public RefXmlElementHolder(XmlElement pNode, object obj) : base(pNode)
        {
            SerializedObject = obj;
        }

        public static RefXmlElementHolder CreateStub(object obj)
        {
            return new RefXmlElementHolder(null, obj);
        }

        /// <summary>
        /// Throws if an element is already set, so only a stub can be unstubbed.
        /// </summary>
        public void Unstub(XmlElement pNode)
        {
            if (mNode != null) throw new Exception("Not a stub!");
            mNode = pNode;
            if (mReferencedTwice) CreateIdAttribute();
        }

        public bool IsStub
        {
            get { return mNode == null; }
        }

        /// <summary>
        /// The flag ensures the id attribute is added at most once, even if this is called
        /// repeatedly.
        /// </summary>
        public void NotifyReferencedTwice()
        {
            if (!mReferencedTwice)
            {
                if (mNode != null)
                {
                    CreateIdAttribute();
                }
                mReferencedTwice = true;
            }
        }

        /// <summary>
        /// Needs Node to be set, because the attribute is created from the element's owner
        /// document.
        /// </summary>
        private void CreateIdAttribute()
        {
            var idAttribute = SpecialNames.CreateIdAttribute(Node.OwnerDocument);
            idAttribute.InnerText = mId.ToString();
            Node.Attributes.Append(idAttribute);
        }
    }

    public class OrphanXmlElementHolder : RefXmlElementHolder
    {
        public OrphanXmlElementHolder(XmlElement node, object serializedObject) : base(node, serializedObject)
        {
            // Marked as referenced twice at creation, so the id is written as soon as an element
            // exists.
            NotifyReferencedTwice();
        }

        public new static OrphanXmlElementHolder CreateStub(object obj)
        {
            return new OrphanXmlElementHolder(null, obj);
        }

        public override void AddToParent(XmlNode pParent)
        {
            throw new InvalidOperationException("Orphan nodes could not be added inside main document!");
        }
    }
}
