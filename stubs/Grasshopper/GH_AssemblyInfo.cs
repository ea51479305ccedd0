// Stand-in for the node editor's API: the metadata a plug-in assembly gives the editor.
using System;
using System.Drawing;

namespace Grasshopper.Kernel
{
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => string.Empty;
        public virtual string Version => string.Empty;
        public virtual Bitmap Icon => null;
        public virtual string Description => string.Empty;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => string.Empty;
        public virtual string AuthorContact => string.Empty;
    }
}
