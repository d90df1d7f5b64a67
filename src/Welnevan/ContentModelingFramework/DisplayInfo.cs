/*
 * Holds an id, a display name and an optional icon reference, and maps them to XML attributes,
 * back from them, and into clones through the managed-object hooks. Serialize writes only the
 * values that are set, and stores the icon as its Id alone. Deserialize reads the id and name and
 * resolves the icon id back into an ImageReference through the context.
 */
using System;
using System.Drawing;
using System.Xml.Linq;

using Welnevan.AppFwExt;

namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// Container class for basic CMF elements
    /// </summary>
    [Managed]
    public class DisplayInfo : ManagedObject, IDisplayInfo
    {
        #region Common properties

        /// <summary>
        /// Gets or sets the unique id
        /// </summary>
        [Id]
        public virtual string Id { get; set; }
        /// <summary>
        /// Gets or sets the display name
        /// </summary>
        public virtual string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets an icon (containing the whole unique id)
        /// </summary>
        public virtual ImageReference Icon { get; set; }

        #endregion

        /// <summary>
        /// Empty or null Id and DisplayName produce no attribute, so the element can be as bare as
        /// just its name.
        /// </summary>
        protected override XElement Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            XElement xml = new XElement(name);

            if (!string.IsNullOrEmpty(Id))
                xml.Add(new XAttribute("id", Id));
            if (!string.IsNullOrEmpty(DisplayName))
                xml.Add(new XAttribute("displayName", DisplayName));
            // Only the icon's Id is written; the Image itself is not part of the XML.
            if (Icon != null)
                xml.Add(new XAttribute("icon", Icon.Id));

            return xml;
        }

        protected override void Deserialize(XElement xml, ManagedDeserializationContext ctx, params object[] args)
        {

            Id = xml.GetAttribute("id");

            DisplayName = xml.GetAttribute("displayName");

            // Without an icon attribute the Icon property is left as it was rather than cleared.
            if (xml.HasAttribute("icon"))
                Icon = ctx.GetObject<ImageReference>(xml.GetAttribute("icon"));
        }

        protected override void CopyDataIntoClone(object clone, DuplicationContext ctx)
        {
            DisplayInfo clnObject = (DisplayInfo)clone;

            clnObject.Id = Id;
            clnObject.DisplayName = DisplayName;
            // The icon goes through the context instead of being shared; ImageReference.Duplicate
            // returns a new reference with the same Id and Image.
            clnObject.Icon = ctx.Duplicate(Icon);
        }

        public override string ToString()
        {
            // A missing icon prints as empty text, e.g. "Id:a, DisplayName:b, Icon:".
            return String.Format("Id:{0}, DisplayName:{1}, Icon:{2}", Id, DisplayName, Icon != null ? Icon.ToString() : "");
        }
    }
}
