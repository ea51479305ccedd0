/*
 * Serves as the base for identified elements, whose equality, hashing and ordering rest only on
 * the integer Id. Two distinct objects with the same Id are equal and sort together, and Name
 * plays no part in any comparison.
 */
using System;

namespace LibraLib {
    public abstract partial class Element : IComparable<Element>, IEquatable<Element> {
        private int _id;
        
        protected Element(int id) => _id = id;

        /// <summary>
        /// Only the Id is copied here, so the new element starts with no Name.
        /// </summary>
        internal Element(Element other_element) {
            _id = other_element._id;
        }

        public int Id {
            get { return _id; }
        }

        public string Name { get; internal set; }
        
        public override bool Equals(object other) {
            if (other == null) return false;
            return Equals(other as Element);
        }

        public bool Equals(Element element) {
            // The cast to object stops this null check from recursing into the overloaded ==
            // operator.
            if ((object)element == null) return false;
            if (System.Object.ReferenceEquals(this, element)) return true;
            return (Id == element.Id);
        }

        public override int GetHashCode() {
            // This uses FNV-style constants over a single value, so equal Ids give equal hashes,
            // as Equals requires. The unchecked block lets the multiplication wrap instead of
            // throwing in a checked context.
            int hash = unchecked((int)2166136261);
            hash = hash * 16777619 ^ Id.GetHashCode();
            return hash;
        }

        public int CompareTo(Element other) {
            // A null argument throws instead of sorting first or last.
            if ((object)other == null) throw new System.ArgumentException("The other element is not specified");
            return this.Id.CompareTo(other.Id);
        }

        public static bool operator==(Element elementA, Element elementB) {
            // Two nulls are equal and a null left side against a non-null right is unequal; all
            // other cases defer to Equals.
            if ((object)elementA == null) return ((object)elementB == null);
            return elementA.Equals(elementB);
        }

        public static bool operator!=(Element elementA, Element elementB) {
            return !(elementA == elementB);
        }

        public override string ToString() {
            return GetType().Name  + " '" + Name + "'";
        }
    }
}
