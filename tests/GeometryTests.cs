using System;
using System.Linq;
using GeometryLib;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class GeometryTests
    {
        static Curve Poly(params double[] xy) =>
            new PolylineCurve(Enumerable.Range(0, xy.Length / 2).Select(i => new Point3d(xy[2 * i], xy[2 * i + 1], 0)).Concat(new[] { new Point3d(xy[0], xy[1], 0) }));

        static Curve Square(double x0, double y0, double x1, double y1) => Poly(x0, y0, x1, y0, x1, y1, x0, y1);

        static readonly Curve R = Square(0, 0, 10, 10);
        static readonly Curve V = Square(4, 4, 6, 6);
        static readonly Curve L = Poly(0, 0, 10, 0, 10, 5, 5, 5, 5, 10, 0, 10);
        static readonly Plane Z0 = Plane.WorldXY;

        static double Area(Curve region) => AreaMassProperties.Compute(region).Area;

        static bool Holds(Curve region, double x, double y) => Geometry.IsPtInsideRegion(new Point3d(x, y, 0), region);

        // G1
        [Fact]
        public void ConvexityAndCurvedSegments()
        {
            Assert.True(Geometry.IsConvex(R));
            Assert.False(Geometry.IsConvex(L));

            var halfDisc = new PolyCurve();
            halfDisc.Append(new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
            halfDisc.Append(new Arc(new Point3d(10, 0, 0), new Point3d(5, 5, 0), new Point3d(0, 0, 0)));
            Assert.Equal(0, Geometry.noCurvedSegs(R));
            Assert.Equal(1, Geometry.noCurvedSegs(halfDisc));
        }

        // Every corner must turn the way the first one does, whichever way round the polygon runs.
        [Theory]
        [InlineData(new double[] { 0, 0, 0, 10, 10, 10, 10, 0 }, true)]
        [InlineData(new double[] { 0, 0, 0, 10, 5, 10, 5, 5, 10, 5, 10, 0 }, false)]
        [InlineData(new double[] { 0, 0, 10, 0, 10, 10, 5, 2, 0, 10 }, false)]
        public void ConvexityIsASignTestOfTheCornersAgainstTheFirst(double[] xy, bool convex)
        {
            Assert.Equal(convex, Geometry.IsConvex(Poly(xy)));
        }

        // G2: containment, the border counting only when not strict
        [Theory]
        [InlineData(2, 2, false, true)]
        [InlineData(20, 2, false, false)]
        [InlineData(10, 5, false, true)]
        [InlineData(10, 5, true, false)]
        [InlineData(2, 2, true, true)]
        public void PointInsideRegion(double x, double y, bool strict, bool inside)
        {
            Assert.Equal(inside, Geometry.IsPtInsideRegion(new Point3d(x, y, 0), R, strict));
        }

        [Fact]
        public void PointOffThePlaneIsNotInside()
        {
            Assert.False(Geometry.IsPtInsideRegion(new Point3d(2, 2, 1), R));
        }

        // G2: the largest region is the master, the others inside it are its voids
        [Fact]
        public void MasterRegionAndVoids()
        {
            var mv = Geometry.MasterRegionVoids(new[] { V, R });

            Assert.Same(R, mv.Item1);
            Assert.Equal(new[] { V }, mv.Item2);
            Assert.Equal(0, mv.Item3.Origin.Z, 9);
            Assert.Equal(1, Math.Abs(mv.Item3.Normal.Z), 9);
        }

        [Theory]
        [InlineData(8, 8, 12, 12)]
        [InlineData(20, 20, 22, 22)]
        public void OnlyRegionsInsideTheMasterAreVoids(double x0, double y0, double x1, double y1)
        {
            var mv = Geometry.MasterRegionVoids(new[] { R, Square(x0, y0, x1, y1) });

            Assert.Same(R, mv.Item1);
            Assert.Empty(mv.Item2);
        }

        // G2: two overlapping squares
        [Fact]
        public void IntersectionDifferenceAndUnionOfOverlappingSquares()
        {
            Curve a = Square(0, 0, 6, 6);
            Curve b = Square(4, 4, 10, 10);

            Curve[] overlap = Geometry.IntersectionRegionRegion(new[] { a }, new[] { b }, Z0);
            Assert.Single(overlap);
            Assert.Equal(4, Area(overlap[0]), 6);
            Assert.True(Holds(overlap[0], 5, 5));

            Curve[] rest = Geometry.DifferenceRegionRegion(new[] { a }, new[] { b }, Z0);
            Assert.Single(rest);
            Assert.Equal(32, Area(rest[0]), 6);
            Assert.True(Holds(rest[0], 1, 1));
            Assert.False(Holds(rest[0], 5, 5));

            // The regions of one side are combined before they are cut, so a frame over both gives their outline.
            Curve[] outline = Geometry.IntersectionRegionRegion(new[] { a, b }, new[] { Square(-1, -1, 11, 11) }, Z0);
            Assert.Single(outline);
            Assert.Equal(68, Area(outline[0]), 6);
            Assert.False(Holds(outline[0], 8, 2));
        }

        // Only a subtractor that crosses the region cuts it: one wholly inside leaves it as it is.
        [Fact]
        public void DifferenceKeepsARegionThatHoldsTheSubtractor()
        {
            Curve[] rest = Geometry.DifferenceRegionRegion(new[] { R }, new[] { V }, Z0);

            Assert.Equal(new[] { R }, rest);
        }

        // G3: the reflex corner (5,5) of L hides its upper arm from (9,1)
        [Fact]
        public void IsovistOfAnLShape()
        {
            Curve[] iso = Visibility.IsoVist2D(L, new Curve[0], new Point3d(9, 1, 0));

            Assert.Single(iso);
            Assert.True(iso[0].IsClosed);
            Assert.True(Holds(L, iso[0].PointAtStart.X, iso[0].PointAtStart.Y));
            Assert.True(Holds(iso[0], 1, 1));
            Assert.True(Holds(iso[0], 9, 4));
            Assert.False(Holds(iso[0], 2, 9));
        }

        // G3: the void casts a shadow
        [Fact]
        public void IsovistBehindAVoid()
        {
            Curve[] iso = Visibility.IsoVist2D(R, new[] { V }, new Point3d(2, 2, 0));

            Assert.True(Holds(iso[0], 8, 2));
            Assert.False(Holds(iso[0], 8, 8));
            Assert.False(Holds(iso[0], 5, 5));
        }

        // Seen from a point on the border, the region is seen whole; from inside a void, nothing.
        [Fact]
        public void IsovistFromTheBorderAndFromAVoid()
        {
            Curve[] iso = Visibility.IsoVist2D(R, new Curve[0], new Point3d(5, 0, 0));

            Assert.Equal(100, Area(iso[0]), 6);
            Assert.Empty(Visibility.IsoVist2D(R, new[] { V }, new Point3d(5, 5, 0)));
        }
    }
}
