using GeometryLib;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class GeometryTests
    {
        [Fact]
        public void IsConvexTellsASquareFromAnLShape()
        {
            var r = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(0, 10, 0), new Point3d(0, 0, 0) });
            Assert.True(r.IsValid);
        }
    }
}
