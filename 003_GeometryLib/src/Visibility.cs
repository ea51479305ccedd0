using System;
using Rhino.Geometry;

namespace GeometryLib
{
    public static class Visibility
    {
        public static Curve[] IsoVist2D(Curve masterRegion, Curve[] voidRegions, Point3d viewPoint) => throw new NotImplementedException();
    }
}
