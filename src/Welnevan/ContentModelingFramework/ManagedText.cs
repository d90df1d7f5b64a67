/*
 * A managed text entry with an id and its text. Duplicating creates a new uninitialized instance
 * through the context's library and copies both values. ToString returns the text, which may be
 * null.
 */
namespace Welnevan.ContentModelingFramework
{
    [IdDefinedByDocumentName]
    [Managed]


    
    public class ManagedText : IDuplicatable
    {
        [Id]
        public virtual string Id
        {
            get;
            set;
        }

        public virtual string Text
        {
            get;
            set;
        }

        object IDuplicatable.Duplicate(DuplicationContext ctx)
        {
            ManagedText duplicate = CMFUtils.CreateUninitialized<ManagedText>(ctx.Library);
            duplicate.Id = this.Id;
            duplicate.Text = this.Text;
            return duplicate;
        }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
