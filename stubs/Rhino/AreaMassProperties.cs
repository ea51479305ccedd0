// Stand-in for the CAD host's API: area and centroid of the region a closed planar curve bounds.
namespace Rhino.Geometry
{
    public class AreaMassProperties
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }

        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            Plane plane = CurveHost.PlaneOf(closedPlanarCurve);
            NetTopologySuite.Geometries.Geometry region = CurveHost.Region(closedPlanarCurve, plane);
            if (region.IsEmpty) return null;
            NetTopologySuite.Geometries.Coordinate c = region.Centroid.Coordinate;
            return new AreaMassProperties { Area = region.Area, Centroid = plane.PointAt(c.X, c.Y) };
        }
    }
}
