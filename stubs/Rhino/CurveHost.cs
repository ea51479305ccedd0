// Stand-in for the CAD host's API: planar curve booleans, regions, containment and the curve
// utilities that Rhino3dm lacks. A curve is read as its polyline (exact for polylines and lines,
// sampled for arcs and NURBS, a polycurve segment by segment), the planar work is done in the
// curve's plane by NetTopologySuite, and regions come back as closed PolylineCurves in 3D.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Operation.Polygonize;
using Nts = NetTopologySuite.Geometries;

namespace Rhino.Geometry
{
    public class CurveBooleanRegions
    {
        internal Curve[] curves;
        public int PlanarCurveCount => curves.Length;
        public Curve PlanarCurve(int index) => curves[index];
    }

    public static class CurveHost
    {
        static readonly Nts.GeometryFactory F = new Nts.GeometryFactory();
        static double Tol => RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

        extension(Curve)
        {
            public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance)
            {
                Plane plane = PlaneOf(curves.FirstOrDefault(c => c.IsClosed));
                return ToCurves(F.BuildGeometry(curves.Select(c => Region(c, plane)).ToList()).Union(), plane);
            }

            public static Curve[] CreateBooleanIntersection(Curve curveA, Curve curveB, double tolerance) => Boolean(curveA, curveB, (a, b) => a.Intersection(b));

            public static Curve[] CreateBooleanDifference(Curve curveA, Curve curveB, double tolerance) => Boolean(curveA, curveB, (a, b) => a.Difference(b));

            /// <summary>Curves that meet (within tolerance) intersect mutually; otherwise one region holds the other or none.</summary>
            public static RegionContainment PlanarClosedCurveRelationship(Curve curveA, Curve curveB, Plane testPlane, double tolerance)
            {
                Nts.Geometry a = Region(curveA, testPlane), b = Region(curveB, testPlane);
                if (a.Boundary.IsWithinDistance(b.Boundary, tolerance)) return RegionContainment.MutualIntersection;
                if (a.Contains(b)) return RegionContainment.BInsideA;
                return b.Contains(a) ? RegionContainment.AInsideB : RegionContainment.Disjoint;
            }

            /// <summary>Combined: one curve per region of the curves' union (holes kept, see ToCurves); otherwise each curve's own region.</summary>
            public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, bool combineRegions, double tolerance)
            {
                List<Nts.Geometry> regions = curves.Select(c => Region(c, plane)).ToList();
                if (combineRegions) regions = new List<Nts.Geometry> { F.BuildGeometry(regions).Union() };
                return new CurveBooleanRegions { curves = regions.SelectMany(r => ToCurves(r, plane)).ToArray() };
            }
        }

        public static PointContainment Contains(this Curve curve, Point3d testPoint, Plane plane, double tolerance)
        {
            Nts.Point p = F.CreatePoint(Coord(plane, testPoint));
            Nts.Geometry region = Region(curve, plane);
            if (region.Boundary.IsWithinDistance(p, tolerance)) return PointContainment.Coincident;
            return region.Contains(p) ? PointContainment.Inside : PointContainment.Outside;
        }

        /// <summary>Polycurves give their segments, polylines their spans as LineCurves, other curves their pieces between kinks.</summary>
        public static Curve[] DuplicateSegments(this Curve curve)
        {
            if (curve is PolyCurve pc) return Enumerable.Range(0, pc.SegmentCount).SelectMany(i => pc.SegmentCurve(i).DuplicateSegments()).ToArray();
            if (curve.TryGetPolyline(out Polyline pl)) return pl.GetSegments().Select(l => (Curve)new LineCurve(l)).ToArray();
            var kinks = new List<double>();
            double t = curve.Domain.T0;
            while (curve.GetNextDiscontinuity(Continuity.G1_continuous, t, curve.Domain.T1, out t)) kinks.Add(t);
            return kinks.Count == 0 ? new[] { curve.DuplicateCurve() } : curve.Split(kinks);
        }

        public static bool ClosestPoint(this Curve curve, Point3d testPoint, out double t)
        {
            List<(double t, Point3d p)> pl = Polyline(curve);
            t = pl.Count > 0 ? pl[0].t : 0;
            double best = double.MaxValue;
            for (int i = 1; i < pl.Count; i++)
            {
                Line span = new Line(pl[i - 1].p, pl[i].p);
                double s = Math.Max(0, Math.Min(1, span.ClosestParameter(testPoint)));
                double d = span.PointAt(s).DistanceTo(testPoint);
                if (d < best) { best = d; t = Lerp(pl, i, s); }
            }
            return pl.Count > 0;
        }

        public static Point3d PointAtNormalizedLength(this Curve curve, double length) => curve.PointAtLength(length * curve.GetLength());

        public static Point3d PointAtLength(this Curve curve, double length) => curve.PointAt(ParameterAtLength(curve, length));

        public static double GetLength(this Curve curve)
        {
            List<(double t, Point3d p)> pl = Polyline(curve);
            return pl.Zip(pl.Skip(1), (a, b) => a.p.DistanceTo(b.p)).Sum();
        }

        /// <summary>The parameters that cut the curve into pieces of equal length, ends included or not.</summary>
        public static double[] DivideByCount(this Curve curve, int segmentCount, bool includeEnds)
        {
            double length = curve.GetLength();
            return Enumerable.Range(includeEnds ? 0 : 1, includeEnds ? segmentCount + 1 : segmentCount - 1)
                .Select(k => ParameterAtLength(curve, length * k / segmentCount)).ToArray();
        }

        /// <summary>The curve's polyline without the corners where the path runs straight on (within the angle tolerance).</summary>
        public static Curve Simplify(this Curve curve, CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians)
        {
            var pl = new Polyline(Polyline(curve).Select(v => v.p));
            pl.MergeColinearSegments(angleToleranceRadians, true);
            return new PolylineCurve(pl);
        }

        internal static Plane PlaneOf(Curve curve) => curve != null && curve.TryGetPlane(out Plane plane, Tol) ? plane : Plane.WorldXY;

        /// <summary>
        /// The curve's polyline as (parameter, point) pairs: the corners of polylines and lines, and on
        /// curved spans halves until each middle lies within tolerance of its chord.
        /// </summary>
        internal static List<(double t, Point3d p)> Polyline(Curve curve)
        {
            var r = new List<(double t, Point3d p)>();
            if (curve is PolyCurve pc)
            {
                for (int i = 0; i < pc.SegmentCount; i++)
                    foreach (var v in Polyline(pc.SegmentCurve(i))) Add(r, pc.PolyCurveParameter(i, v.t), v.p);
            }
            else if (curve.TryGetPolyline(out Polyline pl, out double[] ts))
            {
                for (int i = 0; i < pl.Count; i++) Add(r, ts[i], pl[i]);
            }
            else
            {
                for (int s = 0; s < curve.SpanCount; s++)
                {
                    Interval d = curve.SpanDomain(s);
                    Add(r, d.T0, curve.PointAt(d.T0));
                    Halve(curve, d.T0, d.T1, 0, r);
                }
            }
            return r;
        }

        /// <summary>The curve parameter at s (0 to 1) along the polyline's span from corner i - 1 to corner i.</summary>
        internal static double Lerp(List<(double t, Point3d p)> pl, int i, double s) => pl[i - 1].t + s * (pl[i].t - pl[i - 1].t);

        static void Halve(Curve c, double t0, double t1, int depth, List<(double t, Point3d p)> r)
        {
            double tm = (t0 + t1) / 2;
            Point3d a = c.PointAt(t0), b = c.PointAt(t1);
            if (depth < 2 || depth < 12 && c.PointAt(tm).DistanceTo((a + b) / 2) > Tol)
            {
                Halve(c, t0, tm, depth + 1, r);
                Halve(c, tm, t1, depth + 1, r);
            }
            else Add(r, t1, b);
        }

        static void Add(List<(double t, Point3d p)> r, double t, Point3d p)
        {
            if (r.Count == 0 || r[r.Count - 1].p != p) r.Add((t, p));
        }

        static double ParameterAtLength(Curve curve, double length)
        {
            List<(double t, Point3d p)> pl = Polyline(curve);
            for (int i = 1; i < pl.Count; i++)
            {
                double d = pl[i - 1].p.DistanceTo(pl[i].p);
                if (length <= d || i == pl.Count - 1) return Lerp(pl, i, Math.Max(0, Math.Min(1, length / d)));
                length -= d;
            }
            return curve.Domain.T0;
        }

        static Nts.Coordinate Coord(Plane plane, Point3d pt)
        {
            plane.ClosestParameter(pt, out double u, out double v);
            return new Nts.Coordinate(u, v);
        }

        static Curve[] Boolean(Curve curveA, Curve curveB, Func<Nts.Geometry, Nts.Geometry, Nts.Geometry> op)
        {
            Plane plane = PlaneOf(curveA);
            return ToCurves(op(Region(curveA, plane), Region(curveB, plane)), plane);
        }

        /// <summary>
        /// The area a closed curve bounds in the plane (empty for an open curve). A curve that touches or
        /// crosses itself, as a region with holes written by ToCurves does, is read by the even-odd rule.
        /// </summary>
        internal static Nts.Geometry Region(Curve curve, Plane plane)
        {
            if (curve == null || !curve.IsClosed) return F.CreatePolygon();
            Nts.Coordinate[] ring = Polyline(curve).Select(v => Coord(plane, v.p)).ToArray();
            if (ring.Length < 4) return F.CreatePolygon();
            ring[ring.Length - 1] = ring[0];
            Nts.Polygon polygon = F.CreatePolygon(ring);
            if (polygon.IsValid) return polygon;
            var faces = new Polygonizer();
            faces.Add(F.CreateLineString(ring).Union());
            return F.BuildGeometry(faces.GetPolygons()
                .Where(f => RayCrossingCounter.LocatePointInRing(f.InteriorPoint.Coordinate, ring) == Nts.Location.Interior).ToList()).Union();
        }

        /// <summary>
        /// One closed PolylineCurve per polygon of the area. Each hole joins the outline by a bridge from
        /// the nearest corner there and back, so the one curve still bounds exactly the polygon.
        /// </summary>
        internal static Curve[] ToCurves(Nts.Geometry area, Plane plane)
        {
            var curves = new List<Curve>();
            for (int n = 0; n < area.NumGeometries; n++)
            {
                if (!(area.GetGeometryN(n) is Nts.Polygon polygon) || polygon.Area <= Tol * Tol) continue;
                List<Nts.Coordinate> ring = polygon.Shell.Coordinates.ToList();
                foreach (Nts.LinearRing hole in polygon.Holes)
                {
                    Nts.Coordinate[] h = hole.Coordinates;
                    int bi = 0, bj = 0;
                    for (int i = 0; i < ring.Count; i++)
                        for (int j = 0; j < h.Length; j++)
                            if (ring[i].Distance(h[j]) < ring[bi].Distance(h[bj])) { bi = i; bj = j; }
                    List<Nts.Coordinate> loop = h.Skip(bj).Take(h.Length - 1 - bj).Concat(h.Take(bj + 1)).ToList();
                    loop.Add(ring[bi]);
                    ring.InsertRange(bi + 1, loop);
                }
                // Corners a hair apart (as an overlay can leave them) would make the polyline invalid.
                var pts = new List<Point3d>();
                foreach (Point3d p in ring.Select(c => plane.PointAt(c.X, c.Y)))
                    if (pts.Count == 0 || pts[pts.Count - 1].DistanceTo(p) > Tol * Tol) pts.Add(p);
                pts[pts.Count - 1] = pts[0];
                curves.Add(new PolylineCurve(pts));
            }
            return curves.ToArray();
        }
    }
}
