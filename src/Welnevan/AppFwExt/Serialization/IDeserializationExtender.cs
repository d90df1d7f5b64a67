/*
 * Declares deserialization hooks: before it starts, after a partial pass reporting missing fields,
 * and after completion.
 */
namespace Welnevan.AppFwExt.Serialization
{
  public interface IDeserializationExtender
  {
    void BeforeDeserialization(DeserializationContext ctx);
    void AfterPartialDeserialization(DeserializationContext ctx, MissingFieldInfo[] missingFields);
    void AfterFullDeserialization(DeserializationContext ctx);
  }
}
