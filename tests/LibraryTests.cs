/*
 * Exercises the grammar library directly, without a document. It builds domains and loaded models
 * from flat coordinate lists and runs steps by passing UpdateModel a ten-slot array of result
 * vectors. It then checks copying, policies, history tables, the equilibrium graph, ModelGoo
 * persistence, enum remapping and the Storage collection. The helpers build on each other:
 * LoadedModel gives loads, SteppedModel adds one step and ModelWithHistory records policies on
 * top, and later tests start from these. R and V are properties, so each use builds new curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using GeometryLib;
using LibraLib;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The grammar library's jobs: domain, model, policies, a step, history, graph, persistence.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// Reads the numbers in x,y pairs on the z=0 plane. A closed outline repeats its first pair
        /// at the end, as R and V do.
        /// </summary>
        internal static PolylineCurve Poly(params double[] xy)
        {
            var pts = new List<Point3d>();
            for (int i = 0; i < xy.Length; i += 2) pts.Add(new Point3d(xy[i], xy[i + 1], 0));
            return new PolylineCurve(pts);
        }

        /// <summary>
        /// Properties rather than fields, so no test can alter geometry another test uses.
        /// </summary>
        internal static PolylineCurve R => Poly(0, 0, 10, 0, 10, 10, 0, 10, 0, 0);
        internal static PolylineCurve V => Poly(4, 4, 6, 4, 6, 6, 4, 6, 4, 4);

        /// <summary>
        /// Only the region slot is filled. The intersection test shows the first point slot is read
        /// back as PointsIn and the first line slot as SegmentsIn.
        /// </summary>
        internal static Domain RegionDomain(Curve master, params Curve[] voids) =>
            new Domain(new Point3d[0], new Point3d[0], new LineCurve[0], new LineCurve[0], new Curve[] { master }, voids, true);

        internal static Domain SegmentDomain(double x0, double y0, double x1, double y1) =>
            new Domain(new Point3d[0], new Point3d[0], new[] { new LineCurve(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0)) }, new LineCurve[0], new Curve[0], new Curve[0], true);

        /// <summary>Loads given as (x, y, vx, vy) in the plane of R.</summary>
        internal static Model LoadedModel(params double[] loads) => LoadedModel(RegionDomain(R), loads);

        /// <summary>
        /// Every four numbers give one load: anchor (x, y) and vector (vx, vy). For example,
        /// LoadedModel(5, 2, 0, -1) is a single (0,-1) load at (5,2).
        /// </summary>
        internal static Model LoadedModel(Domain domain, params double[] loads)
        {
            var pts = new List<Point3d>();
            var vecs = new List<Vector3d>();
            for (int i = 0; i < loads.Length; i += 4)
            {
                pts.Add(new Point3d(loads[i], loads[i + 1], 0));
                vecs.Add(new Vector3d(loads[i + 2], loads[i + 3], 0));
            }
            return new Model(domain, pts, vecs);
        }

        internal static Vector[] StepVectors(int index, Vector v)
        {
            // All ten slots start at zero, and only the slots a test sets carry a result.
            var results = Enumerable.Repeat(new Vector(), 10).ToArray();
            results[index] = v;
            if (index == 3) results[7] = -v;  // f_d with b_4, the bar's pull on the new node
            return results;
        }

        /// <summary>The monomial at (5,2) carried by one bar to a new node at (5,8).</summary>
        internal static Model SteppedModel(out ForceSet forceSet)
        {
            // One downward unit load at (5,2) is grouped into an Inbetween force set. The step
            // puts (0,1) in slot 3 and, through StepVectors, (0,-1) in slot 7, and places the new
            // node at (5,8).
            Model model = LoadedModel(5, 2, 0, -1);
            forceSet = model.BuildForceSet(model.ForceIdToObjects(), TopologicalConfiguration.Inbetween);
            model.UpdateModel(StepVectors(3, new Vector(0, 1, 0)), forceSet, new Point3d(5, 8, 0));
            return model;
        }

        /// <summary>
        /// Lists the interim forces in Temp order as vector@anchor joined by semicolons, so a whole
        /// state compares as one string.
        /// </summary>
        private static string Interim(Model model) =>
            string.Join(";", model.Temp.Select(id => model.GetForce(id)).Select(f => f.ForceVec + "@" + f.AnchorPoint));

        [Fact]
        public void DomainOfARegionWithAVoid()
        {
            Domain domain = RegionDomain(R, V);

            Assert.True(domain.IsPlanar);
            // The length is the outer perimeter, 4 sides of 10. The void makes the domain
            // non-convex, and the diagonal is √200 ≈ 14.142.
            Assert.Equal(40, domain.MasterRegion.GetLength(), 6);
            Assert.Single(domain.VoidRegions);
            Assert.False(domain.IsConvex);
            Assert.Equal(new Point3d(5, 5, 0), domain.Centroid);
            Assert.Equal(14.142, domain.BBoxDiagonal, 3);
            // (5,5) lies in the void, so it is outside. With the flag true, the boundary point
            // (10,5) counts as outside; with it false, it counts as inside.
            Assert.False(domain.IsPtInside(new Point3d(5, 5, 0), false));
            Assert.True(domain.IsPtInside(new Point3d(2, 2, 0), true));
            Assert.False(domain.IsPtInside(new Point3d(10, 5, 0), true));
            Assert.True(domain.IsPtInside(new Point3d(10, 5, 0), false));
        }

        [Fact]
        public void IntersectingDomainsKeepsWhatBothHoldOnceInEitherOrder()
        {
            // Writes each kept segment as start>end so the results compare as text.
            Func<Domain, string> ends = d => string.Join(" ", d.SegmentsIn.Select(s => s.PointAtStart + ">" + s.PointAtEnd));
            Domain seg = SegmentDomain(2, 2, 8, 2);
            Domain twoRegions = new Domain(new Point3d[0], new Point3d[0], new LineCurve[0], new LineCurve[0], new Curve[] { R, Poly(1, 1, 9, 1, 9, 3, 1, 3, 1, 1) }, new Curve[0], true);
            // The segment survives in either argument order. It is also kept once, not once per
            // region, even though it lies in both overlapping regions.
            Assert.Equal("2,2,0>8,2,0", ends(Domain.IntersectionDomainDomain(RegionDomain(R), seg)));
            Assert.Equal("2,2,0>8,2,0", ends(Domain.IntersectionDomainDomain(seg, twoRegions)));
            var pts = new Domain(new[] { new Point3d(2, 2, 0), new Point3d(3, 3, 0) }, new Point3d[0], new LineCurve[0], new LineCurve[0], new Curve[0], new Curve[0], true);
            Assert.Equal(2, Domain.IntersectionDomainDomain(RegionDomain(R), pts).PointsIn.Length);

            // A shorter collinear segment inside a longer one keeps its own extent, and no points
            // are produced.
            Domain inLonger = Domain.IntersectionDomainDomain(SegmentDomain(3, 2, 6, 2), SegmentDomain(0, 2, 10, 2));
            Assert.Equal("3,2,0>6,2,0", ends(inLonger));
            Assert.Empty(inLonger.PointsIn);
        }

        [Fact]
        public void ModelKeepsTheLoadsAsInterimForcesAndIsEdited()
        {
            Model model = LoadedModel(2, 2, -1, -1, 8, 2, 1, -1);

            Assert.Equal(2, model.NumberNodes);
            Assert.Equal(4, model.Forces.Length);
            // The stored interim forces are the loads reversed: (-1,-1) at (2,2) is kept as (1,1).
            // Forces holds four entries for two loads.
            Assert.Equal("1,1,0@2,2,0;-1,1,0@8,2,0", Interim(model));

            Node node = model.CreateNode(new Point3d(5, 8, 0));
            Bar bar = model.CreateBar(model.Nodes[0], node);
            Assert.Equal(3, model.NumberNodes);
            // Creating a bar records the end node among the first node's connections. Removing the
            // bar brings the bar count back to zero.
            Assert.Equal(new[] { node }, model.Nodes[0].ConnectedNodes);
            model.RemoveBar(bar);
            Assert.Equal(0, model.NumberBars);
        }

        public static IEnumerable<object[]> Copies()
        {
            // Six ways of copying a model: Duplicate, the two copying constructors, and ModelGoo's
            // Duplicate, CastTo and CastFrom. Each must give a copy that can be edited on its own.
            yield return new object[] { (Func<Model, Model>)(m => m.Duplicate()) };
            yield return new object[] { (Func<Model, Model>)(m => new Model(m, new Vector3d(0, 0, 0))) };
            yield return new object[] { (Func<Model, Model>)(m => new Model(m, new Point3d(5, 5, 0), new List<Vector3d>())) };
            yield return new object[] { (Func<Model, Model>)(m => ((ModelGoo)new ModelGoo(m).Duplicate()).Value) };
            yield return new object[] { (Func<Model, Model>)(m => { Model t = null; new ModelGoo(m).CastTo(ref t); return t; }) };
            yield return new object[] { (Func<Model, Model>)(m => { var goo = new ModelGoo(); goo.CastFrom(m); return goo.Value; }) };
        }

        [Theory]
        [MemberData(nameof(Copies))]
        public void EditingACopyLeavesTheOriginalUnchanged(Func<Model, Model> copy)
        {
            Model model = LoadedModel(2, 2, -1, -1, 8, 2, 1, -1);
            Model other = copy(model);

            other.CreateBar(other.Nodes[0], other.Nodes[1]);
            // Undoing the copy's new bar changes its forces. The original must keep no bars, two
            // interim forces and no connections.
            other.UpdateModel(other.Bars[0]);

            Assert.Equal(0, model.NumberBars);
            Assert.Equal(2, model.NumberInterimForces);
            Assert.Empty(model.Nodes[0].ConnectedNodes);
            // Every force a node points to must be the same object the original model stores, so
            // the copy shares no force objects with it.
            Assert.All(model.Nodes[0].ConnectedForces, f => Assert.Same(f, model.GetForce(f.Id)));
        }

        [Fact]
        public void PoliciesFollowTheLongestList()
        {
            var selections = new List<ForceSelection>
            {
                new ForceSelection(ForceSelectionRule.Oldest, ForceSetType.Binomial, TopologicalConfiguration.Inbetween, false),
                new ForceSelection(ForceSelectionRule.Newest, ForceSetType.Monomial, TopologicalConfiguration.Inbetween, false),
            };
            var placement = new NodePlacement(0.5, 0.8);
            var indeterminacies = new ForceIndeterminacies(3, 2.0);
            var constraint = new TransformationConstraint(ConstraintType.BoundedBarLengths, 1, 4);

            // Selections has two entries while each other list has one, so two policies come out.
            // The selections keep their order and every single item is repeated in both policies.
            List<Policy> policies = Policy.GetPolicies(1, 2, 1, 1, new List<EntropyRate> { EntropyRate.Stagnate }, selections,
                new List<NodePlacement> { placement }, new List<ForceIndeterminacies> { indeterminacies }, constraint);

            Assert.Equal(2, policies.Count);
            Assert.Equal(selections, policies.Select(p => p.forceS));
            Assert.All(policies, p => Assert.True(p.entR == EntropyRate.Stagnate && p.nodeP == placement && p.forceI == indeterminacies && p.constraint == constraint));
        }

        [Fact]
        public void AStepAddsANodeAndABarAndUndoingTheBarGivesItsForcesBack()
        {
            Model model = SteppedModel(out ForceSet forceSet);

            Assert.Equal(new[] { new Point3d(5, 2, 0), new Point3d(5, 8, 0) }, model.NodesRhino);
            Assert.Equal("0,1,0@5,8,0", Interim(model));
            // The selected load is consumed by the step. Its bar is in tension with magnitude -1,
            // and only the new node's (0,1) is left interim.
            Assert.False(model.Contains(forceSet.Force1));
            Bar bar = Assert.Single(model.Bars);
            Assert.False(bar.IsInCompression);
            Assert.Equal(-1, bar.ForceMagnitude);
            Assert.Single(model.BarsRhino);

            model.UpdateModel(bar);

            Assert.Equal(0, model.NumberBars);
            Assert.Empty(model.BarsRhino);
            // Undoing the bar keeps the existing interim force at (5,8) and returns what the bar
            // gave each end: (0,1) at (5,2) and (0,-1) at (5,8).
            Assert.Equal("0,1,0@5,8,0;0,1,0@5,2,0;0,-1,0@5,8,0", Interim(model));
        }

        [Fact]
        public void UndoingACompressedBarGivesEachNodeWhatTheBarGaveIt()
        {
            Model model = LoadedModel(2, 5, 1, 0, 8, 5, -1, 0);
            ForceSet forceSet = model.BuildForceSet(model.ForceIdToObjects(), TopologicalConfiguration.Inbetween);
            // The node point is Point1's own coordinate, so no node is added and the bar joins the
            // two loaded nodes. Slot 4 is set to (-1,0), and the bar is in compression.
            model.UpdateModel(StepVectors(4, new Vector(-1, 0, 0)), forceSet, forceSet.Point1.Coord);
            Bar bar = Assert.Single(model.Bars);
            Assert.True(bar.IsInCompression);

            model.UpdateModel(bar);

            // Undoing it gives (-1,0) at (2,5) and (1,0) at (8,5), each node's share of the bar's
            // force.
            Assert.Equal("-1,0,0@2,5,0;1,0,0@8,5,0", Interim(model));
        }

        [Fact]
        public void ARemovedBarOrForceLeavesItsNodes()
        {
            Model model = LoadedModel(2, 3, -1, -2, 8, 3, 1, -2);
            ForceSet forceSet = model.BuildForceSet(model.ForceIdToObjects(), TopologicalConfiguration.Inbetween);
            Vector[] results = StepVectors(3, new Vector(0, 4, 0));
            // Slots 3, 7 and 8 are set, which builds two bars to a new node at (5,9).
            results[7] = new Vector(-1, -2, 0);
            results[8] = new Vector(1, -2, 0);
            model.UpdateModel(results, forceSet, new Point3d(5, 9, 0));
            Assert.Equal(2, model.NumberBars);

            model.UpdateModel(model.Bars.Single(b => b.StartNode.Coord == new Point3d(2, 3, 0)));

            // Removing the bar from (2,3) leaves that node in the model with no bars. The second
            // item of ConnectedNN reads 0, 1, 1 for the three nodes.
            Assert.Equal(new[] { 0, 1, 1 }, new Graph(model).ConnectedNN().Item2);
            Assert.Empty(model.Nodes[0].ConnectedBars);
            Assert.All(model.Nodes.SelectMany(n => n.ConnectedForces), f => Assert.True(model.Contains(f)));
        }

        [Fact]
        public void ATrinomialStepOnTheThirdAnchorTiesItToTheOtherTwo()
        {
            Model model = LoadedModel(2, 2, 0, -1, 8, 2, 0, -1, 5, 8, 0, 1);
            ForceSet forceSet = model.BuildForceSet(model.ForceIdToObjects(), TopologicalConfiguration.Central);
            // Slots 7 and 8 get (1,2) and (-1,2), with the node point at Point3's coordinate.
            Vector[] results = StepVectors(7, new Vector(1, 2, 0));
            results[8] = new Vector(-1, 2, 0);

            model.UpdateModel(results, forceSet, forceSet.Point3.Coord);

            Assert.Equal(new[] { forceSet.Point1, forceSet.Point2 }, forceSet.Point3.ConnectedNodes);
            Assert.Equal(2, model.NumberBars);
            // Point3 is tied to Point1 and Point2 by two bars. Their loads are consumed, and only
            // Point3's reversed load (0,-1) at (5,8) stays interim.
            Assert.Equal("0,-1,0@5,8,0", Interim(model));
            Assert.False(model.Contains(forceSet.Force1) || model.Contains(forceSet.Force2));
        }

        internal static Model ModelWithHistory()
        {
            Model model = SteppedModel(out ForceSet forceSet);
            var step1 = new Policy(new ForceSelection(ForceSelectionRule.Random, ForceSetType.Monomial, TopologicalConfiguration.Inbetween, 7, false),
                new NodePlacement(0.5, 0.8), new ForceIndeterminacies(3, 2.0), EntropyRate.Stagnate,
                new TransformationConstraint(ConstraintType.BoundedBarLengths, 1, 4));
            var step2 = new Policy(new ForceSelection(ForceSetType.Binomial, TopologicalConfiguration.Peripheral, new Point3d(1, 2, 0), true),
                new NodePlacement(new Point3d(5, 9, 0)), new ForceIndeterminacies(1.5, -2.5), EntropyRate.Converge,
                new TransformationConstraint(new List<double> { 2, 3 }));
            // Each recorded step stores its result vectors with UpdateRebuildInfo and then its
            // policy with UpdatePoliciesHistory. The three policies use different constructors:
            // random with seed 7 and bounded lengths, proximity to a point with a flip and
            // predefined lengths, and an explicit force set with a default constraint.
            model.UpdateRebuildInfo(StepVectors(3, new Vector(0, 1, 0)));
            model.UpdatePoliciesHistory(new PolicyHistory(step1, forceSet, new Point3d(5, 8, 0), EntropyRate.Stagnate));
            model.UpdateRebuildInfo(StepVectors(7, new Vector(0, -1, 0)));
            model.UpdatePoliciesHistory(new PolicyHistory(step2, forceSet, new Point3d(5, 9, 0), EntropyRate.Diverge));
            var step3 = new Policy(new ForceSelection(forceSet), new NodePlacement(NodePlacementRule.ClosestPossible, 0.5),
                new ForceIndeterminacies(1, 1), EntropyRate.Diverge, new TransformationConstraint());
            model.UpdateRebuildInfo(StepVectors(3, new Vector(0, 1, 0)));
            model.UpdatePoliciesHistory(new PolicyHistory(step3, forceSet, new Point3d(5, 8, 0), EntropyRate.Diverge));
            return model;
        }

        [Fact]
        public void HistoryIsTabulatedOneRowPerStep()
        {
            Model model = ModelWithHistory();
            // Indexed from 1: entry 1 holds step1.
            PolicyHistory first = model.PoliciesHistory[1];  // and a fourth step recorded without a constraint
            model.UpdateRebuildInfo(StepVectors(3, new Vector(0, 1, 0)));
            model.UpdatePoliciesHistory(new PolicyHistory(new Policy(first.forceS, first.nodeP, first.forceI, first.entR, null), first.Forceset, first.Point, first.EntR_Applied));

            List<string> named = model.GetTabularHistory(false);
            List<string> numbered = model.GetTabularHistory(true);

            // A header row plus one row per step, four steps in all.
            Assert.Equal(5, named.Count);
            Assert.StartsWith("step,force(s)_sel,", named[0]);
            Assert.StartsWith("0,Random,Monomial,Inbetween,False,7,UserSelectedParam,0.8,-,0,Random,", named[1]);
            Assert.Contains(",Stagnate,Stagnate,BoundedBarLengths,1,4,", named[1]);
            // the constraint column: its type's name, or its code when numbered, in every row's own field
            Assert.All(named.Concat(numbered), row => Assert.Equal(52, row.Split(',').Length));
            // Field 16 holds the constraint: the type's name in the named table, its code in the
            // numbered one, and "-" when a step has none or the default.
            Assert.Equal(new[] { "BoundedBarLengths", "PredefinedBars", "-", "-" }, named.Skip(1).Select(row => row.Split(',')[16]));
            Assert.Equal(new[] { "0", "1", "-", "-" }, numbered.Skip(1).Select(row => row.Split(',')[16]));
            // The referenced point is written as [5-9-0] with dashes, so its parts do not add
            // fields to the comma-separated row.
            Assert.StartsWith("1,ProximityToUserSelectedPoint,Binomial,Peripheral,True,-,UserSelectedPt,-,[5-9-0],0,UserDefinedMagnitude,1.5,-2.5,", named[2]);
            Assert.EndsWith(",5,9,0", named[2]);
            Assert.StartsWith("0,0,1,0,False,7,1,0.8,", numbered[1]);
            Assert.Contains(",-1,1,", numbered[2]);  // Converge and Diverge written less one

            Assert.Equal(new[] { "static action,# of bars,# of nodes,# of bar intersections,# of interim forces,min bar lengths,max bar lengths,min force magnitudes,max force magnitudes,area/volume",
                "6,1,2,0,1,6,6,1,1,0" }, model.TabularPerformance);
            var metrics = model.ModelMetrics;
            Assert.Equal((1, 2, 0, 6.0), (metrics.Item1, metrics.Item2, metrics.Item3, metrics.Item4));
        }

        [Fact]
        public void GraphOfTwoOppositeLoadsJoinedByABar()
        {
            Model model = LoadedModel(2, 5, -1, 0, 8, 5, 1, 0);
            ForceSet forceSet = model.BuildForceSet(model.ForceIdToObjects(), TopologicalConfiguration.Inbetween);
            // Two loads pulling apart, (-1,0) at (2,5) and (1,0) at (8,5), are joined by one bar,
            // with no new node.
            model.UpdateModel(StepVectors(4, new Vector(1, 0, 0)), forceSet, forceSet.Point1.Coord);

            var graph = new Graph(model);

            Matrix adjacency = graph.AdjacencyMatrix();
            Assert.Equal(new double[] { 0, 1, 1, 0 }, new[] { adjacency[0, 0], adjacency[0, 1], adjacency[1, 0], adjacency[1, 1] });
            Assert.Equal("[[0,1],\n[1,0]]", graph.Adjacency());
            // The single bar's solved force is -1, and bar 0 is reported as barely stable.
            // DegreeM, given degrees 1 and 1, prints a 2-by-2 diagonal.
            Assert.Equal(new[] { -1.0 }, graph.StaticEquilbriumSolver().Select(x => Math.Round(x, 9)));
            Assert.Equal(new[] { 0 }, graph.BarelyStableBars());
            Assert.Equal("[[1,0],\n[0,1]]", graph.DegreeM(new List<int> { 1, 1 }));
        }

        // A triangle (2,2), (8,2), (5,6) with loads (0,1), (0,1) and two of (0,-1) on its top node.
        [Fact]
        public void GraphAddsTheLoadsOnOneNode()
        {
            Model model = LoadedModel(2, 2, 0, 1, 8, 2, 0, 1, 5, 6, 0, -1);
            Node[] n = model.Nodes;
            model.CreateBar(n[0], n[1]);
            model.CreateBar(n[1], n[2]);
            model.CreateBar(n[2], n[0]);
            model.CreateForce(new Vector(0, -1, 0), n[2], true);

            var graph = new Graph(model);

            // The two 3-4-5 sides carry 1.25 each. Their vertical parts, 0.8·1.25 each, sum to 2,
            // the top node's two unit loads. Their horizontal part, 0.6·1.25 = 0.75, matches the
            // base bar's value.
            Assert.Equal(new[] { -0.75, 1.25, 1.25 }, graph.StaticEquilbriumSolver().Select(x => Math.Round(x, 9)));
            // Fixing bar 0 at its solved value of -0.75 gives the same solution.
            Assert.Equal(new[] { -0.75, 1.25, 1.25 }, graph.ImposedStaticEquilibriumSolver(new List<int> { 0 }, new List<double> { -0.75 }).Select(x => Math.Round(x, 9)));
        }

        [Fact]
        public void ModelGooWritesAndReadsTheWholeModel()
        {
            // The model with history is extended by a fourth step whose selection is given by a
            // numeric id.
            Model model = ModelWithHistory();
            var step4 = new Policy(new ForceSelection(ForceSetType.Monomial, TopologicalConfiguration.Inbetween, 0.5), new NodePlacement(0.5, 0.8),
                new ForceIndeterminacies(1, 1), EntropyRate.Stagnate, null);
            model.UpdateRebuildInfo(StepVectors(3, new Vector(0, 1, 0)));
            model.UpdatePoliciesHistory(new PolicyHistory(step4, model.BuildForceSet(model.ForceIdToObjects(), TopologicalConfiguration.Inbetween), new Point3d(5, 8, 0), EntropyRate.Stagnate));
            var chunk = new GH_Chunk();
            // Written to a GH_Chunk and read back into a fresh ModelGoo.
            Assert.True(new ModelGoo(model).Write(chunk));

            var goo = new ModelGoo();
            Assert.True(goo.Read(chunk));
            Model read = goo.Value;

            Assert.True(goo.IsValid);
            Assert.Equal(model.ToString(), read.ToString());
            Assert.Equal(model.NodesRhino, read.NodesRhino);
            // Bars are compared by name and magnitude, through a duplicate of the read model.
            Assert.Equal(model.Bars.Select(b => b.ToString() + b.ForceMagnitude), read.Duplicate().Bars.Select(b => b.ToString() + b.ForceMagnitude));
            Assert.Equal(Interim(model), Interim(read));
            Assert.Equal(model.InitialForces.Select(f => f.ForceVec + "@" + f.AnchorPoint), read.InitialForces.Select(f => f.ForceVec + "@" + f.AnchorPoint));
            Assert.Equal(model.DesignDomain.MasterRegion.ToPoints(), read.DesignDomain.MasterRegion.ToPoints());
            Assert.Equal(model.GetTabularHistory(false), read.GetTabularHistory(false));
            Assert.Equal(model.GetTabularHistory(true), read.GetTabularHistory(true));
            PolicyHistory second = read.PoliciesHistory[2];
            Assert.Equal(new Point3d(1, 2, 0), second.forceS.referencedPoint);
            Assert.Equal(new List<double> { 2, 3 }, second.constraint.predefinedLengths);
            ForceSet given = read.PoliciesHistory[3].forceS.forceSet;
            Assert.Equal((ForceSetType.Monomial, new Point3d(5, 2, 0)), (given.Type, given.Point1.Coord));
            // The fourth step's selection, built from type, configuration and 0.5, reads back as
            // IndexExplicit with id 0.5.
            Assert.Equal((ForceSelectionRule.IndexExplicit, 0.5), (read.PoliciesHistory[4].forceS.forceSelectionRule, read.PoliciesHistory[4].forceS.forcesetID));

            // the ids keep counting, so a new element is stored beside the read ones
            int nodes = read.NumberNodes;
            Node node = read.CreateNode(new Point3d(1, 1, 0));
            Assert.Equal(nodes + 1, read.NumberNodes);
            // The new node's id is not present in the written model either.
            Assert.False(model.Contains(node.Id));
        }

        [Fact]
        public void AnEmptyModelIsNotValid()
        {
            var goo = new ModelGoo();
            // A default ModelGoo holds no model, so it is invalid and gives a reason. A string
            // cannot be cast in, yet Duplicate still returns a ModelGoo.
            Assert.False(goo.IsValid);
            Assert.NotEmpty(goo.IsValidWhyNot);
            Assert.False(goo.CastFrom("not a model"));
            Assert.IsType<ModelGoo>(goo.Duplicate());
        }

        [Fact]
        public void EveryRemapReadsBackWhatWasWritten()
        {
            // Each enum value, converted to its integer plus the stored offset, must remap to
            // itself. Entropy rates are stored one less, hence the offset of -1.
            void ReadsBack<E>(Func<int, E> remap, int stored = 0)
            {
                foreach (E value in Enum.GetValues(typeof(E)))
                    Assert.Equal(value, remap(Convert.ToInt32(value) + stored));
            }
            ReadsBack(TransformationHelper.RemapEntropyRate, -1);
            ReadsBack(TransformationHelper.RemapForceSelectionRule);
            ReadsBack(TransformationHelper.RemapNodePlacementRule);
            ReadsBack(TransformationHelper.RemapForceSetType);
            ReadsBack(TransformationHelper.RemapTopologicalConfiguration);
            ReadsBack(TransformationHelper.RemapForceIndeterminaciesRule);
            ReadsBack(TransformationHelper.RemapTransformationConstraint);

            // Codes outside each enum's range remap to Undefined.
            Assert.Equal(ForceSelectionRule.Undefined, TransformationHelper.RemapForceSelectionRule(99));
            Assert.Equal(EntropyRate.Undefined, TransformationHelper.RemapEntropyRate(-2));
            Assert.Equal(ConstraintType.Undefined, TransformationHelper.RemapTransformationConstraint(7));
        }

        [Fact]
        public void StorageFindsABarByItsNameEitherWayRound()
        {
            Model model = SteppedModel(out _);
            Bar bar = model.Bars[0];

            // A bar is found under "0-1" whichever end is written first.
            Assert.Same(bar, model.GetBars("0-1").ToArray().Single());
            Assert.Same(bar, model.GetBars("1-0").ToArray().Single());
            Assert.Equal("'0-1'(" + StringRoutines.MULTIPLICATION + "1)", model.GetBars("1-0").ToSummaryString());
            Assert.Same(bar, model["1-0"].ToArray().Single());
            model.CreateBar(model.Nodes[1], model.Nodes[0]);
            // A second bar between the same nodes, created in reverse order, goes under the same
            // name "0-1", and the summary's multiplier rises to 2.
            Assert.Equal("'0-1'(" + StringRoutines.MULTIPLICATION + "2)", model.GetBars("0-1").ToSummaryString());
        }

        [Fact]
        public void AStorageCopiedOrJoinedKeepsEveryElementInOrder()
        {
            Model model = new Model();
            Node[] nodes = Enumerable.Range(0, 4).Select(i => model.CreateNode(new Point3d(i, 0, 0))).ToArray();
            Storage<Node> storage = new[] { nodes[0] }.ToStorage();
            // The copy is independent: elements added to either storage afterwards do not appear
            // in the other.
            var copy = new Storage<Node>(storage);
            storage.Add(nodes[1]);
            copy.Add(nodes[2]);

            Assert.Equal(new[] { nodes[0], nodes[1] }, storage.ToOrderedList());
            Assert.Equal(new[] { nodes[0], nodes[2] }, copy.ToOrderedList());

            storage.AddRange(copy);
            storage.Add(nodes[3]);

            // AddRange appends in the copy's order, and LastElement is the last one added.
            Assert.Equal(nodes, storage.ToOrderedList());
            Assert.Same(nodes[3], storage.LastElement);
        }

        [Fact]
        public void ASequenceComparerFindsAnEqualList()
        {
            var comparer = new SequenceComparerCustom(new[] { true, false });
            var sorted = new List<IList<double>> { new double[] { 2, 1 }, new double[] { 1, 2 }, new double[] { 1, 3 } };
            // The sort gives [1,3], then [1,2], then [2,1]. First values ascend, and on a tie the
            // second values descend.
            sorted.Sort(comparer);

            Assert.Equal(new[] { 1.0, 3 }, sorted[0]);
            // BinarySearch with the same comparer finds [1,2] at index 1.
            Assert.Equal(1, sorted.BinarySearch(new double[] { 1, 2 }, comparer));
        }
    }
}
