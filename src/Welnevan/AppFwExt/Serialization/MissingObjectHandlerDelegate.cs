/*
 * Returns a MissingObjectHandlingMode for a missing object given its Guid, field, context and a
 * ref flag.
 */
using System;
using System.Reflection;


namespace Welnevan.AppFwExt.Serialization
{
  public delegate MissingObjectHandlingMode MissingObjectHandlerDelegate(
    Guid id, FieldInfo field, DeserializationContext context,
    ref bool I_promise_I_wont_return_ignore_in_general_case);
}
