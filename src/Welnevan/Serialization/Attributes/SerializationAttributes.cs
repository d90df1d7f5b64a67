/*
 * Bit-flag enums whose members combine with bitwise OR.
 */
using System;

namespace Welnevan.Serialization.Attributes
{
    [Flags]
    public enum NodeType
    {
        Child = 0x01,

        WeakKeys = 0x02,
        WeakValues = 0x04,
        Weak = WeakKeys | WeakValues,

        Ref = 0x08,

        Orphan = 0x10,

        Skip = 0x20,

        /// <summary>
        /// Childless equals 0x38, the union of Ref, Orphan and Skip.
        /// </summary>
        Childless = Ref | Orphan | Skip,
    }

    [Flags]
    public enum WeaknessMode
    {
        /// <summary>
        /// Uses the same bit values as NodeType's weak flags, so casting between the two enums
        /// keeps these bits.
        /// </summary>
        WeakKeys = 0x02,
        WeakValues = 0x04,
        Weak = WeakKeys | WeakValues,
    }
}
