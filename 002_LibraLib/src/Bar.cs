/*
 * Models a bar between two nodes and derives its midpoint, length and the forces it puts on each
 * end. The end nodes are stored in ascending Id order. Each force is a signed magnitude times the
 * unit direction from start to end, and that direction is recomputed from the current node
 * coordinates on every access.
 */
using GeometryLib;
using Rhino.Geometry;

namespace LibraLib {
    public class Bar : Element {
        internal Node _startNode;
        internal Node _endNode;
        internal bool _isInCompression;
        internal double _magnitude;

        /// <summary>
        /// Nodes are swapped so the lower Id is always the start. For example, nodes with Ids 5 and
        /// 2 give start 2 and end 5 in either argument order, while equal Ids keep the order given.
        /// </summary>
        internal Bar(int id, Node start_node, Node end_node) : base (id) {
            if (start_node.Id > end_node.Id) {
                _startNode = end_node;
                _endNode = start_node;
            } else {
                _startNode = start_node;
                _endNode = end_node;
            }
        }

        public Node StartNode {
            get { return _startNode; }
        }

        public Node EndNode {
            get { return _endNode; }
        }

        public Point3d MidPoint {
            get { return Geometry.MidPt(StartNode.Coord, EndNode.Coord); }
        }

        public double Length {
            get { return StartNode.Coord.DistanceTo(EndNode.Coord); }
        }

        public double ForceMagnitude {
            get { return _magnitude; }
        }

        public bool IsInCompression {
            get { return _isInCompression; }
        }

        public Vector ForceAtStart {
            // A compressed bar pushes its start node away from the end; a bar in tension pulls it
            // toward the end. The magnitude is signed (+ compression, - tension).
            get { return _barDirection * ForceMagnitude * -1; }
        }

        public Vector ForceAtEnd {
            // This is the exact opposite of ForceAtStart: with magnitude 3 and direction (1,0,0),
            // the end gets (3,0,0) and the start gets (-3,0,0).
            get { return _barDirection * ForceMagnitude; }
        }


        /// <summary>
        /// This is the unit vector pointing from the start node to the end node, and both end-force
        /// properties scale it by the signed magnitude.
        /// </summary>
        private Vector _barDirection {
            get {
                Vector dir = new Vector(_endNode.Coord.X - _startNode.Coord.X, _endNode.Coord.Y - _startNode.Coord.Y, _endNode.Coord.Z - _startNode.Coord.Z);
                return dir.Normalized;
            }
        }

        public override string ToString() {
            return base.ToString() + ", ends_in:['" + StartNode.Name
                + "','" + EndNode.Name + "']";
        }
    }
}
