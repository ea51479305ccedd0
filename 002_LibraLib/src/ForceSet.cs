/*
 * Groups one, two or three forces into a monomial, binomial or trinomial set with a topological
 * configuration, and decides whether that set can be used. The anchor nodes of the forces are
 * exposed as Point1 to Point3, and the checks read these points. IsTransformableCandidate first
 * requires non-empty entropy-rate, constructability and (when a constraint is given) constrained
 * domains from DomainBuild, then a continuity check that reads EntropyRateDomain. IsValidCandidate
 * and the constraint methods check reachability inside a Domain, existing node links, anchor
 * separation and bar lengths, and each stops at the first failure.
 */
using System;
using GeometryLib;
using System.Linq;
using static GeometryLib.Geometry;

namespace LibraLib
{
    public class ForceSet
    {
		public readonly string Name;
		/// <summary>
		/// Stays Undefined only when the parameterless constructor is used, which is what IsNull
		/// tests.
		/// </summary>
		public readonly ForceSetType Type = ForceSetType.Undefined;
		public TopologicalConfiguration Configuration = TopologicalConfiguration.Undefined;
		public double N1 = 0; // coefficient on first force
		/// <summary>
		/// Force2 and Force3 are null for sets with fewer forces, so the Point getters check Type
		/// before reading them.
		/// </summary>
		public readonly Force Force1;
		public readonly Force Force2;
		public readonly Force Force3;
		/// <summary>
		/// Each constructor except the copy constructor allocates three-slot arrays with null
		/// entries; the continuity check reads slots 0 and 1 of EntropyRateDomain, so those must be
		/// filled before it runs.
		/// </summary>
		public Domain[] EntropyRateDomain;
		public Domain[] ConstructabilityDomain;
		public Domain[] ConstrainedDomain;
		internal Tuple<bool, int> Overlap = new Tuple<bool, int>(false, -1);

		#region constructors
		/// <summary>
		/// Leaves Type Undefined, so IsNull returns true and Point1 returns null, while Name and
		/// the domain arrays stay null.
		/// </summary>
		public ForceSet() {}
		public ForceSet(Force f1)
		{
			this.Type = ForceSetType.Monomial;
			// A single force has no partner node, so its configuration is fixed to Inbetween
			// rather than taken from a parameter.
			this.Configuration = TopologicalConfiguration.Inbetween;
			this.Force1 = f1;
			this.Force2 = null;
			this.Force3 = null;
			this.EntropyRateDomain = new Domain[3];
			this.ConstructabilityDomain = new Domain[3];
			this.ConstrainedDomain = new Domain[3];
			this.Name = f1.Id.ToString() + " [Inbetween/Central]";
		}

		public ForceSet(Force f1, Force f2, TopologicalConfiguration config)
		{
			this.Type = ForceSetType.Binomial;
			this.Configuration = config;
			this.Force1 = f1;
			this.Force2 = f2;
			this.Force3 = null;
			this.EntropyRateDomain = new Domain[3];
			this.ConstructabilityDomain = new Domain[3];
			this.ConstrainedDomain = new Domain[3];
			// Inbetween and Central get the same label here; with any other configuration, such as
			// Undefined, Name stays null and ToString returns null.
			if(this.Configuration == TopologicalConfiguration.Inbetween) {this.Name = f1.Id.ToString() + "-" + f2.Id.ToString() + " [Inbetween/Central]";}
			else if(this.Configuration == TopologicalConfiguration.Peripheral) { this.Name = f1.Id.ToString() + "-" + f2.Id.ToString() + " [Peripheral]";}
			else if (this.Configuration == TopologicalConfiguration.Central) {this.Name = f1.Id.ToString() + "-" + f2.Id.ToString() + " [Inbetween/Central]";}
		}
		public ForceSet(Force f1, Force f2, Force f3, TopologicalConfiguration config)
		{
			this.Type = ForceSetType.Trinomial;
			this.Configuration = config;
			this.Force1 = f1;
			this.Force2 = f2;
			this.Force3 = f3;
			this.EntropyRateDomain = new Domain[3];
			this.ConstructabilityDomain = new Domain[3];
			this.ConstrainedDomain = new Domain[3];
			if (this.Configuration == TopologicalConfiguration.Inbetween) {this.Name = f1.Id.ToString() + "-" + f2.Id.ToString() + "-" + f3.Id.ToString() + " [Inbetween]";}
			else if (this.Configuration == TopologicalConfiguration.Central) {this.Name = f1.Id.ToString() + "-" + f2.Id.ToString() + "-" + f3.Id.ToString() + " [Central]";}
			else if (this.Configuration == TopologicalConfiguration.Peripheral) {this.Name = f1.Id.ToString() + "-" + f2.Id.ToString() + "-" + f3.Id.ToString() + " [Peripheral]";}
		}
		/// <summary>
		/// The forces, the three domain arrays and the Overlap tuple are shared with the source by
		/// reference, so writing into a domain slot of the copy also changes the original.
		/// </summary>
		public ForceSet(ForceSet forceset_to_copy)
		{
			this.Name = forceset_to_copy.Name;
			this.Type = forceset_to_copy.Type;
			this.Configuration = forceset_to_copy.Configuration;
			this.N1 = forceset_to_copy.N1;
			this.Force1 = forceset_to_copy.Force1;
			this.Force2 = forceset_to_copy.Force2;
			this.Force3 = forceset_to_copy.Force3;
			this.EntropyRateDomain = forceset_to_copy.EntropyRateDomain;
			this.ConstructabilityDomain = forceset_to_copy.ConstructabilityDomain;
			this.ConstrainedDomain = forceset_to_copy.ConstrainedDomain;
			this.Overlap = forceset_to_copy.Overlap;
		}
        #endregion
        public Node Point1 { get { return _getPoint1(); } }
		public Node Point2 { get { return _getPoint2(); } }
		public Node Point3 { get { return _getPoint3(); } }

		#region instance methods
		public bool IsNull() { return this.Type == ForceSetType.Undefined; }

		internal EntropyRate IsCableOrBar()
		{
			// The sign of the dot product of Force1's direction with the vector from Point1 to
			// Point2 picks the result. For anchors (0,0,0) and (1,0,0) with direction (1,0,0), the
			// product is 1, which gives ForcesToCable. A product of exactly 0 falls to
			// ForcesToBar.
			if (Type == ForceSetType.Binomial)
			{
				Rhino.Geometry.Vector3d v = Geometry.VecFromSubtraction(Point2.Coord, Point1.Coord); // second - first
				var product = Geometry.VecDotProd(Force1.Direction, v);
				if (product > 0.0) return EntropyRate.ForcesToCable;
				else return EntropyRate.ForcesToBar;
			}
			else return EntropyRate.Undefined;
		}

		internal bool IsTransformableCandidate(Domain domain, TransformationConstraint constraint, EntropyRate eR)
        {
			// The domain check runs first and passes this set to DomainBuild; the continuity check
			// only runs after it succeeds.
			var candidate1 = _forceSetSatisfiesEquiliriumConstructabilityConstraints(domain, constraint, eR);
			if (!candidate1) return false;
			var candidate2 = _forsetSatisfiesNonContinuousNewBars(eR);
			if (!candidate2) return false;
			return true;
		}

		internal bool IsValidCandidate(Domain domain, NodePlacement nodeP)
		{
			// The checks run in order and stop at the first failure. A trinomial set that passes
			// the first two checks reaches the anchor check, which throws NotImplementedException.
			var candidate1 = _forceSetSatisfiesConnectivityConstraints(domain);
			if (!candidate1) return false;
			var candidate2 = _forceSetSatisfiesNoDuplicateBars(nodeP);
			if (!candidate2) return false;
			var candidate3 = _forceSetSatisfiesDifferentAnchorPoints();
			if (!candidate3) return false;
			return true;
		}

		internal bool IsValidCandidate_DirectConnectivity(Domain domain, TransformationConstraint constraint)
        {
			// Point1 and Point2 must be mutually reachable in the domain before any constraint is
			// looked at. An undefined constraint then accepts the set, and an unlisted constraint
			// type rejects it.
			var candidate1 = _forceSetSatisfiesDirectConnectivity(domain);
			if (!candidate1) return false;
			if (constraint.Type == ConstraintType.Undefined) return true;
			switch (constraint.Type)
			{
				case ConstraintType.BoundedBarLengths:
					return _forceSetSatisfiesDirectConnectivity_BarLengthsTransformationConstraint(constraint);
				case ConstraintType.PredefinedBars:
					return _forceSetSatisfiesDirectConnectivity_PredefinedBarsTransformationConstraint(constraint);
				case ConstraintType.EqualBarLengths: 
					throw new NotImplementedException();
				case ConstraintType.BarAngles: 
					throw new NotImplementedException();
				default: 
					return false;
			}
		}

		internal bool IsConstraintCompliantCandidate(TransformationConstraint constraint)
        {
			// Same dispatch as the direct-connectivity variant, but the length rules depend on the
			// set type and configuration.
			if (constraint.Type == ConstraintType.Undefined) return true;
			switch (constraint.Type)
            {
				case ConstraintType.BoundedBarLengths:
					return _forceSetSatisfiesBarLengthTransformationConstraint(constraint);
				case ConstraintType.PredefinedBars:
					return _forceSetSatisfiesPredefinedBarsTransformationConstraint(constraint);
				case ConstraintType.EqualBarLengths:
					throw new NotImplementedException();
				case ConstraintType.BarAngles: 
					throw new NotImplementedException();
				default: return false;
            }
        }

		internal bool IsCoaligned()
        {
			// True only for a binomial set whose forces point in exactly opposite directions and
			// whose absolute magnitudes differ by less than the tolerance. For example, magnitudes
			// 5 and -5 give a difference of 0 and pass.
			if (this.Type == ForceSetType.Binomial && Geometry.AreEqual(this.Force1.Direction, -this.Force2.Direction) && Math.Abs(Math.Abs(Force1.Magnitude) - Math.Abs(Force2.Magnitude)) < Geometry.Tolerance) return true;
			else return false;
		}
		#endregion

		#region validity checks 
		#region transformation validty checks
		private bool _forceSetSatisfiesEquiliriumConstructabilityConstraints(Domain domain, TransformationConstraint constraint, EntropyRate eR)
        {
			// The three domains are built in order, and the first empty one rejects the set. The
			// constrained domain is only built when the constraint type is defined.
			var edomain = DomainBuild.EntropyRateDomain(this, eR, domain);
			if (edomain.IsEmpty) return false;
			var constructd = DomainBuild.ConstructDomain(this, eR, domain);
			if (constructd.IsEmpty) return false;
			if (constraint.Type == ConstraintType.Undefined) return true;
			var consd = DomainBuild.ConstrainedDomain(this, eR, domain, constraint);
			if (consd.IsEmpty) return false;
			return true;
		}

		private bool _forsetSatisfiesNonContinuousNewBars(EntropyRate eR) 
		{
			switch (this.Type)
			{
				case ForceSetType.Monomial:
					break;
				case ForceSetType.Binomial:
					switch (eR)
					{
						case EntropyRate.Converge:
							// Converge uses the first point of the first entropy-rate domain and
							// rejects it when it lies on the midpoint of the two anchors.
							Rhino.Geometry.Point3d pC = this.EntropyRateDomain[0].PointsIn[0];
							if (this.Configuration == TopologicalConfiguration.Inbetween || this.Configuration == TopologicalConfiguration.Central) 
							{
								bool overlap = AreOverlapping(MidPt(this.Point1.Coord, this.Point2.Coord), pC);
								if (overlap) return false; // then pC coincide with one point of the new force
							}
							else if (this.Configuration == TopologicalConfiguration.Peripheral) 
							{
								throw new NotSupportedException();
							} 
							break;
						case EntropyRate.Stagnate:
							// Stagnate rejects the set when the anchor-to-anchor vector is
							// parallel to the first segment of the second entropy-rate domain.
							Rhino.Geometry.Vector3d s = Geometry.VecFromSubtraction(this.Point1.Coord, this.Point2.Coord); // a - b
							Rhino.Geometry.Vector3d e = Geometry.VecFromSubtraction(this.EntropyRateDomain[1].SegmentsIn[0].PointAtStart, this.EntropyRateDomain[1].SegmentsIn[0].PointAtEnd); // BD - AD
							bool parallel = Geometry.IsParallel(s, e);
							if (parallel) return false;
							break;
						case EntropyRate.Diverge:
							// Nothing to check..., 
							break;
						default:
							break;
					}
					break;
				case ForceSetType.Trinomial:
					throw new NotImplementedException();
				default:
					break;
			}
			return true;
		}
		#endregion

		#region construction validity checks 
		private bool _forceSetSatisfiesDirectConnectivity(Domain domain) 
		{
			// Point2 is null for a monomial set, so this method needs at least two forces.
			return domain.IsPtReachable(Point1.Coord, Point2.Coord);
		}
		private bool _forceSetSatisfiesConnectivityConstraints(Domain domain)
        {
			switch (this.Type)
			{
				case ForceSetType.Monomial:
					break;
				case ForceSetType.Binomial:
					if (this.Configuration == TopologicalConfiguration.Inbetween || this.Configuration == TopologicalConfiguration.Central) 
					{
						// No constraint to check since nodes introduced "inbetween".
					}
					else if (this.Configuration == TopologicalConfiguration.Peripheral) 
					{
						// For a peripheral binomial set, Point2 must be reachable from Point1 in
						// the domain; the inbetween and central cases add no check.
						if (domain.IsPtReachable(this.Point1.Coord, this.Point2.Coord))
						{
							 //fine
						}
						else return false;
					}
					break;
				case ForceSetType.Trinomial:
					switch (this.Configuration)
                    {
						case TopologicalConfiguration.Inbetween:
							// For a trinomial set, inbetween needs only 2-3 reachable, peripheral
							// needs both 1-2 and 2-3 reachable, and central needs no check.
							if (domain.IsPtReachable(this.Point2.Coord, this.Point3.Coord))
							{
								// fine
							}
							else return false;
							break;
						case TopologicalConfiguration.Peripheral:
							if (domain.IsPtReachable(this.Point1.Coord, this.Point2.Coord) && domain.IsPtReachable(this.Point2.Coord, this.Point3.Coord))
							{
								// fine
							}
							else return false;
							break;
						case TopologicalConfiguration.Central:
							break;
						default:
							break;
					}
					break;
				default:
					break;
			}
			return true;
        }
		private  bool _forceSetSatisfiesNoDuplicateBars(NodePlacement nodeP) 
		{
			// Which existing links count as duplicates depends on whether the placement rule adds
			// a node. With a node added, only 2-3 (plus 1-2 for peripheral) is tested; with
			// NoNode, 1-2 is tested for binomial sets, and for trinomial sets 1-2 and 2-3 are
			// tested, plus 3-1 for central.
			if (nodeP.nodePlacementRule != NodePlacementRule.NoNode)
			{
				switch (this.Type)
				{
					case ForceSetType.Monomial:
						break;
					case ForceSetType.Binomial:
						// no need to check because the nodes are added right "inbetween" the two existing nodes. 
						break;
					case ForceSetType.Trinomial:
						bool c12 = _areNodesConnected(this.Point2, this.Point3);           // b - c
						if (c12) return false;
						switch (this.Configuration)
                        {
							case TopologicalConfiguration.Inbetween:
								break;
							case TopologicalConfiguration.Peripheral:
								bool c01 = _areNodesConnected(this.Point1, this.Point2);   // a - b
								if (c01) return false;
								break;
							case TopologicalConfiguration.Central:
								break;
						}
						break;
				}
			}
			else
            {
				switch (this.Type)
				{
				case ForceSetType.Monomial:
					break;
				case ForceSetType.Binomial:
					bool c01 = _areNodesConnected(this.Point1, this.Point2); // a - b
					if (c01) return false;
				break;
				case ForceSetType.Trinomial:
					bool c10 = _areNodesConnected(this.Point1, this.Point2);      // b - a
					bool c12 = _areNodesConnected(this.Point2, this.Point3);      // b - c
					// A Trinomial set is rejected when Point1-Point2 or Point2-Point3 is already
					// linked, since either existing link would be repeated.
					if (c10 || c12) return false;
					switch (this.Configuration)
        	        {
                	    case TopologicalConfiguration.Inbetween:
                        break;
						case TopologicalConfiguration.Peripheral:
							break;
						case TopologicalConfiguration.Central:
							bool c20 = _areNodesConnected(this.Point3, this.Point1); // c - a
							if (c20) return false;
						break;
					}
					break;
				}
			}
			return true;
		}
		private bool _forceSetSatisfiesDifferentAnchorPoints()
        {
			switch (this.Type)
			{
				case ForceSetType.Monomial:
					break;
				case ForceSetType.Binomial:
					// Anchors closer than Tolerance count as one point, so the binomial set is
					// rejected.
					if (this.Point1.Coord.DistanceTo(Point2.Coord) < Tolerance) return false;
					break;
				case ForceSetType.Trinomial:
					throw new NotImplementedException();
				default:
					break;
			}
			return true;
		}
		private bool _areNodesConnected(Node node1, Node node2)
        {
			var contNodesP1 = node1.ConnectedNodes;
			// Only node1's list is searched, so the result depends on argument order unless links
			// are stored in both nodes.
			var cont = contNodesP1.Contains(node2);
			if (cont) return true;
			else return false;
		}
		private bool _forceSetSatisfiesDirectConnectivity_BarLengthsTransformationConstraint(TransformationConstraint constraint)
		{
			if (constraint == null) return true;
			var dist = Point1.Coord.DistanceTo(Point2.Coord);
			// Both bounds are inclusive. With min 1 and max 3, a distance of 3 passes and 3.01
			// fails.
			if (dist >= constraint.minimumLength && dist <= constraint.maximumLength)
			{
				// vertices are withinlength
			}
			else
			{
				return false;
			}
			return true;
		}
		private bool _forceSetSatisfiesDirectConnectivity_PredefinedBarsTransformationConstraint(TransformationConstraint constraint)
		{
			// Predefined-bar constraints reuse the same bounded-length rule.
			return _forceSetSatisfiesDirectConnectivity_BarLengthsTransformationConstraint(constraint);
		}
		private bool _forceSetSatisfiesBarLengthTransformationConstraint(TransformationConstraint constraint)
		{
			if (constraint == null) return true;
			var minL = constraint.minimumLength;
			var maxL = constraint.maximumLength;
			switch (this.Type)
            {
				case ForceSetType.Monomial:
					break;
				case ForceSetType.Binomial:
					// For inbetween and central binomial sets only the maximum applies, checked
					// against twice its value; each half-distance must stay under maxL. With maxL
					// 2, a distance of 4 is rejected and 3.9 passes. The minimum is not checked in
					// this case.
					if (this.Configuration == TopologicalConfiguration.Inbetween || this.Configuration == TopologicalConfiguration.Central)
                    {
						if (this.Point1.Coord.DistanceTo(this.Point2.Coord) >= 2.0 * maxL) return false;
					}
					else if (this.Configuration == TopologicalConfiguration.Peripheral)
                    {
						var p1p2 = this.Point1.Coord.DistanceTo(this.Point2.Coord);
						// A peripheral pair must lie within [minL, maxL], with both bounds
						// inclusive.
						if (p1p2 > maxL || p1p2 < minL) return false;
					}
					break;
				case ForceSetType.Trinomial:
					switch (this.Configuration)
                    {
						case TopologicalConfiguration.Inbetween:
							// Trinomial inbetween combines the half-distance rule on 1-2 with the
							// inclusive range on 2-3.
							var p23i = this.Point2.Coord.DistanceTo(this.Point3.Coord);
							if (this.Point1.Coord.DistanceTo(this.Point2.Coord) >= 2.0 * maxL 
                            || p23i < minL 
                            || p23i > maxL)
                            {
								return false;
                            }
							break;
						case TopologicalConfiguration.Peripheral:
							var p12p = this.Point1.Coord.DistanceTo(this.Point2.Coord);
							var p23p = this.Point2.Coord.DistanceTo(this.Point3.Coord);
							if (p12p > maxL || p12p < minL || p23p > maxL || p23p < minL)
                            {
								return false;
                            }
							break;
						case TopologicalConfiguration.Central:
							break;
						default:
							break;
                    }
					break;
			}
			return true;
        }
		private bool _forceSetSatisfiesPredefinedBarsTransformationConstraint(TransformationConstraint constraint)
		{
			return _forceSetSatisfiesBarLengthTransformationConstraint(constraint);
		}
		#endregion

		#region other validity cehcks
		internal bool ForceSetSatisfiesNoBarIntersections(Model model)
		{
			return false;
		}
		#endregion
		#endregion
		/// <summary>
		/// Point1 is null only for Undefined sets, Point2 for monomial sets, and Point3 for
		/// anything that is not trinomial.
		/// </summary>
		private Node _getPoint1() { if (Type == ForceSetType.Undefined) { return null; } else return Force1.Anchor; }
		private Node _getPoint2() { if (this.Type == ForceSetType.Monomial) { return null; } else return Force2.Anchor; }
		private Node _getPoint3() { if (this.Type != ForceSetType.Trinomial) { return null; } else return Force3.Anchor; }
		public override string ToString() 
		{ 
			return this.Name; 
		}
		/// <summary>
		/// Copied from Geometry.Tolerance when the class is initialised, and used for the
		/// anchor-separation test.
		/// </summary>
		private static double Tolerance = Geometry.Tolerance;
	}
}
