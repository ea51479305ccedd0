using System;

namespace GeometryLib
{
    /// <summary>
    /// A plain 3D vector independent of the host's geometry types (forces and bars carry it).
    /// </summary>
    public class Vector
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Vector() : this(0, 0, 0) { }

        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The vector from start to end (end - start), unitized when asked.
        /// </summary>
        public Vector(Point end, Point start, bool unitize)
        {
            X = end.X - start.X;
            Y = end.Y - start.Y;
            Z = end.Z - start.Z;
            if (unitize && Norm > 0)
            {
                double n = Norm;
                X /= n;
                Y /= n;
                Z /= n;
            }
        }

        public double Norm => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector Normalized => Norm > 0 ? this * (1 / Norm) : new Vector();

        /// <summary>
        /// Compares the directions of both vectors as unit vectors, each axis within AlmostEqual;
        /// opposite directions do not match.
        /// </summary>
        public bool IsDirectedLike(Vector other)
        {
            Vector a = Normalized;
            Vector b = other.Normalized;
            return a.X.AlmostEqual(b.X) && a.Y.AlmostEqual(b.Y) && a.Z.AlmostEqual(b.Z);
        }

        public static Vector operator *(Vector v, double s) => new Vector(v.X * s, v.Y * s, v.Z * s);

        public static Vector operator -(Vector v) => new Vector(-v.X, -v.Y, -v.Z);

        public override string ToString() => $"{X},{Y},{Z}";
    }
}
