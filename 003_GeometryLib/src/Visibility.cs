using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

namespace GeometryLib
{
    public static class Visibility
    {
        /// <summary>
        /// Computes a 2D isovist: the part of a planar master region, less its voids, that is seen from
        /// a view point in the region's plane. A ray is cast from the view point toward every corner of
        /// the master and void polygons, and a hair to either side of it, and stops at the nearest edge;
        /// the stops sorted by angle are the corners of the visibility polygon. Curved segments are
        /// replaced by polylines first.
        /// </summary>
        /// <param name="masterRegion">The closed planar outer region.</param>
        /// <param name="voidRegions">Closed regions inside the master region that block the view.</param>
        /// <param name="viewPoint">The point the region is seen from.</param>
        /// <returns>The visibility polygon as one closed curve, or an empty array when the view point lies outside the master region or inside a void.</returns>
        public static Curve[] IsoVist2D(Curve masterRegion, Curve[] voidRegions, Point3d viewPoint)
        {
            Plane plane = masterRegion.PlaneFromRegion();

            if (!_isSeen(viewPoint, masterRegion, voidRegions, plane, false))
                return new Curve[0];

            bool onBoundary = !_isSeen(viewPoint, masterRegion, voidRegions, plane, true);

            List<Point3d[]> polygons = new List<Point3d[]>();
            foreach (Curve region in new[] { masterRegion }.Concat(voidRegions))
                polygons.Add(_planarCorners(region, plane));

            double px, py;
            plane.ClosestParameter(viewPoint, out px, out py);

            SortedList<double, Point3d> stops = new SortedList<double, Point3d>();
            foreach (Point3d corner in polygons.SelectMany(pts => pts))
            {
                double angle = Math.Atan2(corner.Y - py, corner.X - px);
                foreach (double ray in new[] { angle - 1e-6, angle, angle + 1e-6 })
                {
                    if (stops.ContainsKey(ray)) continue;

                    double dx = Math.Cos(ray);
                    double dy = Math.Sin(ray);
                    double nearest = _nearestHit(polygons, px, py, dx, dy);
                    if (double.IsInfinity(nearest))
                        continue;

                    // From the boundary, a ray whose way to the hit runs outside sees nothing.
                    if (onBoundary && !_isSeen(plane.PointAt(px + nearest / 2 * dx, py + nearest / 2 * dy), masterRegion, voidRegions, plane, false))
                        nearest = 0;
                    stops.Add(ray, new Point3d(px + nearest * dx, py + nearest * dy, 0));
                }
            }

            List<Point3d> corners = new List<Point3d>();
            foreach (Point3d stop in stops.Values)
            {
                if (corners.Count == 0 || corners[corners.Count - 1].DistanceTo(stop) > 1e-9)
                    corners.Add(stop);
            }
            if (corners.Count > 1 && corners[0].DistanceTo(corners[corners.Count - 1]) <= 1e-9)
                corners.RemoveAt(corners.Count - 1);
            if (corners.Count < 3)
                return new Curve[0];
            corners.Add(corners[0]);

            return new Curve[] { new PolylineCurve(corners.Select(c => plane.PointAt(c.X, c.Y))) };
        }


        /// <summary>
        /// Whether a point lies in the master region and in no void; strict leaves out the boundaries.
        /// </summary>
        private static bool _isSeen(Point3d pt, Curve masterRegion, Curve[] voidRegions, Plane plane, bool strict)
        {
            return Geometry.IsPtInsideRegion(pt, masterRegion, plane, strict) &&
                   !voidRegions.Any(v => Geometry.IsPtInsideRegion(pt, v, plane, !strict));
        }


        /// <summary>
        /// The corners of a region in the plane's (u, v) coordinates, each curved segment replaced by a
        /// polyline of 64 spans.
        /// </summary>
        private static Point3d[] _planarCorners(Curve region, Plane plane)
        {
            List<int> curved = Geometry.CurvedSegIDs(region);
            Curve polygon = curved.Count == 0 ? region : Geometry.TesselatePartOfCurve(region.DuplicateSegments(), curved, 64)[0];

            return polygon.ToPoints().Select(pt =>
            {
                double u, v;
                plane.ClosestParameter(pt, out u, out v);
                return new Point3d(u, v, 0);
            }).ToArray();
        }


        /// <summary>
        /// The distance along the ray (px, py) + t (dx, dy) to the nearest polygon edge it meets beyond
        /// the tolerance, or infinity.
        /// </summary>
        private static double _nearestHit(List<Point3d[]> polygons, double px, double py, double dx, double dy)
        {
            double nearest = double.PositiveInfinity;

            foreach (Point3d[] pts in polygons)
            {
                for (int i = 0; i < pts.Length; i++)
                {
                    Point3d a = pts[i];
                    Point3d b = pts[(i + 1) % pts.Length];
                    double ex = b.X - a.X;
                    double ey = b.Y - a.Y;
                    double denom = dx * ey - dy * ex;
                    if (Math.Abs(denom) < 1e-12)
                        continue;

                    // t runs along the ray, s along the edge from a to b.
                    double t = ((a.X - px) * ey - (a.Y - py) * ex) / denom;
                    double s = ((a.X - px) * dy - (a.Y - py) * dx) / denom;
                    if (t > Geometry.Tolerance && s >= -1e-9 && s <= 1 + 1e-9 && t < nearest)
                        nearest = t;
                }
            }

            return nearest;
        }
    }
}
