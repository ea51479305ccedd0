/*
 * Tests the plug-in's Grasshopper components by adding each one to a shared GH_Document, setting
 * persistent data on its inputs, solving the document and reading the first output's volatile data
 * and runtime messages. Place, Retype and Solve form the common path: Place builds and adds a
 * component, Retype drops an input's wires and types values into it, and Solve recomputes the
 * whole document. Some tests wire a ConstructDomain output into another component, so upstream and
 * downstream are solved together. Components placed without inputs keep what their own setup adds
 * to the document, such as value lists wired to their rule inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using LibraGH;
using LibraGH.Integration;
using LibraLib;
using Rhino.Geometry;
using Xunit;

// The plug-in's components driven through the editor stand-in, as the example does.
public class ComponentTests
{
    /// <summary>
    /// R is a 10-by-10 square at the origin and V is a 2-by-2 square centred inside it. They are
    /// shared static instances, which is what lets the deconstruct test check identity with
    /// Assert.Same.
    /// </summary>
    private static readonly PolylineCurve R = Square(0, 10), V = Square(4, 6);
    /// <summary>
    /// A closed L-shaped outline with a notch cut from its upper right, used as the concave
    /// counterpart to the convex R.
    /// </summary>
    private static readonly PolylineCurve L = new PolylineCurve(new[] { P(0, 0), P(10, 0), P(10, 5), P(5, 5), P(5, 10), P(0, 10), P(0, 0) });

    private static Point3d P(double x, double y) => new Point3d(x, y, 0);
    /// <summary>
    /// Draws a closed square from (a,a) to (b,b) with the first corner repeated at the end. For
    /// example, Square(4, 6) runs (4,4), (6,4), (6,6), (4,6), (4,4).
    /// </summary>
    private static PolylineCurve Square(double a, double b) => new PolylineCurve(new[] { P(a, a), P(b, a), P(b, b), P(a, b), P(a, a) });

    /// <summary>
    /// Each test gets a fresh document because xunit builds a new class instance for every test, so
    /// placed components never carry over.
    /// </summary>
    private readonly GH_Document _doc = new GH_Document();

    /// <summary>Places a component and types values into its first inputs (an array gives a list).</summary>
    private T Place<T>(params object[] inputs) where T : GH_Component, new()
    {
        var component = new T();
        _doc.AddObject(component, false);
        // Argument i goes to input i. An array becomes a list on that input; anything else becomes
        // a single value. A lone array must be cast to object, as in the convexity test, so params
        // does not spread it across inputs.
        for (int i = 0; i < inputs.Length; i++) Retype(component.Params.Input[i], inputs[i] is Array list ? list.Cast<object>().ToArray() : new[] { inputs[i] });
        return component;
    }

    private static void Retype(IGH_Param input, params object[] values)
    {
        // Wires are cleared first because a param with sources reads them instead of its
        // persistent data. This is how typed values replace a value list the component wired to
        // itself.
        input.Sources.Clear();
        input.SetPersistentData(values);
    }

    private List<object> Solve(GH_Component component)
    {
        // NewSolution recomputes every object in the document, so wired-in upstream components are
        // solved too. Only the first output is returned.
        _doc.NewSolution();
        return component.Params.Output[0].VolatileData;
    }

    private static List<ForceSelection> Rules(List<object> output) => output.Cast<ForceSelection>().ToList();
    /// <summary>
    /// Error and Warning use Single, so they also assert that exactly one message of that level was
    /// raised.
    /// </summary>
    private static string Error(GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single();
    private static string Warning(GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single();

    [Fact]
    public void P0_AssemblyInfoAndSixComponentsWithIcons()
    {
        var assembly = typeof(BaseComponent).Assembly;
        // Single fails unless the assembly holds exactly one GH_AssemblyInfo subclass.
        var info = (GH_AssemblyInfo)Activator.CreateInstance(assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(GH_AssemblyInfo))));
        Assert.Equal("LibraGH", info.Name);
        Assert.Equal(new Guid("b7588e62-67bf-4f6a-a0ba-9ec50fdbc9a0"), info.Id);
        // Every concrete GH_Component in the assembly is built with its parameterless constructor.
        // The count pins the set at six, and each must have a 24-pixel-wide icon.
        var components = assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GH_Component)) && !t.IsAbstract)
            .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
        Assert.Equal(6, components.Count);
        Assert.All(components, c => Assert.Equal(24, c.Icon.Width));
    }

    [Fact]
    public void P1_ConstructDomain_MasterRegionAndVoid()
    {
        var component = Place<ConstructDomain>(R, V);
        var domain = (Domain)Solve(component).Single();
        // Only the extents are compared, through bounding-box diagonals, not the curves
        // themselves.
        Assert.Equal(new BoundingBox(P(0, 0), P(10, 10)).Diagonal, domain.MasterRegion.GetBoundingBox(true).Diagonal);
        Assert.Equal(new BoundingBox(P(4, 4), P(6, 6)).Diagonal, domain.VoidRegions.Single().GetBoundingBox(true).Diagonal);
        Assert.EndsWith("0x curved segment(s)", component.Message);
        Assert.Empty(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
    }

    [Fact]
    public void P1_TwoVoids_Warn()
    {
        // The void input gets a list of two squares. The component still yields one domain but
        // raises one warning.
        var component = Place<ConstructDomain>(R, new[] { V, Square(7, 8) });
        Assert.Single(Solve(component));
        Assert.Equal("Currently, this release does not support more than one voids", Warning(component));
    }

    [Fact]
    public void P1_CurvedSegment_Remark()
    {
        // A three-point arc through (5,5), closed by a line back along the x-axis. JoinCurves
        // returns an array whose first entry is the joined loop.
        var arc = Curve.JoinCurves(new Curve[] { new ArcCurve(new Arc(P(0, 0), P(5, 5), P(10, 0))), new LineCurve(P(10, 0), P(0, 0)) })[0];
        var component = Place<ConstructDomain>(arc);
        Solve(component);
        Assert.EndsWith("1x curved segment(s)", component.Message);
        Assert.StartsWith("There are 1x curved segment(s) among the provided regions.", component.RuntimeMessages(GH_RuntimeMessageLevel.Remark).Single());
    }

    [Fact]
    public void P2_DeconstructDomain_GivesTheRegions()
    {
        var deconstruct = Place<DeconstructDomain>();
        // The ConstructDomain placed inline is still in the shared document, so the next solution
        // computes it before the deconstruction.
        deconstruct.Params.Input[0].AddSource(Place<ConstructDomain>(R, V).Params.Output[0]);
        _doc.NewSolution();
        var outputs = deconstruct.Params.Output.Select(p => p.VolatileData).ToList();
        // For a domain built only from regions, the first four outputs are empty. The fifth and
        // sixth return the very master and void curves passed in.
        Assert.All(outputs.Take(4), Assert.Empty);
        Assert.Same(R, outputs[4].Single());
        Assert.Same(V, outputs[5].Single());
    }

    [Fact]
    public void P3_VisualizeDomain_DrawsHatchedRegions()
    {
        var visualize = Place<VisualizeDomain>();
        visualize.Params.Input[0].AddSource(Place<ConstructDomain>(R, V).Params.Output[0]);
        _doc.NewSolution();
        var display = new GH_PreviewDisplay();
        // The preview display records each drawn item with its kind, geometry and styling, and the
        // assertions read those records back.
        visualize.DrawViewportWires(new GH_PreviewArgs(display));
        var hatches = display.Drawn.Where(d => d.Kind == "hatch").ToList();
        Assert.Equal(new object[] { R, V }, hatches.Select(h => h.Geometry));
        // Both regions are hatched at scale 3 and rotation 0.25, both outlines are drawn at
        // thickness 3, and master and void get different colours.
        Assert.All(hatches, h => Assert.Equal((3.0, 0.25), (h.HatchScale, h.HatchRotation)));
        Assert.Equal(new[] { 3, 3 }, display.Drawn.Where(d => d.Kind == "curve").Select(d => d.Thickness));
        Assert.NotEqual(hatches[0].Colour, hatches[1].Colour);
    }

    [Fact]
    public void P3_EmptyDomain_Warns()
    {
        var visualize = Place<VisualizeDomain>();
        // A ConstructDomain with no inputs passes an empty domain downstream.
        visualize.Params.Input[0].AddSource(Place<ConstructDomain>().Params.Output[0]);
        _doc.NewSolution();
        Assert.Equal("The domain is empty. Nothing to visualize", Warning(visualize));
    }

    [Fact]
    public void P4_CurveConvexity()
    {
        // One list of two curves gives one boolean per curve, in order: the square is convex and
        // the L-shape is not.
        Assert.Equal(new object[] { true, false }, Solve(Place<CurveConvexity>((object)new[] { R, L })));
    }

    [Fact]
    public void P5_EachListItemGivesTheRuleItNames()
    {
        var component = Place<ConstructRuleForceSelection>();
        // Placing ConstructRuleForceSelection also adds four value lists or toggles to the
        // document. Input 0 is wired to a value list of 13 items.
        Assert.Equal(4, _doc.Objects.Count(o => o is GH_ValueList || o is GH_BooleanToggle));
        var list = (GH_ValueList)component.Params.Input[0].Sources.Single();
        Assert.Equal(13, list.ListItems.Count);
        for (int i = 0; i < list.ListItems.Count; i++)
        {
            list.SelectItem(i);
            // Selecting each item in turn must produce a rule whose enum name equals that item's
            // name.
            Assert.Equal(list.ListItems[i].Name, Rules(Solve(component)).Single().forceSelectionRule.ToString());
        }
    }

    [Fact]
    public void P5_SeedAndPointInputsComeAndGo()
    {
        var component = Place<ConstructRuleForceSelection>();
        Solve(component);
        Assert.Equal("Seed", component.Params.Input[4].NickName);
        component.Params.Input[4].SetPersistentData(7);
        Assert.Equal(7, Rules(Solve(component)).Single().seedNumber);
        // Two rule codes give two rules in the same order: 3 gives Oldest and 0 gives Random. The
        // seed typed earlier stays on input 4.
        Retype(component.Params.Input[0], 3, 0);
        Assert.Equal(new[] { ForceSelectionRule.Oldest, ForceSelectionRule.Random }, Rules(Solve(component)).Select(r => r.forceSelectionRule).ToArray());

        // Code 13 changes input 4 from Seed to Point, and the point typed there becomes the rule's
        // referenced point.
        Retype(component.Params.Input[0], 13);
        Solve(component);
        Assert.Equal("Point", component.Params.Input[4].NickName);
        component.Params.Input[4].SetPersistentData(P(5, 5));
        var rule = Rules(Solve(component)).Single();
        Assert.Equal((ForceSelectionRule.ProximityToUserSelectedPoint, P(5, 5)), (rule.forceSelectionRule, rule.referencedPoint.Value));

        // Returning to code 3 removes the extra input, leaving four.
        Retype(component.Params.Input[0], 3);
        Assert.Equal(ForceSelectionRule.Oldest, Rules(Solve(component)).Single().forceSelectionRule);
        Assert.Equal(4, component.Params.Input.Count);
    }

    [Theory]
    [InlineData(new[] { 3 }, new[] { true, false }, new[] { true, false })]
    [InlineData(new[] { 3, 4, 5 }, new[] { true }, new[] { true, true, true })]
    [InlineData(new[] { 3, 4 }, new bool[0], new[] { false, false })]
    public void P5_FlipBroadcast(int[] rules, bool[] flip, bool[] expected)
    {
        // The inputs are the rule codes, force set type 1, configuration 0 and the flip list. A
        // single flip is repeated for every rule, an empty flip list gives false for each, and one
        // rule with two flips gives two rules.
        var component = Place<ConstructRuleForceSelection>(rules, 1, 0, flip);
        Assert.Equal(expected, Rules(Solve(component)).Select(r => r.flipForces.Value));
    }

    // A curve can give neither an integer nor text. (xunit disposes such arguments: a new one each.)
    public static IEnumerable<object[]> P5Errors => new[]
    {
        new object[] { 0, 99, "The force selection rule is not valid." },
        new object[] { 1, 5, "The type of force set input is not valid." },
        new object[] { 1, Square(0, 1), "The type of force set input is not valid." },
        new object[] { 2, 9, "The topological configuration input is not valid." },
        new object[] { 2, Square(0, 1), "The configuration input is not valid." },
        new object[] { 0, new[] { 3, 4, 5 }, "The number of 'Flip' and 'index' values must be identical." },
    };

    [Theory]
    [MemberData(nameof(P5Errors))]
    public void P5_Errors(int input, object value, string message)
    {
        // Each case starts from a valid set (rule 3, type 0, configuration 0, two flips) and then
        // replaces one input. It must give no output and exactly one error. The last case fails
        // because it pairs three rules with two flips.
        var component = Place<ConstructRuleForceSelection>(3, 0, 0, new[] { true, false });
        Retype(component.Params.Input[input], value is Array list ? list.Cast<object>().ToArray() : new[] { value });
        Assert.Empty(Solve(component));
        Assert.Equal(message, Error(component));
    }

    [Fact]
    public void P6_ConstraintsFromTheList()
    {
        var component = Place<ConstructTransformationConstraints>();
        Solve(component);
        // Before any selection, the constraint component offers just these three inputs.
        Assert.Equal(new[] { "index", "minLength", "maxLength" }, component.Params.Input.Select(p => p.NickName));
        component.Params.Input[1].SetPersistentData(1.0);
        component.Params.Input[2].SetPersistentData(4.0);
        // Lengths 1 and 4 give this ToString form.
        Assert.Equal("BoundedBarLengths lengths: [1,4]", Solve(component).Single().ToString());

        ((GH_ValueList)component.Params.Input[0].Sources.Single()).SelectItem(1);
        Solve(component);
        // Selecting item 1 of the component's own value list adds two inputs, making five.
        Assert.Equal(5, component.Params.Input.Count);
        component.Params.Input[3].SetPersistentData(3.0, 1.0, 2.0);
        component.Params.Input[4].SetPersistentData(9.0, 5.0, 7.0);
        var constraint = (TransformationConstraint)Solve(component).Single();
        Assert.Equal((ConstraintType.PredefinedBars, 1.0, 4.0), (constraint.Type, constraint.minimumLength, constraint.maximumLength));
        // Lengths typed as 3,1,2 and capacities as 9,5,7 come back sorted, 1,2,3 then 5,7,9. The
        // minimum and maximum keep the 1 and 4 set before.
        Assert.Equal(new[] { 1.0, 2, 3, 5, 7, 9 }, constraint.predefinedLengths.Concat(constraint.predefinedCapacities));
    }

    [Theory]
    [InlineData(0, "The minimum and maximum lengths are not valid.")]
    [InlineData(1, "The provided inputs are not valid.")]
    [InlineData(7, "The transformation constraint is not valid.")]
    public void P6_Errors(int index, string message)
    {
        // The index is typed in place of the value list. The first solve lets the component
        // rebuild its inputs for that index, and the count check covers an index left with only
        // one input. Only a minimum of 1 is then given.
        var component = Place<ConstructTransformationConstraints>(index);
        Solve(component);
        if (component.Params.Input.Count > 1) component.Params.Input[1].SetPersistentData(1.0);
        Assert.Empty(Solve(component));
        Assert.Equal(message, Error(component));
    }
}
