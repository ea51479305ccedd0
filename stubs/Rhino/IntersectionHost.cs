// Stand-in for the CAD host's API: curve/curve and curve/line intersections, found span by span on
// the curves' polylines and handed back as Rhino3dm's own IntersectionEvent objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry.Intersect
{
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        internal readonly List<IntersectionEvent> events = new List<IntersectionEvent>();
        public int Count => events.Count;
        public IntersectionEvent this[int index] => events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Geometry
{
    public static class IntersectionHost
    {
        extension(Intersection)
        {
            // This stub never uses the overlapTolerance argument, here or in CurveLine, while
            // Rhino uses it to decide where curves overlap.
            public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
                => Events(CurveHost.Polyline(curveA), CurveHost.Polyline(curveB), tolerance);

            /// <summary>The line runs on without end: it is stretched over the curve's bounding box, keeping its own parameters.</summary>
            public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance)
            {
                double[] s = curve.GetBoundingBox(false).GetCorners().Select(line.ClosestParameter).ToArray();
                double s0 = s.Min() - 1, s1 = s.Max() + 1;
                return Events(CurveHost.Polyline(curve), new List<(double t, Point3d p)> { (s0, line.PointAt(s0)), (s1, line.PointAt(s1)) }, tolerance);
            }

            // This stub always throws NotSupportedException, whereas Rhino returns the points
            // where the line meets the mesh, with their face indices in faceIds.
            public static Point3d[] MeshLine(Mesh mesh, Line line, out int[] faceIds) => throw new NotSupportedException("Intersection.MeshLine is not available in the stand-in.");
        }

        static CurveIntersections Events(List<(double t, Point3d p)> a, List<(double t, Point3d p)> b, double tol)
        {
            var result = new CurveIntersections();
            for (int i = 1; i < a.Count; i++)
                for (int j = 1; j < b.Count; j++)
                {
                    Line la = new Line(a[i - 1].p, a[i].p), lb = new Line(b[j - 1].p, b[j].p);
                    double sa0, sa1, sb0, sb1;
                    if (la.DistanceTo(lb.From, false) <= tol && la.DistanceTo(lb.To, false) <= tol)
                    {
                        // Collinear spans: the part of A's span that B's span covers.
                        double u = la.ClosestParameter(lb.From), v = la.ClosestParameter(lb.To);
                        sa0 = Math.Max(0, Math.Min(u, v));
                        sa1 = Math.Min(1, Math.Max(u, v));
                        if ((sa1 - sa0) * la.Length < -tol) continue;
                        if ((sa1 - sa0) * la.Length <= tol) sa1 = sa0 = Math.Max(0, Math.Min(1, (sa0 + sa1) / 2));
                    }
                    else
                    {
                        Intersection.LineLine(la, lb, out sa0, out sb0);
                        sb0 = Math.Max(0, Math.Min(1, lb.ClosestParameter(la.PointAt(Math.Max(0, Math.Min(1, sa0))))));
                        sa1 = sa0 = Math.Max(0, Math.Min(1, la.ClosestParameter(lb.PointAt(sb0))));
                        if (la.PointAt(sa0).DistanceTo(lb.PointAt(sb0)) > tol) continue;
                    }
                    sb0 = Math.Max(0, Math.Min(1, lb.ClosestParameter(la.PointAt(sa0))));
                    sb1 = Math.Max(0, Math.Min(1, lb.ClosestParameter(la.PointAt(sa1))));
                    Add(result.events, sa1 > sa0, la.PointAt(sa0), la.PointAt(sa1), CurveHost.Lerp(a, i, sa0), CurveHost.Lerp(a, i, sa1),
                        lb.PointAt(sb0), lb.PointAt(sb1), CurveHost.Lerp(b, j, sb0), CurveHost.Lerp(b, j, sb1), tol);
                }
            return result;
        }

        static double Dist(Point3d p, IntersectionEvent e) => e.IsPoint ? p.DistanceTo(e.PointA) : new Line(e.PointA, e.PointA2).DistanceTo(p, true);

        /// <summary>A point already found (or inside an overlap) is skipped; an overlap that goes on from an earlier one extends it.</summary>
        static void Add(List<IntersectionEvent> events, bool overlap, Point3d A0, Point3d A1, double a0, double a1, Point3d B0, Point3d B1, double b0, double b1, double tol)
        {
            if (!overlap)
            {
                if (!events.Any(e => Dist(A0, e) <= tol)) events.Add(Event(1, A0, A1, a0, a1, B0, B1, b0, b1));
                return;
            }
            IntersectionEvent prev = events.FirstOrDefault(e => e.IsOverlap && e.PointA2.DistanceTo(A0) <= tol && e.PointB2.DistanceTo(B0) <= tol);
            if (prev == null) events.Add(prev = Event(2, A0, A1, a0, a1, B0, B1, b0, b1));
            else Set(prev, ("m_A1", A1), ("m_a1", a1), ("m_B1", B1), ("m_b1", b1));
            events.RemoveAll(e => e.IsPoint && Dist(e.PointA, prev) <= tol);
        }

        // IntersectionEvent has no public setters: its fields are filled by reflection (m_type 1 is a point, 2 an overlap).
        static IntersectionEvent Event(int type, Point3d A0, Point3d A1, double a0, double a1, Point3d B0, Point3d B1, double b0, double b1)
        {
            var e = (IntersectionEvent)Activator.CreateInstance(typeof(IntersectionEvent), true);
            Set(e, ("m_type", type), ("m_A0", A0), ("m_A1", A1), ("m_a0", a0), ("m_a1", a1), ("m_B0", B0), ("m_B1", B1), ("m_b0", b0), ("m_b1", b1));
            return e;
        }

        static void Set(IntersectionEvent e, params (string field, object value)[] values)
        {
            foreach (var (field, value) in values)
                typeof(IntersectionEvent).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(e, value);
        }
    }
}
