using System.Linq;
using Rhino.Geometry;
using Rhino.Display;
using GeometryLib;

namespace LibraLib
{
    /// <summary>
    /// The node is where straight elements intersect. Has a standard name, a unique 3d position of type Point3d, and a unique node Id of type integer.
    /// Optional but necessary for derivation of visibility: the domain is defined.
    /// </summary>
    public class Node : Element
    {
        internal Point3d _coord;
        internal Domain _visibilityDomain;

        internal Storage<Node> _connectedNodes;
        internal Storage<Bar> _connectedBars;
        internal Storage<Force> _connectedForces;


        public Node(int id, Point3d formCoord = new Point3d()) : base(id)
        {
            _coord = formCoord;
            _visibilityDomain = null;

            _connectedNodes = new Storage<Node>();
            _connectedBars = new Storage<Bar>();
            _connectedForces = new Storage<Force>();
        }


        public Point3d Coord
        {
            get { return _coord; }
        }
        public Domain VisibilityDomain
        {
            get { return _visibilityDomain; }
        }

        public Node[] ConnectedNodes { get { return _connectedNodes.ToArray(); } }
        public Bar[] ConnectedBars { get { return _connectedBars.ToArray(); } }
        public Force[] ConnectedForces { get { return _connectedForces.ToArray(); } }


        public override string ToString()
        {
            return base.ToString() + ", position:[" + AlgebraRoutines.Round(Coord.X, 4) + ";" + AlgebraRoutines.Round(Coord.Y, 4) + ";" + AlgebraRoutines.Round(Coord.Z, 4) + "]\n";
        }
        /// <summary>
        /// Leaves the visibility domain untouched when the design domain is empty or not planar, so
        /// it stays null unless built here.
        /// </summary>
        internal void BuildVisibilityDomain(Domain designdomain)
        {
            if (designdomain.IsEmpty) { return; }   // do nothing

            if (designdomain.IsPlanar)
            {
                // No flat regions means nothing to see from: an empty Domain is stored rather than
                // null, so callers can tell "built but empty" from "never built".
                if (designdomain.FlatRegionsIn.Length == 0)
                {
                    this._visibilityDomain = new Domain();  // empty visibility is built
                }
                else if (designdomain.FlatRegionsIn.Length > 0 && designdomain.MasterRegion != null) // by default, solid regions domain should be planar therefore too, Dom!=null is not necessary a check. Though we keep it for rough conditions
                {
                    // The isovist is taken from the master region minus the void regions, seen
                    // from the node's current position; moving the node afterwards leaves a stale
                    // domain until this runs again.
                    this._visibilityDomain = new Domain(new Point3d[0], new Point3d[0], new LineCurve[0], new LineCurve[0], Visibility.IsoVist2D(designdomain.MasterRegion, designdomain.VoidRegions, this.Coord), new Curve[0], true);  // Isovist is computed
                }
                return;
            }
        }
    }
}
