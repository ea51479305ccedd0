// Stand-in for the CAD host's API: a planar face trimmed by a closed curve, and where a (u, v)
// point of it lies against the trimming loop.
using System;

namespace Rhino.Geometry
{
    public static class BrepHost
    {
        extension(Brep)
        {
            public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance)
                => inputLoop.TryGetPlane(out Plane plane, tolerance) ? new[] { Brep.CreateTrimmedPlane(plane, inputLoop) } : null;

            public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance)
                => throw new NotSupportedException("Brep.CreateFromCornerPoints is not available in the stand-in.");
        }

        public static PointFaceRelation IsPointOnFace(this BrepFace face, double u, double v)
        {
            Curve loop = face.OuterLoop.To3dCurve();
            switch (loop.Contains(face.PointAt(u, v), CurveHost.PlaneOf(loop), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance))
            {
                case PointContainment.Inside: return PointFaceRelation.Interior;
                case PointContainment.Coincident: return PointFaceRelation.Boundary;
                default: return PointFaceRelation.Exterior;
            }
        }
    }
}
