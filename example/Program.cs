// The node editor's part, done by hand: load the plug-in, read its info, create its components,
// place them in a document, connect their inputs, solve, and print what they give.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

namespace Example
{
    internal static class Program
    {
        private static readonly GH_Document Doc = new GH_Document();
        private static readonly Dictionary<string, Type> Components = new Dictionary<string, Type>();

        private static void Main()
        {
            // P0: load the plug-in by path, read its GH_AssemblyInfo, find its components.
            var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LibraGH.dll"));
            var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().Single(t => t.IsSubclassOf(typeof(GH_AssemblyInfo))));
            Console.WriteLine($"P0 {info.Name}, {info.Version}: {info.Description}\n   id {info.Id}");
            foreach (var type in plugin.GetTypes().Where(t => t.IsSubclassOf(typeof(GH_Component)) && !t.IsAbstract))
            {
                var component = (GH_Component)Activator.CreateInstance(type);
                Components[component.Name] = type;
                Console.WriteLine($"   {component.Name} [{component.Category} > {component.SubCategory}, {component.Exposure}, icon {component.Icon.Width}x{component.Icon.Height}]");
            }

            var R = Polyline(0, 0, 10, 0, 10, 10, 0, 10);
            var V = Polyline(4, 4, 6, 4, 6, 6, 4, 6);
            var L = Polyline(0, 0, 10, 0, 10, 5, 5, 5, 5, 10, 0, 10);

            // P1-P4: the domain components and curve convexity.
            var domain = Place("Construct Domain", R, V);
            var deconstruct = Place("Deconstruct Domain");
            deconstruct.Params.Input[0].AddSource(domain.Params.Output[0]);
            var visualize = Place("Visualize Domain");
            visualize.Params.Input[0].AddSource(domain.Params.Output[0]);
            var twoVoids = Place("Construct Domain", R, new[] { V, Polyline(7, 7, 8, 7, 8, 8, 7, 8) });
            var arc = Curve.JoinCurves(new Curve[] { new ArcCurve(new Arc(new Point3d(0, 0, 0), new Point3d(5, 5, 0), new Point3d(10, 0, 0))), new LineCurve(new Point3d(10, 0, 0), new Point3d(0, 0, 0)) })[0];
            var curved = Place("Construct Domain", arc);
            var empty = Place("Construct Domain");
            var visualizeEmpty = Place("Visualize Domain");
            visualizeEmpty.Params.Input[0].AddSource(empty.Params.Output[0]);
            var convexity = Place("Curve Convexity", (object)new[] { R, L });
            Doc.NewSolution();
            Show("P1 RegionsIn [R], RegionsOut [V]", domain);
            Show("P1 two RegionsOut", twoVoids);
            Show("P1 a region with an arc", curved);
            Show("P2 the P1 domain", deconstruct);
            Show("P3 the P1 domain", visualize);
            var display = new GH_PreviewDisplay();
            visualize.DrawViewportWires(new GH_PreviewArgs(display));
            foreach (var item in display.Drawn)
                Console.WriteLine($"   drew {item.Kind} {Text(item.Geometry)} {item.Colour.Name}" + (item.Kind == "hatch" ? $" scale {item.HatchScale} rotation {item.HatchRotation}" : item.Kind == "point" ? "" : $" thickness {item.Thickness}"));
            Show("P3 an empty domain", visualizeEmpty);
            Show("P4 [R, L]", convexity);

            // P5: the rule component wires its value lists and toggle on placement.
            var rule = Place("Construct Force Selection Rule");
            foreach (var input in rule.Params.Input)
                Console.WriteLine($"   {input.NickName} <- " + string.Join(", ", input.Sources.Select(s => s.NickName + (s is GH_ValueList list ? " [" + string.Join(", ", list.ListItems.Select(i => i.Name + "=" + i.Expression)) + "]" : ""))));
            Doc.NewSolution();
            Show("P5 first item of the list", rule);
            rule.Params.Input[4].SetPersistentData(7);
            Doc.NewSolution();
            Show("P5 Seed 7", rule);
            var rules = (GH_ValueList)rule.Params.Input[0].Sources[0];
            for (int i = 0; i < rules.ListItems.Count; i++)
            {
                rules.SelectItem(i);
                Doc.NewSolution();
                Console.WriteLine($"   item {rules.ListItems[i].Name} -> {Text(rule.Params.Output[0].VolatileData.Single())}");
            }
            ((GH_ValueList)rule.Params.Input[1].Sources[0]).SelectItem(1);
            rules.SelectItem(3);
            Retype(rule.Params.Input[3], true, false);
            Doc.NewSolution();
            Show("P5 Oldest, Binomial, Flip [true, false]", rule);
            Retype(rule.Params.Input[0], 13);
            Doc.NewSolution();
            Show("P5 index 13 typed in", rule);
            rule.Params.Input[4].SetPersistentData(new Point3d(5, 5, 0));
            Doc.NewSolution();
            Show("P5 Point (5,5,0)", rule);
            Retype(rule.Params.Input[0], 99);
            Doc.NewSolution();
            Show("P5 index 99", rule);
            Retype(rule.Params.Input[0], 0, 3, 4);
            Doc.NewSolution();
            Show("P5 three rules, Flip [true, false]", rule);

            // P6: the constraint component wires its value list on placement.
            var constraint = Place("Construct Transformation Constraint");
            Doc.NewSolution();
            Show("P6 first item (BoundedBarLengths)", constraint);
            constraint.Params.Input[1].SetPersistentData(1.0);
            Doc.NewSolution();
            Show("P6 minLength 1, maxLength missing", constraint);
            constraint.Params.Input[2].SetPersistentData(4.0);
            Doc.NewSolution();
            Show("P6 minLength 1, maxLength 4", constraint);
            ((GH_ValueList)constraint.Params.Input[0].Sources[0]).SelectItem(1);
            Doc.NewSolution();
            Show("P6 second item (PredefinedBars)", constraint);
            constraint.Params.Input[3].SetPersistentData(3.0, 1.0, 2.0);
            constraint.Params.Input[4].SetPersistentData(9.0, 5.0, 7.0);
            Doc.NewSolution();
            Show("P6 lengths [3,1,2], capacities [9,5,7]", constraint);
            Retype(constraint.Params.Input[0], 7);
            Doc.NewSolution();
            Show("P6 index 7", constraint);
        }

        /// <summary>Creates a component, places it and sets its first inputs' values.</summary>
        private static GH_Component Place(string name, params object[] inputs)
        {
            var component = (GH_Component)Activator.CreateInstance(Components[name]);
            Doc.AddObject(component, false);
            for (int i = 0; i < inputs.Length; i++)
                component.Params.Input[i].SetPersistentData(inputs[i] is Curve[] curves ? curves : new[] { inputs[i] });
            return component;
        }

        /// <summary>Unwires an input and types values into it.</summary>
        private static void Retype(IGH_Param input, params object[] values)
        {
            input.Sources.Clear();
            input.SetPersistentData(values);
        }

        private static PolylineCurve Polyline(params double[] xy)
        {
            var points = Enumerable.Range(0, xy.Length / 2 + 1).Select(i => new Point3d(xy[2 * i % xy.Length], xy[(2 * i + 1) % xy.Length], 0));
            return new PolylineCurve(points);
        }

        private static void Show(string title, GH_Component component)
        {
            Console.WriteLine($"{title}: {component.Name} ({string.Join(", ", component.Params.Input.Select(p => p.NickName))})");
            foreach (var output in component.Params.Output)
                Console.WriteLine($"   {output.NickName} = [{string.Join("; ", output.VolatileData.Select(Text))}]");
            if (!string.IsNullOrEmpty(component.Message)) Console.WriteLine("   Message: " + component.Message.Replace("\n", " / "));
            foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                foreach (var message in component.RuntimeMessages(level))
                    Console.WriteLine($"   {level}: {message}");
        }

        private static string Text(object value)
        {
            if (value is PolylineCurve polyline) return "polyline " + string.Join("-", Enumerable.Range(0, polyline.PointCount).Select(i => Text(polyline.Point(i))));
            if (value is Curve curve) return $"{curve.GetType().Name} {Text(curve.PointAtStart)}..{Text(curve.PointAtEnd)}";
            if (value is Line line) return $"line {Text(line.From)}-{Text(line.To)}";
            if (value is Point3d point) return $"({point.X:0.###},{point.Y:0.###},{point.Z:0.###})";
            return value?.ToString().Replace("\n", " ");
        }
    }
}
