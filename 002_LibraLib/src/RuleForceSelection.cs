using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

using GeometryLib;

/// <summary>
/// Rules to select forces for the formation of complementary bars or new bars.
/// </summary>

namespace LibraLib
{
    public static class RuleForceSelection
    {
        /// <summary>
        /// Force combinations are chosen randomly by a given seed.
        /// </summary>
        internal static List<ForceSet> Random(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain, int seed)
        {
            // Each rule dispatches first on set size, then on configuration. Unhandled values
            // yield an empty list instead of throwing.
            switch (forceSetType)
            {
                case ForceSetType.Monomial:

                    return _randomMonomial(tempForces, seed);

                case ForceSetType.Binomial:

                    switch (config)
                    {
                        // Inbetween and Central share one binomial builder, because in the plane
                        // they produce the same pairs.
                        case TopologicalConfiguration.Inbetween:

                            return _randomBinomial_InbetweenCentral(tempForces, seed);

                        case TopologicalConfiguration.Peripheral:

                            return _randomBinomial_Peripheral(tempForces, seed);

                        case TopologicalConfiguration.Central:

                            return _randomBinomial_InbetweenCentral(tempForces, seed);

                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    // Trinomial branches check the domain's planarity themselves and fall back to
                    // pairs when it is planar.
                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _randomTrinomial_Inbetween(tempForces, designdomain, seed);

                        case TopologicalConfiguration.Peripheral:

                            return _randomTrinomial_Peripheral (tempForces, designdomain, seed);

                        case TopologicalConfiguration.Central:

                            return _randomTrinomial_Central(tempForces, designdomain, seed);

                        default:

                            return new List<ForceSet>();

                    }

                default:

                    return new List<ForceSet>();

            }
        }

        /// <summary>
        /// Force combinations are chosen by their magnitudes, from smallest to largest.
        /// </summary>
        internal static List<ForceSet> MinMagnitude(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {

            switch (forceSetType)
            {
                case ForceSetType.Monomial:

                    return _minMagnitudeMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _minMagnitudeBinomial_InbetweenCentral(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _minMagnitudeBinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _minMagnitudeBinomial_InbetweenCentral(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _minMagnitudeTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _minMagnitudeTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _minMagnitudeTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                    default:

                        return new List<ForceSet>();

            }

        }

        /// <summary>
        /// Force combinations are chosen by their magnitudes, from largest to smallest.
        /// </summary>
        internal static List<ForceSet> MaxMagnitude(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {

            switch (forceSetType)
            {
                case ForceSetType.Monomial:

                    return _maxMagnitudeMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _maxMagnitudeBinomial_InbetweenCentral(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _maxMagnitudeBinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _maxMagnitudeBinomial_InbetweenCentral(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _maxMagnitudeTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _maxMagnitudeTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _maxMagnitudeTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                    default:

                        return new List<ForceSet>();

            }

        }

        /// <summary>
        /// Force combinations are chosen by their age, from oldest to newest.
        /// </summary>
        internal static List<ForceSet> Oldest(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {
            switch (forceSetType)
            {

                case ForceSetType.Monomial:

                    return _oldestMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _oldestBinomial_InbetweenCentral(tempForces, designdomain);


                        case TopologicalConfiguration.Peripheral:

                            return _oldestBinomial_Peripheral(tempForces, designdomain);


                        case TopologicalConfiguration.Central:

                            return _oldestBinomial_InbetweenCentral(tempForces, designdomain);
                            

                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _oldestTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _oldestTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _oldestTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                default:

                    return new List<ForceSet>();

            }

        }


        /// <summary>
        /// Force combinations are chosen by their age, from newest to oldest.
        /// </summary>
        internal static List<ForceSet> Newest(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {
            switch (forceSetType)
            {

                case ForceSetType.Monomial:

                    return _newestMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _newestBinomial_InbetweenCentral(tempForces, designdomain);


                        case TopologicalConfiguration.Peripheral:

                            return _newestBinomial_Peripheral(tempForces, designdomain);


                        case TopologicalConfiguration.Central:

                            return _newestBinomial_InbetweenCentral(tempForces, designdomain);
                            
                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _newestTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _newestTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _newestTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                default:

                    return new List<ForceSet>();

            }

        }

        /// <summary>
        /// This rule is only defined for pairs. It orders them oldest first, and within equal first
        /// ids, newest second first.
        /// </summary>
        internal static List<ForceSet> Oldest_Newest_Bi(List<Force> tempForces, TopologicalConfiguration config)
        {
            switch (config)
            {
                case TopologicalConfiguration.Inbetween:

                    return _oldestNewest_InbetweenCentral(tempForces);

                case TopologicalConfiguration.Peripheral:

                    return _oldestNewest_Peripheral(tempForces);

                case TopologicalConfiguration.Central:

                    return _oldestNewest_InbetweenCentral(tempForces);

                default:

                    return new List<ForceSet>();

            }

        }

        /// <summary>
        /// Force combinations are chosen by their neighbourhood, from closest to furthest.
        /// </summary>
        internal static List<ForceSet> Closest(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {
            switch (forceSetType)
            {
                case ForceSetType.Monomial:

                    return _oldestMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _closestBinomial_InbetweenCentral(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _closestBinomial_Peripheral(tempForces, designdomain);


                        case TopologicalConfiguration.Central:

                            return _closestBinomial_InbetweenCentral(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _closestTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _closestTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _closestTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();
                    }

                default:

                    return new List<ForceSet>();

            }

        }

        /// <summary>
        /// Force combinations are chosen by their neighbourhood, from furthest to closest.
        /// </summary>
        internal static List<ForceSet> Furthest(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {
            switch (forceSetType)
            {

                case ForceSetType.Monomial:

                    return _newestMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _furthestBinomial_InbetweenCentral(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _furthestBinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _furthestBinomial_InbetweenCentral(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _furthestTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _furthestTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _furthestTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();
                    }

                default:

                    return new List<ForceSet>();

            }

        }

        /// <summary>
        /// Force combinations are chosen by their anchorpoint, to the centroid of the design domain, from closest to furthest.
        /// </summary>
        internal static List<ForceSet> ClosestCentroid(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {
            switch (forceSetType)
            {

                case ForceSetType.Monomial:

                    return _closestCentroidMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _closestCentroidBinomial_InbetweenCentral(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _closestCentroidBinomial_Peripheral(tempForces, designdomain);


                        case TopologicalConfiguration.Central:

                            return _closestCentroidBinomial_InbetweenCentral(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();
                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _closestCentroidTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _closestCentroidTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _closestCentroidTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                default:

                    return new List<ForceSet>();

            }

        }

        /// <summary>
        /// Force combinations are chosen by their anchorpoint, to the centroid of the design domain, from furthest to closest.
        /// </summary>
        internal static List<ForceSet> FurthestCentroid(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {
            switch (forceSetType)
            {
                case ForceSetType.Monomial:

                    return _furthestCentroidMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _furthestCentroidBinomial_InbetweenCentral(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _furthestCentroidBinomial_Peripheral(tempForces, designdomain);


                        case TopologicalConfiguration.Central:

                            return _furthestCentroidBinomial_InbetweenCentral(tempForces, designdomain);
                            
                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _furthestCentroidTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _furthestCentroidTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _furthestCentroidTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();
                    }

                default:

                    return new List<ForceSet>();

            }

        }

        /// <summary>
        /// Force combinations are chosen by their anchorpoint, to the centroid of all anchorpoints, from closest to furthest.
        /// </summary>
        internal static List<ForceSet> ClosestPtCloud(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {
            switch (forceSetType)
            {

                case ForceSetType.Monomial:

                    return _closestPtCloudMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _closestPtCloudBinomial_InbetweenCentral(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _closestPtCloudBinomial_Peripheral(tempForces, designdomain);


                        case TopologicalConfiguration.Central:

                            return _closestPtCloudBinomial_InbetweenCentral(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();
                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _closestPtCloudTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _closestPtCloudTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _closestPtCloudTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();
                    }

                default:

                    return new List<ForceSet>();

            }

        }

        /// <summary>
        /// Force combinations are chosen by their anchorpoint, to the centroid of all anchorpoints, from furthest to closest.
        /// </summary>
        internal static List<ForceSet> FurthestPtCloud(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {
            switch (forceSetType)
            {
                case ForceSetType.Monomial:

                    return _furthestPtCloudMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _furthestPtCloudBinomial_InbetweenCentral(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _furthestPtCloudBinomial_Peripheral(tempForces, designdomain);


                        case TopologicalConfiguration.Central:

                            return _furthestPtCloudBinomial_InbetweenCentral(tempForces, designdomain);
                            
                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _furthestPtCloudTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _furthestPtCloudTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _furthestPtCloudTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();
                    }

                default:

                    return new List<ForceSet>();

            }

        }

        /// <summary>
        /// Force combinations are chosen by their anchorpoint, to the closest point on the boundary of the design domain, from closest to furthest.
        /// </summary>
        internal static List<ForceSet> ClosestBoundary(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {
            switch (forceSetType)
            {

                case ForceSetType.Monomial:

                    return _closestBoundaryMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _closestBoundaryBinomial_InbetweenCentral(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _closestBoundaryBinomial_Peripheral(tempForces, designdomain);


                        case TopologicalConfiguration.Central:

                            return _closestBoundaryBinomial_InbetweenCentral(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _closestBoundaryTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _closestBoundaryTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _closestBoundaryTrinomial_Central(tempForces, designdomain);

                        default:

                            return new List<ForceSet>();

                    }

                default:

                    return new List<ForceSet>();


            }
        }

        /// <summary>
        /// Force combinations are chosen by their anchorpoint, to the closest point on the boundary of the design domain, from furthest to closest.
        /// </summary>
        internal static List<ForceSet> FurthestBoundary(List<Force> tempForces, ForceSetType forceSetType, TopologicalConfiguration config, Domain designdomain)
        {
            switch (forceSetType)
            {
                case ForceSetType.Monomial:

                    return _furthestBoundaryMonomial(tempForces, designdomain);

                case ForceSetType.Binomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _furthestBoundaryBinomial_InbetweenCentral(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _furthestBoundaryBinomial_Peripheral(tempForces, designdomain);


                        case TopologicalConfiguration.Central:

                            return _furthestBoundaryBinomial_InbetweenCentral(tempForces, designdomain);
                            
                        default:

                            return new List<ForceSet>();

                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _furthestBoundaryTrinomial_Inbetween(tempForces, designdomain);

                        case TopologicalConfiguration.Peripheral:

                            return _furthestBoundaryTrinomial_Peripheral(tempForces, designdomain);

                        case TopologicalConfiguration.Central:

                            return _furthestBoundaryTrinomial_Central(tempForces, designdomain);
                            
                        default:

                            return new List<ForceSet>();

                    }

                default:

                    return new List<ForceSet>();

            }
        }

        /// <summary>
        /// Force combinations are created and added one by one, without sorting.
        /// </summary>
        public static List<ForceSet> Explicit(List<Force> tempForces , ForceSetType forceSetType, TopologicalConfiguration config)
        {

            // This returns the generator order unchanged: pairs in i < j order with both orderings
            // adjacent, triples grouped by index triple.
            switch (forceSetType)
            {
                case ForceSetType.Monomial:

                    return _monomials(tempForces);

                case ForceSetType.Binomial:

                    switch (config)
                    {
                        case TopologicalConfiguration.Inbetween:

                            return _binomials_InbetweenCentral(tempForces);

                        case TopologicalConfiguration.Central:

                            return _binomials_InbetweenCentral(tempForces);

                        case TopologicalConfiguration.Peripheral:

                            return _binomials_Peripheral(tempForces);

                        default:

                            return new List<ForceSet>();
                    }

                case ForceSetType.Trinomial:

                    switch (config)
                    {

                        case TopologicalConfiguration.Inbetween:

                            return _trinomials_Inbetween(tempForces);

                        case TopologicalConfiguration.Central:

                            return _trinomials_Central(tempForces);

                        case TopologicalConfiguration.Peripheral:

                            return _trinomials_Peripheral(tempForces);

                        default:

                            return new List<ForceSet>();

                    }
                default:

                    return new List<ForceSet>();

            }

        }


        /// <summary>
        /// Monomial and binomial requests are ranked by mean distance to refPoint. Trinomials are
        /// only built for a non-planar domain; a planar domain, unlike in the other rules, yields
        /// an empty list instead of pairs.
        /// </summary>
        internal static List<ForceSet> CustomForceSelectionRule(List<Force> tempForces, Domain designdomain, ForceSetType type, TopologicalConfiguration config, Point3d refPoint)
        {
            if (type == ForceSetType.Monomial)
            {
                return _distancesTo(_monomials(tempForces), designdomain, refPoint);
            }

            else if (type == ForceSetType.Binomial)
            {
                if (config == TopologicalConfiguration.Inbetween || config == TopologicalConfiguration.Central)
                {
                    return _distancesTo(_binomials_InbetweenCentral(tempForces), designdomain, refPoint);
                }
                else if(config == TopologicalConfiguration.Peripheral)
                {
                    return _distancesTo(_binomials_Peripheral(tempForces), designdomain, refPoint);
                }
            }

            // A Binomial request with an unmatched config falls through to here and ends with an
            // empty list.
            if (!designdomain.IsPlanar)
            {
                if (type == ForceSetType.Trinomial)
                {
                    if (config == TopologicalConfiguration.Inbetween)
                    {
                        return _distancesTo(_trinomials_Inbetween(tempForces), designdomain, refPoint);
                    }
                    else if (config == TopologicalConfiguration.Central)
                    {
                        return _distancesTo(_trinomials_Central(tempForces), designdomain, refPoint);
                    }
                    else if (config == TopologicalConfiguration.Peripheral)
                    {
                        return _distancesTo(_trinomials_Peripheral(tempForces), designdomain, refPoint);
                    }
                }
            }

            return new List<ForceSet>();

        }

        /// <summary>
        /// Shuffles combinations based on a given seed.
        /// </summary>
        private static void _shuffle(this List<ForceSet> list, int seed)
        {

            // The same seed and the same input order give the same permutation, which makes random
            // runs repeatable.
            Random rng = new Random(seed);

            int n = list.Count;

            // This is a Fisher–Yates shuffle: each step swaps position n with a random index in
            // 0..n. Lists of 0 or 1 elements are left untouched.
            while (n > 1)
            {

                n--;

                // The upper bound of Next is exclusive, so n + 1 lets element n stay in place.
                // That keeps every permutation equally likely.
                int k = rng.Next(n + 1);

                ForceSet value = list[k];

                list[k] = list[n];

                list[n] = value;


            }
        }


        /// <summary>
        /// Random selection of monomials.
        /// </summary>
        private static List<ForceSet> _randomMonomial(List<Force> tempForces, int seed)
        {

            List<ForceSet> forceSets = _monomials(tempForces);

            _shuffle(forceSets, seed);

            return forceSets;

        }

        /// <summary>
        /// Random selection of binomials, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _randomBinomial_InbetweenCentral(List<Force> tempForces, int seed)
        {

            List<ForceSet> forceSets = _binomials_InbetweenCentral(tempForces);

            _shuffle(forceSets, seed);

            return forceSets;

        }

        /// <summary>
        /// Random selection of binomials, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _randomBinomial_Peripheral(List<Force> tempForces, int seed)
        {

            List<ForceSet> forceSets = _binomials_Peripheral(tempForces);

            _shuffle(forceSets, seed);

            return forceSets;

        }


        /// <summary>
        /// Random selection of trinomials, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _randomTrinomial_Inbetween(List<Force> tempForces, Domain designdomain, int seed)
        {

            // A planar domain cannot hold triples, so this falls back to the matching binomial
            // rule. Callers asking for trinomials then get pairs instead.
            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Inbetween(tempForces);

                _shuffle(forceSets, seed);

                return forceSets;
            }
            else
            {
                // The fallback reuses the same seed, so the pair order is what the binomial rule
                // would give for that seed.
                return _randomBinomial_InbetweenCentral(tempForces, seed);
            }
        }

        /// <summary>
        /// Random selection of trinomials, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _randomTrinomial_Central(List<Force> tempForces, Domain designdomain, int seed)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Central(tempForces);

                _shuffle(forceSets, seed);

                return forceSets;
            }
            else
            {
                return _randomBinomial_InbetweenCentral(tempForces, seed);
            }
        }

        /// <summary>
        /// Random selection of trinomials, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _randomTrinomial_Peripheral(List<Force> tempForces, Domain designdomain, int seed)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Peripheral(tempForces);

                _shuffle(forceSets, seed);

                return forceSets;
            }
            else
            {
                // The peripheral configuration falls back to peripheral pairs, while Central and
                // Inbetween both fall back to Inbetween pairs.
                return _randomBinomial_Peripheral(tempForces, seed);
            }
        }


        /// <summary>
        /// Selection of monomials by ascending magnitude values.
        /// </summary>
        private static List<ForceSet> _minMagnitudeMonomial(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _monomials(tempForces);

            return _magnitudes(forceSets, designdomain);

        }

        /// <summary>
        /// Selection of binomials by ascending magnitude values, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _minMagnitudeBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _binomials_InbetweenCentral(tempForces);

            return _magnitudes(forceSets, designdomain);

        }

        /// <summary>
        /// Selection of binomials by ascending magnitude values, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _minMagnitudeBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _binomials_Peripheral(tempForces);

            return _magnitudes(forceSets, designdomain);

        }


        /// <summary>
        /// Selection of trinomials by ascending magnitude values, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _minMagnitudeTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Inbetween(tempForces);

                return _magnitudes(forceSets, designdomain);

            }
            else
            {
                return _minMagnitudeBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by ascending magnitude values, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _minMagnitudeTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Central(tempForces);

                return _magnitudes(forceSets, designdomain);

            }
            else
            {
                return _minMagnitudeBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by ascending magnitude values, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _minMagnitudeTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Peripheral(tempForces);

                return _magnitudes(forceSets, designdomain);
            }
            else
            {
                return _minMagnitudeBinomial_Peripheral(tempForces, designdomain);
            }
        }


        /// <summary>
        /// Selection of monomials by descending magnitude values.
        /// </summary>
        private static List<ForceSet> _maxMagnitudeMonomial(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _magnitudes(_monomials(tempForces), designdomain);

            // The ascending list is reversed. Ties therefore come out in reverse comparer order,
            // not in the order the ascending rule gives them.
            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by descending magnitude values, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _maxMagnitudeBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _magnitudes(_binomials_InbetweenCentral(tempForces), designdomain);

            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by descending magnitude values, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _maxMagnitudeBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _magnitudes(_binomials_Peripheral(tempForces), designdomain);

            forceSets.Reverse();

            return forceSets;
        }


        /// <summary>
        /// Selection of trinomials by descending magnitude values, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _maxMagnitudeTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _magnitudes(_trinomials_Inbetween(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;
            }
            else
            {
                return _maxMagnitudeBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by descending magnitude values, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _maxMagnitudeTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _magnitudes(_trinomials_Central(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _maxMagnitudeBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by descending magnitude values, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _maxMagnitudeTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _magnitudes(_trinomials_Peripheral(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _maxMagnitudeBinomial_Peripheral(tempForces, designdomain);
            }
        }




        /// <summary>
        /// Selection of monomials by ascending id values.
        /// </summary>
        private static List<ForceSet> _oldestMonomial(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _monomials(tempForces);

            return _oldness(forceSets, designdomain);

        }

        /// <summary>
        /// Selection of binomials by ascending id values, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _oldestBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _binomials_InbetweenCentral(tempForces);

            return _oldness(forceSets, designdomain);

        }

        /// <summary>
        /// Selection of binomials by ascending id values, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _oldestBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _binomials_Peripheral(tempForces);

            return _oldness(forceSets, designdomain);
        }


        /// <summary>
        /// Selection of trinomials by ascending id values, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _oldestTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Inbetween(tempForces);

                return _oldness(forceSets, designdomain);

            }
            else
            {
                return _oldestBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by ascending id values, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _oldestTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Central(tempForces);

                return _oldness(forceSets, designdomain);
            }
            else
            {
                return _oldestBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by ascending id values, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _oldestTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Peripheral(tempForces);

                return _oldness(forceSets, designdomain);
            }
            else
            {
                return _oldestBinomial_Peripheral(tempForces, designdomain);
            }
        }




        /// <summary>
        /// Selection of monomials by descending id values.
        /// </summary>
        private static List<ForceSet> _newestMonomial(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _oldness(_monomials(tempForces), designdomain);

            // The newest-first order is the id-ascending order reversed. Equal-id ties are
            // reversed too.
            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by descending id values, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _newestBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _oldness(_binomials_InbetweenCentral(tempForces), designdomain);

            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by descending id values, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _newestBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _oldness(_binomials_Peripheral(tempForces), designdomain);

            forceSets.Reverse();

            return forceSets;
        }


        /// <summary>
        /// Selection of trinomials by descending id values, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _newestTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _oldness(_trinomials_Inbetween(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;
            }
            else
            {
                return _newestBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by descending id values, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _newestTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _oldness(_trinomials_Central(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _newestBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by descending id values, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _newestTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _oldness(_trinomials_Peripheral(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _newestBinomial_Peripheral(tempForces, designdomain);
            }
        }


        /// <summary>
        /// Selection of binomials by both minimum and maximum id values, which form cross-like configurations. These binomials are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _oldestNewest_InbetweenCentral(List<Force> tempForces)
        {

            List<ForceSet> forceSets = _binomials_InbetweenCentral(tempForces);

            return _oldnessMixed(forceSets);

        }

        /// <summary>
        /// Selection of binomials by both minimum and maximum id values, which form cross-like configurations. These binomials are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _oldestNewest_Peripheral(List<Force> tempForces)
        {

            List<ForceSet> forceSets = _binomials_Peripheral(tempForces);

            return _oldnessMixed(forceSets);
        }


        /// <summary>
        /// Selection of binomials by ascending concentration, where anchorpoints are closer together, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _closestBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {
            List <ForceSet> forceSets = _binomials_InbetweenCentral(tempForces);

            return _proximity(forceSets, designdomain);

        }

        /// <summary>
        /// Selection of binomials by ascending concentration, where anchorpoints are closer together, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _closestBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {
            List <ForceSet> forceSets = _binomials_Peripheral(tempForces);

            return _proximity(forceSets, designdomain);
        }


        /// <summary>
        /// Selection of trinomials by ascending concentration, where anchorpoints are closer together, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {
                List <ForceSet> forceSets = _trinomials_Inbetween(tempForces);

                return _proximity(forceSets, designdomain);

            }
            else
            {
                return _closestBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by ascending concentration, where anchorpoints are closer together, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {
                List <ForceSet> forceSets = _trinomials_Central(tempForces);

                return _proximity(forceSets, designdomain);
            }
            else
            {
                return _closestBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by ascending concentration, where anchorpoints are closer together, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {
                List <ForceSet> forceSets = _trinomials_Peripheral(tempForces);

                return _proximity(forceSets, designdomain);
            }
            else
            {
                return _closestBinomial_Peripheral(tempForces, designdomain);
            }
        }


        /// <summary>
        /// Selection of binomials by descending concentration, where anchorpoints are further apart, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _furthestBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _proximity(_binomials_InbetweenCentral(tempForces), designdomain);

            // Reversing puts the widest spacing or largest area first. Sets dropped for tiny area
            // stay excluded.
            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by descending concentration, where anchorpoints are further apart, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _furthestBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _proximity(_binomials_Peripheral(tempForces), designdomain);

            forceSets.Reverse();

            return forceSets;
        }


        /// <summary>
        /// Selection of trinomials by descending concentration, where anchorpoints are further apart, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _proximity(_trinomials_Inbetween(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;
            }
            else
            {
                return _furthestBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by descending concentration, where anchorpoints are further apart, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _proximity(_trinomials_Central(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _furthestBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by descending concentration, where anchorpoints are further apart, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _proximity(_trinomials_Peripheral(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _furthestBinomial_Peripheral(tempForces, designdomain);
            }
        }


        /// <summary>
        /// Selection of monomials by the distance between the anchorpoints and the centroid.
        /// </summary>
        private static List<ForceSet> _closestCentroidMonomial(List<Force> tempForces, Domain designdomain)
        {

            // The domain centroid is fixed by the domain, unlike the cloud centroid, which moves
            // with the forces.
            Point3d centroid = designdomain.Centroid;

            List<ForceSet> forceSets = _monomials(tempForces);

            return _distancesTo(forceSets, designdomain, centroid);


        }

        /// <summary>
        /// Selection of binomials by the distance between the anchorpoints and the centroid, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _closestCentroidBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            Point3d centroid = designdomain.Centroid;

            List<ForceSet> forceSets = _binomials_InbetweenCentral(tempForces);

            return _distancesTo(forceSets, designdomain, centroid);


        }

        /// <summary>
        /// Selection of binomials by the distance between the anchorpoints and the centroid, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _closestCentroidBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            Point3d centroid = designdomain.Centroid;

            List<ForceSet> forceSets = _binomials_Peripheral(tempForces);

            return _distancesTo(forceSets, designdomain, centroid);
        }


        /// <summary>
        /// Selection of trinomials by the distance between the anchorpoints and the centroid, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestCentroidTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                Point3d centroid = designdomain.Centroid;

                List<ForceSet> forceSets = _trinomials_Inbetween(tempForces);

                return _distancesTo(forceSets, designdomain, centroid);


            }
            else
            {
                return _closestCentroidBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance between the anchorpoints and the centroid, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestCentroidTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                Point3d centroid = designdomain.Centroid;

                List<ForceSet> forceSets = _trinomials_Central(tempForces);

                return _distancesTo(forceSets, designdomain, centroid);


            }
            else
            {
                return _closestCentroidBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance between the anchorpoints and the centroid, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestCentroidTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                Point3d centroid = designdomain.Centroid;

                List<ForceSet> forceSets = _trinomials_Peripheral(tempForces);

                return _distancesTo(forceSets, designdomain, centroid);


            }
            else
            {
                return _closestCentroidBinomial_Peripheral(tempForces, designdomain);
            }
        }


        /// <summary>
        /// Selection of monomials by the distance in reverse order between the anchorpoints and the centroid.
        /// </summary>
        private static List<ForceSet> _furthestCentroidMonomial(List<Force> tempForces, Domain designdomain)
        {

            Point3d centroid = designdomain.Centroid;

            List<ForceSet> forceSets = _distancesTo(_monomials(tempForces), designdomain, centroid);

            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by the distance in reverse order between the anchorpoints and the centroid, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _furthestCentroidBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            Point3d centroid = designdomain.Centroid;

            List<ForceSet> forceSets = _distancesTo(_binomials_InbetweenCentral(tempForces), designdomain, centroid);

            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by the distance in reverse order between the anchorpoints and the centroid, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _furthestCentroidBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            Point3d centroid = designdomain.Centroid;

            List<ForceSet> forceSets = _distancesTo(_binomials_Peripheral(tempForces), designdomain, centroid);

            forceSets.Reverse();

            return forceSets;

        }


        /// <summary>
        /// Selection of trinomials by the distance in reverse order between the anchorpoints and the centroid, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestCentroidTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {
                Point3d centroid = designdomain.Centroid;

                List<ForceSet> forceSets = _distancesTo(_trinomials_Inbetween(tempForces), designdomain, centroid);

                forceSets.Reverse();

                return forceSets;
            }
            else
            {
                return _furthestCentroidBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance in reverse order between the anchorpoints and the centroid, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestCentroidTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {
                Point3d centroid = designdomain.Centroid;

                List<ForceSet> forceSets = _distancesTo(_trinomials_Central(tempForces), designdomain, centroid);

                forceSets.Reverse();

                return forceSets;
            }
            else
            {
                return _furthestCentroidBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance in reverse order between the anchorpoints and the centroid, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestCentroidTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {
                Point3d centroid = designdomain.Centroid;

                List<ForceSet> forceSets = _distancesTo(_trinomials_Peripheral(tempForces), designdomain, centroid);

                forceSets.Reverse();

                return forceSets;
            }
            else
            {
                return _furthestCentroidBinomial_Peripheral(tempForces, designdomain);
            }
        }


        /// <summary>
        /// Selection of monomials by the distance between the anchorpoints and the centroid of all anchorpoint locations.
        /// </summary>
        private static List<ForceSet> _closestPtCloudMonomial(List<Force> tempForces, Domain designdomain)
        {

            // The reference is the mean of the current anchors, so the ranking is relative to the
            // force cloud, not to the domain.
            Point3d cloudCentroid = _centroidPtCloud(tempForces);

            List<ForceSet> forceSets = _monomials(tempForces);

            return _distancesTo(forceSets, designdomain, cloudCentroid);


        }

        /// <summary>
        /// Selection of binomials by the distance between the anchorpoints and the centroid of all anchorpoint locations, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _closestPtCloudBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            Point3d cloudCentroid = _centroidPtCloud(tempForces);

            List<ForceSet> forceSets = _binomials_InbetweenCentral(tempForces);

            return _distancesTo(forceSets, designdomain, cloudCentroid);


        }

        /// <summary>
        /// Selection of binomials by the distance between the anchorpoints and the centroid of all anchorpoint locations, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _closestPtCloudBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            Point3d cloudCentroid = _centroidPtCloud(tempForces);

            List<ForceSet> forceSets = _binomials_Peripheral(tempForces);

            return _distancesTo(forceSets, designdomain, cloudCentroid);


        }


        /// <summary>
        /// Selection of trinomials by the distance between the anchorpoints and the centroid of all anchorpoint locations, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestPtCloudTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                Point3d cloudCentroid = _centroidPtCloud(tempForces);

                List<ForceSet> forceSets = _trinomials_Inbetween(tempForces);

                return _distancesTo(forceSets, designdomain, cloudCentroid);


            }
            else
            {
                return _closestPtCloudBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance between the anchorpoints and the centroid of all anchorpoint locations, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestPtCloudTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                Point3d cloudCentroid = _centroidPtCloud(tempForces);

                List<ForceSet> forceSets = _trinomials_Central(tempForces);

                return _distancesTo(forceSets, designdomain, cloudCentroid);


            }
            else
            {
                return _closestPtCloudBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance between the anchorpoints and the centroid of all anchorpoint locations, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestPtCloudTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                Point3d cloudCentroid = _centroidPtCloud(tempForces);

                List<ForceSet> forceSets = _trinomials_Peripheral(tempForces);

                return _distancesTo(forceSets, designdomain, cloudCentroid);


            }
            else
            {
                return _closestPtCloudBinomial_Peripheral(tempForces, designdomain);
            }
        }


        /// <summary>
        /// Selection of monomials by the distance in reverse order between the anchorpoints and the centroid of all anchorpoint locations.
        /// </summary>
        private static List<ForceSet> _furthestPtCloudMonomial(List<Force> tempForces, Domain designdomain)
        {

            Point3d cloudCentroid = _centroidPtCloud(tempForces);

            List<ForceSet> forceSets = _distancesTo(_monomials(tempForces), designdomain, cloudCentroid);

            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by the distance in reverse order between the anchorpoints and the centroid of all anchorpoint locations, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _furthestPtCloudBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            Point3d cloudCentroid = _centroidPtCloud(tempForces);

            List<ForceSet> forceSets = _distancesTo(_binomials_InbetweenCentral(tempForces), designdomain, cloudCentroid);

            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by the distance in reverse order between the anchorpoints and the centroid of all anchorpoint locations, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _furthestPtCloudBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            Point3d cloudCentroid = _centroidPtCloud(tempForces);

            List<ForceSet> forceSets = _distancesTo(_binomials_Peripheral(tempForces), designdomain, cloudCentroid);

            forceSets.Reverse();

            return forceSets;

        }


        /// <summary>
        /// Selection of trinomials by the distance in reverse order between the anchorpoints and the centroid of all anchorpoint locations, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestPtCloudTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                Point3d cloudCentroid = _centroidPtCloud(tempForces);

                List<ForceSet> forceSets = _distancesTo(_trinomials_Inbetween(tempForces), designdomain, cloudCentroid);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _furthestPtCloudBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance in reverse order between the anchorpoints and the centroid of all anchorpoint locations, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestPtCloudTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                Point3d cloudCentroid = _centroidPtCloud(tempForces);

                List<ForceSet> forceSets = _distancesTo(_trinomials_Central(tempForces), designdomain, cloudCentroid);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _furthestPtCloudBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance in reverse order between the anchorpoints and the centroid of all anchorpoint locations, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestPtCloudTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                Point3d cloudCentroid = _centroidPtCloud(tempForces);

                List<ForceSet> forceSets = _distancesTo(_trinomials_Peripheral(tempForces), designdomain, cloudCentroid);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _furthestPtCloudBinomial_Peripheral(tempForces, designdomain);
            }
        }


        /// <summary>
        /// Selection of monomials by the distance between the anchorpoints and the closest boundary.
        /// </summary>
        private static List<ForceSet> _closestBoundaryMonomial(List<Force> tempForces, Domain designdomain)
        {

            // Boundary rules use each anchor's own nearest boundary point instead of one shared
            // reference point.
            List<ForceSet> forceSets = _monomials(tempForces);

            return _distancesToBoundary(forceSets, designdomain);


        }

        /// <summary>
        /// Selection of binomials by the distance between the anchorpoints and the closest boundary, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _closestBoundaryBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _binomials_InbetweenCentral(tempForces);

            return _distancesToBoundary(forceSets, designdomain);


        }

        /// <summary>
        /// Selection of binomials by the distance between the anchorpoints and the closest boundary, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _closestBoundaryBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _binomials_Peripheral(tempForces);

            return _distancesToBoundary(forceSets, designdomain);


        }

        /// <summary>
        /// Selection of trinomials by the distance between the anchorpoints and the closest boundary, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestBoundaryTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Inbetween(tempForces);

                return _distancesToBoundary(forceSets, designdomain);


            }
            else
            {
                return _closestBoundaryBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance between the anchorpoints and the closest boundary, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestBoundaryTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {
                List<ForceSet> forceSets = _trinomials_Central(tempForces);

                return _distancesToBoundary(forceSets, designdomain);


            }
            else
            {
                return _closestBoundaryBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance between the anchorpoints and the closest boundary, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _closestBoundaryTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _trinomials_Peripheral(tempForces);

                return _distancesToBoundary(forceSets, designdomain);

            }
            else
            {
                return _closestBoundaryBinomial_Peripheral(tempForces, designdomain);
            }
        }


        /// <summary>
        /// Selection of monomials by the distance in reverse order between the anchorpoints and the closest boundary.
        /// </summary>
        private static List<ForceSet> _furthestBoundaryMonomial(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _distancesToBoundary(_monomials(tempForces), designdomain);

            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by the distance in reverse order between the anchorpoints and the closest boundary, which are formed across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _furthestBoundaryBinomial_InbetweenCentral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _distancesToBoundary(_binomials_InbetweenCentral(tempForces), designdomain);

            forceSets.Reverse();

            return forceSets;

        }

        /// <summary>
        /// Selection of binomials by the distance in reverse order between the anchorpoints and the closest boundary, which are formed with a mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _furthestBoundaryBinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            List<ForceSet> forceSets = _distancesToBoundary(_binomials_Peripheral(tempForces), designdomain);

            forceSets.Reverse();

            return forceSets;

        }


        /// <summary>
        /// Selection of trinomials by the distance in reverse order between the anchorpoints and the closest boundary, which are formed across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestBoundaryTrinomial_Inbetween(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _distancesToBoundary(_trinomials_Inbetween(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _furthestBoundaryBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance in reverse order between the anchorpoints and the closest boundary, which are formed symetrically across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestBoundaryTrinomial_Central(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _distancesToBoundary(_trinomials_Central(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _furthestBoundaryBinomial_InbetweenCentral(tempForces, designdomain);
            }
        }

        /// <summary>
        /// Selection of trinomials by the distance in reverse order between the anchorpoints and the closest boundary, which are formed with a mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _furthestBoundaryTrinomial_Peripheral(List<Force> tempForces, Domain designdomain)
        {

            if (!designdomain.IsPlanar)
            {

                List<ForceSet> forceSets = _distancesToBoundary(_trinomials_Peripheral(tempForces), designdomain);

                forceSets.Reverse();

                return forceSets;

            }
            else
            {
                return _furthestBoundaryBinomial_Peripheral(tempForces, designdomain);
            }
        }





        /// <summary>
        /// Creation of monomials.
        /// </summary>
        private static List<ForceSet> _monomials(List<Force> tempForces)
        {
            List<ForceSet> forceSets = new List<ForceSet>();

            int forcesCount = tempForces.Count;

            // An empty input returns an empty list, and each force becomes exactly one monomial.
            if (forcesCount > 0)
            {


                for (int i = 0; i < forcesCount; i++)
                {
                    Force f1 = tempForces[i];
                    forceSets.Add(new ForceSet(f1));
                }
            }
            return forceSets;
        }

        /// <summary>
        /// Creation of binomials across forces without mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _binomials_InbetweenCentral(List<Force> tempForces)
        {
            List<ForceSet> forceSets = new List<ForceSet>();

            int forcesCount = tempForces.Count;

            // Fewer than two forces returns an empty list.
            if (forcesCount > 1)
            {

                // Each unordered pair is visited once with i < j, then added in both orders. n
                // forces give n(n-1) sets; for example, 4 forces give 12.
                for (int i = 0; i < forcesCount - 1; i++)
                {

                    Force f1 = tempForces[i];

                    for (int j = i + 1; j < forcesCount; j++)
                    {

                        Force f2 = tempForces[j];

                        // Order matters to later scoring, because the first force leads the
                        // magnitude, id and boundary keys.
                        forceSets.Add(new ForceSet(f1, f2, TopologicalConfiguration.Inbetween));

                        forceSets.Add(new ForceSet(f2, f1, TopologicalConfiguration.Inbetween));


                    }
                }
            }
            return forceSets;
        }

        /// <summary>
        /// Creation of binomials with mutual leverage (planar configuration).
        /// </summary>
        private static List<ForceSet> _binomials_Peripheral(List<Force> tempForces)
        {
            List<ForceSet> forceSets = new List<ForceSet>();

            int forcesCount = tempForces.Count;

            if (forcesCount > 1)
            {

                for (int i = 0; i < forcesCount - 1; i++)
                {

                    Force f1 = tempForces[i];

                    for (int j = i + 1; j < forcesCount; j++)
                    {

                        Force f2 = tempForces[j];

                        forceSets.Add(new ForceSet(f1, f2, TopologicalConfiguration.Peripheral));

                        forceSets.Add(new ForceSet(f2, f1, TopologicalConfiguration.Peripheral));
                    }
                }
            }
            return forceSets;
        }


        /// <summary>
        /// Creation of trinomials across forces without mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _trinomials_Inbetween(List<Force> tempForces)
        {
            List<ForceSet> forceSets = new List<ForceSet>();

            int forcesCount = tempForces.Count;

            // Fewer than three forces returns an empty list. Otherwise every triple i < j < k is
            // visited once.
            if (forcesCount > 2)
            {

                for (int i = 0; i < forcesCount - 2; i++)
                {

                    Force f1 = tempForces[i];

                    for (int j = i + 1; j < forcesCount - 1; j++)
                    {

                        Force f2 = tempForces[j];

                        for (int k = j + 1; k < forcesCount; k++)
                        {

                            Force f3 = tempForces[k];


                            // All 6 permutations are added, so n forces give 6·C(n,3) sets; for
                            // example, 4 forces give 24.
                            forceSets.Add(new ForceSet(f1, f2, f3, TopologicalConfiguration.Inbetween));

                            forceSets.Add(new ForceSet(f1, f3, f2, TopologicalConfiguration.Inbetween));

                            forceSets.Add(new ForceSet(f2, f1, f3, TopologicalConfiguration.Inbetween));

                            forceSets.Add(new ForceSet(f2, f3, f1, TopologicalConfiguration.Inbetween));

                            forceSets.Add(new ForceSet(f3, f1, f2, TopologicalConfiguration.Inbetween));

                            forceSets.Add(new ForceSet(f3, f2, f1, TopologicalConfiguration.Inbetween));

                        }
                    }
                }
            }
            return forceSets;
        }

        /// <summary>
        /// Creation of trinomials with mutual leverage (spatial configuration).
        /// </summary>
        private static List<ForceSet> _trinomials_Peripheral(List<Force> tempForces)
        {
            List<ForceSet> forceSets = new List<ForceSet>();

            int forcesCount = tempForces.Count;

            if (forcesCount > 2)
            {

                for (int i = 0; i < forcesCount - 2; i++)
                {

                    Force f1 = tempForces[i];

                    for (int j = i + 1; j < forcesCount - 1; j++)
                    {

                        Force f2 = tempForces[j];

                        for (int k = j + 1; k < forcesCount; k++)
                        {

                            Force f3 = tempForces[k];


                            // The same 6 permutations as the Inbetween generator are added, but in
                            // a different sequence. Insertion order only shows through ties that
                            // the comparer cannot separate, and through the shuffle input order.
                            forceSets.Add(new ForceSet(f1, f2, f3, TopologicalConfiguration.Peripheral));

                            forceSets.Add(new ForceSet(f3, f2, f1, TopologicalConfiguration.Peripheral));

                            forceSets.Add(new ForceSet(f1, f3, f2, TopologicalConfiguration.Peripheral));

                            forceSets.Add(new ForceSet(f2, f3, f1, TopologicalConfiguration.Peripheral));

                            forceSets.Add(new ForceSet(f2, f1, f3, TopologicalConfiguration.Peripheral));

                            forceSets.Add(new ForceSet(f3, f1, f2, TopologicalConfiguration.Peripheral));

                        }
                    }
                }
            }
            return forceSets;
        }

        /// <summary>
        /// Creation of trinomials across forces without mutual leverage, in cyclic order (spatial configuration).
        /// </summary>
        private static List<ForceSet> _trinomials_Central(List<Force> tempForces)
        {
            List<ForceSet> forceSets = new List<ForceSet>();

            int forcesCount = tempForces.Count;

            if (forcesCount > 2)
            {

                for (int i = 0; i < forcesCount - 2; i++)
                {

                    Force f1 = tempForces[i];

                    for (int j = i + 1; j < forcesCount - 1; j++)
                    {

                        Force f2 = tempForces[j];

                        for (int k = j + 1; k < forcesCount; k++)
                        {

                            Force f3 = tempForces[k];

                            // Only the 3 cyclic rotations are added, so n forces give 3·C(n,3)
                            // sets; for example, 4 forces give 12. Reversed orders such as (f1,
                            // f3, f2) are never produced.
                            forceSets.Add(new ForceSet(f1, f2, f3, TopologicalConfiguration.Central));

                            forceSets.Add(new ForceSet(f2, f3, f1, TopologicalConfiguration.Central));

                            forceSets.Add(new ForceSet(f3, f1, f2, TopologicalConfiguration.Central));

                        }
                    }
                }
            }
            return forceSets;
        }


        /// <summary>
        /// Sort combinations by a single score.
        /// </summary>
        private static List<ForceSet> _sortBySingleScore(Dictionary<ForceSet, double> dictionary)
        {

            // Ties on the score fall back to ForceSetComparer, so sets with equal scores still
            // come out in the same order every run and the seedless rules stay reproducible.
            var sorted = dictionary.OrderBy(item => item.Value).ThenBy(item => item.Key, new ForceSetComparer());
            return sorted.Select(kvp => kvp.Key).ToList();

        }

        /// <summary>
        /// Sort combinations by multiple scores.
        /// </summary>
        private static List<ForceSet> _sortByMultipleScores(Dictionary<ForceSet, double[]> dictionary)
        {

            // SequenceComparerGeneric compares the score arrays element by element, so the first
            // force's value decides and later values only break ties. For example, {1, 9} sorts
            // before {2, 0}.
            var sorted = dictionary.OrderBy(item => item.Value, new SequenceComparerGeneric<double> (null)).ThenBy(item => item.Key, new ForceSetComparer());
            return sorted.Select(kvp => kvp.Key).ToList();

        }

        /// <summary>
        /// Sort combinations by multiple scores. In this case, the second value is inverted, so that 0,2 would be closer to the origin of the axis than 0,0. This is predominantly intended for oldestNewest_Peripheral.
        /// </summary>
        private static List<ForceSet> _sortByMultipleScoresMinMax(Dictionary<ForceSet, double[]> dictionary)
        {

            // Sorts ascending on the first id and descending on the second, so for an equal first
            // id the pair with the highest second id comes first. For example, {0, 2} precedes {0,
            // 0}. No ForceSetComparer tie-break is applied here, so fully equal keys keep their
            // input order, because OrderBy is stable.
            var sorted = dictionary.OrderBy(item => item.Value[0]).ThenBy(item => -item.Value[1]);
            return sorted.Select(kvp => kvp.Key).ToList();

        }


        /// <summary>
        /// Calculate the centroid of all anchorpoints of the given forces.
        /// </summary>
        private static Point3d _centroidPtCloud(List<Force> tempForces)
        {
            // The centroid is the arithmetic mean of the anchor points. For anchors at (0,0,0) and
            // (2,4,0), it is (1,2,0).
            Point3d totalPt = new Point3d();

            for (int i = 0; i < tempForces.Count; i++)
            {
                totalPt += tempForces[i].AnchorPoint;
            }

            // The result depends on every force in the list, so the ranking reference shifts
            // whenever a force is added or removed.
            return totalPt / tempForces.Count;
        }


        /// <summary>
        /// Return distances to a given point, to sort across combinations.
        /// </summary>
        private static List<ForceSet> _distancesTo(List<ForceSet> forceSets, Domain designdomain, Point3d point)
        {

            // Each set gets one score: the mean distance of its anchor coordinates to the point,
            // rounded to 4 decimals. Rounding lets sets that differ only by floating noise tie, so
            // ForceSetComparer decides between them.
            Dictionary<ForceSet, double> dictionary = new Dictionary<ForceSet, double>();

            foreach (ForceSet forceset in forceSets)
            {
                if (forceset.Type == ForceSetType.Monomial)
                {
                    dictionary.Add(forceset, Math.Round(forceset.Point1.Coord.DistanceTo(point), 4));
                }
                else if (forceset.Type == ForceSetType.Binomial)
                {
                    // For a pair at distances 3 and 5 from the point, the score is (3 + 5) / 2 =
                    // 4. The two orderings of the same pair get equal scores and are separated
                    // only by the comparer.
                    double meanDistance = (forceset.Point1.Coord.DistanceTo(point) + forceset.Point2.Coord.DistanceTo(point)) / 2;
                    // Pairs and triples whose mean distance is within Geometry.Tolerance are
                    // dropped from the result entirely, not ranked first. Monomials have no such
                    // filter.
                    if (meanDistance > Geometry.Tolerance)
                    {
                        dictionary.Add(forceset, Math.Round(meanDistance, 4));
                    }
                }
                else if (forceset.Type == ForceSetType.Trinomial)
                {
                    // Triples are scored only in a non-planar domain. In a planar domain they are
                    // silently left out, and an all-triple input returns an empty list.
                    if (!designdomain.IsPlanar)
                    {
                        double meanDistance = (forceset.Point1.Coord.DistanceTo(point) + forceset.Point2.Coord.DistanceTo(point) + forceset.Point3.Coord.DistanceTo(point)) / 3;
                        if (meanDistance > Geometry.Tolerance)
                        {
                            dictionary.Add(forceset, Math.Round(meanDistance, 4));
                        }
                    }

                }


            }
            // An empty dictionary returns a new empty list instead of sorting, so callers always
            // get a list and never null.
            if (dictionary.Count != 0)
            {
                return _sortBySingleScore(dictionary);
            }
            else return new List<ForceSet>();


        }

        /// <summary>
        /// Return shortest distances to the closest boundary of the design domain, to sort across combinations.
        /// </summary>
        private static List<ForceSet> _distancesToBoundary(List<ForceSet> forceSets, Domain designdomain)
        {

            // Sets are bucketed by type, and only the first non-empty bucket, in the order mono,
            // bi, tri, is returned. A mixed input therefore loses its larger sets. The shown
            // callers always pass sets of one type.
            Dictionary<ForceSet, double> dictMono = new Dictionary<ForceSet, double>();

            Dictionary<ForceSet, double[]> dictBi = new Dictionary<ForceSet, double[]>();

            Dictionary<ForceSet, double[]> dictTri = new Dictionary<ForceSet, double[]>();

            foreach (ForceSet forceset in forceSets)
            {
                if (forceset.Type == ForceSetType.Monomial)
                {
                    // Distance is measured to the nearest boundary point of the domain.
                    // Zero-distance monomials are kept here, unlike the tolerance filter in
                    // _distancesTo.
                    Point3d ptOnBoundary1 = designdomain.ClosestPtOnBoundary(forceset.Point1.Coord);

                    double distance1 = forceset.Point1.Coord.DistanceTo(ptOnBoundary1);

                    dictMono.Add(forceset, distance1);
                }
                else if (forceset.Type == ForceSetType.Binomial)
                {
                    Point3d ptOnBoundary1 = designdomain.ClosestPtOnBoundary(forceset.Point1.Coord);

                    Point3d ptOnBoundary2 = designdomain.ClosestPtOnBoundary(forceset.Point2.Coord);



                    // Pairs are ranked by the first force's boundary distance, then by the
                    // second's, with no rounding. Near-equal first distances can therefore still
                    // decide the order.
                    dictBi.Add(forceset, (new double[2] { forceset.Point1.Coord.DistanceTo(ptOnBoundary1), forceset.Point2.Coord.DistanceTo(ptOnBoundary2) }));
                }
                else if (forceset.Type == ForceSetType.Trinomial)
                {
                    // As in the other scorers, triples count only for non-planar domains.
                    if (!designdomain.IsPlanar)
                    {

                        Point3d ptOnBoundary1 = designdomain.ClosestPtOnBoundary(forceset.Point1.Coord);

                        Point3d ptOnBoundary2 = designdomain.ClosestPtOnBoundary(forceset.Point2.Coord);

                        Point3d ptOnBoundary3 = designdomain.ClosestPtOnBoundary(forceset.Point3.Coord);



                        dictTri.Add(forceset, (new double[3] { forceset.Point1.Coord.DistanceTo(ptOnBoundary1), forceset.Point2.Coord.DistanceTo(ptOnBoundary2), forceset.Point3.Coord.DistanceTo(ptOnBoundary3) }));
                    }

                }


            }

            if (dictMono.Count != 0)
            {
                var sorted = dictMono.OrderBy(item => item.Value).ThenBy(item => item.Key, new ForceSetComparer());
                return sorted.Select(kvp => kvp.Key).ToList();

            }
            else if (dictBi.Count != 0)
            {
                var sorted = dictBi.OrderBy(item => item.Value, new SequenceComparerGeneric<double>(null)).ThenBy(item => item.Key, new ForceSetComparer());
                return sorted.Select(kvp => kvp.Key).ToList();

            }
            else if (dictTri.Count != 0)
            {
                var sorted = dictTri.OrderBy(item => item.Value, new SequenceComparerGeneric<double>(null)).ThenBy(item => item.Key, new ForceSetComparer());
                return sorted.Select(kvp => kvp.Key).ToList();

            }

            else return new List<ForceSet>();

        }

        /// <summary>
        /// Return magnitude values, to sort across combinations.
        /// </summary>
        private static List<ForceSet> _magnitudes(List<ForceSet> forceSets, Domain designdomain)
        {
            // Magnitudes are compared raw, with no rounding. The bucket for the set type is chosen
            // exactly as in _distancesToBoundary.
            Dictionary<ForceSet, double> dictMono = new Dictionary<ForceSet, double>();

            Dictionary<ForceSet, double[]> dictBi = new Dictionary<ForceSet, double[]>();

            Dictionary<ForceSet, double[]> dictTri = new Dictionary<ForceSet, double[]>();

            foreach (ForceSet forceset in forceSets)
            {
                if (forceset.Type == ForceSetType.Monomial)
                {
                    dictMono.Add(forceset, forceset.Force1.Magnitude);
                }
                else if (forceset.Type == ForceSetType.Binomial)
                {
                    // A pair is ordered by the first force's magnitude, so (f1, f2) and (f2, f1)
                    // land at different positions. This is why the generators emit both orderings.
                    dictBi.Add(forceset, (new double[2] { forceset.Force1.Magnitude, forceset.Force2.Magnitude }));
                }
                else if (forceset.Type == ForceSetType.Trinomial)
                {
                    if (!designdomain.IsPlanar)
                    {
                        dictTri.Add(forceset, (new double[3] { forceset.Force1.Magnitude, forceset.Force2.Magnitude, forceset.Force3.Magnitude }));
                    }

                }


            }
            if (dictMono.Count != 0)
            {
                var sorted = dictMono.OrderBy(item => item.Value).ThenBy(item => item.Key, new ForceSetComparer());
                return sorted.Select(kvp => kvp.Key).ToList();

            }
            else if (dictBi.Count != 0)
            {
                var sorted = dictBi.OrderBy(item => item.Value, new SequenceComparerGeneric<double>(null)).ThenBy(item => item.Key, new ForceSetComparer());
                return sorted.Select(kvp => kvp.Key).ToList();

            }
            else if (dictTri.Count != 0)
            {
                var sorted = dictTri.OrderBy(item => item.Value, new SequenceComparerGeneric<double>(null)).ThenBy(item => item.Key, new ForceSetComparer());
                return sorted.Select(kvp => kvp.Key).ToList();

            }

            else return new List<ForceSet>();


        }

        /// <summary>
        /// Return id values, to sort across combinations.
        /// </summary>
        private static List<ForceSet> _oldness(List<ForceSet> forceSets, Domain designdomain)
        {
            // Ids stand in for age here: a lower id is treated as older. The ids are stored as
            // doubles only to share the array comparer.
            Dictionary<ForceSet, double> dictMono = new Dictionary<ForceSet, double>();

            Dictionary<ForceSet, double[]> dictBi = new Dictionary<ForceSet, double[]>();

            Dictionary<ForceSet, double[]> dictTri = new Dictionary<ForceSet, double[]>();

            foreach (ForceSet forceset in forceSets)
            {
                if (forceset.Type == ForceSetType.Monomial)
                {
                    dictMono.Add(forceset, forceset.Force1.Id);
                }
                else if (forceset.Type == ForceSetType.Binomial)
                {
                    // For ids 3 and 7, the pair (3, 7) scores {3, 7} and sorts before (7, 3),
                    // which scores {7, 3}.
                    dictBi.Add(forceset, (new double[2] { forceset.Force1.Id, forceset.Force2.Id }));
                }
                else if (forceset.Type == ForceSetType.Trinomial)
                {
                    if (!designdomain.IsPlanar)
                    {
                        dictTri.Add(forceset, (new double[3] { forceset.Force1.Id, forceset.Force2.Id, forceset.Force3.Id }));
                    }

                }


            }
            if (dictMono.Count != 0)
            {
                var sorted = dictMono.OrderBy(item => item.Value).ThenBy(item => item.Key, new ForceSetComparer());
                return sorted.Select(kvp => kvp.Key).ToList();

            }
            else if (dictBi.Count != 0)
            {
                var sorted = dictBi.OrderBy(item => item.Value, new SequenceComparerGeneric<double>(null)).ThenBy(item => item.Key, new ForceSetComparer());
                return sorted.Select(kvp => kvp.Key).ToList();

            }
            else if (dictTri.Count != 0)
            {
                var sorted = dictTri.OrderBy(item => item.Value, new SequenceComparerGeneric<double>(null)).ThenBy(item => item.Key, new ForceSetComparer());
                return sorted.Select(kvp => kvp.Key).ToList();

            }

            else return new List<ForceSet>();


        }

        /// <summary>
        /// Return id values, to sort across combinations. In this case, the max / min values are separated.
        /// </summary>
        private static List<ForceSet> _oldnessMixed(List<ForceSet> forceSets)
        {
            // Only binomials are scored, so monomials or triples passed in are dropped without
            // error.
            Dictionary<ForceSet, double[]> dictBi = new Dictionary<ForceSet, double[]>();

            foreach (ForceSet forceset in forceSets)
            {
                if (forceset.Type == ForceSetType.Binomial)
                {
                    dictBi.Add(forceset, (new double[2] { forceset.Force1.Id, forceset.Force2.Id }));
                }


            }

            if (dictBi.Count != 0)
            {
                return _sortByMultipleScoresMinMax(dictBi);

            }

            else return new List<ForceSet>();

        }

        /// <summary>
        /// Return distances between anchorpoints, or areas spanned by them, to sort across combinations.
        /// </summary>
        private static List<ForceSet> _proximity(List<ForceSet> forceSets, Domain designdomain)
        {
            // Pairs are scored by anchor spacing and triples by triangle area. Monomials get no
            // score and are excluded, so a monomial-only input returns an empty list.
            Dictionary<ForceSet, double> dictionary = new Dictionary<ForceSet, double>();

            foreach (ForceSet forceset in forceSets)
            {
                if (forceset.Type == ForceSetType.Binomial)
                {
                    // Both orderings of a pair have the same spacing, so ForceSetComparer alone
                    // decides which one comes first.
                    dictionary.Add(forceset, Math.Round(forceset.Force1.AnchorPoint.DistanceTo(forceset.Force2.AnchorPoint), 4));
                }
                else if (forceset.Type == ForceSetType.Trinomial)
                {
                    if (!designdomain.IsPlanar)
                    {
                        double area = Geometry.AreaPolygon(new Point3d[3] { forceset.Force1.AnchorPoint, forceset.Force2.AnchorPoint, forceset.Force3.AnchorPoint });
                        // Degenerate triples whose area is within tolerance, such as collinear
                        // anchors, are dropped rather than ranked.
                        if (area > Geometry.Tolerance)
                        {
                            dictionary.Add(forceset, Math.Round(area, 4));
                        }
                    }

                }


            }
            if (dictionary.Count != 0)
            {
                return _sortBySingleScore(dictionary);

            }
            else return new List<ForceSet>();


        }


        /// <summary>
        /// Return the largest and the summed distances between the anchorpoints and a point, to sort across combinations.
        /// </summary>
        private static List<ForceSet> _furthermostDistanceTo(List<ForceSet> forceSets, Domain designdomain, Point3d point)
        {

            Dictionary<ForceSet, double> dict = new Dictionary<ForceSet, double>();

            Dictionary<ForceSet, double[]> dictBi = new Dictionary<ForceSet, double[]>();

            foreach (ForceSet forceset in forceSets)
            {
                if (forceset.Type == ForceSetType.Monomial)
                {
                    dict.Add(forceset, Math.Round(forceset.Point1.Coord.DistanceTo(point), 4));
                }
                else if (forceset.Type == ForceSetType.Binomial)
                {
                    // The maximum is taken over distances rounded to 4 decimals, while the sum
                    // uses raw distances. The maximum ranks first and the sum breaks ties. For
                    // distances 2 and 5, the key is {5, 7}.
                    double maximum = new double[2] { (Math.Round((forceset.Point1.Coord.DistanceTo(point)), 4)), (Math.Round((forceset.Point2.Coord.DistanceTo(point)), 4)) }.Max();

                    double sum = ((forceset.Point1.Coord.DistanceTo(point)) + (forceset.Point2.Coord.DistanceTo(point)));

                    dictBi.Add(forceset, new double[2] { maximum, sum });
                }
                else if (forceset.Type == ForceSetType.Trinomial)
                {
                    if (!designdomain.IsPlanar)
                    {
                        double maximum = new double[3] { (Math.Round((forceset.Point1.Coord.DistanceTo(point)), 4)), (Math.Round((forceset.Point2.Coord.DistanceTo(point)), 4)), (Math.Round((forceset.Point3.Coord.DistanceTo(point)), 4)) }.Max();

                        double sum = ((forceset.Point1.Coord.DistanceTo(point)) + (forceset.Point2.Coord.DistanceTo(point)) + (forceset.Point3.Coord.DistanceTo(point)));

                        // Triples share the pair dictionary, since both use a two-value key of
                        // maximum and sum.
                        dictBi.Add(forceset, new double[2] { maximum, sum });
                    }

                }

            }
            if (dict.Count != 0)
            {
                return _sortBySingleScore(dict);

            }
            else if (dictBi.Count != 0)
            {
                return _sortByMultipleScores(dictBi);

            }
            else return new List<ForceSet>();



        }

        /// <summary>
        /// Return area values of triangles and quadrilaterals defined by a point and the anchorpoints.
        /// </summary>
        private static List<ForceSet> _areasTo(List<ForceSet> forceSets, Domain designdomain, Point3d pt)
        {
            Dictionary<ForceSet, double> dictionary = new Dictionary<ForceSet, double>();

            foreach (ForceSet forceset in forceSets)
            {
                if (forceset.Type == ForceSetType.Binomial)
                {
                    // A pair is scored by the area of the triangle it forms with the point. A
                    // triple is scored by the quadrilateral in point, P1, P2, P3 order, so the
                    // vertex order affects the polygon.
                    double area = Geometry.AreaPolygon(new Point3d[3] { pt, forceset.Point1.Coord, forceset.Point2.Coord });
                    dictionary.Add(forceset, area);
                }
                else if (forceset.Type == ForceSetType.Trinomial)
                {
                    if (!designdomain.IsPlanar)
                    {
                        double area = Geometry.AreaPolygon(new Point3d[4] { pt, forceset.Point1.Coord, forceset.Point2.Coord, forceset.Point3.Coord });
                        dictionary.Add(forceset, area);
                    }
                }

            }

            // Unlike the other scorers, this one has no empty-dictionary guard and sorts whatever
            // was collected.
            return _sortBySingleScore(dictionary);


        }


        /// <summary>
        /// Return default.
        /// </summary>
        private static List<ForceSet> _byDefault(List<Force> tempForces, Domain designdomain)
        {

            // A non-planar domain yields all monomials. A planar domain yields an empty list.
            if (!designdomain.IsPlanar)
            {
                return _allSets_Spatial(tempForces);

            }
            else
            {
                return _allSets_Planar(tempForces);
            }
        }


        /// <summary>
        /// Empty list of combinations (planar configuration).
        /// </summary>
        private static List<ForceSet> _allSets_Planar(List<Force> tempForces)
        {
            List<ForceSet> forceSets = new List<ForceSet>();

            return forceSets;
        }

        /// <summary>
        /// List of all monomials (spatial configuration).
        /// </summary>
        private static List<ForceSet> _allSets_Spatial(List<Force> tempForces)
        {
            List<ForceSet> forceSets = new List<ForceSet>();

            forceSets.AddRange(_monomials(tempForces));

            return forceSets;

        }
        internal static bool _setForces2Bar(List<Force> tempForces, out ForceSet forceS)
        {
            // Always yields a default ForceSet and reports false.
            forceS = new ForceSet();
            return false;
        }
    }
}
