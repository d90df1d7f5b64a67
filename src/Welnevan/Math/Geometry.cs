/*
 * Plain value holders for 2D and 3D geometry built on Vect2 and Vect3. They store the points and
 * numbers they are given, with no checks and no computation. The structs are copied on assignment,
 * whereas SimplePolygon2 is a class that shares its point list.
 */
using System.Collections.Generic;
using Welnevan.Math.LinearAlgebra;

namespace Welnevan.Math.Geometry
{
    /// <summary>
    /// A closed polygon given by its corner points in order.
    /// </summary>
    public class SimplePolygon2
    {
        public List<Vect2> Points { get; private set; }

        public SimplePolygon2(IEnumerable<Vect2> points)
        {
            // Copying the input means later changes to the caller's sequence do not affect the
            // polygon, though the list stays editable through Points.
            Points = new List<Vect2>(points);
        }
    }

    public struct AABB2
    {
        /// <summary>
        /// Nothing here checks that Min lies below Max on each axis.
        /// </summary>
        public Vect2 Min, Max;

        public AABB2(Vect2 min, Vect2 max)
        {
            Min = min;
            Max = max;
        }
    }

    public struct AABB3
    {
        public Vect3 Min, Max;

        public AABB3(Vect3 min, Vect3 max)
        {
            Min = min;
            Max = max;
        }
    }

    public struct LineSegment2
    {
        public Vect2 Start, End;

        public LineSegment2(Vect2 start, Vect2 end)
        {
            Start = start;
            End = end;
        }
    }

    public struct LineSegment3
    {
        public Vect3 Start, End;

        public LineSegment3(Vect3 start, Vect3 end)
        {
            Start = start;
            End = end;
        }
    }

    /// <summary>
    /// An infinite line through Point along Direction.
    /// </summary>
    public struct Line2
    {
        /// <summary>
        /// Direction is stored as given: it is not normalized, and a zero vector is accepted.
        /// </summary>
        public Vect2 Point, Direction;

        public Line2(Vect2 point, Vect2 direction)
        {
            Point = point;
            Direction = direction;
        }
    }

    /// <summary>
    /// A circular arc around Center; angles are in radians, counter-clockwise from StartAngle.
    /// </summary>
    public struct Arc
    {
        public Vect2 Center;
        /// <summary>
        /// Radius sign and the order of StartAngle and EndAngle are not checked.
        /// </summary>
        public double Radius, StartAngle, EndAngle;

        public Arc(Vect2 center, double radius, double startAngle, double endAngle)
        {
            Center = center;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }
    }
}
