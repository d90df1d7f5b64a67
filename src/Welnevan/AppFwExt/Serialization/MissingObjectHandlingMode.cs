/*
 * Lists three choices: use the field default, throw, or ignore.
 */
namespace Welnevan.AppFwExt.Serialization
{
  public enum MissingObjectHandlingMode
  {
    FieldDefault,
    ThrowException,
    Ignore,
  }
}
