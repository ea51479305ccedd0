/*
 * Previews a domain in the viewport. A component holds one DomainPainter, and its wire preview
 * hands the display to that painter. The painter collects a domain's included and excluded points,
 * segments and regions, and draws them. BuildDomain only appends, so Init has to clear the painter
 * before a new domain is built, or the old geometry is drawn again.
 */
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using LibraLib;
using Rhino.Geometry;

namespace LibraGH
{
    /// <summary>
    /// A component whose viewport preview draws a domain through its painter.
    /// </summary>
    public abstract class DomainDispComponent : BaseComponent
    {
        /// <summary>
        /// One painter lives as long as the component, so what it holds carries over from one solve
        /// to the next until Init clears it.
        /// </summary>
        protected readonly DomainPainter painter = new DomainPainter();

        protected DomainDispComponent(string name, string nickname, string description, ComponentCategory category, GH_Exposure exposure, Bitmap icon)
            : base(name, nickname, description, category, exposure, icon)
        {
        }

        public override void DrawViewportWires(GH_PreviewArgs args)
        {
            painter.Draw(args.Display);
        }
    }

    /// <summary>
    /// Keeps a domain's points, segments and regions, in and out, and draws them: the included
    /// parts in one colour, the excluded in another; segments and region outlines with the given
    /// thickness, regions hatched with the given scale and rotation (radians).
    /// </summary>
    public class DomainPainter
    {
        private static readonly Color _in = Color.SteelBlue;
        private static readonly Color _out = Color.IndianRed;

        /// <summary>
        /// Slot 0 of each array holds the included parts and slot 1 the excluded ones; Draw picks
        /// the colour from the slot index.
        /// </summary>
        private readonly List<Point3d>[] _points = { new List<Point3d>(), new List<Point3d>() };
        private readonly List<LineCurve>[] _segments = { new List<LineCurve>(), new List<LineCurve>() };
        private readonly List<Curve>[] _regions = { new List<Curve>(), new List<Curve>() };
        private int _thickness;
        private double _hatchScale;
        private double _hatchRotation;

        public void Init()
        {
            for (int i = 0; i < 2; i++)
            {
                _points[i].Clear();
                _segments[i].Clear();
                _regions[i].Clear();
            }
        }

        /// <summary>
        /// Geometry is added to what is already held, but thickness and hatch settings are
        /// replaced. After two calls without Init, both domains are drawn with the second call's
        /// settings.
        /// </summary>
        public void BuildDomain(Domain domain, int thickness, double hatchScale, double hatchRotation)
        {
            _points[0].AddRange(domain.PointsIn);
            _points[1].AddRange(domain.PointsOut);
            _segments[0].AddRange(domain.SegmentsIn);
            _segments[1].AddRange(domain.SegmentsOut);
            _regions[0].AddRange(domain.FlatRegionsIn);
            _regions[1].AddRange(domain.FlatRegionsOut);
            _thickness = thickness;
            _hatchScale = hatchScale;
            _hatchRotation = hatchRotation;
        }

        public void Draw(GH_PreviewDisplay display)
        {
            for (int i = 0; i < 2; i++)
            {
                var colour = i == 0 ? _in : _out;
                // Within each slot, regions are drawn first, then segments, then points, and all
                // included parts are drawn before any excluded part.
                foreach (var region in _regions[i])
                {
                    display.DrawHatch(region, colour, _hatchScale, _hatchRotation);
                    display.DrawCurve(region, colour, _thickness);
                }
                foreach (var segment in _segments[i]) display.DrawLine(segment.Line, colour, _thickness);
                foreach (var point in _points[i]) display.DrawPoint(point, colour);
            }
        }
    }
}
