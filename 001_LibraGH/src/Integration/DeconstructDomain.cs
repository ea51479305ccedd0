/*
 * Takes a Domain from a generic input and splits it into six list outputs: included and excluded
 * points, segments and flat regions. The output indices used in SolveInstance follow the order in
 * which the outputs are registered, so adding or reordering an output means shifting both
 * together.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using LibraLib;

namespace LibraGH.Integration
{
    public class DeconstructDomain : BaseComponent
    {
        public DeconstructDomain()
          : base("Deconstruct Domain", "DeconstructDomain", "Deconstruct a domain of any type", ComponentCategory.Domain, GH_Exposure.primary, Properties.Resources.icon_deconstruct_domain)
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Domain", "Domain", "The constructed domain", GH_ParamAccess.item);
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points In", "PtsIn", "Get all the points included into the domain", GH_ParamAccess.list);
            pManager.AddPointParameter("Points Out", "PtsOut", "Get all the points excluded from the domain", GH_ParamAccess.list);
            pManager.AddLineParameter("Segments In", "SegsIn", "Get all the segments included into the domain", GH_ParamAccess.list);
            pManager.AddLineParameter("Segments Out", "SegsOut", "Get all the segments excluded from the domain", GH_ParamAccess.list);
            pManager.AddCurveParameter("Regions In", "RegionsIn", "Get all the (closed) regions included into the domain", GH_ParamAccess.list);
            pManager.AddCurveParameter("Regions Out", "RegionsOut", "Get all the (closed) regions excluded from the domain", GH_ParamAccess.list);

            // The preview of every output is hidden, so this component does not draw the extracted
            // geometry itself; it shows only where it is wired onward.
            pManager.HideParameter(0);
            pManager.HideParameter(1);
            pManager.HideParameter(2);
            pManager.HideParameter(3);
            pManager.HideParameter(4);
            pManager.HideParameter(5);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A default Domain is created first and the result of GetData is not checked, so if
            // the input cannot be read, the lists of this default are what get written to the
            // outputs.
            var domain = new Domain();

            DA.GetData(0, ref domain);

            DA.SetDataList(0, domain.PointsIn);
            DA.SetDataList(1, domain.PointsOut);
            DA.SetDataList(2, domain.SegmentsIn);
            DA.SetDataList(3, domain.SegmentsOut);
            DA.SetDataList(4, domain.FlatRegionsIn);
            DA.SetDataList(5, domain.FlatRegionsOut);
        }
        /// <summary>
        /// Grasshopper matches saved definitions to this component through this fixed GUID, which
        /// must stay unchanged.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("EE9681D1-5777-4AFC-8C19-A7F258C740D9"); }
        }
    }
}
