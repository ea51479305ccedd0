/*
 * Chooses where a new node goes and bundles the rules that steer each step. GetFinalPoint picks
 * one of three domains from the ForceSet by entropy rate and hands it to _getPoint. _getPoint
 * makes a candidate from the placement rule, runs it through _ptIsApproved and retries with new
 * seeds when it fails. Approval first writes the overlap result into the shared ForceSet, and the
 * clearance and pass-through checks read that state later, so the overlap test must run first.
 * Policy groups a force selection, node placement, indeterminacy rule, entropy rate and
 * constraint; GetPolicies expands lists of these into policies, and PolicyHistory adds the force
 * set, point and rate actually applied.
 */
using GeometryLib;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibraLib
{
    /// <summary>
    /// Holds one placement rule and the values it needs; which fields matter depends on
    /// nodePlacementRule. _getPoint may rewrite the rule and seed of the instance while it
    /// searches, so a placement shared by several policies carries those changes to all of them.
    /// </summary>
    public class NodePlacement
    {
        /// <summary>
        /// Undefined marks an empty placement: IsNull reports exactly this state, and
        /// _generatePoint falls to its default branch for it.
        /// </summary>
        public NodePlacementRule nodePlacementRule = NodePlacementRule.Undefined;
        /// <summary>
        /// Curve parameter handed to domain.UserSelectedParam; read only under the
        /// UserSelectedParam rule and shown by ToString.
        /// </summary>
        public double tParam;
        /// <summary>
        /// Angle in radians for the NoNode rule, set only through the three-argument constructor
        /// and printed by ToString.
        /// </summary>
        public double angle;
        /// <summary>
        /// Target point handed to domain.UserSelectedPt under the UserSelectedPt rule.
        /// </summary>
        public Point3d selectedPoint;
        /// <summary>
        /// Minimum distance a candidate must keep from the model, tested with &gt;= in
        /// _ptSatisfiesClearanceDistance; at its default of 0 every distance passes.
        /// </summary>
        public double clearanceDistance;
        /// <summary>
        /// Seed handed to domain.RandomPtInDomain under the Random rule; the retry loop in
        /// _getPoint raises it by one after every attempt.
        /// </summary>
        public int seedNumber;
        /// <summary>
        /// Random built from the current seed; whenever the seed changes, the code builds a new one
        /// from it rather than drawing further from the old one.
        /// </summary>
        private System.Random _randomness;

        /// <summary>
        /// Copied from Geometry.Tolerance when the type is initialised. It is the distance below
        /// which a point overlaps a node and, multiplied by _lowerTolerance, the slack of the
        /// length checks.
        /// </summary>
        private static double Tolerance = Geometry.Tolerance;
        /// <summary>
        /// Multiplier on Tolerance for the bar length checks: a length may lie up to 15 times
        /// Tolerance below the minimum or above the maximum and still pass.
        /// </summary>
        private int _lowerTolerance = 15;

        /// <summary>
        /// Number of extra attempts _getPoint makes after the first candidate fails.
        /// </summary>
        private int _maxIter = 20;

        /// <summary>
        /// Leaves the rule Undefined, so IsNull is true until fields are set.
        /// </summary>
        public NodePlacement()
        {
        }

        /// <summary>
        /// Places the node at a given point; clearanceDistance stays 0, so any positive distance to
        /// the model passes clearance.
        /// </summary>
        public NodePlacement(Point3d pt)
        {
            this.nodePlacementRule = NodePlacementRule.UserSelectedPt;
            this.selectedPoint = pt;
        }

        /// <summary>
        /// Random placement that starts from the given seed and keeps the given clearance.
        /// </summary>
        public NodePlacement(double dist, int seed)
        {
            this.nodePlacementRule = NodePlacementRule.Random;
            this.clearanceDistance = dist;
            this.seedNumber = seed;
            this._randomness = new System.Random(seed);
        }

        /// <summary>
        /// Places the node at curve parameter t of the chosen domain, keeping the given clearance.
        /// </summary>
        public NodePlacement(double dist, double t)
        {
            this.nodePlacementRule = NodePlacementRule.UserSelectedParam;
            this.clearanceDistance = dist;
            this.tParam = t;
        }

        /// <summary>
        /// Rule only, such as ClosestPossible or FurthestPossible. Clearance defaults to Tolerance,
        /// so a candidate must at least be that far from the model.
        /// </summary>
        public NodePlacement(NodePlacementRule nodePrule)
        {
            this.nodePlacementRule = nodePrule;
            this.clearanceDistance = Geometry.Tolerance;
        }

        public NodePlacement(NodePlacementRule nodePrule, double dist)
        {
            this.nodePlacementRule = nodePrule;
            this.clearanceDistance = dist;
        }

        /// <summary>
        /// The third argument depends on the rule: a curve parameter for UserSelectedParam, an
        /// angle for NoNode, and it is dropped for every other rule.
        /// </summary>
        public NodePlacement(NodePlacementRule nodePrule, double dist, double t)
        {
            this.nodePlacementRule = nodePrule;
            this.clearanceDistance = dist;

            if (nodePrule == NodePlacementRule.UserSelectedParam)
            {
                this.tParam = t;
            }
            else if (nodePrule == NodePlacementRule.NoNode)
            {
                this.angle = t;
            }
        }

        /// <summary>
        /// Copies every field. Point3d is a value type, so the point is independent of the source,
        /// while _randomness refers to the same Random object as the source.
        /// </summary>
        public NodePlacement(NodePlacement nodeplacement_to_copy)
        {
            this.nodePlacementRule = nodeplacement_to_copy.nodePlacementRule;
            this.tParam = nodeplacement_to_copy.tParam;
            this.angle = nodeplacement_to_copy.angle;
            this.selectedPoint = new Point3d(nodeplacement_to_copy.selectedPoint.X,
                nodeplacement_to_copy.selectedPoint.Y,
                nodeplacement_to_copy.selectedPoint.Z);
            this.clearanceDistance = nodeplacement_to_copy.clearanceDistance;
            this.seedNumber = nodeplacement_to_copy.seedNumber;
            this._lowerTolerance = nodeplacement_to_copy._lowerTolerance;
            this._maxIter = nodeplacement_to_copy._maxIter;
            this._randomness = nodeplacement_to_copy._randomness;
        }

        /// <summary>
        /// Domain index 0 is used for Converge, 1 for Stagnate and 2 for Diverge. They come from
        /// ConstructabilityDomain when the constraint type is Undefined and from ConstrainedDomain
        /// otherwise. Any other rate leaves the fresh empty Domain. Returns Point3d.Unset when
        /// nothing is approved, and may change this instance's rule and seed along the way.
        /// </summary>
        public Point3d GetFinalPoint(Model model, ForceSet forceSet, EntropyRate eR,
             TransformationConstraint constraint)
        {
            Domain dom = new Domain();
            if (constraint.Type == ConstraintType.Undefined)
            {
                switch (eR)
                {
                    case EntropyRate.Converge:
                        dom = forceSet.ConstructabilityDomain[0];
                        break;

                    case EntropyRate.Stagnate:
                        dom = forceSet.ConstructabilityDomain[1];
                        break;

                    case EntropyRate.Diverge:
                        dom = forceSet.ConstructabilityDomain[2];
                        break;
                }
            }
            else
            {
                switch (eR)
                {
                    case EntropyRate.Converge:
                        dom = forceSet.ConstrainedDomain[0];
                        break;

                    case EntropyRate.Stagnate:
                        dom = forceSet.ConstrainedDomain[1];
                        break;

                    case EntropyRate.Diverge:
                        dom = forceSet.ConstrainedDomain[2];
                        break;
                }
            }

            // The chosen domain serves both as the source of candidates and, inside _ptIsApproved,
            // as the transformability bound they must lie in.
            return this._getPoint(model, dom, forceSet, eR);
        }

        /// <summary>
        /// True only for the Undefined rule; Policy.IsNull relies on this.
        /// </summary>
        internal bool IsNull()
        {
            return this.nodePlacementRule == NodePlacementRule.Undefined;
        }

        private Point3d _getPoint(Model model, Domain domain, ForceSet forceSet,
            EntropyRate eR)
        {
            // Converge takes the first point of domain.PointsIn and approves it once, with no
            // retry and no use of the placement rule.
            if (eR == EntropyRate.Converge)
            {
                Point3d ptConverge = domain.PointsIn[0];
                bool isOk = this._ptIsApproved(model, forceSet, domain, ptConverge);

                if (isOk)
                {
                    return ptConverge;
                }
                else
                {
                    // A single failed approval under Converge ends the search with Unset.
                    return Point3d.Unset;
                }
            }
            else
            {
                // Normal policy
                Point3d pt = this._generatePoint(domain);
                // One attempt with the current rule before any retry; for the explicit rules this
                // is the user's own point or parameter.
                bool isOk = this._ptIsApproved(model, forceSet, domain, pt);

                if (isOk)
                {
                    return pt;
                }
                else
                {
                    // Start a loop that:
                    //
                    //  a) If seed mode: iterates to find another random point
                    //     and changes the node tree (new path) following this node in case
                    //     of "Increasing Seed" is True
                    //
                    //  b) If explicit mode fall to seed rule and regenerates the node tree.

                    // Becomes seed mode
                    if (this.nodePlacementRule == NodePlacementRule.UserSelectedParam
                        || this.nodePlacementRule == NodePlacementRule.UserSelectedPt)
                    {
                        // A failed user point or parameter turns into a seeded random search from
                        // seed 0. The change stays on the instance, so later calls also place
                        // randomly.
                        this.nodePlacementRule = NodePlacementRule.Random;
                        this.seedNumber = 0;
                        this._randomness = new System.Random(0);
                    }

                    // Trace: the rule is Random with seed 5 and the first point failed. The loop
                    // generates again with seed 5, then 6 and so on, raising the seed after each
                    // test. If seed 7 passes on the third pass, seedNumber ends at 8. If all 20
                    // passes fail, seeds 5 to 24 were tried, seedNumber ends at 25 and the result
                    // is Unset.
                    int count = 0;
                    while (isOk == false && count < this._maxIter)
                    {
                        // ClosestPossible and FurthestPossible keep their rule here, and
                        // _generatePoint does not read the seed for them.
                        pt = this._generatePoint(domain);
                        isOk = this._ptIsApproved(model, forceSet, domain, pt);
                        this.seedNumber++; // Do it for all case
                        this._randomness = new System.Random(this.seedNumber);
                        count++;
                    }

                    if (isOk == false)
                    {
                        // Unset tells GetFinalPoint's caller that no candidate passed within
                        // _maxIter attempts.
                        return Point3d.Unset;
                    }
                    else
                    {
                        return pt;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the current rule to one Domain query; only Random reads seedNumber. NoNode is never
        /// generated here and throws, and an Undefined rule yields default(Point3d), the origin.
        /// </summary>
        private Point3d _generatePoint(Domain domain)
        {
            switch (this.nodePlacementRule)
            {
                case NodePlacementRule.Random:
                    return domain.RandomPtInDomain(this.seedNumber);

                case NodePlacementRule.UserSelectedParam:
                    return domain.UserSelectedParam(this.tParam);

                case NodePlacementRule.UserSelectedPt:
                    return domain.UserSelectedPt(this.selectedPoint);

                case NodePlacementRule.ClosestPossible:
                    return domain.ClosestPossible();

                case NodePlacementRule.FurthestPossible:
                    return domain.FurthestPossible();

                case NodePlacementRule.NoNode:
                    throw new NotSupportedException();

                default:
                    // This need to be statistically nonprobable =)
                    return default(Point3d);
            }
        }

        /// <summary>
        /// Checks the candidate against the model in a fixed order and stops at the first failure.
        /// The order is: inside the design domain, clearance, reachability from the attaching
        /// points, and no foreign node lying on the new bars. Reads forceSet.Overlap, so
        /// _ptOverlapsExistingNodes must already have set it for this same point.
        /// </summary>
        private bool _ptIsValid(Model model, ForceSet forceSet,
            Point3d pt)
        {

            // Uses the strict form of the design domain test, whereas the transformability and
            // essential checks call IsPtInside with false.
            bool isPtInsideDomain = model.DesignDomain.IsPtInside(pt, strict: true);
            if (isPtInsideDomain == false)
            {
                return false;
            }

            // If node is not overlapping another existing one
            if (forceSet.Overlap.Item1 == false)
            {
                // Check clearance distance with design domain and other existing nodes
                // Except for overlapping existing nodes
                bool clearanceOk = this._ptSatisfiesClearanceDistance(model, pt);

                // Only points that do not overlap an existing node are held to the clearance
                // distance.
                if (clearanceOk == false)
                {
                    return false;
                }
            }

            // Check reachability from attaching node(s)
            // Checking that attachment node is OK should be included
            // with isPtInsideDomain
            bool reachabilityOk = this._ptSatisfiesReachability(model, forceSet, pt);

            if (reachabilityOk == false)
            {
                return false;
            }

            // Check that new node does not pass through other existing physical node
            bool notPassingThroughExGeometryOk =
                this._ptSatisfiesNoPassingThroughExistingNode(model, forceSet, pt);

            if (notPassingThroughExGeometryOk == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overlap is recomputed first because _ptIsValid and the pass-through check read
        /// forceSet.Overlap. Approval is then validity against the model followed by membership in
        /// the chosen domain.
        /// </summary>
        private bool _ptIsApproved(Model model, ForceSet forceSet, Domain domain,
            Point3d pt)
        {
            // Writes into the ForceSet passed in, so after any call the force set describes the
            // last tested point, approved or not.
            this._ptOverlapsExistingNodes(model, forceSet, pt);

            bool isValid = this._ptIsValid(model, forceSet, pt);

            if (isValid == false)
            {
                return false;
            }

            bool isTransformable = this._ptSatisfiesTransformability(domain, pt);
            if (isTransformable == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Non-strict membership test of the domain chosen by entropy rate, unlike the strict
        /// design domain test in _ptIsValid.
        /// </summary>
        private bool _ptSatisfiesTransformability(Domain domain, Point3d pt)
        {
            return domain.IsPtInside(pt, false);
        }

        /// <summary>
        /// Measures to model.ClosestPt and compares with clearanceDistance, where equality passes.
        /// With clearance 0.5, a closest point 0.4 away fails and one exactly 0.5 away passes.
        /// </summary>
        private bool _ptSatisfiesClearanceDistance(Model model, Point3d pt)
        {
            Point3d closestPt = model.ClosestPt(pt);
            double distance = pt.DistanceTo(closestPt);

            if (distance >= this.clearanceDistance)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Which existing points must see the new point depends on the force set. Monomial: Point1.
        /// Binomial Peripheral: Point2 only. Binomial Inbetween or Central: Point1 and Point2.
        /// Trinomial Peripheral: Point3. Trinomial Inbetween: Point1 and Point2. Trinomial Central:
        /// Point1 and Point3. Any other combination is rejected.
        /// </summary>
        private bool _ptSatisfiesReachability(Model model, ForceSet forceSet,
            Point3d pt)
        {
            if (forceSet.Type == ForceSetType.Monomial)
            {
                bool isReachable = model.DesignDomain.IsPtReachable(forceSet.Point1.Coord, pt);
                if (isReachable)
                {
                    return true;
                }
            }
            else if (forceSet.Type == ForceSetType.Binomial)
            {
                if (forceSet.Configuration == TopologicalConfiguration.Peripheral)
                {
                    bool isReachable = model.DesignDomain.IsPtReachable(forceSet.Point2.Coord, pt);
                    if (isReachable)
                    {
                        return true;
                    }
                }
                else if (forceSet.Configuration == TopologicalConfiguration.Inbetween
                    || forceSet.Configuration == TopologicalConfiguration.Central)
                {
                    bool isReachable = model.DesignDomain.IsPtReachable(forceSet.Point1.Coord, pt);
                    bool isReachable2 = model.DesignDomain.IsPtReachable(forceSet.Point2.Coord, pt);

                    if (isReachable && isReachable2)
                    {
                        return true;
                    }
                }
            }
            else if (forceSet.Type == ForceSetType.Trinomial)
            {
                if (forceSet.Configuration == TopologicalConfiguration.Peripheral)
                {
                    bool isReachable = model.DesignDomain.IsPtReachable(forceSet.Point3.Coord, pt);
                    if (isReachable)
                    {
                        return true;
                    }
                }
                // These Trinomial tests are separate ifs, but each matches a different
                // configuration, so at most one of them can run.
                if (forceSet.Configuration == TopologicalConfiguration.Inbetween)
                {
                    bool isReachable1 = model.DesignDomain.IsPtReachable(forceSet.Point1.Coord, pt);
                    bool isReachable2 = model.DesignDomain.IsPtReachable(forceSet.Point2.Coord, pt);

                    if (isReachable1 && isReachable2)
                    {
                        return true;
                    }
                }
                if (forceSet.Configuration == TopologicalConfiguration.Central)
                {
                    bool isReachable1 = model.DesignDomain.IsPtReachable(forceSet.Point1.Coord, pt);
                    bool isReachable2 = model.DesignDomain.IsPtReachable(forceSet.Point3.Coord, pt);

                    if (isReachable1 && isReachable2)
                    {
                        return true;
                    }
                }
            }

            // Reached for Undefined configurations, Binomial or Trinomial configurations with no
            // branch, other types and every failed test.
            return false;
        }

        /// <summary>
        /// Builds each new bar from an existing point to pt and scans every model node. A node
        /// lying on a bar must be that force's anchor or, for an overlapping point, usually the
        /// overlapped node; the first other node found returns false.
        /// </summary>
        private bool _ptSatisfiesNoPassingThroughExistingNode(Model model,
            ForceSet forceSet, Point3d pt)
        {
            if (forceSet.Overlap.Item1 == false)
            {
                if (forceSet.Type == ForceSetType.Monomial)
                {
                    // Without overlap, Monomial tests only the bar Point1–pt, and only Force1's
                    // anchor may lie on it.
                    LineCurve lineMonomial = new LineCurve(forceSet.Point1.Coord, pt);

                    foreach (Node node in model.Nodes)
                    {
                        bool isInSegments = Geometry.IsPtOnSegment(node.Coord, lineMonomial);

                        if (isInSegments)
                        {
                            // If it is contained in the segments, it can only happen
                            // if it overlaps the top node of one of the attachments segments.
                            // Without exception, only one

                            if (node.Id != forceSet.Force1.Anchor.Id)
                            {
                                return false;
                            }
                        }
                    }
                }
                else if (forceSet.Type == ForceSetType.Binomial)
                {
                    if (forceSet.Configuration == TopologicalConfiguration.Central
                        || forceSet.Configuration == TopologicalConfiguration.Inbetween)
                    {
                        // Central and Inbetween join both Point1 and Point2 to pt, and each bar
                        // allows only its own force's anchor.
                        LineCurve lineBinomial1 = new LineCurve(forceSet.Point1.Coord, pt);
                        LineCurve lineBinomial2 = new LineCurve(forceSet.Point2.Coord, pt);

                        foreach (Node node in model.Nodes)
                        {
                            bool isInSegments = Geometry.IsPtOnSegment(node.Coord, lineBinomial1);

                            if (isInSegments)
                            {
                                if (node.Id != forceSet.Force1.Anchor.Id)
                                {
                                    return false;
                                }
                            }

                            bool isInSegments2 = Geometry.IsPtOnSegment(node.Coord, lineBinomial2);

                            if (isInSegments2)
                            {
                                if (node.Id != forceSet.Force2.Anchor.Id)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any configuration other than Central and Inbetween, Peripheral included,
                        // tests only the bar from Point2, on which Force2's anchor is allowed.
                        LineCurve lineBinomial1 = new LineCurve(forceSet.Point2.Coord, pt);

                        foreach (Node node in model.Nodes)
                        {
                            bool isInSegments = Geometry.IsPtOnSegment(node.Coord, lineBinomial1);

                            if (isInSegments)
                            {
                                if (node.Id != forceSet.Force2.Anchor.Id)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                else if (forceSet.Type == ForceSetType.Trinomial)
                {
                    throw new NotImplementedException();
                }
            }
            else // Overlap
            {
                // specialCase means the overlapped node is Point1 or Point2 itself. Point2?.Id
                // yields null when Point2 is null, and the comparison is then false.
                bool specialCase = false;
                if (forceSet.Overlap.Item2 == forceSet.Point1.Id
                    || forceSet.Overlap.Item2 == forceSet.Point2?.Id)
                {
                    specialCase = true;
                }

                if (forceSet.Type == ForceSetType.Monomial)
                {
                    if (specialCase)
                    {
                        throw new NotSupportedException();
                    }

                    // Same bar as without overlap, but the overlapped node is also allowed on it.
                    LineCurve lineMonomial = new LineCurve(forceSet.Point1.Coord, pt);

                    foreach (Node node in model.Nodes)
                    {
                        bool isInSegments = Geometry.IsPtOnSegment(node.Coord, lineMonomial);

                        if (isInSegments)
                        {
                            if (node.Id != forceSet.Overlap.Item2
                                && node.Id != forceSet.Force1.Anchor.Id)
                            {
                                return false;
                            }
                        }
                    }
                }
                else if (forceSet.Type == ForceSetType.Binomial)
                {
                    if (specialCase)
                    {
                        // When pt falls on Point1 or Point2, the bar tested runs between Point1
                        // and Point2, and only the two anchors may lie on it.
                        LineCurve lineBinomial = new LineCurve(forceSet.Point1.Coord, forceSet.Point2.Coord);

                        foreach (Node node in model.Nodes)
                        {
                            bool isInSegments = Geometry.IsPtOnSegment(node.Coord, lineBinomial);

                            if (isInSegments)
                            {
                                if (node.Id != forceSet.Force1.Anchor.Id
                                && node.Id != forceSet.Force2.Anchor.Id)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (forceSet.Configuration == TopologicalConfiguration.Central
                            || forceSet.Configuration == TopologicalConfiguration.Inbetween)
                        {
                            // Same two bars as without overlap, but the overlapped node is allowed
                            // on either of them.
                            LineCurve lineBinomial1 = new LineCurve(forceSet.Point1.Coord, pt);
                            LineCurve lineBinomial2 = new LineCurve(forceSet.Point2.Coord, pt);

                            foreach (Node node in model.Nodes)
                            {
                                bool isInSegments = Geometry.IsPtOnSegment(node.Coord, lineBinomial1);

                                if (isInSegments)
                                {
                                    if (node.Id != forceSet.Overlap.Item2
                                        && node.Id != forceSet.Force1.Anchor.Id)
                                    {
                                        return false;
                                    }
                                }

                                bool isInSegments2 = Geometry.IsPtOnSegment(node.Coord, lineBinomial2);

                                if (isInSegments2)
                                {
                                    if (node.Id != forceSet.Overlap.Item2
                                        && node.Id != forceSet.Force2.Anchor.Id)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unlike the other overlap branches, the overlapped node is not
                            // allowed here; only Force2's anchor is.
                            LineCurve lineBinomial1 = new LineCurve(forceSet.Point2.Coord, pt);

                            foreach (Node node in model.Nodes)
                            {
                                bool isInSegments = Geometry.IsPtOnSegment(node.Coord, lineBinomial1);

                                if (isInSegments)
                                {
                                    if (node.Id != forceSet.Force2.Anchor.Id)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (forceSet.Type == ForceSetType.Trinomial)
                {
                    throw new NotImplementedException();
                }
            }


            // Reached when no disallowed node was found, and for any force set type other than the
            // three handled.
            return true;
        }

        /// <summary>
        /// Records the first node closer than Tolerance as (true, node Id) and stops, else no
        /// overlap, so each point is judged by its own.
        /// </summary>
        private void _ptOverlapsExistingNodes(Model model, ForceSet forceSet, Point3d pt)
        {
            forceSet.Overlap = new Tuple<bool, int>(false, -1);
            foreach (Node node in model.Nodes)
            {
                // Strictly less than Tolerance: a node exactly Tolerance away does not count as an
                // overlap.
                if (node.Coord.DistanceTo(pt) < Tolerance)
                {
                    forceSet.Overlap = new Tuple<bool, int>(true, node.Id);
                    break;
                }
            }
        }

        /// <summary>
        /// Prints the rule, the seed and a rule-specific part. For example, Random with seed 3
        /// gives "Random [seed number: 3] [-]", and UserSelectedParam with t 1 and seed 0 gives
        /// "UserSelectedParam [seed number: 0] [t_param: 1]". The seed is printed for every rule,
        /// and Undefined ends in an empty bracket.
        /// </summary>
        public override string ToString()
        {
            string final_str = "[";

            if (this.nodePlacementRule == NodePlacementRule.Random)
            {
                final_str += "-";
            }
            else if (this.nodePlacementRule == NodePlacementRule.UserSelectedParam)
            {
                final_str += "t_param: " + this.tParam.ToString();
            }
            else if (this.nodePlacementRule == NodePlacementRule.UserSelectedPt)
            {
                final_str += "pt: " + this.selectedPoint.ToString();
            }
            else if (this.nodePlacementRule == NodePlacementRule.ClosestPossible)
            {
                final_str += "bounds inherited from constraints";
            }
            else if (this.nodePlacementRule == NodePlacementRule.FurthestPossible)
            {
                final_str += "bounds inherited from constraints";
            }
            else if (this.nodePlacementRule == NodePlacementRule.NoNode)
            {
                final_str += "angle: " + this.angle.ToString() + " rads";
            }

            return this.nodePlacementRule.ToString()
                + " [seed number: "
                + this.seedNumber.ToString()
                + "] "
                + final_str
                + "]";
        }

        /// <summary>
        /// Picks the existing point a NoNode step builds from. It returns Point1 for Monomial,
        /// Binomial Central or Undefined, and Trinomial Inbetween or Central. It returns Point2 for
        /// Binomial Peripheral and Point3 for Trinomial Peripheral. Any other combination, Binomial
        /// Inbetween among them, returns default(Point3d), the origin.
        /// </summary>
        internal Point3d NoNodePtLocation(ForceSet forceSet)
        {
            if (forceSet.Type == ForceSetType.Monomial)
            {
                return forceSet.Point1.Coord;
            }
            else if (forceSet.Type == ForceSetType.Binomial)
            {
                if (forceSet.Configuration == TopologicalConfiguration.Central
                    || forceSet.Configuration == TopologicalConfiguration.Undefined)
                {
                    return forceSet.Point1.Coord;
                }
                else if (forceSet.Configuration == TopologicalConfiguration.Peripheral)
                {
                    return forceSet.Point2.Coord;
                }
            }
            else if (forceSet.Type == ForceSetType.Trinomial)
            {
                if (forceSet.Configuration == TopologicalConfiguration.Inbetween)
                {
                    return forceSet.Point1.Coord;
                }
                else if (forceSet.Configuration == TopologicalConfiguration.Peripheral)
                {
                    return forceSet.Point3.Coord;
                }
                else if (forceSet.Configuration == TopologicalConfiguration.Central)
                {
                    return forceSet.Point1.Coord;
                }
            }

            return default(Point3d);
        }

        /// <summary>
        /// Reduced check with only the non-strict design domain test and reachability. The domain
        /// test is skipped when forceSet.Overlap marks pt as overlapping a node, so that field must
        /// be current for pt.
        /// </summary>
        private bool _ptIsValidEssential(Model model, ForceSet forceSet,
            Point3d pt)
        {
            bool isPtInsideDomain;
            if (forceSet.Overlap.Item1 == false)
            {
                isPtInsideDomain = model.DesignDomain.IsPtInside(pt, false);
                if (isPtInsideDomain == false)
                {
                    return false;
                }
            }

            bool reachabilityOk = this._ptSatisfiesReachability(model, forceSet, pt);

            if (reachabilityOk == false)
            {
                return false;
            }

            return true;
        }

        private bool _ptSatisfiesNoIntersectingBars(Model model, ForceSet forceSet,
            Point3d pt, TransformationConstraint constraint)
        {
            // This need to be calculated at the level
            // of simulation and throws an error there at the time.
            // Otherwise the simulation is aborted globally.
            // If it is done here, it will only cancel the branch.
            // (and the branch is not allowed to form in first place in this case)
            return false;
        }

        /// <summary>
        /// Each bar the configuration forms must lie within minimumLength minus slack and
        /// maximumLength plus slack, where slack is Tolerance times _lowerTolerance. The overlap
        /// argument, not forceSet.Overlap.Item1, picks the branch, though the overlap branch reads
        /// forceSet.Overlap.Item2. A null constraint passes.
        /// </summary>
        private bool _ptSatisfiesBarLengthConstraints(ForceSet forceSet,
            Point3d pt, TransformationConstraint constraint, bool overlap = false)
        {
            if (constraint == null) return true;

            if (overlap == false)
            {
                // All the metrics in meters
                if (forceSet.Type == ForceSetType.Monomial)
                {
                    double distance1 = forceSet.Point1.Coord.DistanceTo(pt);

                    // Worked example with minimumLength 1, maximumLength 2 and a Tolerance of
                    // 0.001, giving a slack of 0.015. A distance of 0.99 passes because 1 − 0.99 =
                    // 0.01 ≤ 0.015, while 2.02 fails because 2.02 − 2 = 0.02.
                    if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                        &&
                        (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                        )
                    {
                        return true;
                    }
                }
                else
                {
                    if (forceSet.Type == ForceSetType.Binomial)
                    {
                        if (forceSet.Configuration == TopologicalConfiguration.Peripheral)
                        {
                            // Peripheral also measures the existing bar Point1–Point2 beside the
                            // new bar Point2–pt. A chain whose earlier bar is out of range
                            // therefore fails for every pt.
                            double distance1 = forceSet.Point1.Coord.DistanceTo(
                                forceSet.Point2.Coord);

                            double distance2 = forceSet.Point2.Coord.DistanceTo(
                                pt);

                            if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                                &&
                                (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                                &&
                                (constraint.minimumLength - distance2) <= Tolerance * _lowerTolerance
                                &&
                                (distance2 - constraint.maximumLength) <= Tolerance * _lowerTolerance)
                            {
                                return true;
                            }
                        }
                        else if (forceSet.Configuration == TopologicalConfiguration.Undefined
                            || forceSet.Configuration == TopologicalConfiguration.Central)
                        {
                            // Central and Undefined join both points to pt, so both new bars must
                            // be in range.
                            double distance1 = forceSet.Point1.Coord.DistanceTo(
                                pt);

                            double distance2 = forceSet.Point2.Coord.DistanceTo(
                                pt);

                            if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                                &&
                                (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                                &&
                                (constraint.minimumLength - distance2) <= Tolerance * _lowerTolerance
                                &&
                                (distance2 - constraint.maximumLength) <= Tolerance * _lowerTolerance)
                            {
                                return true;
                            }
                        }
                    }
                    else if (forceSet.Type == ForceSetType.Trinomial)
                    {
                        if (forceSet.Configuration == TopologicalConfiguration.Peripheral)
                        {
                            // Trinomial Peripheral measures the chain Point1–Point2–Point3 and
                            // then the new bar Point3–pt.
                            double distance1 = forceSet.Point1.Coord.DistanceTo(
                                forceSet.Point2.Coord);

                            double distance2 = forceSet.Point2.Coord.DistanceTo(
                                forceSet.Point3.Coord);

                            double distance3 = forceSet.Point3.Coord.DistanceTo(
                                pt);

                            if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                                &&
                                (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                                &&
                                (constraint.minimumLength - distance2) <= Tolerance * _lowerTolerance
                                &&
                                (distance2 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                                &&
                                (constraint.minimumLength - distance3) <= Tolerance * _lowerTolerance
                                &&
                                (distance3 - constraint.maximumLength) <= Tolerance * _lowerTolerance)
                            {
                                return true;
                            }
                        }
                        else if (forceSet.Configuration == TopologicalConfiguration.Inbetween)
                        {
                            // Inbetween measures the existing bar Point2–Point3 and the new bars
                            // from Point1 and Point2 to pt.
                            double distance1 = forceSet.Point2.Coord.DistanceTo(
                                forceSet.Point3.Coord);

                            double distance2 = forceSet.Point1.Coord.DistanceTo(
                                pt);

                            double distance3 = forceSet.Point2.Coord.DistanceTo(
                                pt);

                            if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                                &&
                                (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                                &&
                                (constraint.minimumLength - distance2) <= Tolerance * _lowerTolerance
                                &&
                                (distance2 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                                &&
                                (constraint.minimumLength - distance3) <= Tolerance * _lowerTolerance
                                &&
                                (distance3 - constraint.maximumLength) <= Tolerance * _lowerTolerance)
                            {
                                return true;
                            }
                        }
                        else if (forceSet.Configuration == TopologicalConfiguration.Central)
                        {
                            // Central joins all three points to pt, so three new bars are checked.
                            double distance1 = forceSet.Point1.Coord.DistanceTo(
                                pt);

                            double distance2 = forceSet.Point2.Coord.DistanceTo(
                                pt);

                            double distance3 = forceSet.Point3.Coord.DistanceTo(
                                pt);

                            if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                                &&
                                (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                                &&
                                (constraint.minimumLength - distance2) <= Tolerance * _lowerTolerance
                                &&
                                (distance2 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                                &&
                                (constraint.minimumLength - distance3) <= Tolerance * _lowerTolerance
                                &&
                                (distance3 - constraint.maximumLength) <= Tolerance * _lowerTolerance)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else // Overlap is true
            {
                // specialCase means the overlapped node is Point1 or Point2 itself, as in the
                // pass-through check.
                bool specialCase = false;
                if (forceSet.Overlap.Item2 == forceSet.Point1.Id
                    || forceSet.Overlap.Item2 == forceSet.Point2.Id)
                {
                    specialCase = true;
                }

                if (forceSet.Type == ForceSetType.Monomial)
                {
                    if (specialCase)
                    {
                        throw new NotSupportedException();
                    }

                    double distance1 = forceSet.Point1.Coord.DistanceTo(pt);

                    if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                        &&
                        (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                        )
                    {
                        return true;
                    }
                }
                else
                {
                    if (forceSet.Type == ForceSetType.Binomial)
                    {
                        if (specialCase)
                        {
                            // With pt on Point1 or Point2, only the bar Point1–Point2 is measured
                            // for Central and Undefined.
                            double distance1 = forceSet.Point1.Coord.DistanceTo(
                                forceSet.Point2.Coord);

                            if (forceSet.Configuration == TopologicalConfiguration.Peripheral)
                            {
                                throw new NotImplementedException();
                            }
                            else if (forceSet.Configuration == TopologicalConfiguration.Central
                                || forceSet.Configuration == TopologicalConfiguration.Undefined)
                            {
                                if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                                    &&
                                    (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance)
                                {
                                    return true;
                                }
                            }

                        }
                        else
                        {
                            if (forceSet.Configuration == TopologicalConfiguration.Peripheral)
                            {
                                // Without the special case, the bars match the non-overlap
                                // Binomial branches.
                                double distance1 = forceSet.Point1.Coord.DistanceTo(
                                    forceSet.Point2.Coord);

                                double distance2 = forceSet.Point2.Coord.DistanceTo(
                                    pt);

                                if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                                    &&
                                    (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                                    &&
                                    (constraint.minimumLength - distance2) <= Tolerance * _lowerTolerance
                                    &&
                                    (distance2 - constraint.maximumLength) <= Tolerance * _lowerTolerance)
                                {
                                    return true;
                                }
                            }
                            else if (forceSet.Configuration == TopologicalConfiguration.Undefined
                                || forceSet.Configuration == TopologicalConfiguration.Central)
                            {
                                double distance1 = forceSet.Point1.Coord.DistanceTo(
                                    pt);

                                double distance2 = forceSet.Point2.Coord.DistanceTo(
                                    pt);

                                if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                                    &&
                                    (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                                    &&
                                    (constraint.minimumLength - distance2) <= Tolerance * _lowerTolerance
                                    &&
                                    (distance2 - constraint.maximumLength) <= Tolerance * _lowerTolerance)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else if (forceSet.Type == ForceSetType.Trinomial)
                    {
                        throw new NotImplementedException();
                    }
                }
            }

            // Reached for any bar out of range and for configurations with no branch, such as
            // Binomial Inbetween.
            return false;
        }

        /// <summary>
        /// For Binomial configurations, the two bars must have equal lengths within the slack
        /// instead of lying in a range. Monomial and the Binomial overlap special case still use
        /// the minimum and maximum test, and a null constraint passes.
        /// </summary>
        private bool _ptSatisfiesBarLengthEqualities(ForceSet forceSet,
            Point3d pt, TransformationConstraint constraint, bool overlap = false)
        {
            if (constraint == null) return true;

            if (overlap == false)
            {
                // All the metrics in meters
                if (forceSet.Type == ForceSetType.Monomial)
                {
                    double distance1 = forceSet.Point1.Coord.DistanceTo(pt);

                    if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                        &&
                        (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                        )
                    {
                        return true;
                    }
                }
                else
                {
                    if (forceSet.Type == ForceSetType.Binomial)
                    {
                        // Starting at NaN means a configuration with neither branch compares
                        // Math.Abs(NaN) with <=, which is false, so the method returns false.
                        double distance1 = double.NaN;
                        double distance2 = double.NaN;

                        if (forceSet.Configuration == TopologicalConfiguration.Undefined
                            || forceSet.Configuration == TopologicalConfiguration.Central)
                        {
                            distance1 = forceSet.Point1.Coord.DistanceTo(pt);
                            distance2 = forceSet.Point2.Coord.DistanceTo(pt);
                        }
                        else if (forceSet.Configuration == TopologicalConfiguration.Peripheral)
                        {
                            distance1 = forceSet.Point1.Coord.DistanceTo(
                                    forceSet.Point2.Coord);
                            distance2 = forceSet.Point2.Coord.DistanceTo(pt);
                        }

                        // With a slack of 0.015, bars of 1.000 and 1.010 differ by 0.010 and pass,
                        // while 1.000 and 1.020 differ by 0.020 and fail.
                        if (Math.Abs(distance1 - distance2) <= Tolerance * _lowerTolerance)
                        {
                            return true;
                        }
                    }
                    else if (forceSet.Type == ForceSetType.Trinomial)
                    {
                        throw new NotImplementedException();
                    }
                }
            }
            else // Overlap is true
            {
                bool specialCase = false;
                if (forceSet.Overlap.Item2 == forceSet.Point1.Id
                    || forceSet.Overlap.Item2 == forceSet.Point2.Id)
                {
                    specialCase = true;
                }

                if (forceSet.Type == ForceSetType.Monomial)
                {
                    if (specialCase)
                    {
                        throw new NotSupportedException();
                    }

                    double distance1 = forceSet.Point1.Coord.DistanceTo(pt);

                    if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                        &&
                        (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance
                        )
                    {
                        return true;
                    }
                }
                else
                {
                    if (forceSet.Type == ForceSetType.Binomial)
                    {
                        if (specialCase)
                        {
                            // An overlap on Point1 or Point2 leaves only the bar Point1–Point2, so
                            // there is no pair to compare and the range test is used.
                            double distance1 = forceSet.Point1.Coord.DistanceTo(
                                forceSet.Point2.Coord);

                            if ((constraint.minimumLength - distance1) <= Tolerance * _lowerTolerance
                                &&
                                (distance1 - constraint.maximumLength) <= Tolerance * _lowerTolerance)
                            {
                                return true;
                            }

                        }
                        else
                        {
                            double distance1 = double.NaN;
                            double distance2 = double.NaN;

                            if (forceSet.Configuration == TopologicalConfiguration.Undefined
                            || forceSet.Configuration == TopologicalConfiguration.Central)
                            {
                                distance1 = forceSet.Point1.Coord.DistanceTo(pt);
                                distance2 = forceSet.Point2.Coord.DistanceTo(pt);
                            }
                            else if (forceSet.Configuration == TopologicalConfiguration.Peripheral)
                            {
                                distance1 = forceSet.Point1.Coord.DistanceTo(
                                        forceSet.Point2.Coord);
                                distance2 = forceSet.Point2.Coord.DistanceTo(pt);
                            }

                            if (Math.Abs(distance1 - distance2) <= Tolerance * _lowerTolerance)
                            {
                                return true;
                            }

                        }
                    }
                    else if (forceSet.Type == ForceSetType.Trinomial)
                    {
                        throw new NotImplementedException();
                    }
                }
            }

            return false;
        }
    }


    /// <summary>
    /// One combination of the rules that drive a step: force selection, node placement,
    /// indeterminacy handling, entropy rate and constraint. Fields hold references, so policies
    /// built from the same objects share them.
    /// </summary>
    public class Policy
    {
        public NodePlacement nodeP;
        public ForceSelection forceS;
        public ForceIndeterminacies forceI;
        /// <summary>
        /// Undefined makes IsNull true.
        /// </summary>
        public EntropyRate entR = EntropyRate.Undefined;
        /// <summary>
        /// ToString prints None when the constraint's Type is Undefined.
        /// </summary>
        public TransformationConstraint constraint;

        public Policy()
        {
        }

        public Policy(ForceSelection forceSObj, NodePlacement nodePObj,
            ForceIndeterminacies forceIObj, EntropyRate entropyRate,
            TransformationConstraint constraintObj)
        {
            this.forceS = forceSObj;
            this.nodeP = nodePObj;
            this.forceI = forceIObj;
            this.entR = entropyRate;
            this.constraint = constraintObj;
        }

        /// <summary>
        /// Shallow copy: the new policy refers to the same NodePlacement and other rule objects, so
        /// rule and seed changes made by NodePlacement._getPoint show in both.
        /// </summary>
        public Policy(Policy policy_to_copy)
        {
            this.entR = policy_to_copy.entR;
            this.nodeP = policy_to_copy.nodeP;
            this.forceS = policy_to_copy.forceS;
            this.forceI = policy_to_copy.forceI;
            this.constraint = policy_to_copy.constraint;
        }

        /// <summary>
        /// True if the rate is Undefined or any of the three rule objects reports itself null; the
        /// constraint is not checked.
        /// </summary>
        internal bool IsNull()
        {
            // It is assumed that if these three have, the other ones have.
            return this.entR == EntropyRate.Undefined
                || this.nodeP.IsNull()
                || this.forceS.IsNull()
                || this.forceI.IsNull();
        }

        /// <summary>
        /// Builds one policy per entry of the category with the largest count, and the other
        /// categories contribute only their first element. The count arguments decide, not the list
        /// lengths, so the controlling list needs that many entries and each other list at least
        /// one. All counts zero give an empty list.
        /// </summary>
        public static List<Policy> GetPolicies(int entropies, int forceSelections,
           int nodePlacements, int forceIndeterminacies,
           List<EntropyRate> eR,
           List<ForceSelection> forceSelectionObjs,
           List<NodePlacement> nodePlacementObjs,
           List<ForceIndeterminacies> forceIndeterminaciesObjs,
           TransformationConstraint constraint)
        {
            var policies = new List<Policy>();
            var maximum = 0;
            // Which one has control
            var control_item = 0;
            // AUTOMATIC COMBINATIONS
            if (entropies > maximum)
            {
                maximum = entropies;
                control_item = 0;
            }
            // Strict > means a tie keeps the earlier category. For example, counts of 1, 3, 3 and
            // 2 put force selections in control, giving three policies with forceSelectionObjs[0],
            // [1] and [2] and the first of each other list.
            if (forceSelections > maximum)
            {
                maximum = forceSelections;
                control_item = 1;
            }
            if (nodePlacements > maximum)
            {
                maximum = nodePlacements;
                control_item = 2;
            }
            if (forceIndeterminacies > maximum)
            {
                maximum = forceIndeterminacies;
                control_item = 3;
            }
            // Every policy receives the same constraint object.
            for (int i = 0; i < maximum; i++)
            {
                if (control_item == 0)
                {
                    // control_item 0
                    policies.Add(new Policy(
                        forceSelectionObjs[0],
                        nodePlacementObjs[0],
                        forceIndeterminaciesObjs[0],
                        eR[i],
                        constraint));
                }
                else if (control_item == 1)
                {
                    // control_item 1
                    policies.Add(new Policy(
                        forceSelectionObjs[i],
                        nodePlacementObjs[0],
                        forceIndeterminaciesObjs[0],
                        eR[0],
                        constraint));
                }
                else if (control_item == 2)
                {
                    // control_item 2
                    policies.Add(new Policy(
                        forceSelectionObjs[0],
                        nodePlacementObjs[i],
                        forceIndeterminaciesObjs[0],
                        eR[0],
                        constraint));
                }
                else if (control_item == 3)
                {
                    // control_item 3
                    policies.Add(new Policy(
                        forceSelectionObjs[0],
                        nodePlacementObjs[0],
                        forceIndeterminaciesObjs[i],
                        eR[0],
                        constraint));
                }
            }

            return policies;
        }

        /// <summary>
        /// Prints each rule on its own line followed by the constraint or None; a Converge rate,
        /// for example, opens with "ENTROPY RATE: Converge,".
        /// </summary>
        public override string ToString()
        {
            var strPolicy = "ENTROPY RATE: " + this.entR.ToString() + ",\n"
                + "FORCE SELECTION RULE: " + this.forceS.ToString() + ",\n"
                + "NODE PLACEMENT RULE: " + this.nodeP.ToString() + ",\n"
                + "FORCE INDETERMINACIES RULES: " + this.forceI.ToString()
                + ",\n"
                + "CONSTRAINT: ";

            if (this.constraint.Type != ConstraintType.Undefined)
            {
                strPolicy += this.constraint.ToString();
            }
            else
            {
                strPolicy += "None";
            }

            return strPolicy;
        }
    }

    /// <summary>
    /// Record of a step: the policy it ran under plus the force set, point and entropy rate
    /// actually used. The base copy shares the policy's rule objects, and the three values are set
    /// once here and exposed read-only.
    /// </summary>
    public class PolicyHistory : Policy
    {
        private ForceSet _actual_forceset;
        private Point3d _actual_point;
        private EntropyRate _actual_entR;

        public PolicyHistory(Policy policy, ForceSet actual_forceset, Point3d actual_point, EntropyRate actual_entropy) : base(policy)
        {
            this._actual_forceset = actual_forceset;
            this._actual_point = actual_point;
            this._actual_entR = actual_entropy;
        }

        public ForceSet Forceset => _actual_forceset;
        public Point3d Point => _actual_point;
        /// <summary>
        /// Kept apart from the inherited entR, so both the policy's rate and the rate applied stay
        /// available.
        /// </summary>
        public EntropyRate EntR_Applied => _actual_entR;
    }
}
