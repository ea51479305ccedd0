using System.Drawing;
using Grasshopper.Kernel;

namespace LibraGH
{
    /// <summary>
    /// Base of the plug-in's components: places them on the plug-in's tab, in the sub-category of
    /// their ComponentCategory, with their exposure and icon.
    /// </summary>
    public abstract class BaseComponent : GH_Component
    {
        private readonly GH_Exposure _exposure;
        private readonly Bitmap _icon;

        protected BaseComponent(string name, string nickname, string description, ComponentCategory category, GH_Exposure exposure, Bitmap icon)
            : base(name, nickname, description, "LibraGH", category.ToString())
        {
            _exposure = exposure;
            _icon = icon;
        }

        public override GH_Exposure Exposure => _exposure;

        public override Bitmap Icon => _icon;

        /// <summary>
        /// The components append to Message on every solve, so each solution starts with it empty.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            Message = string.Empty;
        }
    }
}
