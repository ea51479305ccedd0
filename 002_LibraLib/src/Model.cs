/*
 * Builds a structural model of nodes, bars and applied forces and grows it step by step. The
 * seeding constructors place pairs of opposite forces at given points. Each call to the
 * vector-based UpdateModel takes one transformation's vectors, turns the non-zero ones into new
 * interim forces and bars, and removes the forces of the processed ForceSet. Nodes, bars and
 * forces draw their ids from one shared counter, and each node keeps lists of its connected nodes,
 * bars and forces, which CreateBar, CreateForce, RemoveBar and RemoveForce keep in step with the
 * storages. The ids in _temp mark interim forces, and two history dictionaries record each step so
 * GetTabularHistory can write it out as CSV rows.
 */
using GeometryLib;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LibraLib
{
    /// <summary>
    /// Copies rebuild nodes, bars and forces as new objects but share the design domain and the
    /// history values with their source, and all copy constructors except the translating one also
    /// share the source's LineCurve objects.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Comes from the static _nextId counter, so each Model built in the process, copies
        /// included, takes the next number; it is separate from the element ids below.
        /// </summary>
        internal int _id;
        /// <summary>
        /// The three storages take ids from the single _nextElementId counter, so for elements made
        /// through CreateNode, CreateBar and CreateForce an id names at most one element across
        /// them, which lets the id indexer search them in turn.
        /// </summary>
        internal Storage<Node> _nodes;
        internal Storage<Bar> _bars;
        internal Storage<Force> _forces;
        internal Domain _designDomain;
        /// <summary>
        /// Ids of interim forces: _addSingleForce appends every force it makes, the seeding
        /// constructors append the first force of each opposite pair, and UpdateModel and
        /// CleanModel take ids out as forces are consumed. GetExteriorInteriorForces draws the
        /// forces in this list as interior.
        /// </summary>
        internal List<int> _temp ;
        /// <summary>
        /// Seeding forces. With the point-based constructor it holds both forces of each pair; with
        /// the Force[] constructor it is the caller's array itself.
        /// </summary>
        internal Force[] _initialForces;
        /// <summary>
        /// Kept apart from _bars: the vector-based UpdateModel appends a LineCurve for each bar it
        /// adds and UpdateModel(Bar) removes one, while CreateBar and RemoveBar leave this list
        /// alone. ClosestPt and the intersection count read it.
        /// </summary>
        internal List<LineCurve> _rhinoBars;
        /// <summary>
        /// Both histories are keyed 1, 2, 3... by Count + 1 when added to, and GetTabularHistory
        /// looks up ForcesHistory with each PoliciesHistory key, so the two must gain entries in
        /// step.
        /// </summary>
        internal Dictionary<int, Vector[]> _forcesHistory;
        internal Dictionary<int, PolicyHistory> _policiesHistory;

        /// <summary>
        /// Next id for any node, bar or force. Copies take it over from their source, so elements
        /// created in a copy get ids after the copied ones.
        /// </summary>
        internal int _nextElementId = 0;
        /// <summary>
        /// Read from Geometry.Tolerance once, when the class is initialized. It is used for the pt4
        /// distance checks in UpdateModel and for dropping near-zero resultants in CleanModel.
        /// </summary>
        private static double tolerance = Geometry.Tolerance;
        private static int _nextId = 0;
        /// <summary>
        /// Prefix of default force names, as in F_0 and F_1; GetNextDefaultName uses it when
        /// searching for an unused name.
        /// </summary>
        public static readonly string forcePrefix = "F_";

        /// <summary>
        /// Starts empty, with a new Domain, no initial forces and empty histories.
        /// </summary>
        public Model()
        {
            _id = _nextId;
            _nextId++;
            _nodes = new Storage<Node>();
            _bars = new Storage<Bar>();
            _forces = new Storage<Force>();
            _designDomain = new Domain();
            _temp = new List<int>();
            _initialForces = new Force[0] { };
            _rhinoBars = new List<LineCurve>() { };
            _forcesHistory = new Dictionary<int, Vector[]>() { };
            _policiesHistory = new Dictionary<int, PolicyHistory>() { };
        }
        /// <summary>
        /// Seeds the model with one new node per point and, on it, a pair of equal and opposite
        /// pushing forces; vecs needs an entry for every index of points.
        /// </summary>
        public Model(Domain d, List<Point3d> points, List<Vector3d> vecs)
        {
            _id = _nextId;
            _nextId++;
            _nodes = new Storage<Node>();
            _bars = new Storage<Bar>();
            _forces = new Storage<Force>();
            _designDomain = d;
            _temp = new List<int>();

            // Collects both forces of every pair; the pairs become _initialForces after the loop.
            List<Force> initial_forces = new List<Force>(); 

            for (int i = 0; i < points.Count; i++)
            {
                // _addForce creates the node, then the force -vecs[i], then +vecs[i]. For vecs[i]
                // = (0,0,1) the node gets (0,0,-1) and (0,0,1), which cancel at the node.
                Force[] temp_forces = _addForce(new Vector(-vecs[i].X, -vecs[i].Y, -vecs[i].Z), points[i], true);
                initial_forces.AddRange(temp_forces);

                // Only the first force of each pair, the one built from the negated vector, is
                // marked interim; its partner stays in the model without an entry in _temp.
                _temp.Add(temp_forces[0].Id);
            }
            _initialForces = initial_forces.ToArray();
            _rhinoBars = new List<LineCurve> { };
            _forcesHistory = new Dictionary<int, Vector[]>() { };
            _policiesHistory = new Dictionary<int, PolicyHistory>() { };
        }

        /// <summary>
        /// Seeds from a force array read two entries at a time. Each even index i gives a new node
        /// at that force's anchor point, carrying a fresh opposite pair built from its magnitude
        /// times its direction. Entries at odd indices are not read, and with an odd length the
        /// last entry is skipped.
        /// </summary>
        public Model(Domain d, Force[] init_forces)
        {
            _id = _nextId;
            _nextId++;
            _nodes = new Storage<Node>();
            _bars = new Storage<Bar>();
            _forces = new Storage<Force>();
            _designDomain = d;
            _temp = new List<int>();
            // For a length of 4 the loop reads indices 0 and 2; for a length of 3 it reads index 0
            // only.
            for (int i = 0; i < init_forces.Length-1; i = i+2)
            {
                Force[] temp_forces = _addForce(RhinoConverter.ToVector(init_forces[i].Magnitude * init_forces[i].Direction), init_forces[i].AnchorPoint, true);
                _temp.Add(temp_forces[0].Id);
            }
            // Keeps the passed array, so InitialForces and InitialNodes report the caller's forces
            // and their anchors rather than the forces built above.
            _initialForces = init_forces;
            _rhinoBars = new List<LineCurve>() { };
            _policiesHistory = new Dictionary<int, PolicyHistory>() { };

            _forcesHistory = new Dictionary<int, Vector[]>() { };
        }

        /// <summary>
        /// Copies the element graph: new Node, Bar and Force objects carry the source ids, names
        /// and values, and bars and forces are tied to the copied nodes by id.
        /// </summary>
        public Model(Model model_to_copy)
        {
            // With the counter taken over, elements created later in the copy get ids above the
            // copied ones, so no id clashes with them.
            _nextElementId = model_to_copy._nextElementId;
            _id = _nextId;
            _nextId++;
            _nodes = new Storage<Node>();
            _bars = new Storage<Bar>();
            _forces = new Storage<Force>();

            foreach (Node node in model_to_copy._nodes)
            {
                Node node_copy = new Node(node.Id, node.Coord)
                {
                    Name = node.Name,
                    _visibilityDomain = node.VisibilityDomain
                };
                _nodes.Add(node_copy);
            }
            foreach (Bar bar in model_to_copy._bars)
            {
                // _nodes[...] finds the copied node that has the same id, so nodes must be copied
                // before bars and forces.
                Bar bar_copy = new Bar(bar.Id, _nodes[bar.StartNode.Id], _nodes[bar.EndNode.Id])
                {
                    Name = bar.Name,
                    _isInCompression = bar.IsInCompression,
                    _magnitude = bar.ForceMagnitude
                };
                _bars.Add(bar_copy);
            }
            // Each force keeps its vector and push flag but is anchored on the copied node that
            // has the source anchor's id.
            foreach (Force force in model_to_copy._forces)
            {
                Force force_copy = new Force(force.Id, force.ForceVec, _nodes[force.Anchor.Id], force.IsPushing)
                {
                    Name = force.Name
                };
                _forces.Add(force_copy);
            }

            // The new Bar and Force objects are not made through CreateBar or CreateForce, so this
            // pass fills each copied node's connected nodes, bars and forces from the copied
            // elements.
            _updateCircularReferences();

            // The domain is shared with the source, not duplicated.
            _designDomain = model_to_copy._designDomain;
            _temp = new List<int>();
            foreach (int item in model_to_copy._temp)
            {
                _temp.Add(item);
            }

            // A new array, but its entries are assigned as they are and not rebuilt against the
            // copied nodes, as the forces above are.
            _initialForces = new Force[model_to_copy._initialForces.Length];
            // Pairs each value with its position, so the copy keeps the source's order.
            foreach ((Force value, int index) in model_to_copy._initialForces.Select((value, index) => (value, index)))
            {
                _initialForces[index] = value;
            }


            // A new list holding the source's own LineCurve objects. The history dictionaries
            // below are likewise new, but they share their values with the source.
            _rhinoBars = new List<LineCurve>() { };
            foreach (var rhinobar in model_to_copy._rhinoBars)
            {
                _rhinoBars.Add(rhinobar);
            }
            _policiesHistory = new Dictionary<int, PolicyHistory>() { };
            foreach (var hist in model_to_copy._policiesHistory)
            {
                _policiesHistory.Add(hist.Key, hist.Value);
            }
            _forcesHistory = new Dictionary<int, Vector[]>() { };
            foreach (var hist in model_to_copy._forcesHistory)
            {
                _forcesHistory.Add(hist.Key, hist.Value);
            }
        }

        /// <summary>
        /// Copy shifted by vec. Node coordinates and the display curves move; force vectors,
        /// _initialForces and the design domain stay as in the source.
        /// </summary>
        public Model(Model model_to_copy, Vector3d vec)
        {
            _nextElementId = model_to_copy._nextElementId;

            _id = _nextId;
            _nextId++;
            _nodes = new Storage<Node>();
            _bars = new Storage<Bar>();
            _forces = new Storage<Force>();

            foreach (Node node in model_to_copy._nodes)
            {
                // Only node positions are offset. Bars and forces follow because they refer to the
                // nodes.
                Node node_copy = new Node(node.Id, node.Coord + vec )
                {
                    Name = node.Name,
                    _visibilityDomain = node.VisibilityDomain
                };
                _nodes.Add(node_copy);
            }
            foreach (Bar bar in model_to_copy._bars)
            {
                Bar bar_copy = new Bar(bar.Id, _nodes[bar.StartNode.Id], _nodes[bar.EndNode.Id])
                {
                    Name = bar.Name,
                    _isInCompression = bar.IsInCompression,
                    _magnitude = bar.ForceMagnitude
                };
                _bars.Add(bar_copy);
            }
            foreach (Force force in model_to_copy._forces)
            {
                Force force_copy = new Force(force.Id, force.ForceVec, _nodes[force.Anchor.Id], force.IsPushing)
                {
                    Name = force.Name
                };
                _forces.Add(force_copy);
            }

            _updateCircularReferences();

            _designDomain = model_to_copy._designDomain;
            _temp = new List<int>();
            foreach (int item in model_to_copy._temp)
            {
                _temp.Add(item);
            }

            _initialForces = new Force[model_to_copy._initialForces.Length];
            foreach ((Force value, int index) in model_to_copy._initialForces.Select((value, index) => (value, index)))
            {
                _initialForces[index] = value;
            }

            _rhinoBars = new List<LineCurve>() { };
            // Each curve is duplicated before Translate; translating the source's curve itself
            // would also move the source model's display bars.
            foreach (LineCurve rhinobar in model_to_copy._rhinoBars)
            {
                LineCurve rhinobar_copy = (LineCurve)rhinobar.DuplicateCurve();
                rhinobar_copy.Translate(vec);
                _rhinoBars.Add(rhinobar_copy);
            }
            _policiesHistory = new Dictionary<int, PolicyHistory>() { };
            foreach (var hist in model_to_copy._policiesHistory)
            {
                _policiesHistory.Add(hist.Key, hist.Value);
            }
            _forcesHistory = new Dictionary<int, Vector[]>() { };
            foreach (var hist in model_to_copy._forcesHistory)
            {
                _forcesHistory.Add(hist.Key, hist.Value);
            }
        }

        /// <summary>
        /// Copy that also applies loads. After copying, it finds or creates the node at point and
        /// adds each vector in vecs there as a new non-pushing interim force.
        /// </summary>
        public Model(Model model_to_copy, Point3d point, List<Vector3d> vecs)
        {
            _nextElementId = model_to_copy._nextElementId;
            _id = _nextId;
            _nextId++;
            _nodes = new Storage<Node>();
            _bars = new Storage<Bar>();
            _forces = new Storage<Force>();
            foreach (Node node in model_to_copy._nodes)
            {
                Node node_copy = new Node(node.Id, node.Coord)
                {
                    Name = node.Name,
                    _visibilityDomain = node.VisibilityDomain
                };
                _nodes.Add(node_copy);
            }
            // Called once the nodes are copied, so a copied node within Geometry.Tolerance of
            // point is reused. Otherwise a new node is created with the next id, which is still
            // free because the counter was taken over above.
            var p = _introducedPoint(point); 
            foreach (Bar bar in model_to_copy._bars)
            {
                Bar bar_copy = new Bar(bar.Id, _nodes[bar.StartNode.Id], _nodes[bar.EndNode.Id])
                {
                    Name = bar.Name,
                    _isInCompression = bar.IsInCompression,
                    _magnitude = bar.ForceMagnitude
                };
                _bars.Add(bar_copy);
            }
            foreach (Force force in model_to_copy._forces)
            {
                Force force_copy = new Force(force.Id, force.ForceVec, _nodes[force.Anchor.Id], force.IsPushing)
                {
                    Name = force.Name
                };
                _forces.Add(force_copy);
            }

            _updateCircularReferences();

            _designDomain = model_to_copy._designDomain;
            _temp = new List<int>();
            foreach (int item in model_to_copy._temp)
            {
                _temp.Add(item);
            }
            // CreateForce links each new force to p and _addSingleForce adds its id to _temp, so
            // no second rebuild of the links is needed.
            foreach (Vector3d vec in vecs)
            {
                var v = new Vector(vec.X, vec.Y, vec.Z);
                _addSingleForce(v, p, false);
            }

            _initialForces = new Force[model_to_copy._initialForces.Length];
            foreach ((Force value, int index) in model_to_copy._initialForces.Select((value, index) => (value, index)))
            {
                _initialForces[index] = value;
            }

            _rhinoBars = new List<LineCurve>() { };
            foreach (LineCurve rhinobar in model_to_copy._rhinoBars)
            {
                _rhinoBars.Add(rhinobar);
            }
            _policiesHistory = new Dictionary<int, PolicyHistory>() { };
            foreach (var hist in model_to_copy._policiesHistory)
            {
                _policiesHistory.Add(hist.Key, hist.Value);
            }
            _forcesHistory = new Dictionary<int, Vector[]>() { };
            foreach (var hist in model_to_copy._forcesHistory)
            {
                _forcesHistory.Add(hist.Key, hist.Value);
            }
        }

        /// <summary>
        /// Same as the copy constructor.
        /// </summary>
        public Model Duplicate() => new Model(this);

        /// <summary>
        /// Copies the model wrapped in model_goo through the copy constructor.
        /// </summary>
        public Model(ModelGoo model_goo) : this(model_goo.Value)
        {
        }

        // ---------------------------------------
        // --Properties

        internal int Id { get => _id; }
        public Domain DesignDomain { get => _designDomain; }
        public bool IsDesignDomainPlanar { get => _designDomain.IsPlanar; }
        public List<int> Temp { get => _temp; }
        /// <summary>
        /// Number of ids currently in _temp.
        /// </summary>
        public int NumberInterimForces { get => _temp.Count; }
        public Force[] InitialForces { get => _initialForces; }
        public Node[] Nodes { get => _nodes.ToArray(); }
        public int NumberNodes { get => _nodes.Count; }
        /// <summary>
        /// Anchors of _initialForces in order, one per entry, so with the point-based constructor
        /// each seed node appears twice.
        /// </summary>
        public Node[] InitialNodes { get => _getInitialNodes(); }
        /// <summary>
        /// Nodes ordered by X, then Y, then Z; see _sortNodes.
        /// </summary>
        public Node[] NodesSorted { get => _sortNodes(); }
        public Point3d[] NodesRhino { get => _nodesRhino(); }
        public Bar[] Bars { get => _bars.ToArray(); }

        /// <summary>
        /// Sum over the bars of absolute force times length; see _getStaticAction.
        /// </summary>
        public double StaticAction { get => _getStaticAction(); }
        public int NumberIntersectingBars { get => _getNumberOfIntersectingBars(); }
        public int NumberBars { get => _bars.Count; }
        public LineCurve[] BarsRhino { get => _barsRhino(); }
        public Force[] Forces { get => _forces.ToArray(); }
        internal List<LineCurve> RhinoBars { get => _rhinoBars; }
        public Dictionary<int, Vector[]> ForcesHistory
        {
            get
            {
                return _forcesHistory;
            }
        }
        public Dictionary<int, PolicyHistory> PoliciesHistory
        {
            get
            {
                return _policiesHistory;
            }
        }
        public List<string> TabularPerformance { get => _getTabularPerformance(); }
        public Tuple<int, int, int, double, double[], double[], double> ModelMetrics
        {
            get
            {
                return _getMetrics();
            }
        }
        /// <summary>
        /// Enumerable.Min and Max throw InvalidOperationException when there are no bars;
        /// _getMetrics checks NumberBars before reading these.
        /// </summary>
        public double MinLength { get => _getEdgeLengths().Min(); }
        public double MaxLength { get => _getEdgeLengths().Max(); }
        public double MeanLength { get => _getMeanLength(); }
        public double StdLength { get => _getStdLength(); }

        /// <summary>
        /// Min and Max use absolute bar forces, while MeanForce and StdForce use the signed values;
        /// bars made by _addSingleEdgeBar store tension as negative.
        /// </summary>
        public double MinForce { get => _getMinMaxMagnitude()[0]; }
        public double MaxForce { get => _getMinMaxMagnitude()[1]; }
        public double MeanForce { get => _getMeanForce(); }
        public double StdForce { get => _getStdForces(); }


        // ---------------------------------
        // --Methods

        public Element this[int id]
        {
            // Searches nodes, then bars, then forces, and returns null when none of them holds the
            // id.
            get
            {
                if (_nodes.Contains(id))
                    return _nodes[id];
                else if (_bars.Contains(id))
                    return _bars[id];
                else if (_forces.Contains(id))
                    return _forces[id];
                else
                    return null;
            }
        }

        public Element Get(int id) => this[id];

        /// <summary>
        /// Unlike GetRealNumericNode, checks Contains first and returns null for an unknown id.
        /// </summary>
        public Node GetNode(int id)
        {
            if (_nodes.Contains(id))
                return _nodes[id];
            else
                return null;
        }
        public Node GetRealNumericNode(int id) => _nodes[id];
        public Bar GetBar(int id) => _bars[id];
        public Force GetForce(int id) => _forces[id];

        public bool Contains(int id) => _nodes.Contains(id) || _bars.Contains(id) || _forces.Contains(id);
        public bool Contains(Element element) => Contains(element.Id);

        public bool IsEmpty() => _nodes.Count == 0 && _bars.Count == 0 && _forces.Count == 0;

        /// <summary>
        /// Replaces a bar by forces at its ends. Two interim forces, ForceAtStart on the start node
        /// and ForceAtEnd on the end node, are added before the bar is removed. Then the first
        /// display curve whose ends match the bar's nodes, in either direction, is dropped from
        /// _rhinoBars.
        /// </summary>
        public void UpdateModel(Bar bar)
        {
            _replaceBar(bar);
            RemoveBar(bar);
            foreach (var rhinobar in _rhinoBars)
            {
                if (Geometry.AreOverlapping(bar.StartNode.Coord, rhinobar.PointAtStart) && Geometry.AreOverlapping(bar.EndNode.Coord, rhinobar.PointAtEnd))
                {
                    // The break is needed because removing from _rhinoBars while its foreach goes
                    // on would make the enumerator throw InvalidOperationException. It also means
                    // only one matching curve is removed.
                    _rhinoBars.Remove(rhinobar);
                    break;
                }
                else if (Geometry.AreOverlapping(bar.StartNode.Coord, rhinobar.PointAtEnd) && Geometry.AreOverlapping(bar.EndNode.Coord, rhinobar.PointAtStart))
                {
                    _rhinoBars.Remove(rhinobar );
                    break;
                }
            }

        }
        /// <summary>
        /// The first call stores under key 1. GetTabularHistory expects an entry here under each
        /// key that PoliciesHistory has.
        /// </summary>
        public void UpdateRebuildInfo(Vector[] transformationResults)
        {
            _forcesHistory.Add(_forcesHistory.Count + 1, transformationResults);
        }
        /// <summary>
        /// Applies one transformation step. transformationResults needs at least ten vectors: f_a
        /// to f_d at indices 0 to 3 become forces and b_1 to b_6 at 4 to 9 become bars, each only
        /// when its norm is non-zero. f_a, f_b and f_c go on the set's three points, and b_1 to b_3
        /// join those points as a triangle. Where f_d and b_4 to b_6 attach, and which of the set's
        /// forces are removed, depends on the set type and on where pt4 lies.
        /// </summary>
        public void UpdateModel(Vector[] transformationResults, ForceSet forceSet, Point3d pt4)
        {
            Vector f_a = transformationResults[0];
            Vector f_b = transformationResults[1];
            Vector f_c = transformationResults[2];
            Vector f_d = transformationResults[3];
            Vector b_1 = transformationResults[4];
            Vector b_2 = transformationResults[5];
            Vector b_3 = transformationResults[6];
            Vector b_4 = transformationResults[7];
            Vector b_5 = transformationResults[8];
            Vector b_6 = transformationResults[9];

            Node node1 = forceSet.Point1;
            Node node2 = forceSet.Point2;
            Node node3 = forceSet.Point3;
            // Only an exactly zero norm is skipped, so a very small vector still produces a force
            // or bar.
            if (f_a.Norm != 0)
            {
                _addSingleForce(f_a, node1, false);
            }
            if (f_b.Norm != 0)
            {
                _addSingleForce(f_b, node2, false);
            }
            if (f_c.Norm != 0)
            {
                _addSingleForce(f_c, node3, false);
            }
            // Each bar made here gets a LineCurve with the same end coordinates in _rhinoBars,
            // which ClosestPt and the intersection count use.
            if (b_1.Norm != 0)
            {
                _addSingleEdgeBar(b_1, node1, node2);
                _rhinoBars.Add(new LineCurve(node1.Coord, node2.Coord));
            }
            if (b_2.Norm != 0)
            {
                _addSingleEdgeBar(b_2, node2, node3);
                _rhinoBars.Add(new LineCurve(node2.Coord, node3.Coord));
            }
            if (b_3.Norm != 0)
            {
                _addSingleEdgeBar(b_3, node3, node1);
                _rhinoBars.Add(new LineCurve(node3.Coord, node1.Coord));
            }
            // Monomial: when pt4 is at least tolerance from Point1, f_d and the bar b_4 to Point1
            // hang from a node at pt4, reused if one already lies within tolerance. Otherwise f_d
            // goes on Point1 itself and no bar is made. In both cases Force1 leaves _temp and the
            // model.
            if (forceSet.Type == ForceSetType.Monomial)
            {
                if (forceSet.Point1.Coord.DistanceTo(pt4) >= tolerance)
                {
                    Node pt;
                    pt = _introducedPoint(pt4); 
                    if (f_d.Norm != 0)
                    {
                        _addSingleForce(f_d, pt, false);
                    }
                    if (b_4.Norm != 0)
                    {
                        _addSingleEdgeBar(b_4, pt, node1);
                        _rhinoBars.Add(new LineCurve(pt4, node1.Coord));
                    }
                    int id = forceSet.Force1.Id;
                    if (_temp.Contains(id))
                    {
                        _temp.Remove(id);
                    }
                    RemoveForce(forceSet.Force1);
                }
                else
                {
                    if (forceSet.Point1.Coord.DistanceTo(pt4) < tolerance)
                    {
                        if (f_d.Norm != 0)
                        {
                            _addSingleForce(f_d, node1, false);
                        }
                        int id = forceSet.Force1.Id;
                        if (_temp.Contains(id))
                        {
                            _temp.Remove(id);
                        }
                        RemoveForce(forceSet.Force1);
                    }
                }
            }
            else if (forceSet.Type == ForceSetType.Binomial)
            {
                // Binomial: a node at pt4 is used only when pt4 is at least tolerance from both
                // Point1 and Point2. That node receives f_d, bar b_4 to Point1 and bar b_5 to
                // Point2.
                if (forceSet.Point1.Coord.DistanceTo(pt4) >= tolerance && forceSet.Point2.Coord.DistanceTo(pt4) >= tolerance)
                {
                    Node pt;
                    pt = _introducedPoint(pt4); 
                    if (f_d.Norm != 0)
                    {
                        _addSingleForce(f_d, pt, false);
                    }
                    if (b_4.Norm != 0)
                    {
                        _addSingleEdgeBar(b_4, pt, node1);
                        _rhinoBars.Add(new LineCurve(pt4, node1.Coord));
                    }
                    if (b_5.Norm != 0)
                    {
                        _addSingleEdgeBar(b_5, pt, node2);
                        _rhinoBars.Add(new LineCurve(pt4, node2.Coord));
                    }
                    int id1 = forceSet.Force1.Id;
                    if (_temp.Contains(id1))
                    {
                        _temp.Remove(id1);
                    }
                    int id2 = forceSet.Force2.Id;
                    if (_temp.Contains(id2))
                    {
                        _temp.Remove(id2);
                    }
                    RemoveForce(forceSet.Force1);
                    RemoveForce(forceSet.Force2);
                }
                else
                {
                    // When pt4 lies on Point1 or Point2, nothing is added for pt4, but Force1 and
                    // Force2 are still taken out of _temp and the model.
                    int id1 = forceSet.Force1.Id;
                    if (_temp.Contains(id1))
                    {
                        _temp.Remove(id1);
                    }
                    int id2 = forceSet.Force2.Id;
                    if (_temp.Contains(id2))
                    {
                        _temp.Remove(id2);
                    }
                    RemoveForce(forceSet.Force1);
                    RemoveForce(forceSet.Force2);
                }
            }
            else if (forceSet.Type == ForceSetType.Trinomial)
            {
                // Trinomial with pt4 on one of the three points: that point's node receives f_d
                // and the bars to the other two points, b_4, b_5 or b_6 by position. The other two
                // forces are removed, and the force on the coincident point stays.
                if (forceSet.Point1.Coord.DistanceTo(pt4) < tolerance)
                {
                    if (f_d.Norm != 0) { _addSingleForce(f_d, node1, false); }
                    if (b_5.Norm != 0) { _addSingleEdgeBar(b_5, node1, node2); _rhinoBars.Add(new LineCurve(node1.Coord, node2.Coord)); }
                    if (b_6.Norm != 0) { _addSingleEdgeBar(b_6, node1, node3); _rhinoBars.Add(new LineCurve(node1.Coord, node3.Coord)); }

                    int id2 = forceSet.Force2.Id;
                    if (_temp.Contains(id2)) { _temp.Remove(id2); }
                    int id3 = forceSet.Force3.Id;
                    if (_temp.Contains(id3)) { _temp.Remove(id3); }
                    RemoveForce(forceSet.Force2);
                    RemoveForce(forceSet.Force3);

                }
                else if (forceSet.Point2.Coord.DistanceTo(pt4) < tolerance)
                {
                    if (f_d.Norm != 0) { _addSingleForce(f_d, node2, false); }
                    if (b_4.Norm != 0) { _addSingleEdgeBar(b_4, node2, node1); _rhinoBars.Add(new LineCurve(node2.Coord, node1.Coord)); }
                    if (b_6.Norm != 0) { _addSingleEdgeBar(b_6, node2, node3); _rhinoBars.Add(new LineCurve(node2.Coord, node3.Coord)); }

                    int id1 = forceSet.Force1.Id;
                    if (_temp.Contains(id1)) { _temp.Remove(id1); }
                    int id3 = forceSet.Force3.Id;
                    if (_temp.Contains(id3)) { _temp.Remove(id3); }
                    RemoveForce(forceSet.Force1);
                    RemoveForce(forceSet.Force3);
                }
                else if (forceSet.Point3.Coord.DistanceTo(pt4) < tolerance)
                {
                    if (f_d.Norm != 0)
                    {
                        _addSingleForce(f_d, node3, false);
                    }
                    if (b_4.Norm != 0) { _addSingleEdgeBar(b_4, node3, node1); _rhinoBars.Add(new LineCurve(node3.Coord, node1.Coord)); }
                    if (b_5.Norm != 0) { _addSingleEdgeBar(b_5, node3, node2); _rhinoBars.Add(new LineCurve(node3.Coord, node2.Coord)); }

                    int id1 = forceSet.Force1.Id;
                    if (_temp.Contains(id1)) { _temp.Remove(id1); }
                    int id2 = forceSet.Force2.Id;
                    if (_temp.Contains(id2)) { _temp.Remove(id2); }
                    RemoveForce(forceSet.Force1);
                    RemoveForce(forceSet.Force2);
                }
                else
                {
                    // pt4 lies apart from all three points. CreateNode is called directly, so
                    // unlike the other branches a new node is made even when another node already
                    // lies at pt4. It receives f_d and bars b_4 to b_6 to the three points, and
                    // all three forces are removed.
                    Node pt;
                    pt = CreateNode(pt4);
                    if (f_d.Norm != 0)
                    {
                        _addSingleForce(f_d, pt, false);
                    }
                    if (b_4.Norm != 0)
                    {
                        _addSingleEdgeBar(b_4, pt, node1);
                        _rhinoBars.Add(new LineCurve(pt4, node1.Coord));
                    }
                    if (b_5.Norm != 0)
                    {
                        _addSingleEdgeBar(b_5, pt, node2);
                        _rhinoBars.Add(new LineCurve(pt4, node2.Coord));
                    }
                    if (b_6.Norm != 0)
                    {
                        _addSingleEdgeBar(b_6, pt, node3);
                        _rhinoBars.Add(new LineCurve(pt4, node3.Coord));
                    }

                    int id1 = forceSet.Force1.Id;
                    if (_temp.Contains(id1))
                    {
                        _temp.Remove(id1);
                    }
                    int id2 = forceSet.Force2.Id;
                    if (_temp.Contains(id2))
                    {
                        _temp.Remove(id2);
                    }
                    int id3 = forceSet.Force3.Id;
                    if (_temp.Contains(id3))
                    {
                        _temp.Remove(id3);
                    }
                    RemoveForce(forceSet.Force1);
                    RemoveForce(forceSet.Force2);
                    RemoveForce(forceSet.Force3);
                }
            }
        }
        /// <summary>
        /// Keys run 1, 2, 3... as in UpdateRebuildInfo; GetTabularHistory writes each key minus one
        /// as the step number.
        /// </summary>
        public void UpdatePoliciesHistory(PolicyHistory policy_history)
        {
            _policiesHistory.Add(_policiesHistory.Count + 1, policy_history);
        }

        /// <summary>
        /// Returns the forces whose ids are in _temp, in _temp order.
        /// </summary>
        public List<Force> ForceIdToObjects()
        {
            List<Force> selectedForces = new List<Force>();
            foreach (int forceID in Temp)
            {
                selectedForces.Add(GetForce(forceID));
            } 
            return selectedForces;
        }

        /// <summary>
        /// Maps the chosen forces and configuration to a ForceSet. It returns an empty ForceSet()
        /// when the combination is not allowed or when the count is not 1, 2 or 3.
        /// </summary>
        public ForceSet BuildForceSet(List<Force> forces, TopologicalConfiguration config)
        {
            switch (forces.Count)
            {
                // A single force ignores config.
                case 1:
                    Force single = forces[0];
                    return new ForceSet(single);
                case 2:
                    Force forceA = forces[0];
                    Force forceB = forces[1];
                    // With two forces, Inbetween needs no check. Central is handled like
                    // Peripheral, and both need DesignDomain.IsPtReachable between the two
                    // anchors; the result is built as Peripheral.
                    if (config == TopologicalConfiguration.Inbetween)
                    {
                        return new ForceSet(forceA, forceB, TopologicalConfiguration.Inbetween);
                    }
                    if (config == TopologicalConfiguration.Central || config == TopologicalConfiguration.Peripheral)
                    {
                        if (DesignDomain.IsPtReachable(forceA.AnchorPoint, forceB.AnchorPoint))
                        {
                            return new ForceSet(forceA, forceB, TopologicalConfiguration.Peripheral);
                        }
                    }
                    return new ForceSet();
                case 3:
                    Force force1 = forces[0];
                    Force force2 = forces[1];
                    Force force3 = forces[2];
                    // With three forces, Inbetween needs force2 to reach force3; when it can't,
                    // the Central and Peripheral checks below do not match and the empty set is
                    // returned. Central needs no check, and Peripheral needs 1 to reach 2 and 2 to
                    // reach 3.
                    if (config == TopologicalConfiguration.Inbetween)
                    {
                        if (DesignDomain.IsPtReachable(force2.AnchorPoint, force3.AnchorPoint))
                        {
                            return new ForceSet(force1, force2, force3, TopologicalConfiguration.Inbetween);
                        }
                    }
                    if (config == TopologicalConfiguration.Central)
                    {
                        return new ForceSet(force1, force2, force3, TopologicalConfiguration.Central);
                    }
                    if (config == TopologicalConfiguration.Peripheral)
                    {
                        if (DesignDomain.IsPtReachable(force1.AnchorPoint, force2.AnchorPoint) && DesignDomain.IsPtReachable(force2.AnchorPoint, force3.AnchorPoint))
                        {
                            return new ForceSet(force1, force2, force3, TopologicalConfiguration.Peripheral);
                        }
                    }
                    return new ForceSet();
                default:
                    return new ForceSet();
            }
        }

        /// <summary>
        /// Builds one display segment per force. A non-pushing force runs from radius out along
        /// Direction to Magnitude times scale_force beyond that; a pushing one ends radius before
        /// the anchor. With unit Direction (1,0,0) at the origin, Magnitude 2, scale_force 0.5 and
        /// radius 0.1, the pulling segment spans x 0.1 to 1.1 and the pushing one spans x -1.1 to
        /// -0.1.
        /// </summary>
        public Tuple<List<LineCurve>, List<LineCurve>> GetExteriorInteriorForces(double scale_force = 1.0, double radius = 0.0)
        {
            List<LineCurve> exteriorForces = new List<LineCurve>();
            List<LineCurve> interiorForces = new List<LineCurve>();

            foreach (Force _force in Forces)
            {
                Point3d ptA, ptB;
                if (_force.IsPushing == false)
                {
                    ptA = _force.AnchorPoint + _force.Direction * radius;
                    ptB = _force.AnchorPoint + _force.Direction * (_force.Magnitude * scale_force + radius);
                }
                else
                {
                    ptA = _force.AnchorPoint - _force.Direction * (_force.Magnitude * scale_force + radius);
                    ptB = _force.AnchorPoint - _force.Direction * radius;
                }

                LineCurve segment = new LineCurve(ptA, ptB);
                
                // Forces not in Temp go to the exterior list; interim forces go to the interior
                // list.
                if (!Temp.Contains(_force.Id))
                {
                    exteriorForces.Add(segment);
                }
                else
                {
                    interiorForces.Add(segment);
                }
            }
            return new Tuple<List<LineCurve>, List<LineCurve>>(exteriorForces, interiorForces);
        }
        /// <summary>
        /// Returns compression lines, tension lines, the distinct bar end points and, last, every
        /// node coordinate, including nodes with no bar.
        /// </summary>
        public Tuple<List<LineCurve>, List<LineCurve>, List<Point3d>, List<Point3d>> GetNodesBars()
        {
            List<LineCurve> barsCompression = new List<LineCurve>();
            List<LineCurve> barsTension = new List<LineCurve>();
            List<Point3d> start_end_nodes = new List<Point3d>();
            foreach (Bar _bar in Bars)
            {
                var node0 = _bar.StartNode;
                var ptA = node0.Coord;

                var node1 = _bar.EndNode;
                var ptB = node1.Coord;

                // List.Contains uses Point3d equality, which compares coordinates exactly, so end
                // points that differ by rounding are both kept.
                if (!start_end_nodes.Contains(ptA))
                {
                    start_end_nodes.Add(ptA);
                }
                if (!start_end_nodes.Contains(ptB))
                {
                    start_end_nodes.Add(ptB);
                }

                LineCurve _line = new LineCurve(ptA, ptB);
                if (_bar.IsInCompression)
                {
                    barsCompression.Add(_line);
                }
                else
                {
                    barsTension.Add(_line);
                }
            }
            return new Tuple<List<LineCurve>, List<LineCurve>, List<Point3d>, List<Point3d>>(barsCompression, barsTension, start_end_nodes, _nodesRhino().ToList());
        }

        /// <summary>
        /// Writes the history as CSV lines: a header, then one row per PoliciesHistory entry
        /// together with its ForcesHistory vectors. A step key missing from ForcesHistory makes the
        /// indexer throw KeyNotFoundException. Each vector array needs ten entries, and
        /// force_magnitudes needs two.
        /// </summary>
        public List<string> GetTabularHistory(bool numbered)
        {
            List<string> tabularHistory = new List<string>();
            if (this.PoliciesHistory != null)
            {
                string header = "step,force(s)_sel,force_type,top_config,flip_forces,force_sel_seed,node_place,t_param,pt_coord,node_place_seed,force_indeter,n1,n2,force_indeter_seed,eR_pref,eR_applied,constraint, min, max,f1tX,f1tY,f1tZ,f2tX,f2tY,f2tZ,f3tX,f3tY,f3tZ,f4tX,f4tY,f4tZ,faX,faY,faZ,fbX,fbY,fbZ,fcX,fcY,fcZ,fdX,fdY,fdZ,feX,feY,feZ,ffX,ffY,ffZ,pt4X,pt4Y,pt4Z";
                tabularHistory.Add(header);
                foreach (var item in this.PoliciesHistory)
                {
                    int step = item.Key;
                    PolicyHistory policy = item.Value;
                    Vector[] vectors_ = this.ForcesHistory[step];

                    // Keys start at 1, so rows are numbered from 0.
                    string line_ = (step - 1).ToString() + ",";
                    // Named mode writes enum names. Numbered mode writes enum integers, with
                    // forceSetType shifted up by one and entR and EntR_Applied shifted down by
                    // one.
                    if (!numbered)
                    {
                        // The selected point is written as [X-Y-Z] so it stays one CSV field. The
                        // t_param and point columns hold - unless the placement rule uses them.
                        line_ = line_  +
                        policy.forceS.forceSelectionRule.ToString() + "," +
                        policy.forceS.forceSetType.ToString() + "," +
                        policy.forceS.topologicalConfiguration.ToString()  + "," +
                        policy.forceS.flipForces.ToString() + "," +
                        (policy.forceS.seedNumber.HasValue ? policy.forceS.seedNumber.ToString() : "-") + "," +

                        policy.nodeP.nodePlacementRule.ToString() + "," +
                        (policy.nodeP.nodePlacementRule == NodePlacementRule.UserSelectedParam ? policy.nodeP.tParam.ToString() : "-") + "," +
                        (policy.nodeP.nodePlacementRule == NodePlacementRule.UserSelectedPt ? "[" + policy.nodeP.selectedPoint.X.ToString() + "-" + policy.nodeP.selectedPoint.Y.ToString() + "-" + policy.nodeP.selectedPoint.Z.ToString() + "]" : "-") + "," +
                        policy.nodeP.seedNumber.ToString()  + "," +
                        
                        policy.forceI.forceIndeterminaciesRule.ToString() + "," +
                        AlgebraRoutines.Round(policy.forceI.force_magnitudes[0], 4).ToString() + "," +
                        AlgebraRoutines.Round(policy.forceI.force_magnitudes[1], 4).ToString() + "," +
                        policy.forceI.seedNumber.ToString() + "," +
                        (policy.entR).ToString() +"," +
                        (policy.EntR_Applied).ToString() + ",";
                    }
                    else
                    {
                        // Same columns as the named branch, in the same order, so the header fits
                        // both modes.
                        line_ = line_ +
                        ((int)policy.forceS.forceSelectionRule).ToString() + "," +
                        ((int)policy.forceS.forceSetType +1).ToString() + "," +
                        ((int)policy.forceS.topologicalConfiguration).ToString() + "," +
                        policy.forceS.flipForces.ToString() + "," +
                        (policy.forceS.seedNumber.HasValue ? policy.forceS.seedNumber.ToString() : "-") + "," +

                        ((int)policy.nodeP.nodePlacementRule).ToString() + "," +
                        (policy.nodeP.nodePlacementRule == NodePlacementRule.UserSelectedParam ? policy.nodeP.tParam.ToString() : "-") + "," +
                        (policy.nodeP.nodePlacementRule == NodePlacementRule.UserSelectedPt ? "[" + policy.nodeP.selectedPoint.X.ToString() + "-" + policy.nodeP.selectedPoint.Y.ToString() + "-" + policy.nodeP.selectedPoint.Z.ToString() + "]" : "-") + "," +
                        policy.nodeP.seedNumber.ToString() + "," +

                        ((int)policy.forceI.forceIndeterminaciesRule).ToString() + "," +
                        AlgebraRoutines.Round(policy.forceI.force_magnitudes[0], 4).ToString() + "," +
                        AlgebraRoutines.Round(policy.forceI.force_magnitudes[1], 4).ToString() + "," +
                        policy.forceI.seedNumber.ToString() + "," +
                        ((int)policy.entR-1).ToString() + "," +
                        ((int)policy.EntR_Applied-1).ToString() + ",";
                    }
                    // With no constraint, or one without lengths, the three constraint columns hold
                    // "-", so every row has as many fields as the header.
                    if (policy.constraint != null)
                    {
                        if (policy.constraint.Type == ConstraintType.BoundedBarLengths || policy.constraint.Type == ConstraintType.PredefinedBars)
                        {
                            line_ = line_ + (numbered ? ((int)policy.constraint.Type).ToString() : policy.constraint.Type.ToString())  +
                                "," + policy.constraint.minimumLength.ToString() + "," + policy.constraint.maximumLength.ToString() + ",";
                        }
                        else
                        {
                            line_ = line_ + "-,-,-,";
                        }
                    }
                    else
                    {
                        line_ = line_ + "-,-,-,";
                    }

                    // Ten vectors of three rounded components, then the policy's point, make the
                    // last 33 columns; the row ends without a trailing comma.
                    line_ = line_ +
                        AlgebraRoutines.Round(vectors_[0].X, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[0].Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[0].Z, 4).ToString() + "," +

                        AlgebraRoutines.Round(vectors_[1].X, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[1].Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[1].Z, 4).ToString() + "," +

                        AlgebraRoutines.Round(vectors_[2].X, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[2].Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[2].Z, 4).ToString() + "," +

                        AlgebraRoutines.Round(vectors_[3].X, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[3].Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[3].Z, 4).ToString() + "," +

                        AlgebraRoutines.Round(vectors_[4].X, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[4].Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[4].Z, 4).ToString() + "," +

                        AlgebraRoutines.Round(vectors_[5].X, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[5].Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[5].Z, 4).ToString() + "," +

                        AlgebraRoutines.Round(vectors_[6].X, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[6].Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[6].Z, 4).ToString() + "," +

                        AlgebraRoutines.Round(vectors_[7].X, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[7].Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[7].Z, 4).ToString() + "," +

                        AlgebraRoutines.Round(vectors_[8].X, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[8].Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[8].Z, 4).ToString() + "," +

                        AlgebraRoutines.Round(vectors_[9].X, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[9].Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(vectors_[9].Z, 4).ToString() + "," +
                        
                        AlgebraRoutines.Round(policy.Point.X, 4).ToString() + "," +
                        AlgebraRoutines.Round(policy.Point.Y, 4).ToString() + "," +
                        AlgebraRoutines.Round(policy.Point.Z, 4).ToString();
                    
                    tabularHistory.Add(line_);

                }
            }
            return tabularHistory;
        }

        /// <summary>
        /// Merges interim forces that share an anchor. For each node with two or more of them,
        /// their vectors are summed, they are removed from Temp and the model, and the sum is added
        /// back as one interim force unless its norm is within tolerance. Two forces of 2 along +X
        /// and -X on one node therefore vanish with nothing added. A node with a single interim
        /// force is left as it is.
        /// </summary>
        internal void CleanModel()
        {
            // Taken once before the loop. Each force has one anchor, so a force removed for one
            // node is not met again at another.
            var forces_of_interest = this.ForceIdToObjects();
            foreach (var node in Nodes)
            {
                List<Force> forces_with_same_anchor = new List<Force>();
                foreach (var force_of_interest in forces_of_interest)
                {
                    if (node.Id == force_of_interest.Anchor.Id)
                    {
                        forces_with_same_anchor.Add(force_of_interest);
                    }
                }
                if (forces_with_same_anchor.Count > 1)
                {
                    // Starts at the zero vector.
                    Vector3d sum = new Vector3d();
                    
                    foreach (var force_with_same_anchor in forces_with_same_anchor)
                    {
                        sum += force_with_same_anchor.Direction * force_with_same_anchor.Magnitude;

                        var idTemp = force_with_same_anchor.Id;
                        if (Temp.Contains(idTemp))
                        {
                            Temp.Remove(idTemp);
                        }
                        RemoveForce(force_with_same_anchor);
                    }
                    var sumVec = RhinoConverter.ToVector(sum);
                    // Together with the tolerance check below, keeps a zero or near-zero resultant
                    // out of the model.
                    if (sumVec.Norm != 0)
                    {
                        if (AlgebraRoutines.Abs(sumVec.Norm) > tolerance)
                        {
                            _addSingleForce(sumVec, node, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the candidate nearest pt. The candidates are the closest point on each display
        /// curve in RhinoBars and every node coordinate. With no candidates it returns the origin.
        /// Candidates are dictionary keys compared exactly, so an identical point is counted once.
        /// </summary>
        internal Point3d ClosestPt(Point3d pt)
        {
            Dictionary<Point3d, double> distances = new Dictionary<Point3d, double>();

            // RhinoBars is read only when _bars is not empty.
            if (Bars.Length != 0)
            {
                foreach (var bar in RhinoBars)
                {
                    Point3d ptOnBar = Geometry.ClosestPtOnSegment(pt, bar);
                    if (!distances.Keys.Contains(ptOnBar))
                    {
                        distances.Add(ptOnBar, pt.DistanceTo(ptOnBar));
                    }
                }
            }

            foreach (var node in Nodes)
            {
                var pt0 = node.Coord;
                if(!distances.Keys.Contains(pt0))
                {
                    distances.Add(pt0, pt.DistanceTo(pt0));
                }
            }
            if (distances.Keys.Count == 0)
            {
                return new Point3d();
            }
            else
            {
                //List of sorted (key,value)
                var list = distances.ToList();
                // List.Sort is not stable, so among equally distant candidates which one comes
                // first is not fixed.
                list.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));
                return list[0].Key;

            }
        }

        // -----------------------------------------
        // ----- Private Methods    

        private Point3d[] _nodesRhino()
        {
            // Node coordinates in storage order; NumberNodes sizes the array to match Nodes.
            Point3d[] pts = new Point3d[NumberNodes];
            foreach ((Node value, int index) in Nodes.Select((value, index) => (value, index)))
            {
                pts[index] = value.Coord;
            }
            return pts;
        }
        private LineCurve[] _barsRhino()
        {
            // A new LineCurve per bar from its current node coordinates, unlike RhinoBars, which
            // keeps the curves added in UpdateModel.
            LineCurve[] lines = new LineCurve[NumberBars];
            foreach ((Bar value, int index) in Bars.Select((value, index) => (value, index)))
            {
                lines[index] = new LineCurve(value.StartNode.Coord, value.EndNode.Coord);
            }
            return lines;
        }
        private Node[] _sortNodes()
        {
            List<Node> nodes = _nodes.ToList();
            // Compares exact coordinates in the order X, Y, Z, so (0,5,0) sorts before (1,0,0),
            // and two nodes whose X differs only by rounding never reach the Y comparison.
            nodes.Sort((n1, n2) => { if (n1.Coord.X != n2.Coord.X) { return n1.Coord.X.CompareTo(n2.Coord.X); } else if (n1.Coord.Y != n2.Coord.Y) { return n1.Coord.Y.CompareTo(n2.Coord.Y); } else { return n1.Coord.Z.CompareTo(n2.Coord.Z); } });
            return nodes.ToArray();
        }
        /// <summary>
        /// Rebuilds every node's link lists from scratch: each bar links its end nodes to each
        /// other and is listed on both, and each force is listed on its anchor. The copy
        /// constructors need this because their bars and forces are built with constructors that do
        /// not set these links.
        /// </summary>
        private void _updateCircularReferences()
        {
            foreach (Node node in _nodes)
            {
                node._connectedNodes.Clear();
                node._connectedForces.Clear();
                node._connectedBars.Clear();
            }

            foreach (Bar bar in _bars)
            {
                bar.StartNode._connectedNodes.Add(bar.EndNode);
                bar.EndNode._connectedNodes.Add(bar.StartNode);

                bar.StartNode._connectedBars.Add(bar);
                bar.EndNode._connectedBars.Add(bar);
            }

            foreach (Force force in _forces)
            {
                force.Anchor._connectedForces.Add(force);
            }
        }
        /// <summary>
        /// Linear search for the first node within Geometry.Tolerance of pt4; if there is none, a
        /// new node is created at pt4. Nodes builds its array on each access, so the loop rebuilds
        /// it for each index it checks.
        /// </summary>
        private Node _introducedPoint(Point3d pt4)
        {
            bool correctPoint = false;
            int i = 0;
            while (correctPoint == false && i <= Nodes.Length - 1)
            {
                if (Nodes[i].Coord.DistanceTo(pt4) < Geometry.Tolerance)
                {
                    correctPoint = true;
                    break;
                }
                else { i++; }
            }
            if (correctPoint == false)
            {
                return CreateNode(pt4);
            }
            return Nodes[i];
        }
        /// <summary>
        /// Makes two forces with the same anchor and push flag and opposite vectors, so they cancel
        /// at the node. Neither is put in _temp here.
        /// </summary>
        private Force[] _addForce(Vector force, Node anchor, bool isPushing = false)
        {
            var f_ = CreateForce(force, anchor, isPushing);
            var f_2 = CreateForce(-force, anchor, isPushing);
            return new Force[] { f_, f_2 };
        }
        /// <summary>
        /// Always creates a new node at pt, without looking for an existing one.
        /// </summary>
        private Force[] _addForce(Vector force, Point3d pt, bool isPushing = false)
        {
            Node node = CreateNode(pt);
            return _addForce(force, node, isPushing);
        }
        /// <summary>
        /// Every force made through here is marked interim by adding its id to _temp.
        /// </summary>
        private Force _addSingleForce(Vector force, Node node, bool isPushing = false)
        {
            var f_ = CreateForce(force, node, isPushing);
            _temp.Add(f_.Id);
            return f_;
        }
        /// <summary>
        /// Creates the bar and sets its state from force. It is marked as tension when force points
        /// like the Vector built from node2's and node's coordinates, otherwise as compression.
        /// _magnitude is the force norm, positive for compression and negative for tension, so a
        /// norm of 5 gives 5 or -5.
        /// </summary>
        private Bar _addSingleEdgeBar(Vector force, Node node, Node node2)
        {
            var b_ = CreateBar(node, node2);
            b_._isInCompression = force.IsDirectedLike(new Vector(RhinoConverter.ToPoint(node2.Coord), RhinoConverter.ToPoint(node.Coord), false)) ? false : true;
            b_._magnitude = b_._isInCompression ? force.Norm : -force.Norm;
            return b_;
        }
        /// <summary>
        /// The end forces are added as interim, so a removed bar's action stays in the model as
        /// open forces at its ends.
        /// </summary>
        private void _replaceBar(Bar bar)
        {
            _addSingleForce(bar.ForceAtStart, bar.StartNode, false);
            _addSingleForce(bar.ForceAtEnd, bar.EndNode, false);
        }

        /// <summary>
        /// Writes a two-line CSV table from ModelMetrics. The column order differs from the tuple
        /// order: static action (Item4) comes first, then bars, nodes and intersections (Items 1 to
        /// 3), the interim force count, min and max length, min and max force, and Item7, which
        /// _getMetrics always sets to 0.
        /// </summary>
        private List<string> _getTabularPerformance()
        {
            var table = new List<string>();

            string header = "static action,# of bars,# of nodes,# of bar intersections,# of interim forces,min bar lengths,max bar lengths,min force magnitudes,max force magnitudes,area/volume";
            table.Add(header);
            var performance = this.ModelMetrics;
            table.Add(performance.Item4.ToString() + "," + performance.Item1.ToString() + "," + performance.Item2.ToString() + "," + performance.Item3.ToString() + "," + this.NumberInterimForces.ToString() + "," + performance.Item5[0].ToString() + "," + performance.Item5[1].ToString() + "," + performance.Item6[0].ToString() + "," + performance.Item6[1].ToString() + "," + performance.Item7.ToString());
            return table;
        }
        /// <summary>
        /// Sum of absolute force times length over all bars: a bar at -3 with length 2 plus one at
        /// 4 with length 1 gives 6 + 4 = 10. With no bars the result is 0.
        /// </summary>
        private double _getStaticAction()
        {
            double staticAction = 0;
            if (Bars.Length != 0)
            {
                foreach (Bar _bar in Bars)
                {
                    var f_ = Math.Abs(_bar.ForceMagnitude);
                    var l_ = _bar.Length;

                    staticAction += f_ * l_;
                }
            }
            return staticAction;
        }
        private Node[] _getInitialNodes()
        {
            Node[] init_nodes = new Node[_initialForces.Length];
            foreach ((Force value, int index) in _initialForces.Select((value, index) => (value, index)))
            {
                init_nodes[index] = value.Anchor;
            }
            return init_nodes;
        }
        /// <summary>
        /// Counts distinct crossing points among all pairs of RhinoBars curves. A hit within
        /// Geometry.Tolerance of either end of the second curve of a pair is not counted, so bars
        /// that meet at a shared node add nothing. The distinct check compares points exactly.
        /// </summary>
        private int _getNumberOfIntersectingBars()
        {
            List<Point3d> seen_intersections = new List<Point3d>();
            var rhinoBars = RhinoBars;
            for (int i = 0; i < rhinoBars.Count - 1; i++)
            {
                LineCurve bar1 = rhinoBars[i];

                for (int j = i + 1; j < rhinoBars.Count; j++)
                {
                    LineCurve bar2 = rhinoBars[j];

                    var intersection = Geometry.IntersectionSegmentSegment(bar1, bar2);
                    if (intersection.Item1 == true)
                    {
                        var ptOnBar = intersection.Item2;
                        if (ptOnBar.DistanceTo(bar2.PointAtStart) > (Geometry.Tolerance) && ptOnBar.DistanceTo(bar2.PointAtEnd) > (Geometry.Tolerance) && !seen_intersections.Contains(ptOnBar))
                        {
                            seen_intersections.Add(ptOnBar);
                        }
                    }
                }
            }
            return seen_intersections.Count;
        }
        /// <summary>
        /// Smallest and largest absolute bar force. With no bars the start values 1000000 and
        /// -1000000 come back unchanged.
        /// </summary>
        private double[] _getMinMaxMagnitude()
        {
            double min = 1000000;

            double max = -1000000;
            foreach (Bar _bar in Bars)
            {
                double val = Math.Abs(_bar.ForceMagnitude);

                if (val < min)
                {
                    min = val;
                }
                if (val > max)
                {
                    max = val;
                }
            }

            return new double[] { min, max };
        }
        private double[] _getEdgeLengths()
        {
            double[] lengths = new double[NumberBars];
            foreach ((Bar value, int index) in Bars.Select((value, index) => (value, index)))
            {
                lengths[index] = value.Length;
            }
            return lengths;
        }
        /// <summary>
        /// Signed bar forces, unlike _getMinMaxMagnitude, so the mean of a bar at 3 and one at -3
        /// is 0.
        /// </summary>
        private double[] _getEdgeForces()
        {
            double[] forceMagnitudes = new double[NumberBars];
            foreach ((Bar value, int index) in Bars.Select((value, index) => (value, index)))
            {
                forceMagnitudes[index] = value.ForceMagnitude;
            }
            return forceMagnitudes;
        }
        private double _getMeanLength()
        {
            return AlgebraRoutines.Mean(_getEdgeLengths());
        }
        private double _getStdLength()
        {
            return AlgebraRoutines.Std(_getEdgeLengths());
        }
        private double _getMeanForce()
        {
            return AlgebraRoutines.Mean(_getEdgeForces());
        }
        private double _getStdForces()
        {
            return AlgebraRoutines.Std(_getEdgeForces());
        }
        /// <summary>
        /// Packs the bar count, node count, intersection count, static action rounded to 1 decimal,
        /// min and max length and min and max force rounded to 2 decimals, and an area that is
        /// always 0. Without bars it returns zeros instead, which also keeps Min and Max off an
        /// empty length array.
        /// </summary>
        private Tuple<int, int, int, double, double[], double[], double> _getMetrics()
        {
            if (this.NumberBars > 0)
            {
                double area = 0;
                return new Tuple<int, int, int, double, double[], double[], double>(this.NumberBars, this.NumberNodes, this.NumberIntersectingBars, Math.Round(this.StaticAction, 1), new double[] { Math.Round(this.MinLength, 2), Math.Round(this.MaxLength, 2) }, new double[] { Math.Round(this.MinForce, 2), Math.Round(this.MaxForce, 2) }, area);
            }
            else
            {
                return new Tuple<int, int, int, double, double[], double[], double>(0, 0, 0, 0, new double[2], new double[2], 0);
            }
        }

        // ----- Class Methods
        public override string ToString()
        {
            // Gives for example Model {3 Nodes, 2 Forces, 1 Bars}.
            string value = "Model {";
            value += _nodes.Count.ToString() + " Nodes, ";
            value += _forces.Count.ToString() + " Forces, ";
            value += _bars.Count.ToString() + " Bars}";
            return value;
        }
        /// <summary>
        /// Each id is looked up with the matching single-id getter and the results are gathered by
        /// StorageUtil.ToStorage; Get and GetNodes pass null to it for unknown ids.
        /// </summary>
        public Storage<Element> Get(IEnumerable<int> ids) => StorageUtil.ToStorage(ids.Select(id => Get(id)));
        public Storage<Node> GetNodes(IEnumerable<int> ids) => StorageUtil.ToStorage(ids.Select(id => GetNode(id)));
        public Storage<Node> GetRealNumericNodes(IEnumerable<int> ids) => StorageUtil.ToStorage(ids.Select(id => GetRealNumericNode(id)));
        public Storage<Bar> GetBars(IEnumerable<int> ids) => StorageUtil.ToStorage(ids.Select(id => GetBar(id)));
        public Storage<Force> GetForces(IEnumerable<int> ids) => StorageUtil.ToStorage(ids.Select(id => GetForce(id)));

        public Storage<Element> this[string name]
        {
            // Collects elements of any kind that have the given name. A null from GetByName is
            // replaced with an empty storage, so AddRange always gets a collection.
            get
            {
                Storage<Element> elements = new Storage<Element>();
                elements.AddRange(StorageUtil.Convert<Node, Element>(_nodes.GetByName(name) ?? new Storage<Node>()));
                elements.AddRange(StorageUtil.Convert<Bar, Element>(_bars.GetByName(name) ?? new Storage<Bar>()));
                elements.AddRange(StorageUtil.Convert<Force, Element>(_forces.GetByName(name) ?? new Storage<Force>()));
                return elements;
            }
        }

        public Storage<Element> Get(string name) => this[name];
        public Storage<Node> GetNodes(string name) => _nodes.GetByName(name);
        public Storage<Bar> GetBars(string name) => _bars.GetByName(name);
        public Storage<Force> GetForces(string name) => _forces.GetByName(name);

        /// <summary>
        /// Takes the next shared id and names the node by the node count before adding, so ids and
        /// names part once bars or forces have used ids. After two nodes and one bar, the third
        /// node gets id 3 but name 2.
        /// </summary>
        public Node CreateNode(Point3d pt)
        {
            Node node = new Node(_nextElementId, pt);
            _nextElementId++;

            node.Name = GetNextDefaultName(node);
            _nodes.Add(node);

            return node;
        }
        /// <summary>
        /// Registers the bar on both nodes and links the two nodes to each other once, even when
        /// another bar already joins them. The name is built from the node names, for example 0-1.
        /// </summary>
        public Bar CreateBar(Node form_a, Node form_b)
        {
            Bar bar = new Bar(_nextElementId, form_a, form_b);
            _nextElementId++;

            bar.Name = GetNextDefaultName(bar);
            _bars.Add(bar);

            form_a._connectedBars.Add(bar);
            form_b._connectedBars.Add(bar);

            // Checking form_a alone is enough because node links are added and removed in both
            // directions together.
            bool connected = form_a._connectedNodes.Contains(form_b);
            if (!connected)
            {
                form_a._connectedNodes.Add(form_b);
                form_b._connectedNodes.Add(form_a);
            }

            return bar;
        }
        /// <summary>
        /// Takes the next shared id, names the force F_ plus an unused number, and lists the force
        /// on its anchor.
        /// </summary>
        public Force CreateForce(Vector vec, Node anchor, bool isPushing)
        {
            Force force = new Force(_nextElementId, vec, anchor, isPushing);
            _nextElementId++;

            force.Name = GetNextDefaultName(force);
            _forces.Add(force);

            anchor._connectedForces.Add(force);

            return force;
        }
        /// <summary>
        /// Removes the force from storage and from its anchor. _temp is not touched, so callers
        /// such as UpdateModel and CleanModel drop the id from _temp themselves.
        /// </summary>
        public void RemoveForce(Force force)
        {
            _forces.Remove(force);
            force.Anchor._connectedForces.Remove(force);
        }
        /// <summary>
        /// The node-to-node link is dropped only when no other bar of StartNode still touches
        /// EndNode. With two bars between nodes 1 and 2, removing one keeps the nodes linked and
        /// removing the second unlinks them. The display curve in _rhinoBars is not touched here.
        /// </summary>
        public void RemoveBar(Bar bar)
        { 
            _bars.Remove(bar);
            bar.StartNode._connectedBars.Remove(bar);
            bar.EndNode._connectedBars.Remove(bar);
            if (!bar.StartNode.ConnectedBars.Any(b => b.StartNode.Id == bar.EndNode.Id || b.EndNode.Id == bar.EndNode.Id))
            {
                bar.StartNode._connectedNodes.Remove(bar.EndNode);
                bar.EndNode._connectedNodes.Remove(bar.StartNode);
            }
        }

        /// <summary>
        /// A node's default name is the node count before it is added, so the third node is named
        /// "2". A bar is named from its end node names, such as "3-5". A force is named "F_" plus
        /// the force count, or the next number above it that no force holds yet.
        /// </summary>
        private string GetNextDefaultName(Element e)
        {
            switch (e)
            {
                
                case Node node:
                    return _nodes.Count.ToString();
                
                case Bar bar:
                    return bar.StartNode.Name + "-" + bar.EndNode.Name;
                
                case Force force:
                    int number = _forces.Count;
                    while (_forces.Contains(forcePrefix + number.ToString())) { number++; }
                    return forcePrefix + number.ToString();
                
                default:
                    // Only nodes, bars and forces get default names; any other Element type
                    // throws.
                    throw new InvalidOperationException("The object e is not supported");
            }
        }

        /// <summary>
        /// Upper-cases name and, when it has exactly one hyphen, swaps the two parts, giving a bar
        /// name read the other way round: 3-5 becomes 5-3 and ab-c becomes C-AB. Names with no
        /// hyphen or with more than one come back upper-cased only.
        /// </summary>
        public static string ReturnAlternativeElementName(string name)
        {
            var parts = name.ToUpper().Split('-');
            if (parts.Length == 2)
            {
                return parts[1] +  "-" + parts[0];
            }
            return name.ToUpper();
        }
    }
}
