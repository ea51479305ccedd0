// Stand-in for the node editor's API: parameters (Grasshopper.Kernel, .Parameters) and the
// value sources a user places beside them (Grasshopper.Kernel.Special). A parameter holds a flat
// list of values: those of its sources, else its own persistent ones.
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_DocumentObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_ParamWireDisplay WireDisplay { get; set; }
        int SourceCount { get; }
        IList<IGH_Param> Sources { get; }
        void AddSource(IGH_Param source);
        void SetPersistentData(params object[] values);
        List<object> VolatileData { get; }
    }

    public abstract class GH_Param : GH_DocumentObject, IGH_Param
    {
        /// <summary>The component whose output this is; null for an input or a free parameter.</summary>
        internal GH_Component OutputOf;

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public GH_ParamWireDisplay WireDisplay { get; set; }
        public bool Hidden { get; set; }
        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public int SourceCount => Sources.Count;
        public List<object> PersistentData { get; } = new List<object>();
        public List<object> VolatileData { get; } = new List<object>();

        /// <summary>Names the parameter as a component's param manager registers it.</summary>
        internal GH_Param Describe(string name, string nickname, string description, GH_ParamAccess access)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Access = access;
            return this;
        }

        public void AddSource(IGH_Param source)
        {
            Sources.Add(source);
        }

        public void SetPersistentData(params object[] values)
        {
            PersistentData.Clear();
            PersistentData.AddRange(values);
        }

        /// <summary>The values the parameter gives when nothing is wired into it.</summary>
        protected virtual IEnumerable<object> LocalData() => PersistentData;

        internal override void ComputeData()
        {
            if (OutputOf != null)
            {
                OutputOf.Solve();
                return;
            }
            VolatileData.Clear();
            if (Sources.Count == 0) VolatileData.AddRange(LocalData());
            foreach (GH_Param source in Sources)
            {
                source.Solve();
                VolatileData.AddRange(source.VolatileData);
            }
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : GH_Param { }
    public class Param_Curve : GH_Param { }
    public class Param_Line : GH_Param { }
    public class Param_Point : GH_Param { }
    public class Param_Integer : GH_Param { }
    public class Param_Number : GH_Param { }
    public class Param_Boolean : GH_Param { }
}

namespace Grasshopper.Kernel.Special
{
    public class GH_ValueListItem
    {
        public GH_ValueListItem(string name, string expression)
        {
            Name = name;
            Expression = expression;
        }

        public string Name { get; set; }
        public string Expression { get; set; }
        public bool Selected { get; set; }
    }

    /// <summary>
    /// Gives the expression of its selected item, the first when none is selected.
    /// </summary>
    public class GH_ValueList : GH_Param
    {
        public List<GH_ValueListItem> ListItems { get; } = new List<GH_ValueListItem>();

        public void SelectItem(int index)
        {
            for (int i = 0; i < ListItems.Count; i++) ListItems[i].Selected = i == index;
        }

        protected override IEnumerable<object> LocalData()
        {
            var selected = ListItems.Where(item => item.Selected).DefaultIfEmpty(ListItems.FirstOrDefault());
            return selected.Where(item => item != null).Select(item => (object)item.Expression);
        }
    }

    public class GH_BooleanToggle : GH_Param
    {
        public GH_BooleanToggle()
        {
            NickName = "Toggle";
        }

        public bool Value { get; set; }

        protected override IEnumerable<object> LocalData() => new object[] { Value };
    }
}
