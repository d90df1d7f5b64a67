/*
 * Declares boolean-returning before and after hooks for serialization with a context.
 */
namespace Welnevan.AppFwExt.Serialization
{
  public interface ISerializationExtender
  {
    bool BeforeSerialization(SerializationContext context);
    bool AfterSerialization(SerializationContext context);
  }
}
