/*
 * Chooses which set of forces a transformation acts on and at what entropy rate. Constructors
 * record a selection rule with its inputs: a stored set, a seed, a point or a 0 to 1 id.
 * GetFinalForceSets builds ordered candidates through _sortForceSets, or hands IndexExplicit to
 * GetFinalForceSet_Explicit. Both entry points first try a two-force shortcut on the first
 * candidate, then pass the list and a possibly lowered rate to a selector. The selector tests
 * candidates for validity, constraint compliance and transformability, downgrading the rate toward
 * Diverge. The result is the chosen set with the rate it passed at, or null when nothing passes.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace LibraLib
{
    public class ForceSelection
    {

        // constructors
        public ForceSelection()
        { }

        /// <summary>
        /// Wraps an existing set for the ManuallyExplicit rule, taking the type and configuration
        /// from the set. flipForces and seedNumber stay null, which works because _sortForceSets
        /// returns this set before reading either.
        /// </summary>
        public ForceSelection(ForceSet forceS)
        {
            this.forceSet = forceS;
            this.forceSelectionRule = ForceSelectionRule.ManuallyExplicit;
            this.forceSetType = forceSet.Type;
            this.topologicalConfiguration = forceSet.Configuration;
        }

        public ForceSelection(ForceSelectionRule forceSrule, ForceSetType setType, TopologicalConfiguration topConf, bool flip = false)
        {
            this.forceSelectionRule = forceSrule;
            this.forceSetType = setType;
            this.topologicalConfiguration = topConf;
            this.flipForces = flip;
        }

        /// <summary>
        /// This is the only constructor that sets seedNumber and the generator. _sortForceSets
        /// reads seedNumber.Value for the Random rule, so that rule needs this constructor.
        /// </summary>
        public ForceSelection(ForceSelectionRule forceSrule, ForceSetType setType, TopologicalConfiguration topConf, int seed, bool flip = false)
        {
            this.forceSelectionRule = forceSrule;
            this.forceSetType = setType;
            this.topologicalConfiguration = topConf;
            this.flipForces = flip;
            this.seedNumber = seed;
            this._randomness = new Random(seed);
        }

        /// <summary>
        /// The id is later remapped from the range 0 to 1 onto the candidate list's index range by
        /// the explicit selector.
        /// </summary>
        public ForceSelection(ForceSetType setType, TopologicalConfiguration topConf, double id)
        {
            this.forceSelectionRule = ForceSelectionRule.IndexExplicit;
            this.forceSetType = setType;
            this.topologicalConfiguration = topConf;
            this.forcesetID = id;
            this.flipForces = false;
        }

        /// <summary>
        /// Stores the point for ProximityToUserSelectedPoint, which _sortForceSets unwraps with
        /// .Value.
        /// </summary>
        public ForceSelection(ForceSetType setType, TopologicalConfiguration topConf, Point3d pt, bool flip = false)
        {
            this.forceSelectionRule = ForceSelectionRule.ProximityToUserSelectedPoint;
            this.referencedPoint = pt;
            this.forceSetType = setType;
            this.topologicalConfiguration = topConf;
            this.flipForces = flip;
        }

        /// <summary>
        /// The stored set goes through ForceSet's copy constructor and the point is rebuilt from
        /// its coordinates. The generator instance is shared with the source.
        /// </summary>
        public ForceSelection(ForceSelection forceS_to_copy)
        {
            this.forceSelectionRule = forceS_to_copy.forceSelectionRule;
            this.forceSet = new ForceSet(forceS_to_copy.forceSet);
            if(forceS_to_copy.referencedPoint == null)
            {
                this.referencedPoint = null;
            }
            else
            {
                var pt_toCopy = forceS_to_copy.referencedPoint.Value;
                this.referencedPoint = new Point3d(pt_toCopy.X, pt_toCopy.Y, pt_toCopy.Z);
            }
            this.forceSetType = forceS_to_copy.forceSetType;
            this.topologicalConfiguration = forceS_to_copy.topologicalConfiguration;
            this.flipForces = forceS_to_copy.flipForces;
            this.seedNumber = forceS_to_copy.seedNumber;
            this.forcesetID = forceS_to_copy.forcesetID;
            this._randomness = forceS_to_copy._randomness;
        }

        //fields
        public ForceSelectionRule forceSelectionRule = ForceSelectionRule.Undefined;
        public ForceSetType forceSetType = ForceSetType.Undefined;
        public TopologicalConfiguration topologicalConfiguration = TopologicalConfiguration.Undefined;
        /// <summary>
        /// Left null by the parameterless and stored-set constructors. _sortForceSets reads .Value
        /// on the proximity path and after every matched rule-based case, so those paths need it
        /// set.
        /// </summary>
        public bool? flipForces;
        public int? seedNumber;
        /// <summary>
        /// Position from 0 to 1 across the candidate list, read only by the id-based selector.
        /// </summary>
        public double? forcesetID;
        /// <summary>
        /// The stored-set constructor replaces this. For ManuallyExplicit it is the single
        /// candidate.
        /// </summary>
        public ForceSet forceSet = new ForceSet();
        public Point3d? referencedPoint = null;
        private Random _randomness;

        //methods
        public Tuple<ForceSet, EntropyRate> GetFinalForceSet_Explicit(Model model, NodePlacement nodeP, TransformationConstraint constraint, EntropyRate eR)
        {
            // Candidates come from RuleForceSelection.Explicit, which, unlike most rule-based
            // calls, takes no domain.
            var tempForces = model.ForceIdToObjects();
            var forcesets = RuleForceSelection.Explicit(tempForces,this.forceSetType, this.topologicalConfiguration);
            // Two-force shortcut: only the first candidate is examined. It must be coaligned and
            // pass the direct-connectivity check before IsCableOrBar is asked for a rate.
            if(model.NumberInterimForces == 2)
            {
                if (forcesets[0].IsCoaligned())
                {
                    bool direct_valid = forcesets[0].IsValidCandidate_DirectConnectivity(model.DesignDomain, constraint);
                    if (direct_valid)
                    {
                        // A defined rate here returns the set at once with that rate, skipping the
                        // general selection.
                        var entr = forcesets[0].IsCableOrBar();
                        if (entr != EntropyRate.Undefined)
                        {
                            return new Tuple<ForceSet, EntropyRate>(forcesets[0], entr);
                        }
                        else
                        {
                            // When IsCableOrBar gives Undefined, the search continues at Diverge.
                            // If the caller already asked for Diverge there is no lower rate left,
                            // so null is returned.
                            if (eR != EntropyRate.Diverge)
                            {
                                eR = EntropyRate.Diverge;
                            }
                            else
                            {
                                return null;
                            }

                        }

                    }
                    else
                    {
                        // Direct connectivity failed, so the general search below starts at
                        // Diverge.
                        eR = EntropyRate.Diverge;
                    }
                }
            }

            // Picks by forcesetID using the selector without a priority argument.
            return _selectForceSet(model.DesignDomain, forcesets, nodeP, constraint, eR);

        }

        /// <summary>
        /// Same two-force shortcut as the explicit path, but candidates come from the configured
        /// rule and the choice follows the given priority. IndexExplicit takes the explicit path,
        /// which picks by the id.
        /// </summary>
        public Tuple<ForceSet, EntropyRate> GetFinalForceSets(Model model, NodePlacement nodeP,TransformationConstraint constraint, TransformationPriority priority, EntropyRate eR)
        {
            // IndexExplicit never reaches _sortForceSets, so its candidates always come from
            // RuleForceSelection.Explicit.
            if (this.forceSelectionRule == ForceSelectionRule.IndexExplicit)
            {
                return GetFinalForceSet_Explicit(model, nodeP, constraint, eR);
            }
            var tempForces = model.ForceIdToObjects();

            // The order of this list is the preference order for both priority strategies, and its
            // first entry is the one the shortcut tests.
            var forcesets = _sortForceSets(tempForces, model.DesignDomain);
            if (model.NumberInterimForces == 2)
            {
                if (forcesets[0].IsCoaligned())
                {
                    bool direct_valid = forcesets[0].IsValidCandidate_DirectConnectivity(model.DesignDomain, constraint);
                    if(direct_valid)
                    {
                        var entr = forcesets[0].IsCableOrBar();
                        if (entr != EntropyRate.Undefined)
                        {
                            return new Tuple<ForceSet, EntropyRate>(forcesets[0], entr);
                        }
                        else
                        {
                            if (eR != EntropyRate.Diverge)
                            {
                                eR = EntropyRate.Diverge;
                            }
                            else
                            {
                                return null;
                            }

                        }

                    }
                    else
                    {
                        eR = EntropyRate.Diverge;
                    }
                }
            }

            // eR may have been lowered to Diverge by the shortcut, which limits every later test
            // to that rate.
            return _selectForceSet(model.DesignDomain,forcesets, nodeP, constraint, priority, eR);
        }

        //logic methods
        private Tuple<ForceSet, EntropyRate> _selectForceSet(Domain domain, List<ForceSet> forcesets, NodePlacement nodeP, TransformationConstraint constraint, TransformationPriority priority, EntropyRate eR)
        {
            // Priorities other than EntropyRate and ForceSet fall through to null.
            switch (priority)
            {
                case TransformationPriority.EntropyRate:
                    return _selectForceSetPrioritizingEntropyRate(domain,forcesets, nodeP, constraint, eR);
                case TransformationPriority.ForceSet:
                    return _selectForceSetPrioritizingForceSet(domain,forcesets, nodeP, constraint, eR);
            }

            return null;
        }

        /// <summary>
        /// Keeps the rate as high as possible. It makes one full pass over all candidates at the
        /// given rate, then one pass per downgraded rate. A later candidate at the original rate
        /// therefore wins over an earlier one at a lower rate.
        /// </summary>
        private Tuple<ForceSet, EntropyRate> _selectForceSetPrioritizingEntropyRate(Domain domain, List<ForceSet> forcesets, NodePlacement nodeP, TransformationConstraint constraint, EntropyRate eR)
        {
            foreach(var forceset in forcesets)
            {
                //is a valid forceset check
                bool isValid = forceset.IsValidCandidate(domain,nodeP);
                // Each candidate must pass validity, then constraint compliance, then
                // transformability at the current rate, in that order.
                if (!isValid)
                {
                    continue;
                }
                else // is valid then
                {
                    //is constaint compliant check
                    bool constraintCompliant = forceset.IsConstraintCompliantCandidate(constraint);
                    if (!constraintCompliant)
                    {
                        continue;
                    }
                    else
                    {

                        bool isTransformable = forceset.IsTransformableCandidate(domain, constraint, eR);
                        if(isTransformable)
                        {
                            return new Tuple<ForceSet, EntropyRate>(forceset, eR);
                        }
                        else
                        {
                            continue;
                        }

                    }
                    
                }
            }

            // The condition is tested before downgrading, so the pass at Diverge itself still
            // runs. If the caller passed Diverge, the first pass was the only one.
            while(eR != EntropyRate.Diverge)
            {
                // Each iteration lowers the rate one step and rescans the whole list from the
                // start.
                eR = TransformationHelper.DowngradeEntropyRate(eR);

                foreach (var forceset in forcesets)
                {
                    //is a valid forceset check
                    bool isValid = forceset.IsValidCandidate(domain, nodeP);
                    if (!isValid)
                    {
                        continue;
                    }
                    else // is valid then
                    {
                        //is constaint compliant check
                        bool constraintCompliant = forceset.IsConstraintCompliantCandidate(constraint);
                        if (!constraintCompliant)
                        {
                            continue;
                        }
                        else
                        {

                            bool isTransformable = forceset.IsTransformableCandidate(domain, constraint, eR);
                            if (isTransformable)
                            {
                                return new Tuple<ForceSet, EntropyRate>(forceset, eR);
                            }
                            else
                            {
                                continue;
                            }

                        }

                    }
                }

            }


            // Null when no candidate passes even at Diverge.
            return null;
        }

        /// <summary>
        /// Keeps the candidate order first. Each candidate is tried at the current rate and then at
        /// each lower rate down to Diverge before the next candidate is looked at.
        /// </summary>
        private Tuple<ForceSet, EntropyRate> _selectForceSetPrioritizingForceSet(Domain domain, List<ForceSet> forcesets, NodePlacement nodeP, TransformationConstraint constraint, EntropyRate eR)
        {
            foreach (var forceset in forcesets)
            {
                //is a valid forceset check
                bool isValid = forceset.IsValidCandidate(domain, nodeP);
                if (!isValid)
                {
                    continue;
                }
                else // is valid then
                {
                    //is constaint compliant check
                    bool constraintCompliant = forceset.IsConstraintCompliantCandidate(constraint);
                    if (!constraintCompliant)
                    {
                        continue;
                    }
                    else
                    {
                        bool isTransformable = forceset.IsTransformableCandidate(domain, constraint, eR);
                        if (isTransformable)
                        {
                            return new Tuple<ForceSet, EntropyRate>(forceset, eR);
                        }
                        else

                        if (eR != EntropyRate.Diverge)
                        {
                            // eR belongs to the method and is never reset, so a rate lowered for
                            // one candidate is the starting rate for every later one. If the first
                            // valid, compliant candidate fails all the way down, the remaining
                            // ones are tested only at Diverge.
                            eR = TransformationHelper.DowngradeEntropyRate(eR);
                            isTransformable = forceset.IsTransformableCandidate(domain, constraint, eR);
                            while(!isTransformable && eR != EntropyRate.Diverge)
                            {
                                eR = TransformationHelper.DowngradeEntropyRate(eR);
                                isTransformable = forceset.IsTransformableCandidate(domain, constraint, eR);
                            }

                            // After the loop either the set passed or the rate is Diverge. A
                            // failure moves on to the next candidate.
                            if (isTransformable)
                            {
                                return new Tuple<ForceSet, EntropyRate>(forceset, eR);
                            }

                        }

                    }
                }
            }

            // Null when every candidate is rejected.
            return null;
        }

        /// <summary>
        /// Selects by position instead of ranking: forcesetID is remapped onto 0 to Count-1 and
        /// rounded by Convert.ToInt32 to the nearest integer, with halves going to the even one. A
        /// rejected candidate is removed and the method recurses on the shorter list, so the same
        /// id is remapped against the new count.
        /// </summary>
        private Tuple<ForceSet, EntropyRate> _selectForceSet(Domain domain, List<ForceSet> forcesets, NodePlacement nodeP, TransformationConstraint constraint, EntropyRate eR)
        {
            int index = Convert.ToInt32(TransformationHelper.RemapValue(Convert.ToDouble(this.forcesetID), 0, 1, 0, (forcesets.Count - 1)));

            // Only this one candidate is tested per call, whatever the others would give.
            ForceSet forceset = forcesets[index];

            //is a valid forceset check
            bool isValid = forceset.IsValidCandidate(domain, nodeP);
            //check if it complies with constraints before proceeding
            bool constraintCompliant = forceset.IsConstraintCompliantCandidate(constraint);
            // Transformability is tested only for a set that is both valid and constraint
            // compliant.
            if (isValid && constraintCompliant)
            {

                bool isTransformable = forceset.IsTransformableCandidate(domain, constraint, eR);
                if (isTransformable)
                {
                    return new Tuple<ForceSet, EntropyRate>(forceset, eR);
                }
                else

                if (eR != EntropyRate.Diverge)
                {
                    // Downgrades one step at a time until the set passes or the rate reaches
                    // Diverge.
                    eR = TransformationHelper.DowngradeEntropyRate(eR);
                    isTransformable = forceset.IsTransformableCandidate(domain, constraint, eR);

                    while (!isTransformable && eR != EntropyRate.Diverge)
                    {
                        eR = TransformationHelper.DowngradeEntropyRate(eR);
                        isTransformable = forceset.IsTransformableCandidate(domain, constraint, eR);
                    }

                    if (isTransformable)
                    {
                        return new Tuple<ForceSet, EntropyRate>(forceset, eR);
                    }

                    // At this point the rate is Diverge, so the recursive call retries the
                    // remaining sets only at Diverge.
                    if (eR == EntropyRate.Diverge)
                    {
                        // RemoveAt changes the caller's list in place, so the list passed in from
                        // the entry points shrinks as candidates are rejected.
                        forcesets.RemoveAt(index);
                        if (forcesets.Count > 0)
                        {
                            return _selectForceSet(domain, forcesets, nodeP, constraint, eR);
                        }
                    }
                }
                else
                {
                    // The rate was already Diverge and the set failed, so it is dropped and the
                    // rest are tried at Diverge.
                    forcesets.RemoveAt(index);
                    if (forcesets.Count > 0)
                    {
                        return _selectForceSet(domain, forcesets, nodeP, constraint, eR);
                    }
                }

            }
            else
            {
                // Invalid or non-compliant sets are dropped without a transformability test, and
                // the retry keeps the current rate.
                forcesets.RemoveAt(index);
                if (forcesets.Count > 0)
                {
                    return _selectForceSet(domain, forcesets, nodeP, constraint, eR);
                }
            }


            // Null once every candidate has been removed.
            return null;
        }

        /// <summary>
        /// Builds the ordered candidate list for the configured rule. Each RuleForceSelection
        /// method decides its own order, and the optional flip is applied afterwards without
        /// reordering.
        /// </summary>
        private List<ForceSet> _sortForceSets(List<Force> tempForces, Domain domain)
        {
            if (this.forceSelectionRule == ForceSelectionRule.ManuallyExplicit)
            {
                // ManuallyExplicit skips rule-based generation and returns only the stored set.
                return new List<ForceSet> { this.forceSet };
            }
            else if (this.forceSelectionRule == ForceSelectionRule.ProximityToUserSelectedPoint)
            {
                // referencedPoint.Value throws when no point was stored, so this rule needs the
                // point constructor.
                var forcesets = RuleForceSelection.CustomForceSelectionRule(tempForces, domain, this.forceSetType, this.topologicalConfiguration, this.referencedPoint.Value);
                // Each set is mapped through _flipBinomial into a new list in the same order.
                if (this.flipForces.Value)
                {
                    List<ForceSet> flippedForceSet = new List<ForceSet>();
                    foreach (var forceset in forcesets)
                    {
                        flippedForceSet.Add(_flipBinomial(forceset));
                    }
                    return flippedForceSet;
                }
                else return forcesets;
            }
            else
            {
                var forcesets = new List<ForceSet>();

                switch (this.forceSelectionRule)
                {
                    case ForceSelectionRule.Random:
                        // seedNumber.Value throws unless the seed constructor was used.
                        forcesets = RuleForceSelection.Random(tempForces, this.forceSetType, this.topologicalConfiguration, domain, this.seedNumber.Value);

                        break;
                    case ForceSelectionRule.MinMagnitude:
                        forcesets = RuleForceSelection.MinMagnitude(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    case ForceSelectionRule.MaxMagnitude:
                        forcesets = RuleForceSelection.MaxMagnitude(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    case ForceSelectionRule.Oldest:
                        forcesets = RuleForceSelection.Oldest(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    case ForceSelectionRule.Newest:
                        forcesets = RuleForceSelection.Newest(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    case ForceSelectionRule.Oldest_Newest_Bi:
                        // This rule receives only the forces and the configuration, not the set
                        // type or the domain.
                        forcesets = RuleForceSelection.Oldest_Newest_Bi(tempForces, this.topologicalConfiguration);

                        break;
                    case ForceSelectionRule.Closest:
                        forcesets = RuleForceSelection.Closest(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    case ForceSelectionRule.Furthest:
                        forcesets = RuleForceSelection.Furthest(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    case ForceSelectionRule.ClosestToDomainCentroid:
                        forcesets = RuleForceSelection.ClosestCentroid(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    case ForceSelectionRule.FurthestToDomainCentroid:
                        forcesets = RuleForceSelection.FurthestCentroid(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    case ForceSelectionRule.ClosestToPtCloud:
                        forcesets = RuleForceSelection.ClosestPtCloud(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    case ForceSelectionRule.FurthestToPtCloud:

                        forcesets = RuleForceSelection.FurthestPtCloud(tempForces, this.forceSetType, this.topologicalConfiguration, domain);
                        break;
                    case ForceSelectionRule.ClosestToBoundary:
                        forcesets = RuleForceSelection.ClosestBoundary(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    case ForceSelectionRule.FurthestToBoundary:
                        forcesets = RuleForceSelection.FurthestBoundary(tempForces, this.forceSetType, this.topologicalConfiguration, domain);

                        break;
                    default:
                        // An unmatched rule returns the empty list before the flip check, so
                        // flipForces is not read.
                        return forcesets;
                }

                if (this.flipForces.Value)
                {
                    List<ForceSet> flippedForceSet = new List<ForceSet>();
                    foreach (var forceset in forcesets)
                    {
                        flippedForceSet.Add(_flipBinomial(forceset));
                    }
                    return flippedForceSet;
                }
                return forcesets;
            }

        }

        /// <summary>
        /// Swaps Force1 and Force2 of a binomial set into a new ForceSet with the same
        /// configuration. Any other type comes back as the same instance.
        /// </summary>
        private static ForceSet _flipBinomial(ForceSet forceset)
        {
            if (forceset.Type == ForceSetType.Binomial)
            {
                return new ForceSet(forceset.Force2, forceset.Force1, forceset.Configuration);
            }
            else return forceset;
        }

        //Utility 
        internal bool IsNull()
        {
            bool result = false;
            // Only the rule, set type and configuration are checked; the seed, point and id are
            // not. A parameterless instance is null.
            if (this.forceSelectionRule == ForceSelectionRule.Undefined || this.forceSetType == ForceSetType.Undefined || this.topologicalConfiguration == TopologicalConfiguration.Undefined)
            {
                result = true;
            }

            return result;
        }

        public override string ToString()
        {
            string title = this.forceSelectionRule.ToString() + " force";

            // The word is made plural for every type other than Monomial.
            if (this.forceSetType != ForceSetType.Monomial)
            {
                title += "s";
            }

            title += " [" + this.forceSetType.ToString() + "] topology: " + this.topologicalConfiguration.ToString();

            // Only Random, ProximityToUserSelectedPoint and IndexExplicit append their parameter.
            if (this.forceSelectionRule == ForceSelectionRule.Random)
            {
                return title + ", seed: " + this.seedNumber.ToString();
            }
            else if(this.forceSelectionRule == ForceSelectionRule.ProximityToUserSelectedPoint)
            {
                return title + ", proximity to: " + this.referencedPoint.ToString();
            }
            else if (this.forceSelectionRule == ForceSelectionRule.IndexExplicit)
            {
                return title + ", explicit forceset: " + this.forcesetID.ToString();
            }
            else 
            {
                return title;
            }
        }

    }
}
