/*
 * Builds a Domain from closed curves wired in as included and excluded regions, and passes it on
 * through a single generic output. Both region inputs are read as lists. The counts from
 * Geometry.noCurvedSegs are summed over every curve in either list, shown under the component, and
 * raised as a remark when the total is above zero. The Domain is created with empty point and
 * segment arrays, so only its region arrays carry the input.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using LibraLib;
using GeometryLib;

namespace LibraGH.Integration
{
    public class ConstructDomain : BaseComponent
    {
        public ConstructDomain()
          : base("Construct Domain", "ConstructDomain", "Construct a domain of any type", ComponentCategory.Domain, GH_Exposure.primary, Properties.Resources.icon_build_domain)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Regions In", "RegionsIn", "Get all the (closed) regions included into the domain", GH_ParamAccess.list);
            pManager.AddCurveParameter("Regions Out", "RegionsOut", "Get the (closed) region excluded from the domain. WARNING: Only one", GH_ParamAccess.list);
            // Both region inputs are optional, so with nothing wired the lists stay empty and a
            // Domain with no regions is still produced.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Domain", "Domain", "The constructed domain", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> regionsIn = new List<Curve>();
            List<Curve> regionsOut = new List<Curve>();
            var noCurvedSegs = 0;

            DA.GetDataList(0, regionsIn);
            foreach (var item in regionsIn)
            {
                noCurvedSegs += Geometry.noCurvedSegs(item);
            }

            DA.GetDataList(1, regionsOut);
            foreach (var item in regionsOut)
            {
                noCurvedSegs += Geometry.noCurvedSegs(item);
            }

            // More than one excluded region only raises a warning, and every excluded curve is
            // still passed to the Domain below.
            if (regionsOut.Count > 1)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Currently, this release does not support more than one voids");

            var domain = new Domain(new Point3d[0], new Point3d[0], new LineCurve[0], new LineCurve[0], regionsIn.ToArray(), regionsOut.ToArray(), true);


            DA.SetData(0, domain);

            Message = Message + "\n" + noCurvedSegs.ToString() + "x curved segment(s)";

            if (noCurvedSegs > 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "There are " + noCurvedSegs.ToString() + "x curved segment(s) among the provided regions. Reconsider and/or try to tesselate the relevant curves. Use the LibraGH provided component if necessary.");
        }

        /// <summary>
        /// Grasshopper uses this fixed GUID to match saved definitions to the component, so it must
        /// not change.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("485C3396-971A-431E-B3D7-36E402555ED6"); }
        }
    }
}
