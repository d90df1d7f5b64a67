/*
 * Declares Duplicate, which takes a DuplicationContext and returns an object.
 */
namespace Welnevan.ContentModelingFramework
{
  public interface IDuplicatable
  {
    object Duplicate(DuplicationContext ctx);
  }
}
