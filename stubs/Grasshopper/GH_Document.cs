// Stand-in for the node editor's API (Grasshopper.Kernel): the enums, the document and the
// objects placed in it. The editor's part is done plainly: a document registers objects and
// solves them, each object once per solution, its sources first. No canvas, no rendering.
using System.Collections.Generic;
using System.Drawing;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { primary, secondary, tertiary, quarternary, hidden }
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_ParamWireDisplay { @default, faint, hidden }
    public enum GH_RuntimeMessageLevel { Remark, Warning, Error }
    public enum GH_ParameterSide { Input, Output }

    public interface IGH_Attributes
    {
        PointF Pivot { get; set; }
        void ExpireLayout();
        void PerformLayout();
    }

    public interface IGH_DocumentObject
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        IGH_Attributes Attributes { get; }
        void AddedToDocument(GH_Document document);
    }

    /// <summary>
    /// Where an object sits on the canvas. A component's layout stacks its inputs down its left
    /// side, so that objects placed beside an input can be positioned from the input's pivot.
    /// </summary>
    public class GH_Attributes : IGH_Attributes
    {
        private readonly IGH_DocumentObject _owner;

        public GH_Attributes(IGH_DocumentObject owner)
        {
            _owner = owner;
        }

        public PointF Pivot { get; set; }

        // The layout is recomputed whenever PerformLayout is called, so there is nothing to mark.
        public void ExpireLayout() { }

        public void PerformLayout()
        {
            if (_owner is GH_Component component)
                for (int i = 0; i < component.Params.Input.Count; i++)
                    component.Params.Input[i].Attributes.Pivot = new PointF(Pivot.X - 50, Pivot.Y + 20 * i);
        }
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        protected GH_DocumentObject()
        {
            Attributes = new GH_Attributes(this);
        }

        public string Name { get; set; } = string.Empty;
        public string NickName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public IGH_Attributes Attributes { get; private set; }

        public virtual void CreateAttributes()
        {
            Attributes = new GH_Attributes(this);
        }

        public virtual void AddedToDocument(GH_Document document) { }

        private bool _solved;

        internal virtual void ExpireSolution()
        {
            _solved = false;
        }

        /// <summary>
        /// Computes the object's data once per solution (wiring loops end at an object already
        /// begun).
        /// </summary>
        internal void Solve()
        {
            if (_solved) return;
            _solved = true;
            ComputeData();
        }

        internal virtual void ComputeData() { }
    }

    public class GH_Document
    {
        public List<IGH_DocumentObject> Objects { get; } = new List<IGH_DocumentObject>();

        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            Objects.Add(obj);
            obj.AddedToDocument(this);
            return true;
        }

        /// <summary>
        /// Expires every object and solves them all; an object solves its sources first.
        /// </summary>
        public void NewSolution()
        {
            foreach (GH_DocumentObject obj in Objects) obj.ExpireSolution();
            foreach (GH_DocumentObject obj in Objects) obj.Solve();
        }
    }
}
