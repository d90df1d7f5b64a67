/*
 * Stores values outside the XML document. Serializing writes only an element with an id and marks
 * the object as an attachment on the context. Deserializing opens the attachment stream of that id
 * and lets a subclass decode it. The image subclass encodes PNG, and the byte array one copies raw
 * bytes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    /// <summary>
    /// Keeps a value out of the XML: its element only carries an id, and the value is saved as
    /// the zip entry of that id.
    /// </summary>
    public abstract class AttachmentSerializer : XmlSerializer
    {
        public abstract void SaveAttachment(Stream stream, object obj);

        protected abstract object LoadAttachment(Stream stream);

        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var holder = PrepareRefResultHolder(pObject, pContext, pNodeName);
            // The id names the zip entry, so every attachment needs one.
            holder.NotifyReferencedTwice();
            pContext.NotifyIsAttachment(pObject);
            return holder;
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // The element's id attribute, a Guid, names the stream to open. The object is stored
            // under that id so other references to it resolve.
            var id = new Guid(SpecialNames.GetIdAttribute(pNode).Value);
            object obj;
            using (var stream = pContext.GetAttachmentStream(id))
                obj = LoadAttachment(stream);
            pContext.StoreObject(obj, id);
            return obj;
        }

        public override bool SerializesToAttribute
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Images are saved as PNG.
    /// </summary>
    public class ImageAttachmentSerializer : AttachmentSerializer
    {
        public override void SaveAttachment(Stream stream, object obj)
        {
            // The PNG is encoded into memory first and then copied whole into stream.
            using (var buffer = new MemoryStream())
            {
                ((Image)obj).Save(buffer, ImageFormat.Png);
                buffer.WriteTo(stream);
            }
        }

        protected override object LoadAttachment(Stream stream)
        {
            // Image.FromStream needs its stream for as long as the image lives, so a Bitmap copy
            // is returned and both the buffer and the first image are disposed here.
            using (var buffer = new MemoryStream(MiscUtils.ConvertStreamToByteArray(stream)))
            using (var image = Image.FromStream(buffer))
                return new Bitmap(image);
        }
    }

    public class ByteArrayAttachmentSerializer : AttachmentSerializer
    {
        public override void SaveAttachment(Stream stream, object obj)
        {
            var bytes = (byte[])obj;
            stream.Write(bytes, 0, bytes.Length);
        }

        protected override object LoadAttachment(Stream stream)
        {
            return MiscUtils.ConvertStreamToByteArray(stream);
        }
    }
}
