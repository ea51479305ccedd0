/*
 * Tests feasible-domain construction, force-set selection and node placement on planar domains,
 * using xUnit facts and theories. Small helpers build a loaded model from flat (x, y, vx, vy)
 * arrays in one of three named domains and wrap the library calls. Each test then reads as a load
 * case, an entropy rate and a bar-length constraint, checked against an expected domain, set, rate
 * or point. Placement tests pass the selected set and the rate returned with it on to
 * GetFinalPoint. Expected values are worked out from the load geometry by hand, e.g. L2's two
 * lines of action meeting at (5,5).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibraLib;
using Rhino.Geometry;
using Xunit;
using static Tests.LibraryTests;

namespace Tests
{
    /// <summary>
    /// Feasible domains, force-set selection and node placement on planar domains (L4, L5, L6).
    /// </summary>
    public class SelectionTests
    {
        /// <summary>
        /// Maps a name to a design domain: "RV" passes both R and V, "L" is a polygon of area 75
        /// with its reflex corner at (5,5), and any other name falls back to R alone.
        /// </summary>
        static Domain Of(string name) => name == "RV" ? RegionDomain(R, V)
            : name == "L" ? RegionDomain(Poly(0, 0, 10, 0, 10, 5, 5, 5, 5, 10, 0, 10, 0, 0)) : RegionDomain(R);

        /// <summary>Loads given as (x, y, vx, vy) in the named domain.</summary>
        static Model Loaded(string domain, params double[] loads) => LoadedModel(Of(domain), loads);

        /// <summary>
        /// Loads at (2,2) along (-1,-1) and at (8,2) along (1,-1). Their lines y = x and y = 10 - x
        /// meet at (5,5), which is the square root of 18 (about 4.24) from each anchor.
        /// </summary>
        static readonly double[] L2 = { 2, 2, -1, -1, 8, 2, 1, -1 };
        /// <summary>
        /// One load at (5,2) pointing toward -y, so its line of action is x = 5.
        /// </summary>
        static readonly double[] Monomial = { 5, 2, 0, -1 };
        // Anchors (1,1), (5,4), (8,5) with magnitudes 3, 1, 2, created in that order.
        static readonly double[] Three = { 1, 1, 0, -3, 5, 4, 0, -1, 8, 5, 0, -2 };

        /// <summary>
        /// A max of 0 gives the default constraint with no length limit, so theory rows pass 0, 0
        /// to leave bar lengths free.
        /// </summary>
        static TransformationConstraint Bounded(double min, double max) =>
            max == 0 ? new TransformationConstraint() : new TransformationConstraint(ConstraintType.BoundedBarLengths, min, max);

        /// <summary>
        /// Takes the first two forces in creation order.
        /// SelectionTakesTheInterimPairAtTheRateItAllows expects them back as Force1 and Force2 in
        /// that order.
        /// </summary>
        static ForceSet Pair(Model m) => new ForceSet(m.ForceIdToObjects()[0], m.ForceIdToObjects()[1], TopologicalConfiguration.Inbetween);

        static ForceSet Single(Model m) => new ForceSet(m.ForceIdToObjects()[0]);

        /// <summary>
        /// Always ranks by entropy rate, starting from the rate given. Item2 is the rate at which a
        /// set was found, and it can be lower than the one asked for (Converge asked, Stagnate
        /// returned).
        /// </summary>
        static Tuple<ForceSet, EntropyRate> Select(ForceSelection selection, Model m, NodePlacement placement, TransformationConstraint constraint, EntropyRate rate) =>
            selection.GetFinalForceSets(m, placement, constraint, TransformationPriority.EntropyRate, rate);

        /// <summary>
        /// Oldest rule, Inbetween configuration; the final false is passed through unchanged.
        /// </summary>
        static ForceSelection Oldest(ForceSetType type) => new ForceSelection(ForceSelectionRule.Oldest, type, TopologicalConfiguration.Inbetween, false);

        /// <summary>A set named by the x of its anchors, e.g. "5-8".</summary>
        static string Anchors(ForceSet set) => set.Type == ForceSetType.Monomial ? set.Point1.Coord.X.ToString() : set.Point1.Coord.X + "-" + set.Point2.Coord.X;

        /// <summary>
        /// Writes each kept segment as start&gt;end in Point3d's comma form, separated by spaces,
        /// so a whole domain compares as one string.
        /// </summary>
        static string Ends(Domain d) => string.Join(" ", d.SegmentsIn.Select(s => s.PointAtStart + ">" + s.PointAtEnd));

        // L4
        [Fact]
        public void FeasibleDomainsFollowRateAndBarLengths()
        {
            Model m = Loaded("R", L2);
            Assert.Equal(new Point3d(5, 5, 0), Assert.Single(Pair(m).EntropyRateDomain(EntropyRate.Converge, m.DesignDomain).PointsIn));
            // The meeting point is 4.24 from both anchors, so bars of 1..5 keep it and bars of
            // 1..4 leave nothing.
            Assert.Equal(new Point3d(5, 5, 0), Assert.Single(Pair(m).ConstrainedDomain(EntropyRate.Converge, m.DesignDomain, Bounded(1, 5)).PointsIn));
            Assert.True(Pair(m).ConstrainedDomain(EntropyRate.Converge, m.DesignDomain, Bounded(1, 4)).IsEmpty);

            m = Loaded("R", Monomial);
            // Stagnating keeps the whole line x = 5 across the domain.
            Assert.Equal("5,0,0>5,10,0", Ends(Single(m).ConstructDomain(EntropyRate.Stagnate, m.DesignDomain)));
            // Points 1..4 from (5,2) on x = 5 have y in -2..1 or 3..6; clipping at y = 0 leaves
            // these two pieces.
            Assert.Equal("5,0,0>5,1,0 5,3,0>5,6,0", Ends(Single(m).ConstrainedDomain(EntropyRate.Stagnate, m.DesignDomain, Bounded(1, 4))));

            Domain diverge = Single(m).ConstrainedDomain(EntropyRate.Diverge, m.DesignDomain, Bounded(1, 4));
            // the radius-4 disc about (5,2) less its part below y = 0, and the radius-1 disc left out
            Assert.Equal(32 * Math.PI / 3 + 2 * Math.Sqrt(12), AreaMassProperties.Compute(Assert.Single(diverge.FlatRegionsIn)).Area, 1);
            // The radius-1 exclusion disc has area π and lies wholly inside the domain.
            Assert.Equal(Math.PI, AreaMassProperties.Compute(Assert.Single(diverge.FlatRegionsOut)).Area, 1);
            // (5,5.5) is 3.5 from the anchor and so within 1..4. (5,2.5) at 0.5 and (5,6.5) at 4.5
            // fall outside that range.
            Assert.True(diverge.IsPtInside(new Point3d(5, 5.5, 0), false));
            Assert.False(diverge.IsPtInside(new Point3d(5, 2.5, 0), false));
            Assert.False(diverge.IsPtInside(new Point3d(5, 6.5, 0), false));

            // no minimum leaves nothing out, alone or measured from Point2 of a peripheral pair
            Model p = Loaded("R", 2, 5, -1, 0, 5, 2, 0, -1);
            // The peripheral pair's Point2 is (5,2), the same anchor as Monomial, so the same area
            // is expected from both.
            foreach (var set in new[] { Single(m), new ForceSet(p.ForceIdToObjects()[0], p.ForceIdToObjects()[1], TopologicalConfiguration.Peripheral) })
            {
                diverge = set.ConstrainedDomain(EntropyRate.Diverge, Of("R"), Bounded(0, 4));
                Assert.Equal(32 * Math.PI / 3 + 2 * Math.Sqrt(12), AreaMassProperties.Compute(Assert.Single(diverge.FlatRegionsIn)).Area, 1);
                Assert.Empty(diverge.FlatRegionsOut);
            }

            // right below the reflex corner the whole of L is in sight
            m = Loaded("L", Monomial);
            // From (5,2) every point of L is visible past the reflex corner at (5,5), so the
            // diverge domain keeps all of the area of 75 and is not convex.
            Domain seen = Single(m).ConstructDomain(EntropyRate.Diverge, m.DesignDomain);
            Assert.Equal(75, AreaMassProperties.Compute(Assert.Single(seen.FlatRegionsIn)).Area, 3);
            Assert.False(seen.IsConvex);
        }

        // A load at (3,5) pulled toward -x stagnates on y = 5.
        [Fact]
        public void StagnationLengthsKeepEveryPieceAndEveryEnd()
        {
            Model m = Loaded("R", 3, 5, -1, 0);
            // With bars of 0..3 from (3,5), x runs over 0..6, and the domain is split at the
            // anchor into two pieces.
            Assert.Equal("0,5,0>3,5,0 3,5,0>6,5,0", Ends(Single(m).ConstrainedDomain(EntropyRate.Stagnate, m.DesignDomain, Bounded(0, 3))));

            var points = new[] { new Point3d(1, 5, 0), new Point3d(5, 5, 0), new Point3d(7, 5, 0) };
            // Lengths 2 and 4 along y = 5 from x = 3 give x = 1, 5 and 7. The fourth candidate, x
            // = -1, lies outside the domain.
            Assert.Equal(points, Single(m).ConstrainedDomain(EntropyRate.Stagnate, m.DesignDomain, new TransformationConstraint(new List<double> { 2, 4 })).PointsIn);
            Assert.Equal(points, Single(m).ConstrainedDomain(EntropyRate.Stagnate, m.DesignDomain, new TransformationConstraint(1, 5, new List<double> { 2, 4 }, new List<double> { 1, 1 })).PointsIn);
        }

        // Loads (3,5) toward -x and (4,7) toward -y: the pair stagnates on y = 5, and a crossing
        // on a kept piece's end stays.
        [Fact]
        public void PairStagnationLengthsKeepEveryPieceEnd()
        {
            Model m = Loaded("R", 3, 5, -1, 0, 4, 7, 0, -1);
            var points = Pair(m).ConstrainedDomain(EntropyRate.Stagnate, m.DesignDomain, new TransformationConstraint(new List<double> { 2, 4 })).PointsIn;
            // 1, 5 and 7 lie 2 and 4 from (3,5). 4 - √12 ≈ 0.536 lies 4 from (4,7), because dx =
            // √12 and dy = 2.
            Assert.Equal(new[] { Math.Round(4 - Math.Sqrt(12), 3), 1, 5, 7 }, points.Select(p => Math.Round(p.X, 3)));
            Assert.All(points, p => Assert.Equal(5, p.Y, 6));
        }

        // Loads (2,1) toward -y and (8,5) toward -x: the void hides y 2..8 of x = 2 from (8,5), so
        // the pair stagnates on two pieces; bars of 1..7.5 keep only y 8..8.5.
        [Fact]
        public void PairStagnationLengthsMeasureAlongTheWholeLine()
        {
            Model m = Loaded("RV", 2, 1, 0, -1, 8, 5, -1, 0);
            Assert.Equal(2, Pair(m).ConstructDomain(EntropyRate.Stagnate, m.DesignDomain).SegmentsIn.Length);
            // The limit is measured from (2,1) along the whole line, past the hidden stretch. y =
            // 8.5 is 7.5 from (2,1), so only y 8..8.5 survives.
            LineCurve kept = Assert.Single(Pair(m).ConstrainedDomain(EntropyRate.Stagnate, m.DesignDomain, Bounded(1, 7.5)).SegmentsIn);
            Assert.Equal(0, kept.PointAtStart.DistanceTo(new Point3d(2, 8, 0)), 4);
            Assert.Equal(0, kept.PointAtEnd.DistanceTo(new Point3d(2, 8.5, 0)), 4);
        }

        // A peripheral pair stagnates from Point2 on the line that N1 turns toward Point1, here the
        // diagonal through (5,5); at the corner (0,0) the load's own line would miss R.
        [Fact]
        public void PeripheralPredefinedLengthsLieOnTheTurnedLine()
        {
            // In the first case two points on each side of Point2 give 4. In the second case
            // Point2 sits at the corner (0,0), so only the two points reaching into the domain
            // remain.
            foreach (var c in new[] { new { loads = new double[] { 2, 5, -1, 0, 5, 5, 0, 1 }, n1 = 1.0, count = 4 }, new { loads = new double[] { 5, 5, 0, 1, 0, 0, -1, 1 }, n1 = 3.0, count = 2 } })
            {
                Model m = Loaded("R", c.loads);
                var set = new ForceSet(m.ForceIdToObjects()[0], m.ForceIdToObjects()[1], TopologicalConfiguration.Peripheral) { N1 = c.n1 };
                LineCurve line = Assert.Single(set.ConstructDomain(EntropyRate.Stagnate, m.DesignDomain).SegmentsIn);
                var points = set.ConstrainedDomain(EntropyRate.Stagnate, m.DesignDomain, new TransformationConstraint(new List<double> { 2, 3 })).PointsIn;
                Assert.Equal(c.count, points.Length);
                // Distances are rounded to 6 places before comparison, so points found by
                // intersection still match 2 and 3.
                Assert.All(points, p => Assert.Contains(Math.Round(p.DistanceTo(set.Point2.Coord), 6), new[] { 2.0, 3.0 }));
                Assert.All(points, p => Assert.True(GeometryLib.Geometry.IsPtOnSegment(p, line)));
            }
        }

        // L5
        [Fact]
        public void SelectionTakesTheInterimPairAtTheRateItAllows()
        {
            Model m = Loaded("R", L2);
            var pair = Select(Oldest(ForceSetType.Binomial), m, new NodePlacement(0.5, 0.8), new TransformationConstraint(), EntropyRate.Converge);
            Assert.Equal(EntropyRate.Converge, pair.Item2);
            Assert.Equal(m.ForceIdToObjects(), new[] { pair.Item1.Force1, pair.Item1.Force2 });

            // A single load has no meeting point, so asking for Converge yields a set at Stagnate.
            var single = Select(Oldest(ForceSetType.Monomial), Loaded("R", Monomial), new NodePlacement(0.5, 0.8), new TransformationConstraint(), EntropyRate.Converge);
            Assert.Equal(EntropyRate.Stagnate, single.Item2);

            // The loads at (2,5) and (8,5) act away from each other along y = 5, and the pair is
            // joined directly as a cable.
            var direct = Select(Oldest(ForceSetType.Binomial), Loaded("R", 2, 5, -1, 0, 8, 5, 1, 0), new NodePlacement(0.5, 0.8), new TransformationConstraint(), EntropyRate.Converge);
            Assert.Equal(EntropyRate.ForcesToCable, direct.Item2);
        }

        // L6
        [Fact]
        public void NodeGoesWhereTheSelectedSetAllows()
        {
            var placement = new NodePlacement(0.5, 0.8);
            Model m = Loaded("R", L2);
            var pair = Select(Oldest(ForceSetType.Binomial), m, placement, new TransformationConstraint(), EntropyRate.Converge);
            // The only converge point is (5,5), so placement returns it whatever the parameter.
            Assert.Equal(new Point3d(5, 5, 0), placement.GetFinalPoint(m, pair.Item1, pair.Item2, new TransformationConstraint()));

            m = Loaded("R", Monomial);
            var single = Select(Oldest(ForceSetType.Monomial), m, placement, new TransformationConstraint(), EntropyRate.Stagnate);
            // The stagnate domain is (5,0)-(5,10); parameter 0.8 of its length is y = 8.
            Assert.Equal(new Point3d(5, 8, 0), placement.GetFinalPoint(m, single.Item1, single.Item2, new TransformationConstraint()));
        }

        // The rate steps down (Converge, Stagnate, Diverge) until a domain is left; two coaligned
        // forces are joined directly when the bar between them is allowed and can be drawn.
        [Theory]
        [InlineData("RV", new double[] { 2, 2, -1, -1, 8, 2, 1, -1 }, 0, 0, EntropyRate.Stagnate)]   // meeting point in the void
        [InlineData("L", new double[] { 9, 2, 1, -1, 2, 8, -1, 0 }, 0, 0, EntropyRate.Stagnate)]     // meeting point behind the corner
        [InlineData("R", new double[] { 9, 2, 1, -1, 2, 8, -1, 0 }, 0, 0, EntropyRate.Converge)]
        [InlineData("R", new double[] { 5, 2, 0, -1 }, 9, 10, EntropyRate.Diverge)]
        [InlineData("R", new double[] { 2, 5, -1, 0, 8, 5, 1, 0 }, 1, 6, EntropyRate.ForcesToCable)]
        [InlineData("R", new double[] { 2, 5, -1, 0, 8, 5, 1, 0 }, 1, 5.9, EntropyRate.Diverge)]
        [InlineData("RV", new double[] { 2, 5, -1, 0, 8, 5, 1, 0 }, 0, 0, EntropyRate.Diverge)]     // the bar would cross the void
        [InlineData("R", new double[] { 2, 5, 1, 0, 8, 5, -1, 0 }, 0, 0, EntropyRate.ForcesToBar)]
        public void RateStepsDownUntilADomainIsLeft(string domain, double[] loads, double min, double max, EntropyRate expected)
        {
            // Four numbers hold one load, so that row is a monomial; any other row is a pair.
            var type = loads.Length == 4 ? ForceSetType.Monomial : ForceSetType.Binomial;
            var result = Select(Oldest(type), Loaded(domain, loads), new NodePlacement(0.5, 0.8), Bounded(min, max), EntropyRate.Converge);
            Assert.Equal(expected, result.Item2);
        }

        [Fact]
        public void MeetingPointMustLieInsideAndBeSeenFromBothAnchors()
        {
            Model m = Loaded("RV", L2);
            // The lines still cross at (5,5), which V apparently takes out of the domain, so even
            // the unconstrained rate domain is empty.
            Assert.True(Pair(m).EntropyRateDomain(EntropyRate.Converge, m.DesignDomain).IsEmpty);
            Assert.True(Pair(m).ConstrainedDomain(EntropyRate.Converge, m.DesignDomain, Bounded(1, 5)).IsEmpty);

            foreach (string domain in new[] { "R", "L" })
            {
                m = Loaded(domain, 9, 2, 1, -1, 2, 8, -1, 0);
                ForceSet set = Pair(m);
                // Through (9,2) with slope -1 the line is y = 11 - x, and it meets y = 8 at x = 3.
                // EntropyRateDomain keeps that point in both domains.
                Assert.Equal(new Point3d(3, 8, 0), Assert.Single(set.EntropyRateDomain(EntropyRate.Converge, m.DesignDomain).PointsIn));
                // In L the sight line from (9,2) to (3,8) passes (5.5,5.5), inside the notch above
                // and right of the reflex corner. ConstructDomain is therefore empty only there.
                Assert.Equal(domain == "L", set.ConstructDomain(EntropyRate.Converge, m.DesignDomain).IsEmpty);
            }

            // the L2 pair on R tilted by 30 degrees about the x axis meets at the tilted (5,5)
            Func<double, double, Point3d> tilt = (x, y) => new Point3d(x, y * Math.Cos(Math.PI / 6), y * Math.Sin(Math.PI / 6));
            // Rotating about the x axis maps y to (y cos 30°, y sin 30°), so the domain, anchors
            // and load vectors all lie in one tilted plane.
            m = new Model(RegionDomain(new PolylineCurve(new[] { tilt(0, 0), tilt(10, 0), tilt(10, 10), tilt(0, 10), tilt(0, 0) })),
                new List<Point3d> { tilt(2, 2), tilt(8, 2) }, new List<Vector3d> { (Vector3d)tilt(-1, -1), (Vector3d)tilt(1, -1) });
            Assert.Equal(0, tilt(5, 5).DistanceTo(Assert.Single(Pair(m).EntropyRateDomain(EntropyRate.Converge, m.DesignDomain).PointsIn)), 9);
        }

        // Force1 at (2,5) along x meets the plane of Force2 at (8,2), acting out of R, and the bar
        // (8,2)-(8,8) at (8,5): bar1 is 6 long, bar2 only 3.
        [Fact]
        public void ThreeForcesMeetOnlyWhereEachBarCanReachTheMinimum()
        {
            var m = new Model(Of("R"), new List<Point3d> { new Point3d(2, 5, 0), new Point3d(8, 2, 0), new Point3d(8, 8, 0) },
                new List<Vector3d> { new Vector3d(-1, 0, 0), new Vector3d(0, 0, -1), new Vector3d(0, -1, 0) });
            List<Force> f = m.ForceIdToObjects();
            // A minimum of 2 trims the segment on Force1's line to x 4..8 and the one on Force2's
            // line to y 4..5.
            Func<double, Domain> constrained = min => new ForceSet(f[0], f[1], f[2], TopologicalConfiguration.Inbetween).ConstrainedDomain(EntropyRate.Converge, m.DesignDomain, Bounded(min, 10));
            Assert.Equal("4,5,0>8,5,0 8,4,0>8,5,0 8,2,0>8,8,0", Ends(constrained(2)));
            // A minimum of 4 exceeds the 3 that bar2 can reach, so no meeting point survives.
            Assert.True(constrained(4).IsEmpty);
        }

        // Each rule's first candidate; every candidate is valid here, so it is the one selected.
        [Theory]
        [InlineData(ForceSelectionRule.MinMagnitude, ForceSetType.Monomial, "5")]
        [InlineData(ForceSelectionRule.MaxMagnitude, ForceSetType.Monomial, "1")]
        [InlineData(ForceSelectionRule.Oldest, ForceSetType.Monomial, "1")]
        [InlineData(ForceSelectionRule.Newest, ForceSetType.Monomial, "8")]
        [InlineData(ForceSelectionRule.ClosestToDomainCentroid, ForceSetType.Monomial, "5")]
        [InlineData(ForceSelectionRule.FurthestToDomainCentroid, ForceSetType.Monomial, "1")]
        [InlineData(ForceSelectionRule.ClosestToPtCloud, ForceSetType.Monomial, "5")]
        [InlineData(ForceSelectionRule.FurthestToPtCloud, ForceSetType.Monomial, "1")]
        [InlineData(ForceSelectionRule.ClosestToBoundary, ForceSetType.Monomial, "1")]
        [InlineData(ForceSelectionRule.FurthestToBoundary, ForceSetType.Monomial, "5")]
        [InlineData(ForceSelectionRule.MinMagnitude, ForceSetType.Binomial, "5-8")]
        [InlineData(ForceSelectionRule.MaxMagnitude, ForceSetType.Binomial, "1-8")]
        [InlineData(ForceSelectionRule.Oldest, ForceSetType.Binomial, "1-5")]
        [InlineData(ForceSelectionRule.Newest, ForceSetType.Binomial, "8-5")]
        [InlineData(ForceSelectionRule.Oldest_Newest_Bi, ForceSetType.Binomial, "1-8")]
        [InlineData(ForceSelectionRule.Closest, ForceSetType.Binomial, "5-8")]
        [InlineData(ForceSelectionRule.Furthest, ForceSetType.Binomial, "8-1")]
        [InlineData(ForceSelectionRule.ClosestToDomainCentroid, ForceSetType.Binomial, "5-8")]
        [InlineData(ForceSelectionRule.FurthestToDomainCentroid, ForceSetType.Binomial, "8-1")]
        public void EachRuleTakesFirstTheSetItsNameSays(ForceSelectionRule rule, ForceSetType type, string expected)
        {
            // Stagnate is requested so that every candidate has a domain and the first one ranked
            // is returned.
            var selection = new ForceSelection(rule, type, TopologicalConfiguration.Inbetween, false);
            var result = Select(selection, Loaded("R", Three), new NodePlacement(0.5, 0.8), new TransformationConstraint(), EntropyRate.Stagnate);
            // Magnitudes 3, 1, 2 at x = 1, 5, 8 give the magnitude rows: the pair 1-8 sums to 5
            // and the pair 5-8 to 3. Anchor distances √10 for 5-8 and √65 for 1-8 give the closest
            // and furthest rows.
            Assert.Equal(expected, Anchors(result.Item1));
        }

        [Fact]
        public void GivenSetIndexPointAndSeedAreFollowed()
        {
            var placement = new NodePlacement(0.5, 0.8);
            var none = new TransformationConstraint();
            Model m = Loaded("R", Three);
            List<Force> forces = m.ForceIdToObjects();

            var given = new ForceSet(forces[2], forces[1], TopologicalConfiguration.Inbetween);
            // A set given outright is returned as the same instance.
            Assert.Same(given, Select(new ForceSelection(given), m, placement, none, EntropyRate.Stagnate).Item1);
            // The point (8,6) lies nearest the anchor (8,5), so that force is chosen.
            Assert.Equal("8", Anchors(Select(new ForceSelection(ForceSetType.Monomial, TopologicalConfiguration.Inbetween, new Point3d(8, 6, 0)), m, placement, none, EntropyRate.Stagnate).Item1));
            // Index values 0, 0.5 and 1 run across the three forces in creation order.
            Assert.Equal(new[] { "1", "5", "8" }, new[] { 0, 0.5, 1 }.Select(id =>
                Anchors(new ForceSelection(ForceSetType.Monomial, TopologicalConfiguration.Inbetween, id).GetFinalForceSet_Explicit(m, placement, none, EntropyRate.Stagnate).Item1)));
            Assert.Equal("8", Anchors(Select(new ForceSelection(ForceSetType.Monomial, TopologicalConfiguration.Inbetween, 1.0), m, placement, none, EntropyRate.Stagnate).Item1));

            // Each call builds a fresh model, so any difference comes from the seed alone.
            Func<int, string> seeded = seed => Anchors(Select(new ForceSelection(ForceSelectionRule.Random, ForceSetType.Monomial, TopologicalConfiguration.Inbetween, seed), Loaded("R", Three), placement, none, EntropyRate.Stagnate).Item1);
            Assert.Equal(seeded(3), seeded(3));
            Assert.NotEqual(seeded(1), seeded(3));
        }

        // Joining the anchors themselves, a trinomial would repeat the bar (1,1)-(5,4).
        [Fact]
        public void NoNodeRejectsATrinomialOneOfWhoseLinksExists()
        {
            Model m = Loaded("R", Three);
            List<Force> forces = m.ForceIdToObjects();
            // This bar joins the first two anchors, (1,1) and (5,4), before the trinomial is
            // offered.
            m.CreateBar(m.Nodes[0], m.Nodes[1]);
            var set = new ForceSet(forces[0], forces[1], forces[2], TopologicalConfiguration.Inbetween);
            // Under NoNode the only candidate repeats an existing link, so selection returns null
            // rather than a set.
            Assert.Null(Select(new ForceSelection(set), m, new NodePlacement(NodePlacementRule.NoNode), new TransformationConstraint(), EntropyRate.Stagnate));
        }

        // The monomial at (5,2) under Stagnate with bars of 1..4: the domain is (5,0)-(5,1) and
        // (5,3)-(5,6); (5,0) lies on the border of R, which placement refuses.
        [Theory]
        [InlineData(NodePlacementRule.UserSelectedParam, 0.5, 5, 5.2)]
        [InlineData(NodePlacementRule.UserSelectedPt, 0.5, 5, 6)]
        [InlineData(NodePlacementRule.FurthestPossible, 0.5, 5, 6)]
        [InlineData(NodePlacementRule.FurthestPossible, 4.5, double.NaN, 0)]   // (5,6) is closer than 4.5 to the node
        [InlineData(NodePlacementRule.ClosestPossible, 0.5, double.NaN, 0)]
        [InlineData(NodePlacementRule.Random, 0.5, 5, 0.6976)]
        [InlineData(NodePlacementRule.Random, 1.5, 5, 5.973)]                 // seed 3 falls short of the clearance, seed 4 does not
        public void EachPlacementRuleGivesAFeasiblePointClearOfNodesOrNone(NodePlacementRule rule, double clearance, double x, double y)
        {
            // UserSelectedPt takes its clearance through the initializer; Random passes seed 3.
            var placement = rule == NodePlacementRule.UserSelectedParam ? new NodePlacement(clearance, 0.8)
                : rule == NodePlacementRule.UserSelectedPt ? new NodePlacement(new Point3d(9, 9, 0)) { clearanceDistance = clearance }
                : rule == NodePlacementRule.Random ? new NodePlacement(clearance, 3)
                : new NodePlacement(rule, clearance);
            var constraint = Bounded(1, 4);
            Model m = Loaded("R", Monomial);
            var set = Select(Oldest(ForceSetType.Monomial), m, placement, constraint, EntropyRate.Stagnate).Item1;

            // UserSelectedParam walks 0.8 of the total length 4: 1 on the first piece and 2.2 on
            // the second, landing at y = 5.2. The furthest point from (5,2), and the nearest point
            // to (9,9), is (5,6), which is 4 away.
            Point3d pt = placement.GetFinalPoint(m, set, EntropyRate.Stagnate, constraint);

            // Point3d.Unset marks that no point met the rule and the clearance.
            if (double.IsNaN(x)) { Assert.Equal(Point3d.Unset, pt); return; }
            Assert.Equal(x, pt.X, 3);
            Assert.Equal(y, pt.Y, 3);
            Assert.True(set.ConstrainedDomain[1].IsPtInside(pt, false));
            Assert.True(m.DesignDomain.IsPtInside(pt, true));
            // For Random with 1.5, seed 3's (5,0.6976) is only 1.3 from the load node at (5,2),
            // hence the retry.
            Assert.True(m.Nodes.Min(n => n.Coord.DistanceTo(pt)) >= clearance);
        }

        // The monomial at (3,5) stagnates on y = 5 through the other nodes.
        [Fact]
        public void MonomialMayLandOnAnotherNode()
        {
            Model m = Loaded("R", 3, 5, -1, 0, 7, 5, 0, -1);
            var set = Single(m);
            // The return value is dropped; the call is made for its effect on set before
            // placement.
            set.ConstructDomain(EntropyRate.Stagnate, m.DesignDomain);
            var placement = new NodePlacement(new Point3d(7, 5, 0));
            Assert.Equal(new Point3d(7, 5, 0), placement.GetFinalPoint(m, set, EntropyRate.Stagnate, new TransformationConstraint()));
            // The requested point lies on the stagnation line and is returned exactly, and the
            // rule is left unchanged.
            Assert.Equal(NodePlacementRule.UserSelectedPt, placement.nodePlacementRule);
        }

        // t = 0.7 lands on (7,5), but its bar passes (5,5); the retries must then keep 2 clear of every node.
        [Fact]
        public void EachCandidateIsJudgedByItsOwnOverlap()
        {
            Model m = Loaded("R", 3, 5, -1, 0, 5, 5, 0, -1, 7, 5, 0, -1);
            var set = Single(m);
            set.ConstructDomain(EntropyRate.Stagnate, m.DesignDomain);
            // Single takes the load at (3,5), and t = 0.7 of y = 5 across 0..10 gives (7,5). x =
            // 0.4493 is 2.55 from (3,5) and further still from the nodes at (5,5) and (7,5).
            Point3d pt = new NodePlacement(2.0, 0.7).GetFinalPoint(m, set, EntropyRate.Stagnate, new TransformationConstraint());
            Assert.Equal(0.4493, pt.X, 4);
            Assert.Equal(5, pt.Y, 6);
        }

        // Length circles crossing the void leave sampled points in and out: a point is still picked among those in.
        [Fact]
        public void PredefinedLengthsAcrossAVoidGiveAPointAtALength()
        {
            var placement = new NodePlacement(0.5, 0.8);
            var constraint = new TransformationConstraint(new List<double> { 2, 3 });
            Model m = Loaded("RV", Monomial);
            var set = new ForceSet(m.ForceIdToObjects()[0]);
            // Circles of radius 2 and 3 about (5,2) run partly through the void, so some sampled
            // points fall outside.
            Assert.NotEmpty(set.ConstrainedDomain(EntropyRate.Diverge, m.DesignDomain, constraint).PointsOut);

            Point3d pt = placement.GetFinalPoint(m, set, EntropyRate.Diverge, constraint);

            // Rounding to one place accepts sampled points that lie close to, but not exactly on,
            // a circle.
            Assert.Contains(Math.Round(pt.DistanceTo(new Point3d(5, 2, 0)), 1), new[] { 2.0, 3.0 });
            Assert.True(m.DesignDomain.IsPtInside(pt, true));
        }

        [Fact]
        public void NoNodePlacesNoNodeBesideTheMeetingPoint()
        {
            var placement = new NodePlacement(NodePlacementRule.NoNode);
            Model m = Loaded("R", Monomial);
            var set = Select(Oldest(ForceSetType.Monomial), m, placement, new TransformationConstraint(), EntropyRate.Stagnate).Item1;
            // NoNode has no point to give, and GetFinalPoint throws instead of returning
            // Point3d.Unset.
            Assert.Throws<NotSupportedException>(() => placement.GetFinalPoint(m, set, EntropyRate.Stagnate, new TransformationConstraint()));
        }
    }
}
