// Stand-in for the node editor's API (Grasshopper.Kernel): components, their parameter
// managers and the data access a solve reads its inputs through and writes its outputs to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public string Category { get; }
        public string SubCategory { get; }
        public string Message { get; set; }
        public GH_ComponentParamServer Params { get; }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        /// <summary>
        /// Icon is public in this stub so callers can read it; in Grasshopper it is protected, and
        /// the editor reads Icon_24x24 instead.
        /// </summary>
        public virtual Bitmap Icon => null;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            _messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return _messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        }

        /// <summary>
        /// The preview: the geometry of every output not hidden.
        /// </summary>
        public virtual void DrawViewportWires(GH_PreviewArgs args)
        {
            foreach (GH_Param output in Params.Output.Where(p => !((GH_Param)p).Hidden))
                foreach (var item in output.VolatileData)
                {
                    if (item is Point3d point) args.Display.DrawPoint(point, Color.DarkRed);
                    else if (item is Line line) args.Display.DrawLine(line, Color.DarkRed, 1);
                    else if (item is Curve curve) args.Display.DrawCurve(curve, Color.DarkRed, 1);
                }
        }

        internal override void ExpireSolution()
        {
            base.ExpireSolution();
            foreach (GH_DocumentObject output in Params.Output) output.ExpireSolution();
        }

        /// <summary>
        /// Collects the inputs and solves: BeforeSolveInstance, SolveInstance once per iteration,
        /// AfterSolveInstance. Item inputs are matched by the longest list (a shorter one repeats
        /// its last item), list inputs come whole. A non-optional input without data stops the
        /// solve with a warning; an exception becomes an error. When AfterSolveInstance changed the
        /// inputs and called Params.OnParametersChanged(), the component is solved again, at most
        /// ten times in all.
        /// </summary>
        internal override void ComputeData()
        {
            for (int round = 0; round < 10; round++)
            {
                Params.SolveAgain = false;
                _messages.Clear();
                foreach (GH_Param input in Params.Input) input.ComputeData();
                foreach (var output in Params.Output) output.VolatileData.Clear();
                try
                {
                    BeforeSolveInstance();
                    var missing = Params.Input.FirstOrDefault(p => !p.Optional && p.VolatileData.Count == 0);
                    if (missing != null)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + missing.NickName + " failed to collect data");
                    else
                    {
                        // The stub's inputs hold flat lists, so iterations are counted over items
                        // only; Grasshopper also matches data trees branch by branch.
                        int iterations = Params.Input.Where(p => p.Access == GH_ParamAccess.item).Select(p => p.VolatileData.Count).DefaultIfEmpty(1).Max();
                        for (int i = 0; i < Math.Max(1, iterations); i++)
                        {
                            try { SolveInstance(new GH_DataAccess(this, i)); }
                            catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); }
                        }
                    }
                    AfterSolveInstance();
                }
                catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); }
                if (!Params.SolveAgain) break;
            }
        }
    }

    public class GH_ComponentParamServer
    {
        private bool _changed;
        internal bool SolveAgain;

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param new_param)
        {
            Input.Add(new_param);
            _changed = true;
            return true;
        }

        public bool UnregisterInputParameter(IGH_Param param)
        {
            _changed = true;
            return Input.Remove(param);
        }

        /// <summary>
        /// After the inputs were added or removed, the editor solves the component again.
        /// </summary>
        public void OnParametersChanged()
        {
            SolveAgain |= _changed;
            _changed = false;
        }
    }

    public class GH_InputParamManager
    {
        private readonly GH_Component _owner;

        internal GH_InputParamManager(GH_Component owner)
        {
            _owner = owner;
        }

        public IGH_Param this[int index] => _owner.Params.Input[index];

        private int _add(GH_Param param, string name, string nickname, string description, GH_ParamAccess access, object persistent = null)
        {
            param.Describe(name, nickname, description, access);
            if (persistent != null) param.SetPersistentData(persistent);
            _owner.Params.Input.Add(param);
            return _owner.Params.Input.Count - 1;
        }

        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => _add(new Param_Curve(), name, nickname, description, access);
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => _add(new Param_GenericObject(), name, nickname, description, access);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => _add(new Param_Integer(), name, nickname, description, access);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => _add(new Param_Integer(), name, nickname, description, access, @default);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => _add(new Param_Number(), name, nickname, description, access, @default);
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => _add(new Param_Boolean(), name, nickname, description, access, @default);
    }

    public class GH_OutputParamManager
    {
        private readonly GH_Component _owner;

        internal GH_OutputParamManager(GH_Component owner)
        {
            _owner = owner;
        }

        private int _add(GH_Param param, string name, string nickname, string description, GH_ParamAccess access)
        {
            param.Describe(name, nickname, description, access).OutputOf = _owner;
            _owner.Params.Output.Add(param);
            return _owner.Params.Output.Count - 1;
        }

        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => _add(new Param_GenericObject(), name, nickname, description, access);
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => _add(new Param_Boolean(), name, nickname, description, access);
        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => _add(new Param_Point(), name, nickname, description, access);
        public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => _add(new Param_Line(), name, nickname, description, access);
        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => _add(new Param_Curve(), name, nickname, description, access);

        public void HideParameter(int index)
        {
            ((GH_Param)_owner.Params.Output[index]).Hidden = true;
        }
    }

    /// <summary>
    /// One iteration's view of a component's data: an item input gives the item of this
    /// iteration, a list input its whole list; outputs collect what is set.
    /// </summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _component;
        private readonly int _iteration;

        internal GH_DataAccess(GH_Component component, int iteration)
        {
            _component = component;
            _iteration = iteration;
        }

        private IList<object> _input(int index)
        {
            // In this stub, an input index out of range just gives no data; Grasshopper reports it
            // as a runtime error.
            if (index < 0 || index >= _component.Params.Input.Count) return new object[0];
            var param = _component.Params.Input[index];
            var data = param.VolatileData;
            if (param.Access == GH_ParamAccess.list || data.Count == 0) return data;
            return new[] { data[Math.Min(_iteration, data.Count - 1)] };
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var data = _input(index);
            if (data.Count == 0 || !TryConvert(data[0], out T value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var values = new List<T>();
            foreach (var item in _input(index))
            {
                if (!TryConvert(item, out T value)) return false;
                values.Add(value);
            }
            list.AddRange(values);
            return values.Count > 0;
        }

        public bool SetData(int index, object data)
        {
            // Values are stored as given, with no conversion to the output parameter's type, and
            // the call always reports success. Grasshopper converts each value to that type and
            // returns false when it cannot.
            _component.Params.Output[index].VolatileData.Add(data);
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            foreach (var item in data) _component.Params.Output[index].VolatileData.Add(item);
            return true;
        }

        /// <summary>
        /// The editor's conversions: numbers, integers (rounded) and numeric text into each other,
        /// numbers and text into booleans, numbers, text and booleans into text, a line into a
        /// curve and a line curve into a line; any other value only as what it is.
        /// </summary>
        internal static bool TryConvert<T>(object value, out T result)
        {
            result = default(T);
            object converted = value is T ? value : _convert(value, typeof(T));
            if (!(converted is T typed)) return false;
            result = typed;
            return true;
        }

        private static object _convert(object value, Type type)
        {
            var invariant = CultureInfo.InvariantCulture;
            double? number = value is double d ? d : value is int i ? i
                : value is string s && double.TryParse(s, NumberStyles.Float, invariant, out double parsed) ? parsed : (double?)null;
            if (type == typeof(double)) return number;
            if (type == typeof(int)) return number.HasValue && Math.Abs(number.Value) <= int.MaxValue ? (object)(int)Math.Round(number.Value) : null;
            if (type == typeof(bool)) return number.HasValue ? number.Value != 0 : value is string text && bool.TryParse(text, out bool flag) ? (object)flag : null;
            if (type == typeof(string)) return number.HasValue || value is bool ? Convert.ToString(value, invariant) : null;
            if (type == typeof(Curve) && value is Line line) return new LineCurve(line);
            if (type == typeof(Line) && value is LineCurve lineCurve) return lineCurve.Line;
            return null;
        }
    }
}
