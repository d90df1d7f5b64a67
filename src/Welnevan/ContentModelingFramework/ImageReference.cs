using System;
using System.Drawing;

using Welnevan.AppFwExt;


namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// The id comes from the document file name including its extension.
    /// </summary>
    [Managed]
    [IdDefinedByDocumentName(IncludeExtension = true)]
    [HighPriority(10)]
    public class ImageReference : IDuplicatable
    {
        [Id]
        public virtual string Id { get; set; }
        
        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public Image Image { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Id;
        }


        public object Duplicate(DuplicationContext ctx)
        {
            // The new reference shares the same Image instance.
            return new ImageReference() { Id = Id, Image = Image };
        }
        
    }
}
