using System;
using Grasshopper.Kernel.Types.Transforms;
using Rhino.Geometry;
using Rhino.Render;
using GeometryLib;
using System.Diagnostics.Contracts;

namespace LibraLib
{
    /// <summary>
    /// Basic truss element. Has a standard name and unique integer identifier id.
    /// </summary>
    public class Element : IEquatable<Element>
    {
        public virtual int Id { get; }
        public virtual string Name { get; set; }
        public virtual bool IsStructural { get; }


        internal bool is_clone;


        /// <summary>
        /// Creates a new Element with the unique integer identifier id
        /// </summary>
        /// <param name="id"></param>
        public Element(int id)
        {
            Id = id;
            Name = Model.ELEMENT_NAME_PLACEHOLDER + "_" + id.ToString();
            is_clone = false;
            IsStructural = false;
        }


        /// <summary>
        /// An instance with is_clone set never equals another element by Id, though ReferenceEquals
        /// in the object overload still makes it equal to itself.
        /// </summary>
        public bool Equals(Element obj) => obj != null && !is_clone && Id == obj.Id;
        public bool Equals(Force obj) => obj is Element element && (ReferenceEquals(this, element) || Equals(element));
        public override bool Equals(object obj) => obj is Element element && (ReferenceEquals(this, element) || Equals(element));
        public override int GetHashCode() => Id.GetHashCode();


        public override string ToString()
        {
            // Keeps only the second dot-separated segment of the full type name, so
            // "LibraLib.Node" gives "Node #3".
            return this.GetType().ToString().Split('.')[1] + " #" + Id;
        }
    }
}
