// Stand-in for the node editor's viewport preview: the display a component's preview draws on
// only records each call (what, with which colour, thickness or hatch), so a run can read it.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public class GH_PreviewArgs
    {
        public GH_PreviewArgs(GH_PreviewDisplay display)
        {
            Display = display;
        }

        public GH_PreviewDisplay Display { get; }
    }

    /// <summary>One drawing call: Kind is "point", "line", "curve" or "hatch".</summary>
    public class GH_DrawnItem
    {
        public string Kind;
        public object Geometry;
        public Color Colour;
        public int Thickness;
        public double HatchScale;
        public double HatchRotation;
    }

    public class GH_PreviewDisplay
    {
        public List<GH_DrawnItem> Drawn { get; } = new List<GH_DrawnItem>();

        public void DrawPoint(Point3d point, Color colour)
        {
            Drawn.Add(new GH_DrawnItem { Kind = "point", Geometry = point, Colour = colour });
        }

        public void DrawLine(Line line, Color colour, int thickness)
        {
            Drawn.Add(new GH_DrawnItem { Kind = "line", Geometry = line, Colour = colour, Thickness = thickness });
        }

        public void DrawCurve(Curve curve, Color colour, int thickness)
        {
            Drawn.Add(new GH_DrawnItem { Kind = "curve", Geometry = curve, Colour = colour, Thickness = thickness });
        }

        /// <summary>Fills a closed curve with a hatch of the given scale and rotation (radians).</summary>
        public void DrawHatch(Curve boundary, Color colour, double scale, double rotation)
        {
            Drawn.Add(new GH_DrawnItem { Kind = "hatch", Geometry = boundary, Colour = colour, HatchScale = scale, HatchRotation = rotation });
        }
    }
}
