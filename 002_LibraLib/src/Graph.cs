/*
 * Analyses a truss Model as a graph of nodes and bars and solves it for bar forces. The
 * constructor indexes nodes and bars by their positions in model.Nodes and model.Bars and builds
 * per-node neighbour and incident-bar lists, which the matrix and string builders read; the
 * Connected* methods read each node's own ConnectedNodes and ConnectedBars instead. Both solvers
 * build a load vector with three entries per node from the external forces, and an assembly matrix
 * with one direction column per bar, then solve with MathNet. The imposed solver first moves known
 * bar forces to the right-hand side and drops rows that are zero for every bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;
using GeometryLib;

using MathNet.Numerics.LinearAlgebra;

namespace LibraLib
{
    /// <summary>
    /// Library class to analyze a truss model.
    /// Generate matrices and find additional information.
    /// </summary>
    public class Graph
    {
        private Model _model;
        private Node[] _nodes;
        private Bar[] _bars;
        /// <summary>
        /// Every bar's start and end node Id must match a node in model.Nodes, otherwise FindIndex
        /// returns -1 and the list indexing throws. Parallel bars add a neighbour twice.
        /// </summary>
        public Graph(Model model)
        {
            _model = model;

            _bars = model.Bars;  // sets only once, instead of multiple times in loop
            _numberOfEdges = _bars.Length;
            _nodes = model.Nodes;  // sets only once, instead of multiple times in loop
            _numberOfVertices = _nodes.Length;

            // _vertices[i] holds the indices of nodes that share a bar with node i, and _edges[i]
            // holds the indices of bars touching node i. Both are filled once here and never
            // change afterwards.
            _vertices = new List<int>[_numberOfVertices];
            _edges = new List<int>[_numberOfVertices];
            for (int i = 0; i < _numberOfVertices; i++)
            {
                _vertices[i] = new List<int>();
                _edges[i] = new List<int>();
            }

            for (int i = 0; i < _bars.Length; i++)
            {
                // Nodes are matched by Id here, whereas _getNodeRealID matches with Array.IndexOf.
                int start_index = Array.FindIndex(_nodes, x => x.Id.Equals(_bars[i].StartNode.Id));
                int end_index = Array.FindIndex(_nodes, x => x.Id.Equals(_bars[i].EndNode.Id));

                // Each bar is recorded at both of its ends, so the adjacency is symmetric.
                _vertices[start_index].Add(end_index);
                _vertices[end_index].Add(start_index);

                _edges[start_index].Add(i);
                _edges[end_index].Add(i);
            }
        }


        // Properties
        private Node[] _externalNodes
        {
            // Recomputed on each access, so it reflects the current contents of _model.Forces and
            // _model.Temp.
            get { return _getExternalNodes(); }
        }
        private Force[] _externalForces
        {
            get { return _getExternalForces(); }
        }
        private List<int>[] _vertices { get; set; }
        private List<int>[] _edges { get; set; }
        private int _numberOfVertices { get; set; }
        private int _numberOfEdges { get; set; }
        /// <summary>
        /// Each read rebuilds the external force array just to count it.
        /// </summary>
        private int _numberOfExternalForces
        {
            get { return _externalForces.Length; }
        }
        #region Methods
        /// <summary>
        /// Returns the indices of bars that have an end node with exactly one connected bar, in the
        /// order _isNetworkStable found them.
        /// </summary>
        public List<int> BarelyStableBars()
        {
            return _isNetworkStable().Item2.Keys.ToList();
        }


        /// <summary>
        /// This method gathers spatial information about the model's nodes
        /// </summary>
        /// <returns>
        /// Array of Rhino.Point3D with the nodes positions.
        /// </returns>
        public Point3d[] Nodes()
        {
            Point3d[] coords = new Point3d[_numberOfVertices];
            // Position i in the result matches position i in model.Nodes, the same indexing the
            // matrices use.
            foreach (var item in _nodes.Select((value, index) => new { value, index }))
            {
                coords[item.index] = item.value.Coord;
            }
            return coords;
        }
        /// <summary>
        /// This method gathers spatial information about the model's bars.
        /// </summary>
        /// <returns>
        /// Array of Rhino.Geometry.LineCurve, one element per bar,
        /// and the array of the bars' force magnitudes.
        /// </returns>
        public Tuple<LineCurve[], double[]> Bars()
        {
            LineCurve[] line_curves = new LineCurve[_numberOfEdges];
            double[] magnitudes = new double[_numberOfEdges];
            foreach (var item in _bars.Select((value, index) => new { value, index }))
            {
                // The curve runs from the start node to the end node, the same orientation
                // _getAssemblyMatrixTransposed uses for the bar's direction.
                line_curves[item.index] = new LineCurve(item.value.StartNode.Coord, item.value.EndNode.Coord);
                magnitudes[item.index] = item.value.ForceMagnitude;
            }
            return new Tuple<LineCurve[], double[]>(line_curves, magnitudes);
        }

        /// <summary>
        /// Finds the nodes connected to each node.
        /// </summary>
        /// <returns>
        /// int[][] connectedNN
        /// For each node the array cointains indices of nodes connected to that node
        /// int[] count - simply
        /// valencies - (nn_connected array sizes's for each node)
        /// </returns>
        public Tuple<int[][], int[]> ConnectedNN()
        {   
            int[][] dij_nn = new int[_numberOfVertices][];
            int[] count = new int[_numberOfVertices];
            foreach (var item in _nodes.Select((value, index) => new { value, index }))
            {
                int[] nn = _connectedNN(item.value);
                dij_nn[item.index] = nn;
                count[item.index] = nn.Length;
            }
            return new Tuple<int[][], int[]>(dij_nn, count);
        }
        /// <summary>
        /// Finds the edges (bars) connected to each node.
        /// </summary>
        /// <returns>
        /// int[][] connectedNE - 
        /// For each node the array cointains indices of edges (Bars) connected to that node.
        /// </returns>
        public int[][] ConnectedNE()
        {
            int[][] dij_ne = new int[_numberOfVertices][];
            foreach (var item in _nodes.Select((value, index) => new { value, index }))
            {
                dij_ne[item.index] = _connectedNE(item.value);
            }
            return dij_ne;
        }
        /// <summary>
        /// Finds the edges (bars) connected to each edge.
        /// </summary>
        /// <returns>
        /// int[][] connectedEE - 
        /// For each bar the array cointains indices of bars connected to that bar.
        /// int[][] - for each bar the indices of its start and end nodes.
        /// </returns>
        public Tuple<int[][], int[][]> ConnectedEE()
        {
            int[][] dij_ee = new int[_numberOfEdges][];
            int[][] nodeIDs = new int[_numberOfEdges][];
            foreach (var item in _bars.Select((value, index) => new { value, index }))
            {
                Bar bar = item.value;
                List<int> ee_connected = new List<int>();
                // A bar appears in the lists of both of its own nodes, so its index is present
                // twice. For example, bar 3 with node lists {1,3} and {3,4,5} gives [1,3,3,4,5].
                ee_connected.AddRange(_connectedNE(bar.StartNode));
                ee_connected.AddRange(_connectedNE(bar.EndNode));
                ee_connected.Sort();
                try
                {
                    // Two removals delete both self-references, leaving [1,4,5] in the example.
                    // List.Remove returns false rather than throwing when nothing matches. A bar
                    // parallel to this one shares both nodes and stays in twice.
                    ee_connected.Remove(item.index);
                    try
                    {
                        ee_connected.Remove(item.index);
                    }
                    catch
                    {

                    }
                }
                catch
                {

                }
                dij_ee[item.index] = ee_connected.ToArray();
                // Node positions are looked up by reference through _getNodeRealID, not by Id.
                nodeIDs[item.index] = new int[] { _getNodeRealID(item.value.StartNode), _getNodeRealID(item.value.EndNode) };
            }
            return new Tuple<int[][], int[][]>(dij_ee, nodeIDs);
        }
        /// <summary>
        /// Builds the adjacency matrix of the nodes.
        /// </summary>
        /// <returns>
        /// Rhino.Geometry.Matrix
        /// Contains the answer for the question is Node [i] connected to node [j]
        /// </returns>
        public Matrix AdjacencyMatrix()
        {
            // Entries are set to 1 rather than incremented, so parallel bars still give 1. The
            // matrix is symmetric because the constructor records both ends.
            Matrix matrix = new Matrix(_numberOfVertices, _numberOfVertices);
            matrix.Zero();
            for (int i = 0; i < _numberOfVertices; i++)
            {
                List<int> vertex = _vertices[i];
                for (int j = 0; j < vertex.Count; j++)
                {
                    matrix[i, vertex[j]] = 1;
                }
            }
            return matrix;
        }
        public Matrix IncidencyMatrix()
        {
            // Rows are nodes and columns are bars. Each column has a 1 at both of its end nodes.
            Matrix matrix = new Matrix(_numberOfVertices, _numberOfEdges);
            matrix.Zero();
            for (int i = 0; i < _numberOfVertices; i++)
            {
                List<int> edges = _edges[i];
                for (int j = 0; j < edges.Count; j++)
                {
                    matrix[i, edges[j]] = 1;
                }
            }
            return matrix;
        }
        /// <summary>
        /// The caller supplies the valencies. The index of each entry picks the diagonal cell, so
        /// the list must not be longer than the node count. Entries past the list stay zero.
        /// </summary>
        public Matrix DegreeMatrix(List<int> valencies)
        {
            Matrix matrix = new Matrix(_numberOfVertices, _numberOfVertices);
            matrix.Zero();
            foreach (var item in valencies.Select((value, index) => new { value, index }))
            {
                matrix[item.index, item.index] = item.value;
            }
            return matrix;
        }
        /// <summary>
        /// Computes L = D - A element by element. With 0/1 adjacency and valency degrees, each row
        /// sums to zero.
        /// </summary>
        public Matrix LaplacianMatrix(Matrix adjMatrix, Matrix degMatrix)
        {
            // instantiation
            Matrix matrix = new Matrix(_numberOfVertices, _numberOfVertices);
            matrix.Zero();
            for (int i = 0; i < _numberOfVertices; i++)
            {
                for (int j = 0; j < _numberOfVertices; j++)
                {
                    matrix[i, j] = degMatrix[i, j] - adjMatrix[i, j];
                }
            }
            return matrix;
        }
        /// <summary>
        /// Emits nested-list text. Each row except the last ends with "],\n", and the final "]]"
        /// closes both the last row and the outer list. Two connected nodes give "[[0,1],\n[1,0]]".
        /// </summary>
        public string Adjacency()
        {
            string adjMat = "[";
            for (int i = 0; i < _numberOfVertices; i++)
            {
                adjMat += "[";
                for (int j = 0; j < _numberOfVertices; j++)
                {
                    // List.Contains makes each cell a linear scan of the neighbour list.
                    if (_vertices[i].Contains(j))
                        adjMat += "1";
                    else
                        adjMat += "0";
                    if (j != (_numberOfVertices - 1))
                        adjMat += ",";
                }
                if (i != (_numberOfVertices - 1))
                    adjMat += "],\n";
            }
            adjMat += "]]";
            return adjMat;
        }
        /// <summary>
        /// Same layout as Adjacency, with node rows and bar columns.
        /// </summary>
        public string Incidency()
        {
            string incMat = "[";
            for (int i = 0; i < _numberOfVertices; i++)
            {
                incMat += "[";
                for (int j = 0; j < _numberOfEdges; j++)
                {
                    if (_edges[i].Contains(j))
                        incMat += "1";
                    else
                        incMat += "0";
                    if (j != (_numberOfEdges - 1))
                        incMat += ",";
                }
                if (i != (_numberOfVertices - 1))
                    incMat += "],\n";
            }
            incMat += "]]";
            return incMat;
        }
        /// <summary>
        /// Reads valencies[i] for every row, so it needs at least one entry per node.
        /// </summary>
        public string DegreeM(List<int> valencies)
        {
            string degMat = "[";
            for (int i = 0; i < _numberOfVertices; i++)
            {
                degMat += "[";
                for (int j = 0; j < _numberOfVertices; j++)
                {
                    if (i == j)
                        degMat += valencies[i].ToString();
                    else
                        degMat += "0";
                    if (j != _numberOfVertices - 1)
                        degMat += ",";
                }
                if (i != (_numberOfVertices - 1))
                    degMat += "],\n";
            }
            degMat += "]]";
            return degMat;
        }
        /// <summary>
        /// Recomputes D - A cell by cell, the same as LaplacianMatrix, but writes text.
        /// </summary>
        public string LaplacianM(Matrix adjMatrix, Matrix degMatrix)
        {
            string lapMat = "[";
            for (int i = 0; i < _numberOfVertices; i++)
            {
                lapMat += "[";
                for (int j = 0; j < _numberOfVertices; j++)
                {
                    lapMat += (degMatrix[i, j] - adjMatrix[i, j]).ToString();
                    if (j != _numberOfVertices - 1)
                        lapMat += ",";
                }
                if (i != (_numberOfVertices - 1))
                    lapMat += "],\n";
            }
            lapMat += "]]";
            return lapMat;
        }
        public List<double> StaticEquilbriumSolver()
        {
            // The load vector has entries 3k, 3k+1 and 3k+2 for the X, Y and Z components at node
            // k. For example, an anchor at node 2 writes to entries 6 to 8.
            double[] b = new double[_numberOfVertices * 3];

            foreach (Force F in _externalForces)
            {
                // Array.IndexOf returns -1 if the anchor is not one of _nodes, which would index b
                // at a negative position.
                int index = Array.IndexOf(_nodes, F.Anchor);

                // The sign comes only from Direction, because the magnitude is taken as an
                // absolute value. Several forces on one node add up.
                b[3 * index] += F.Direction.X * GeometryLib.AlgebraRoutines.Abs(F.Magnitude);
                b[3 * index + 1] += F.Direction.Y * GeometryLib.AlgebraRoutines.Abs(F.Magnitude);
                b[3 * index + 2] += F.Direction.Z * GeometryLib.AlgebraRoutines.Abs(F.Magnitude);
            }

            double[][] assemblyArrayTransposed = _getAssemblyMatrixTransposed();

            // Each bar's array becomes one column, giving a matrix with 3 rows per node and one
            // column per bar. The solution holds one value per bar, in _bars order.
            var matrixA = Matrix<double>.Build.DenseOfColumnArrays(assemblyArrayTransposed);
            var vectorB = Vector<double>.Build.DenseOfArray(b);

            var solution = matrixA.Solve(vectorB);

            return solution.ToList();
        }

        /// <summary>
        /// bar_ids and force_magnitudes are paired by position. A repeated bar id keeps its last
        /// magnitude. force_magnitudes needs at least as many entries as bar_ids.
        /// </summary>
        public List<double> ImposedStaticEquilibriumSolver(List<int> bar_ids, List<double> force_magnitudes)
        {
            SortedDictionary<int, double> forceValues = new SortedDictionary<int, double>();
            
            for (int i = 0; i < bar_ids.Count; i++)
            {
                forceValues[bar_ids[i]] = force_magnitudes[i];
            }
            var matrices = _getMatrixVector();
            var A = matrices.Item1;
            var b = matrices.Item2;

            // Zero rows are found on the full matrix, before any known-force columns are removed.
            var zeroRows = _getZeroRows(A);

            var isStable = _isNetworkStable();
            if (!isStable.Item1)
            {
                // Bars with a valency-one end node get their value from the external force at that
                // node and override any value the caller gave for the same bar.
                foreach (var kvp in isStable.Item2)
                {
                    forceValues[kvp.Key] = kvp.Value;
                }
            }
            var featured_bar_ids = forceValues.Keys.ToList();
            // SortedDictionary yields keys in ascending order, so reversing both lists gives
            // descending bar ids, still paired. This lets _updateMatrixVector delete columns from
            // the highest index down, so lower ids still point at their original columns.
            featured_bar_ids.Reverse();
            var featured_force_values = forceValues.Values.ToList();
            featured_force_values.Reverse();

            var updatedMatrices = _updateMatrixVector(A, b, featured_bar_ids, featured_force_values, zeroRows);
            var AA = updatedMatrices.Item1;
            var bb = updatedMatrices.Item2;

            var matrixA = Matrix<double>.Build.DenseOfRowArrays(AA);
            var vectorB = Vector<double>.Build.DenseOfArray(bb);

            var solution = matrixA.Solve(vectorB);

            // The reduced solution, the known values and their bar ids are passed to
            // TransformationHelper._assembleXvector to form the returned list.
            var result = TransformationHelper._assembleXvector(solution, featured_force_values.ToArray(), featured_bar_ids.ToArray());

            return result.ToList();
        }

        /// <summary>
        /// The first item is true only when no bar touches a node with exactly one connected bar.
        /// The second item maps each such bar's index to the external force magnitude at that node.
        /// The start node is checked before the end node.
        /// </summary>
        private Tuple<bool, Dictionary<int, double>> _isNetworkStable()
        {
            Dictionary<int, double> knownForce = new Dictionary<int, double>();

            foreach (var bar in _model.Bars)
            {
                if (bar.StartNode.ConnectedBars.Length == 1)
                {
                    // The magnitude is signed here, unlike the absolute value the load vector
                    // uses. It is NaN when no force is anchored at the node.
                    knownForce[_getBarRealID(bar)] = _getExternalForceMagnitudeByAnchorNodeId(bar.StartNode.Id);
                }
                else if (bar.EndNode.ConnectedBars.Length == 1)
                {
                    knownForce[_getBarRealID(bar)] = _getExternalForceMagnitudeByAnchorNodeId(bar.EndNode.Id);
                }
            }

            return new Tuple<bool, Dictionary<int, double>>(knownForce.Count > 0 ? false : true, knownForce);
        }
        /// <summary>
        /// Builds the same load vector as StaticEquilbriumSolver. The assembly matrix is transposed
        /// to row form, with 3 rows per node and one column per bar, as nested lists so columns can
        /// be removed later.
        /// </summary>
        private Tuple<List<List<double>>, List<double>> _getMatrixVector()
        { 
            double[] b = new double[_numberOfVertices * 3];

            foreach (Force F in _externalForces)
            {
                int index = Array.IndexOf(_nodes, F.Anchor);

                b[3 * index] += F.Direction.X * GeometryLib.AlgebraRoutines.Abs(F.Magnitude);
                b[3 * index + 1] += F.Direction.Y * GeometryLib.AlgebraRoutines.Abs(F.Magnitude);
                b[3 * index + 2] += F.Direction.Z * GeometryLib.AlgebraRoutines.Abs(F.Magnitude);
            }

            double[][] assemblyArrayTransposed = _getAssemblyMatrixTransposed();
            double[][] assemblyArray = CollectionRoutines.Transpose2D(assemblyArrayTransposed);

            return new Tuple<List<List<double>>, List<double>>(assemblyArray.Select(innerArray => innerArray.ToList()).ToList(), b.ToList());
        }

        /// <summary>
        /// For each known bar force, its contribution A[j][id]*magnitude is subtracted from every
        /// b[j], and then that column is removed. For example, with ids [4,2], column 4 is removed
        /// first, so column 2 is still the original bar 2.
        /// </summary>
        private Tuple<double[][], double[]> _updateMatrixVector(List<List<double>> A, List<double> b, List<int> bar_ids, List<double> force_magnitudes, int[] zeroRows)
        {
            var zipped_bar_ids_force_magnitudes = force_magnitudes.Zip(bar_ids, (v,id) => new { Value = v, ID = id });

            double magnitude;
            
            foreach (var item in zipped_bar_ids_force_magnitudes)
            {
                magnitude = item.Value;
                int bar_real_id = item.ID;

                for (int j = 0; j < b.Count; j++)
                {
                    b[j] = b[j] - A[j][bar_real_id] * magnitude;
                }

                // Rebuilds every row without the column, so later columns shift left by one.
                A = A.Select(row => row.Where((value, index) => index != bar_real_id).ToList()).ToList();
            }
            // zeroRows arrives in descending order, so row indices stay valid if the helpers
            // delete rows one at a time.
            return new Tuple<double[][], double[]>(TransformationHelper._removeZeroRowsMatrix(A, zeroRows),TransformationHelper._removeZeroRowsVector(b, zeroRows));
        }
        /// <summary>
        /// A row is zero when no bar has a component along that coordinate at that node. An example
        /// is the Z row of a node whose bars all lie in the XY plane. Indices are returned in
        /// descending order.
        /// </summary>
        private int[] _getZeroRows(List<List<double>> matrix)
        {
            List<int> zeroRows = new List<int>();
            for (int i = 0; i < matrix.Count; i++)
            {
                if (matrix[i].All(element => element == 0))
                {
                    zeroRows.Add(i);
                }
            }
            zeroRows.Reverse();
            return zeroRows.ToArray();
        }
        /// <summary>
        /// Returns one array per bar of length 3 times the node count. It holds the bar's
        /// start-to-end direction at the start node's three slots and the negated direction at the
        /// end node's slots.
        /// </summary>
        private double[][] _getAssemblyMatrixTransposed()
        {
            double[][] Bt = new double[_numberOfEdges][];
            foreach (var item in _bars.Select((value, index) => new { value, index }))
            {
                int bar_index = item.index;
                Bar bar = item.value;

                Point3d startNode = bar.StartNode.Coord;
                int startNodeIndex = _getNodeRealID(bar.StartNode) ;
                Point3d endNode = bar.EndNode.Coord;
                int endNodeIndex = _getNodeRealID(bar.EndNode);

                double barLength = bar.Length;
                // Start (0,0,0), end (3,4,0) and Length 5 give (0.6,0.8,0). With start index 1,
                // these fill slots 3 to 5, and the end node gets (-0.6,-0.8,0). A zero Length
                // yields NaN or infinite entries.
                double xNormalized = (endNode.X - startNode.X) / barLength;
                double yNormalized = (endNode.Y - startNode.Y) / barLength;
                double zNormalized = (endNode.Z - startNode.Z) / barLength;

                double[] currentCell = new double[_numberOfVertices * 3];

                currentCell[3 * startNodeIndex] = xNormalized;
                currentCell[3 * startNodeIndex + 1] = yNormalized;
                currentCell[3 * startNodeIndex + 2] = zNormalized;

                currentCell[3 * endNodeIndex] = -xNormalized;
                currentCell[3 * endNodeIndex + 1] = -yNormalized;
                currentCell[3 * endNodeIndex + 2] = -zNormalized;

                Bt[bar_index] = currentCell;
            }
            return Bt;
        }

        /// <summary>
        /// Searches _model.Forces, including forces listed in Temp, and returns the first force
        /// anchored at the node by Id, or NaN if none is.
        /// </summary>
        private double _getExternalForceMagnitudeByAnchorNodeId(int node_id)
        {
            foreach (var item in _model.Forces)
            {
                if(item.Anchor.Id == node_id)
                {
                    return item.Magnitude;
                }
            }
            return double.NaN;
        }
        private Node[] _getExternalNodes()
        {
            // Returns one entry per external force, so a node carrying two forces appears twice.
            Node[] nodes = new Node[_numberOfExternalForces];
            foreach (var item in _externalForces.Select((value, index) => new { value, index }))
            {
                nodes[item.index] = _nodes[Array.IndexOf(_nodes, item.value.Anchor)];
            }
            return nodes;
        }
        private Force[] _getExternalForces()
        {
            List<Force> externalForces = new List<Force>();
            foreach (Force F in _model.Forces)
            {
                // Forces whose Id is listed in _model.Temp are left out of the external loads.
                if (!_model.Temp.Contains(F.Id))
                {
                    externalForces.Add(F);
                }
            }
            return externalForces.ToArray();
        }
        /// <summary>
        /// Returns the bar's position in _bars, the column index used by the matrices, or -1 if it
        /// is absent.
        /// </summary>
        private int _getBarRealID(Bar bar)
        {
            return Array.IndexOf(_bars, bar);
        }
        private int _getNodeRealID(Node node)
        {
            // Returns the node's position in _nodes, which sets its three rows in the assembly
            // matrix, or -1 if it is absent.
            return Array.IndexOf(_nodes, node);
        }
        private int _getNodeRealID(Force force)
        {
            return _getNodeRealID(force.Anchor);
        }
        private int _getForceRealID(Force force)
        {
            // The index refers to _model._initialForces, not to _model.Forces.
            return Array.IndexOf(_model._initialForces, force);
        }
        #region Topological methods
        /// <summary>
        /// Maps a node's ConnectedNodes to their positions in _nodes.
        /// </summary>
        private int[] _connectedNN(Node node)
        {
            Node[] nn_connected = node.ConnectedNodes;

            int[] indices = new int[nn_connected.Length];

            foreach (var item in nn_connected.Select((value, index) => new { value, index }))
            {
                indices[item.index] = _getNodeRealID(item.value);
            }
            return indices;
        }
        /// <summary>
        /// Maps a node's ConnectedBars to their positions in _bars.
        /// </summary>
        private int[] _connectedNE(Node node)
        {
            Bar[] ne_connected = node.ConnectedBars;

            int[] indices = new int[ne_connected.Length];

            foreach (var item in ne_connected.Select((value, index) => new { value, index }))
                indices[item.index] = _getBarRealID(item.value);

            return indices;
        }
        /// <summary>
        /// Builds a node-by-node 0/1 table by matching _connectedNodes to _nodes on Id. The inner
        /// break stops at the first match.
        /// </summary>
        private List<int>[] _getAdjacencyMatrix()
        {
            List<int>[] adjacencyMatrix = new List<int>[_numberOfVertices];
            foreach (var anode in _nodes.Select((value, index) => new { value, index }))
            {
                List<int> elements = new List<int>(new int[_numberOfVertices]);
                foreach (Node connectedNode in anode.value._connectedNodes)
                {
                    foreach (var bnode in _nodes.Select((value, index) => new { value, index }))
                    {
                        if (connectedNode.Id == bnode.value.Id)
                        {
                            elements[bnode.index] = 1;
                            break;
                        }
                    }
                }
                adjacencyMatrix[anode.index] = elements;
            }
            return adjacencyMatrix;
        }
        /// <summary>
        /// Builds one row per node with a 1 for each bar in _connectedBars, matched to _bars on Id.
        /// </summary>
        private List<int[]> _getIncidencyMatrix()
        {
            List<int[]> incidencyMatrix = new List<int[]>();
            foreach (Node node in this._nodes)
            {
                int[] elements = new int[_bars.Length];
                foreach (Bar bar in node._connectedBars)
                {
                    foreach (var b in _bars.Select((value, index) => new { value, index }))
                    {
                        if (bar.Id == b.value.Id)
                        {
                            elements[b.index] = 1;
                            break;
                        }
                    }
                }
                incidencyMatrix.Add(elements);
            }
            return incidencyMatrix;
        }
        #endregion
        #endregion
    }
}
