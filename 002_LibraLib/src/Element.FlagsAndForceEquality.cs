using System;

namespace LibraLib
{
    /// <summary>
    /// Basic truss element. Has a standard name and unique integer identifier id.
    /// </summary>
    public abstract partial class Element
    {
        public virtual bool IsStructural { get; }


        internal bool is_clone;


        public bool Equals(Force force) => force is Element element && (ReferenceEquals(this, element) || Equals(element));
    }
}
