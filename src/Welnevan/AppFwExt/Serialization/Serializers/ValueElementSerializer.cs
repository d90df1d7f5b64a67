/*
 * Turns small math values, vectors and matrices, into one element each, with their numbers as
 * attributes. The generic base creates the element and calls the subclass's Write; on reading it
 * casts the node to an element for the subclass's Read. Numbers are written in round-trip form.
 * Matrices are mapped field by field through reflection on T, with one-based field names and
 * zero-based attribute names.
 */
using System;
using System.Globalization;
using System.Xml;
using Welnevan.Math.LinearAlgebra;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    /// <summary>
    /// Writes a value of T as one element of its own.
    /// </summary>
    public abstract class ValueElementSerializer<T> : XmlSerializer
    {
        protected abstract void Write(XmlElement element, T value);

        protected abstract T Read(XmlElement element);

        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var element = pContext.Document.CreateElement(pNodeName);
            Write(element, (T)pObject);
            return new XmlElementHolder(element);
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // The cast throws InvalidCastException when the node is not an element, for example an
            // attribute.
            return Read((XmlElement)pNode);
        }

        public override bool SerializesToAttribute
        {
            get { return false; }
        }

        /// <summary>
        /// Writes a number round-trip, as the primitive serializers write a double, so that it reads
        /// back exact; XmlHelper.AddAttribute(double) keeps 15 digits.
        /// </summary>
        protected static void AddAttribute(XmlElement element, string name, double value)
        {
            // Example: 0.1 + 0.2 is written here as 0.30000000000000004, where 15 digits would
            // give 0.3 and read back as a different double.
            element.SetAttribute(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A vector node as XmlHelper.AddNode writes it, with exact numbers.
        /// </summary>
        protected static void AddNode(XmlElement parent, string name, Vect2 vect)
        {
            // The node is created by the parent's own document, since an element from another
            // document could not be appended to it.
            var node = parent.OwnerDocument.CreateElement(name);
            AddAttribute(node, "x", vect.x);
            AddAttribute(node, "y", vect.y);
            parent.AppendChild(node);
        }

        protected static void AddNode(XmlElement parent, string name, Vect3 vect)
        {
            var node = parent.OwnerDocument.CreateElement(name);
            AddAttribute(node, "x", vect.x);
            AddAttribute(node, "y", vect.y);
            AddAttribute(node, "z", vect.z);
            parent.AppendChild(node);
        }

        /// <summary>
        /// Matrix fields m11.. become attributes m00.., as XmlHelper writes a Matrix3x3.
        /// </summary>
        protected static void WriteMatrix(XmlElement element, object matrix, int size)
        {
            for (int r = 1; r <= size; r++)
                for (int c = 1; c <= size; c++)
                    AddAttribute(element, Format("m{0}{1}", r - 1, c - 1), (double)typeof(T).GetField(Format("m{0}{1}", r, c)).GetValue(matrix));
        }

        protected static object ReadMatrix(XmlElement element, object matrix, int size)
        {
            for (int r = 1; r <= size; r++)
                for (int c = 1; c <= size; c++)
                    typeof(T).GetField(Format("m{0}{1}", r, c)).SetValue(matrix, XmlHelper.GetDoubleAttribute(element, Format("m{0}{1}", r - 1, c - 1)));
            return matrix;
        }
    }

    public class Vect2Serializer : ValueElementSerializer<Vect2>
    {
        protected override void Write(XmlElement element, Vect2 value)
        {
            AddAttribute(element, "x", value.x);
            AddAttribute(element, "y", value.y);
        }

        protected override Vect2 Read(XmlElement element)
        {
            // Reading is left to XmlHelper.ExtractVect2, so the attribute names written above have
            // to match what it reads.
            return XmlHelper.ExtractVect2(element);
        }
    }

    public class Vect3Serializer : ValueElementSerializer<Vect3>
    {
        protected override void Write(XmlElement element, Vect3 value)
        {
            AddAttribute(element, "x", value.x);
            AddAttribute(element, "y", value.y);
            AddAttribute(element, "z", value.z);
        }

        protected override Vect3 Read(XmlElement element)
        {
            // As with Vect2, the x, y and z names written above have to match what
            // XmlHelper.ExtractVect3 reads.
            return XmlHelper.ExtractVect3(element);
        }
    }

    public class Matrix3x3Serializer : ValueElementSerializer<Matrix3x3>
    {
        protected override void Write(XmlElement element, Matrix3x3 value)
        {
            // Writes nine attributes, m00 to m22.
            WriteMatrix(element, value, 3);
        }

        protected override Matrix3x3 Read(XmlElement element)
        {
            // Reading goes through XmlHelper and writing through reflection; both sides use the
            // zero-based attribute names.
            return XmlHelper.ExtractMatrix3x3(element);
        }
    }

    public class Matrix4x4Serializer : ValueElementSerializer<Matrix4x4>
    {
        protected override void Write(XmlElement element, Matrix4x4 value)
        {
            WriteMatrix(element, value, 4);
        }

        protected override Matrix4x4 Read(XmlElement element)
        {
            // Both directions use reflection, with sixteen attributes m00 to m33; new Matrix4x4()
            // supplies the value whose fields are overwritten.
            return (Matrix4x4)ReadMatrix(element, new Matrix4x4(), 4);
        }
    }
}
