// Stand-in for the CAD host's API: skeleton, to be filled.
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry.Intersect
{
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        public int Count => throw new NotImplementedException();
        public IntersectionEvent this[int index] => throw new NotImplementedException();
        public IEnumerator<IntersectionEvent> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Geometry
{
    public class AreaMassProperties
    {
        public double Area => throw new NotImplementedException();
        public Point3d Centroid => throw new NotImplementedException();
        public static AreaMassProperties Compute(Curve closedPlanarCurve) => throw new NotImplementedException();
    }

    public class CurveBooleanRegions
    {
        public int PlanarCurveCount => throw new NotImplementedException();
        public Curve PlanarCurve(int index) => throw new NotImplementedException();
    }

    public static class IntersectionHost
    {
        extension(Intersection)
        {
            public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance) => throw new NotImplementedException();
            public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance) => throw new NotImplementedException();
            public static Point3d[] MeshLine(Mesh mesh, Line line, out int[] faceIds) => throw new NotImplementedException();
        }
    }

    public static class CurveHost
    {
        extension(Curve)
        {
            public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance) => throw new NotImplementedException();
            public static Curve[] CreateBooleanIntersection(Curve curveA, Curve curveB, double tolerance) => throw new NotImplementedException();
            public static Curve[] CreateBooleanDifference(Curve curveA, Curve curveB, double tolerance) => throw new NotImplementedException();
            public static RegionContainment PlanarClosedCurveRelationship(Curve curveA, Curve curveB, Plane testPlane, double tolerance) => throw new NotImplementedException();
            public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane, bool combineRegions, double tolerance) => throw new NotImplementedException();
        }

        public static PointContainment Contains(this Curve curve, Point3d testPoint, Plane plane, double tolerance) => throw new NotImplementedException();
        public static Curve[] DuplicateSegments(this Curve curve) => throw new NotImplementedException();
        public static bool ClosestPoint(this Curve curve, Point3d testPoint, out double t) => throw new NotImplementedException();
        public static Point3d PointAtNormalizedLength(this Curve curve, double length) => throw new NotImplementedException();
        public static Point3d PointAtLength(this Curve curve, double length) => throw new NotImplementedException();
        public static double GetLength(this Curve curve) => throw new NotImplementedException();
        public static double[] DivideByCount(this Curve curve, int segmentCount, bool includeEnds) => throw new NotImplementedException();
        public static Curve Simplify(this Curve curve, CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians) => throw new NotImplementedException();
    }

    public static class BrepHost
    {
        extension(Brep)
        {
            public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => throw new NotImplementedException();
            public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance) => throw new NotImplementedException();
        }

        public static PointFaceRelation IsPointOnFace(this BrepFace face, double u, double v) => throw new NotImplementedException();
    }

    public static class MeshHost
    {
        extension(Mesh)
        {
            public static Mesh CreateFromSphere(Sphere sphere, int xCount, int yCount) => throw new NotImplementedException();
            public static Mesh[] CreateBooleanUnion(IEnumerable<Mesh> meshes) => throw new NotImplementedException();
            public static Mesh[] CreateBooleanDifference(IEnumerable<Mesh> firstSet, IEnumerable<Mesh> secondSet) => throw new NotImplementedException();
            public static Mesh[] CreateBooleanIntersection(IEnumerable<Mesh> firstSet, IEnumerable<Mesh> secondSet) => throw new NotImplementedException();
        }
    }
}
