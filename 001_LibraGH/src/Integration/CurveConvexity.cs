/*
 * Reports whether a single input curve is convex, using Geometry.IsConvex. It also counts the
 * curve's curved segments with Geometry.noCurvedSegs, and a count above zero adds a remark that
 * the answer may be inaccurate.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using LibraLib;

namespace LibraGH.Integration
{
    public class CurveConvexity : BaseComponent
    {
        public CurveConvexity()
          : base("Curve Convexity", "CurveConvexity", "Check curve convexity", ComponentCategory.Domain, GH_Exposure.tertiary, Properties.Resources.icon_question)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "Curve", "The curve to check for convexity", GH_ParamAccess.item);
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("IsConvex", "IsConvex", "The curve is convex", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Starting from an empty LineCurve keeps crv non-null before GetData overwrites it
            // with the wired curve.
            Curve crv = new LineCurve();
            DA.GetData(0, ref crv);

            var noCurvedSegs = GeometryLib.Geometry.noCurvedSegs(crv);

            DA.SetData(0, GeometryLib.Geometry.IsConvex(crv));

            // The segment count is added to the component message even when it is zero; for
            // example, a count of 0 shows "0x curved segment(s)" and raises no remark.
            Message = Message + "\n" + noCurvedSegs.ToString() + "x curved segment(s)";

            if (noCurvedSegs > 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "There are " + noCurvedSegs.ToString() + "x curved segment(s) in the provided curve. The accuracy of the query is not ensured. Reconsider and/or try to tesselate the provided curve. Use the LibraGH provided component if necessary.");
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("7910C0F4-DE9F-4E4E-B882-C0E3CCC48CDD"); }
        }
    }
}
