/*
 * Draws a Domain in the viewport through the painter inherited from DomainDispComponent and has no
 * outputs of its own. Only the domain is required. Segment thickness, hatch scale and hatch
 * rotation are optional and fall back to 3, 3.0 and 0.25 radians.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using LibraLib;

namespace LibraGH.Integration
{
    public class VisualizeDomain : DomainDispComponent
    {

        public VisualizeDomain()
          : base("Visualize Domain", "VisualizeDomain", "Visualize a domain", ComponentCategory.Domain, GH_Exposure.secondary, Properties.Resources.icon_visualize_domain)
        {
        }

        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Domain", "Domain", "Domain to visualize", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Segments' Thickness", "Thickness", "The segments' thickness", GH_ParamAccess.item, 3);
            pManager.AddNumberParameter("Hatch scale", "HatchScale", "The hatch scale", GH_ParamAccess.item, 3.0);
            pManager.AddNumberParameter("Hatch rotation", "HatchRotation", "The hatch rotation in radians", GH_ParamAccess.item, 0.25);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[2].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[3].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Domain domain = new Domain();
            // These locals repeat the parameter defaults registered above, so the two sets should
            // be kept equal.
            int thickness = 3;
            double scale = 3.0;
            double angle = 0.25;

            // With no domain the method returns before touching the painter, while an empty domain
            // only warns and is still passed to BuildDomain.
            if (!DA.GetData(0, ref domain)) return;

            if (domain.IsEmpty)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The domain is empty. Nothing to visualize");
            }

            DA.GetData(1, ref thickness);
            DA.GetData(2, ref scale);
            DA.GetData(3, ref angle);

            // Init runs before BuildDomain on every solve. The default rotation of 0.25 rad is
            // about 14.3 degrees.
            painter.Init();
            painter.BuildDomain(domain, thickness, scale, angle);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("AC66B916-C1AA-4D4F-8B3D-D5737BCC47D1"); }
        }
    }
}
