/*
 * Represents a load vector applied at an anchor node, with a flag for pushing. Magnitude and the
 * unit Direction come from the stored vector. MidPoint lies halfway along the vector from the
 * anchor, and MirrorDirection reflects the anchor and that midpoint through a plane to get a
 * reflected direction.
 */
using GeometryLib;
using Rhino.Geometry;

namespace LibraLib {
    public class Force : Element {
        internal Vector _vec;
        internal Node _anchor;
        internal bool _isPushing;

        public Force(int id, Vector vec, Node anchor, bool isPushing = false) : base(id) {
            _vec = vec;
            _anchor = anchor;
            _isPushing = isPushing;
        }

        public Node Anchor {
            get { return _anchor; }
        }

        public Point3d AnchorPoint {
            get { return _anchor._coord; }
        }

        public Point3d MidPoint {
            // This steps half the vector's length along its unit direction. For example, vector
            // (0,0,4) anchored at the origin gives (0,0,2).
            get { return _anchor.Coord + _vec.Norm * Direction / 2; }
        }

        public Vector ForceVec {
            get { return _vec; }
        }

        public bool IsPushing {
            get { return _isPushing; }
        }

        public double Magnitude {
            get { return _vec.Norm; }
        }

        public Vector3d Direction {
            get {
                Vector3d dir = new Vector3d(_vec.X, _vec.Y, _vec.Z);
                // Only the Vector3d copy is unitized, so the stored _vec keeps its length.
                dir.Unitize();
                return dir;
            }
        }

        public Vector3d MirrorDirection(double[] plane_equation) {
            Point3d ptA = Geometry.MirrorPt(AnchorPoint, plane_equation);
            Point3d ptB = Geometry.MirrorPt(MidPoint, plane_equation);
            // The reflected direction runs from the mirrored anchor toward the mirrored midpoint.
            return Geometry.VecFromSubtraction(ptB, ptA, true);
        }

        internal bool IsNull() {
            // A negative Id marks a null force, while Id 0 counts as a real one.
            return (this.Id < 0);
        }

        public override string ToString() {
            return base.ToString() + ", anchor:'" + Anchor.Name + "', isPushing:" + IsPushing.ToString();
        }
    }
}
