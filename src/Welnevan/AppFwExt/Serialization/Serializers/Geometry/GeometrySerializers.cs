/*
 * Each class maps one geometry value type to an element through ValueElementSerializer, overriding
 * a Write that adds child nodes and attributes and a Read that rebuilds the value from them.
 * Points and vectors are child elements named after the member, read back with
 * XmlHelper.ExtractVect2 or ExtractVect3. Plain numbers, such as an arc's radius and angles, are
 * attributes read with XmlHelper.GetDoubleAttribute. Write and Read use the same names, so
 * renaming one side alone breaks reading saved files.
 */
using System.Linq;
using System.Xml;
using Welnevan.Math.Geometry;
using Welnevan.Math.LinearAlgebra;

namespace Welnevan.AppFwExt.Serialization.Serializers.Geometry
{
    /// <summary>
    /// The points of a geometry value are child elements as XmlHelper writes vectors; its
    /// numbers are attributes, written exact.
    /// </summary>
    public class SimplePolygon2Serializer : ValueElementSerializer<SimplePolygon2>
    {
        protected override void Write(XmlElement element, SimplePolygon2 value)
        {
            // Each point becomes its own Point element, in the order Points yields them.
            foreach (var point in value.Points)
                AddNode(element, "Point", point);
        }

        protected override SimplePolygon2 Read(XmlElement element)
        {
            // Only child elements named Point are taken, in document order, so the polygon keeps
            // its point order; other children are ignored.
            return new SimplePolygon2(element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Point").Select(e => XmlHelper.ExtractVect2(e)));
        }
    }

    public class AABB2Serializer : ValueElementSerializer<AABB2>
    {
        protected override void Write(XmlElement element, AABB2 value)
        {
            // Read finds these through element["Min"] and element["Max"], the first child element
            // of each name.
            AddNode(element, "Min", value.Min);
            AddNode(element, "Max", value.Max);
        }

        protected override AABB2 Read(XmlElement element)
        {
            return new AABB2(XmlHelper.ExtractVect2(element["Min"]), XmlHelper.ExtractVect2(element["Max"]));
        }
    }

    public class AABB3Serializer : ValueElementSerializer<AABB3>
    {
        protected override void Write(XmlElement element, AABB3 value)
        {
            AddNode(element, "Min", value.Min);
            AddNode(element, "Max", value.Max);
        }

        protected override AABB3 Read(XmlElement element)
        {
            // Same shape as AABB2, with three-component vectors.
            return new AABB3(XmlHelper.ExtractVect3(element["Min"]), XmlHelper.ExtractVect3(element["Max"]));
        }
    }

    public class LineSegment2Serializer : ValueElementSerializer<LineSegment2>
    {
        protected override void Write(XmlElement element, LineSegment2 value)
        {
            // Start and End are written in this order but read by name, so their order does not
            // matter to Read.
            AddNode(element, "Start", value.Start);
            AddNode(element, "End", value.End);
        }

        protected override LineSegment2 Read(XmlElement element)
        {
            return new LineSegment2(XmlHelper.ExtractVect2(element["Start"]), XmlHelper.ExtractVect2(element["End"]));
        }
    }

    public class LineSegment3Serializer : ValueElementSerializer<LineSegment3>
    {
        protected override void Write(XmlElement element, LineSegment3 value)
        {
            AddNode(element, "Start", value.Start);
            AddNode(element, "End", value.End);
        }

        protected override LineSegment3 Read(XmlElement element)
        {
            return new LineSegment3(XmlHelper.ExtractVect3(element["Start"]), XmlHelper.ExtractVect3(element["End"]));
        }
    }

    public class Line2Serializer : ValueElementSerializer<Line2>
    {
        protected override void Write(XmlElement element, Line2 value)
        {
            AddNode(element, "Point", value.Point);
            AddNode(element, "Direction", value.Direction);
        }

        protected override Line2 Read(XmlElement element)
        {
            return new Line2(XmlHelper.ExtractVect2(element["Point"]), XmlHelper.ExtractVect2(element["Direction"]));
        }
    }

    public class ArcSerializer : ValueElementSerializer<Arc>
    {
        protected override void Write(XmlElement element, Arc value)
        {
            AddNode(element, "Center", value.Center);
            // The radius and angles go on the element itself while the center is a child. Read
            // passes them in the constructor's order: center, radius, start angle, end angle.
            AddAttribute(element, "radius", value.Radius);
            AddAttribute(element, "startAngle", value.StartAngle);
            AddAttribute(element, "endAngle", value.EndAngle);
        }

        protected override Arc Read(XmlElement element)
        {
            return new Arc(XmlHelper.ExtractVect2(element["Center"]), XmlHelper.GetDoubleAttribute(element, "radius"),
                XmlHelper.GetDoubleAttribute(element, "startAngle"), XmlHelper.GetDoubleAttribute(element, "endAngle"));
        }
    }
}
