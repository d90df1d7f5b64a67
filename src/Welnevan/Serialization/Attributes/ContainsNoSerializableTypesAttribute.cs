/*
 * Assembly-level marker with no data; only its presence on an assembly can be checked.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Welnevan.Serialization.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ContainsNoSerializableTypesAttribute : Attribute { }
}
