/*
 * Plain value types for 2D and 3D vectors and for 3x3 and 4x4 matrices. They hold public mutable
 * fields and do no arithmetic. The vectors format themselves as parenthesized component lists, and
 * each matrix type offers only an identity value.
 */
namespace Welnevan.Math.LinearAlgebra
{
    public struct Vect2
    {
        public double x, y;

        public Vect2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            // For example, new Vect2(1, 2.5) formats as "(1, 2.5)"; string.Format uses the current
            // culture, so the decimal separator can differ.
            return string.Format("({0}, {1})", x, y);
        }
    }

    public struct Vect3
    {
        public double x, y, z;

        public Vect3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", x, y, z);
        }
    }

    public struct Matrix3x3
    {
        /// <summary>
        /// Field mRC holds row R and column C; a default value has every field at zero.
        /// </summary>
        public double m11, m12, m13;
        public double m21, m22, m23;
        public double m31, m32, m33;

        public static Matrix3x3 Identity
        {
            // Builds a fresh value on each access with only the diagonal set to 1; being a struct,
            // a changed copy never alters later reads of Identity.
            get { return new Matrix3x3 { m11 = 1, m22 = 1, m33 = 1 }; }
        }
    }

    public struct Matrix4x4
    {
        public double m11, m12, m13, m14;
        public double m21, m22, m23, m24;
        public double m31, m32, m33, m34;
        public double m41, m42, m43, m44;

        public static Matrix4x4 Identity
        {
            get { return new Matrix4x4 { m11 = 1, m22 = 1, m33 = 1, m44 = 1 }; }
        }
    }
}
