/*
 * Lists the five states a document can be in.
 */
namespace Welnevan.ContentModelingFramework
{
  public enum DocumentStatus
  {
    New,
    Valid,
    Invalid,
    Unloaded,
    Deleted
  }
}
