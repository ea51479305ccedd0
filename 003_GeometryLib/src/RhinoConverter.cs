/*
 * Converts Rhino geometry into the library's Point and Vector types and back. Curves become arrays
 * of vertex points taken from their segment start points, and an array of curves is flattened into
 * one point array. Point3d and Vector3d values map component by component to Point or Vector, and
 * the private helpers do the reverse mapping, one value at a time or over a sequence. No state is
 * shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

namespace GeometryLib
{
    public static class RhinoConverter
    {
        public static Rhino.Geometry.Point3d[] ToPoints(this Curve[] curve, bool duplicate=false)
        {
            List<Rhino.Geometry.Point3d> points = new List<Rhino.Geometry.Point3d>();

            {
                // Each curve goes through the single-curve overload, so every curve's points, plus
                // its closing duplicate if requested, are appended in array order.
                if (curve.Length > 0)
                    foreach (Rhino.Geometry.Curve _curve in curve)
                        points.AddRange(_curve.ToPoints(duplicate));
            }

            return points.ToArray();
        }

        public static Rhino.Geometry.Point3d[] ToPoints(this Curve curve, bool duplicate=false)
        {
            List<Rhino.Geometry.Point3d> points = new List<Rhino.Geometry.Point3d>();

            // An invalid curve yields an empty array rather than an error.
            if (curve.IsValid)
            {
                Rhino.Geometry.Curve[] segments = curve.DuplicateSegments();

                foreach (Rhino.Geometry.Curve segment in segments)
                    points.Add(segment.PointAtStart);
                if (duplicate)
                    points.Add(points[0]);
            }
            

            return points.ToArray();
        }

        internal static Point3d[] ToPoints(this Rhino.Geometry.LineCurve segment)
        {
            return new Point3d[] { segment.PointAtStart, segment.PointAtEnd };
        }

        public static Point ToPoint(this Rhino.Geometry.Point3d point)
        {
            return new Point(point.X, point.Y, point.Z);
        }

        public static Vector ToVector(this Rhino.Geometry.Vector3d vector)
        {
            return new Vector(vector.X, vector.Y, vector.Z);
        }


        private static Rhino.Geometry.Point3d _toPoint3d(this Point point)
        {
            return new Rhino.Geometry.Point3d(point.X, point.Y, point.Z);
        }

        private static List<Rhino.Geometry.Point3d> _toPoint3d(this IEnumerable<Point> points)
        {
            // Count() enumerates the sequence once to size the list, and the loop enumerates it
            // again.
            List<Rhino.Geometry.Point3d> points3d = new List<Rhino.Geometry.Point3d>(points.Count());

            foreach (Point point in points)
                points3d.Add(point._toPoint3d());

            return points3d;
        }


        private static Rhino.Geometry.Vector3d _toVector3d(this Vector vector)
        {
            return new Rhino.Geometry.Vector3d(vector.X, vector.Y, vector.Z);
        }

        private static List<Rhino.Geometry.Vector3d> _toVector3d(this IEnumerable<Vector> vector)
        {
            List<Rhino.Geometry.Vector3d> vector3d = new List<Rhino.Geometry.Vector3d>(vector.Count());

            foreach (Vector v in vector)
                vector3d.Add(v._toVector3d());

            return vector3d;
        }
    }
}
