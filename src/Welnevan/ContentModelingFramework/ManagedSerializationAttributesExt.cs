/*
 * Declares marker attributes with no members, apart from IdDefinedByDocumentNameAttribute with its
 * IncludeExtension flag and HighPriorityAttribute with its priority.
 */
using System;

namespace Welnevan.ContentModelingFramework
{
    public sealed class ManagedAttribute : Attribute { }

    public sealed class EnableStaticProxyGenerationAttribute : Attribute { }

    public sealed class DefinitionObjectAttribute : Attribute { }

    public class IdAttribute : Attribute { }

    public sealed class IdDefinedByDocumentNameAttribute : Attribute 
    {
        public bool IncludeExtension { get; set; }
    }

    public sealed class HighPriorityAttribute : Attribute
    {
        public int Priority { get; private set; }

        /// <summary>
        /// When no argument is given, the priority is Int32.MinValue, the smallest int.
        /// </summary>
        public HighPriorityAttribute(int priority = Int32.MinValue)
        {
            Priority = priority;
        }
    }

    public sealed class NonManagedAttribute : Attribute { }
}
