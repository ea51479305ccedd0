// The node editor's part, done by hand: load the plug-in, read its info, create its components,
// place them in a document, connect their inputs, solve, and print what they give.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Main and Place share this one document: every placed component goes into it, and Main's
        /// NewSolution calls act on it.
        /// </summary>
        private static readonly GH_Document Doc = new GH_Document();
        /// <summary>
        /// Maps each component's Name to its type. Main's first loop fills it, and Place reads it,
        /// throwing KeyNotFoundException for a name the plug-in lacks. A later component with the
        /// same Name replaces an earlier one.
        /// </summary>
        private static readonly Dictionary<string, Type> Components = new Dictionary<string, Type>();

        private static void Main()
        {
            // P0: load the plug-in by path, read its GH_AssemblyInfo, find its components.
            var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LibraGH.dll"));
            // Single throws unless the plug-in holds exactly one GH_AssemblyInfo subclass.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().Single(t => t.IsSubclassOf(typeof(GH_AssemblyInfo))));
            Console.WriteLine($"P0 {info.Name}, {info.Version}: {info.Description}\n   id {info.Id}");
            // Abstract types are skipped because Activator.CreateInstance cannot create them. Each
            // concrete component is created here only to read its descriptive properties.
            foreach (var type in plugin.GetTypes().Where(t => t.IsSubclassOf(typeof(GH_Component)) && !t.IsAbstract))
            {
                var component = (GH_Component)Activator.CreateInstance(type);
                Components[component.Name] = type;
                Console.WriteLine($"   {component.Name} [{component.Category} > {component.SubCategory}, {component.Exposure}, icon {component.Icon.Width}x{component.Icon.Height}]");
            }

            // The numbers are x,y pairs of closed outlines. R is the 10 by 10 square, V the 2 by 2
            // square from (4,4) to (6,6) inside it, and L is R with the 5 by 5 top-right quarter
            // cut away.
            var R = Polyline(0, 0, 10, 0, 10, 10, 0, 10);
            var V = Polyline(4, 4, 6, 4, 6, 6, 4, 6);
            var L = Polyline(0, 0, 10, 0, 10, 5, 5, 5, 5, 10, 0, 10);

            // P1-P4: the domain components and curve convexity.
            var domain = Place("Construct Domain", R, V);
            var deconstruct = Place("Deconstruct Domain");
            // Deconstruct and Visualize get no values of their own; both read the domain's first
            // output through a wire.
            deconstruct.Params.Input[0].AddSource(domain.Params.Output[0]);
            var visualize = Place("Visualize Domain");
            visualize.Params.Input[0].AddSource(domain.Params.Output[0]);
            // The cast keeps the array as one argument. A bare PolylineCurve[] would become the
            // params object[] itself and set R and L as two separate inputs.
            var convexity = Place("Curve Convexity", (object)new[] { R, L });

            // P5, P6: the rule and constraint components wire their value lists (and toggle) on placement.
            var rule = Place("Construct Force Selection Rule");
            var constraint = Place("Construct Transformation Constraint");
            Doc.NewSolution();
            // The constraint's length inputs appear after its first solution.
            constraint.Params.Input[1].SetPersistentData(1.0);
            constraint.Params.Input[2].SetPersistentData(4.0);
            // This second solve carries the new lengths through to the outputs printed below.
            Doc.NewSolution();

            Show("P1 RegionsIn [R], RegionsOut [V]", domain);
            Show("P2 the P1 domain", deconstruct);
            Show("P3 the P1 domain", visualize);
            // After the draw call, the loop prints each item in display.Drawn. Hatches add their
            // scale and rotation, points add nothing, and every other kind adds its thickness.
            var display = new GH_PreviewDisplay();
            visualize.DrawViewportWires(new GH_PreviewArgs(display));
            foreach (var item in display.Drawn)
                Console.WriteLine($"   drew {item.Kind} {Text(item.Geometry)} {item.Colour.Name}" + (item.Kind == "hatch" ? $" scale {item.HatchScale} rotation {item.HatchRotation}" : item.Kind == "point" ? "" : $" thickness {item.Thickness}"));
            Show("P4 [R, L]", convexity);
            Show("P5 the wired value lists and toggle", rule);
            Show("P6 minLength 1, maxLength 4", constraint);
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

        private static PolylineCurve Polyline(params double[] xy)
        {
            // Taking xy.Length / 2 + 1 points, with the index wrapping by modulo, closes the
            // outline. For R's 8 numbers, points 0 to 3 come from the pairs and point 4 is (0,0)
            // again.
            var points = Enumerable.Range(0, xy.Length / 2 + 1).Select(i => new Point3d(xy[2 * i % xy.Length], xy[(2 * i + 1) % xy.Length], 0));
            return new PolylineCurve(points);
        }

        private static void Show(string title, GH_Component component)
        {
            Console.WriteLine($"{title}: {component.Name} ({string.Join(", ", component.Params.Input.Select(p => p.NickName))})");
            foreach (var output in component.Params.Output)
                Console.WriteLine($"   {output.NickName} = [{string.Join("; ", output.VolatileData.Select(Text))}]");
            if (!string.IsNullOrEmpty(component.Message)) Console.WriteLine("   Message: " + component.Message.Replace("\n", " / "));
            // Every level is checked in enum order; only levels that hold messages print lines.
            foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                foreach (var message in component.RuntimeMessages(level))
                    Console.WriteLine($"   {level}: {message}");
        }

        private static string Text(object value)
        {
            // PolylineCurve is tested before Curve because it is also a Curve; in the other order,
            // polylines would print only their two ends.
            if (value is PolylineCurve polyline) return "polyline " + string.Join("-", Enumerable.Range(0, polyline.PointCount).Select(i => Text(polyline.Point(i))));
            if (value is Curve curve) return $"{curve.GetType().Name} {Text(curve.PointAtStart)}..{Text(curve.PointAtEnd)}";
            if (value is Line line) return $"line {Text(line.From)}-{Text(line.To)}";
            if (value is Point3d point) return $"({point.X:0.###},{point.Y:0.###},{point.Z:0.###})";
            // Any other value prints its ToString with line breaks turned into spaces; null prints
            // as empty text.
            return value?.ToString().Replace("\n", " ");
        }
    }
}
