/*
 * Computes, for a ForceSet, three successive candidate domains for each entropy rate and caches
 * them in indexed arrays on the set: index 0 for Converge, 1 for Stagnate and 2 for Diverge.
 * EntropyRateDomain fills ForceSet.EntropyRateDomain, ConstructDomain fills ConstructabilityDomain
 * and ConstrainedDomain fills the array of the same name. Each later stage first builds the
 * earlier one when its entry is still null, so a caller may start at any stage. Every stage
 * dispatches on the rate, then on ForceSetType and TopologicalConfiguration, to a private builder
 * that does the geometry with RhinoCommon curves, meshes and intersections, and with a MathNet
 * linear solve for three-force convergence. Convergence results are mainly a single point,
 * stagnation results are segments of a line through a force point, and divergence results are
 * planar regions; the constrained stage narrows these further or reduces them to points.
 */
using GeometryLib;
using MathNet.Numerics.LinearAlgebra;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibraLib
{
    /// <summary>
    /// The members are static extension or helper methods. The state they touch is the domain
    /// arrays held on the ForceSet, the visibility domains held on its points, and the Tolerance
    /// field at the end of the class.
    /// </summary>
    public static class DomainBuild
    {

        #region Static Methods

        #region Entropy Rate
        /// <summary>
        /// Generates the Entropy Rate Domain for a given User Input (Domain) - Topological Configuration (Inbetween/Peripheral/Central) - Force Set (Monomial/Binomial/Trinomial) - Entropic State (Static/Variational) set.
        /// </summary>
        /// <param name="forceSet">LibraLib.ForceSet</param>
        /// <param name="eR">LibraLib.EntropyRate</param>
        /// <param name="domain">LibraLib.Domain</param>
        /// <returns>Resultant LibraLib.Domain</returns>
        public static LibraLib.Domain EntropyRateDomain(this ForceSet forceSet, EntropyRate eR, LibraLib.Domain domain)
        {
            // Only dispatches. Each private builder writes its own result into EntropyRateDomain
            // at the index for its rate (0, 1 or 2) before returning it, so callers may ignore the
            // return value. An unrecognized rate returns an empty Domain and stores nothing.
            switch (eR)
            {
                case EntropyRate.Converge:
                    return forceSet._entropyConvergenceDomain(domain);
                case EntropyRate.Stagnate:
                    return forceSet._entropyStagnationDomain(domain);
                case EntropyRate.Diverge:
                    return forceSet._entropyDivergenceDomain(domain);
                default:
                    return new LibraLib.Domain();
            }
        }
        #endregion

        #region Constructable
        /// <summary>
        /// Generates the Constructable Domain for a given Entropy Rate - User Input (Domain) - Topological Configuration (Inbetween/Peripheral/Central) - Force Set (Monomial/Binomial/Trinomial) - Entropic State (Static/Variational) set.
        /// </summary>
        public static LibraLib.Domain ConstructDomain(this ForceSet forceSet, EntropyRate eR, LibraLib.Domain domain)
        {
            // First makes sure the entropy-rate entry for this rate exists. When the entry is
            // null, EntropyRateDomain is called only for its side effect of storing that entry. An
            // empty entry ends the method with an empty Domain and leaves ConstructabilityDomain
            // untouched.
            switch (eR)
            {
                case EntropyRate.Converge:
                    if (forceSet.EntropyRateDomain[0] == null)
                        EntropyRateDomain(forceSet, eR, domain);
                    if (forceSet.EntropyRateDomain[0].IsEmpty)
                        return new LibraLib.Domain();
                    break;
                case EntropyRate.Stagnate:
                    if (forceSet.EntropyRateDomain[1] == null)
                        EntropyRateDomain(forceSet, eR, domain);
                    if (forceSet.EntropyRateDomain[1].IsEmpty)
                        return new LibraLib.Domain();
                    break;
                case EntropyRate.Diverge:
                    if (forceSet.EntropyRateDomain[2] == null)
                        EntropyRateDomain(forceSet, eR, domain);
                    if (forceSet.EntropyRateDomain[2].IsEmpty)
                        return new LibraLib.Domain();
                    break;
                default:
                    return new LibraLib.Domain();
            }

            // In a convex domain every straight segment between two inside points stays inside, so
            // the reachability and visibility tests of the builders below could not remove
            // anything. The entropy-rate result is then stored as the constructability result
            // unchanged. Non-convex domains go to a builder that stores its own result.
            switch (eR)
            {
                case EntropyRate.Converge:
                    if (domain.IsConvex)
                    {
                        forceSet.ConstructabilityDomain[0] = forceSet.EntropyRateDomain[0];
                        return forceSet.EntropyRateDomain[0];
                    }
                    // The convergence builder reads the point cached in EntropyRateDomain[0],
                    // which the first switch has just ensured is non-empty.
                    return forceSet._constructConvergenceDomain(domain);
                case EntropyRate.Stagnate:
                    if (domain.IsConvex)
                    {
                        forceSet.ConstructabilityDomain[1] = forceSet.EntropyRateDomain[1];
                        return forceSet.EntropyRateDomain[1];
                    }
                    // The stagnation builder likewise reads the segment cached in
                    // EntropyRateDomain[1].
                    return forceSet._constructStagnationDomain(domain);
                case EntropyRate.Diverge:
                    if (domain.IsConvex)
                    {
                        forceSet.ConstructabilityDomain[2] = forceSet.EntropyRateDomain[2];
                        return forceSet.EntropyRateDomain[2];
                    }
                    // The divergence builders work from the visibility domains of the force points
                    // rather than from EntropyRateDomain[2].
                    return forceSet._constructDivergenceDomain(domain);
                default:
                    return new LibraLib.Domain();
            }
        }
        #endregion

        #region Construct Constrained
        /// <summary>
        /// Generates the Constrained Domain for a given Entropy Rate - User Input (Domain) - Transformation Constraint (Bounded Bar Lengths/Equal Bar Lengths/Bar No Intersections/Bar Angles) - Topological Configuration (Inbetween/Peripheral/Central) - Force Set (Monomial/Binomial/Trinomial) - Entropic State (Static/Variational) set - Topological State (Modified/Reconfigured) set.
        /// </summary>
        public static LibraLib.Domain ConstrainedDomain(this ForceSet forceSet, EntropyRate eR, LibraLib.Domain domain, TransformationConstraint constraint)
        {
            // Makes sure the constructability entry exists first, which in turn builds the
            // entropy-rate entry if needed. The null-conditional with a true fallback treats an
            // entry that is still null after the call as empty. A rate not listed here skips this
            // check and ends in the default branches below.
            switch (eR)
            {
                case EntropyRate.Converge:
                    if (forceSet.ConstructabilityDomain[0] == null)
                        forceSet.ConstructDomain(eR, domain);
                    if (forceSet.ConstructabilityDomain[0]?.IsEmpty ?? true)
                        return new Domain();
                    break;
                case EntropyRate.Stagnate:
                    if (forceSet.ConstructabilityDomain[1] == null)
                        forceSet.ConstructDomain(eR, domain);
                    if (forceSet.ConstructabilityDomain[1]?.IsEmpty ?? true)
                        return new LibraLib.Domain();
                    break;
                case EntropyRate.Diverge:
                    if (forceSet.ConstructabilityDomain[2] == null)
                        forceSet.ConstructDomain(eR, domain);
                    if (forceSet.ConstructabilityDomain[2]?.IsEmpty ?? true)
                        return new Domain();
                    break;
            }

            // The constraint type picks the family and the rate picks the builder. The convergence
            // builders take only the constraint, because they read the cached convergence point
            // from EntropyRateDomain[0]. The stagnation and divergence builders also take the user
            // domain, for inside tests, plane choice or rebuilding the previous stage.
            switch (constraint.Type)
            {
                case ConstraintType.Undefined:
                    return new Domain();
                case ConstraintType.BoundedBarLengths:
                    switch (eR)
                    {
                        case EntropyRate.Converge:
                            return forceSet._constrainedBarLengths_ConvergenceDomain(constraint);
                        case EntropyRate.Stagnate:
                            return forceSet._constrainedBarLengths_StagnationDomain(constraint, domain);
                        case EntropyRate.Diverge:
                            return forceSet._constrainedBarLengths_DivergenceDomain(constraint, domain);
                        default:
                            return new Domain();
                    }
                // At convergence, predefined bars fall back to the bounded-length test. At
                // stagnation and divergence, the predefined lengths become exact points on the
                // segment or circle crossings in the plane.
                case ConstraintType.PredefinedBars:
                    switch (eR)
                    {
                        case EntropyRate.Converge:
                            return forceSet._constrainedPredefinedBars_ConvergenceDomain(constraint);
                        case EntropyRate.Stagnate:
                            return forceSet._constrainedPredefinedBars_StagnationDomain(constraint, domain);
                        case EntropyRate.Diverge:
                            return forceSet._constrainedPredefinedBars_DivergenceDomain(constraint, domain);
                        default:
                            return new Domain();
                    }
                case ConstraintType.EqualBarLengths:
                    throw new NotImplementedException();
                case ConstraintType.BarAngles:
                    throw new NotImplementedException();
            }

            // Reached by any constraint type that the switch does not list.
            return new Domain();
        }
        #endregion

        #endregion




        #region Private Methods

        #region Entropy Rate Methods

        /// <summary>
        /// Only two kinds of set get a builder: binomial sets in the Inbetween or Central
        /// configuration, and trinomial sets in the Inbetween configuration. Every other
        /// combination keeps the empty Domain, which is still stored at index 0. Later stages
        /// therefore find a non-null empty entry and stop without recomputing.
        /// </summary>
        private static LibraLib.Domain _entropyConvergenceDomain(this ForceSet forceSet, LibraLib.Domain domain)
        {
            LibraLib.Domain entropyConvergenceDomain = new LibraLib.Domain();

            switch (forceSet.Configuration)
            {
                case TopologicalConfiguration.Inbetween:
                    switch (forceSet.Type)
                    {
                        case ForceSetType.Monomial:
                            // No Inbetween topology for Monomial Force Set
                            break;
                        case ForceSetType.Binomial:
                            entropyConvergenceDomain = forceSet._entropyConvergenceDomain2F_InbetweenCentral(domain);
                            break;
                        case ForceSetType.Trinomial:
                            entropyConvergenceDomain = forceSet._entropyConvergenceDomain3F_Inbetween(domain);
                            break;
                    }
                    break;
                case TopologicalConfiguration.Peripheral:
                    // No Peripheral topology for any Force Set
                    break;
                case TopologicalConfiguration.Central:
                    switch (forceSet.Type)
                    {
                        case ForceSetType.Monomial:
                            // No Central topology for Monomial Force Set
                            break;
                        case ForceSetType.Binomial:
                            entropyConvergenceDomain = forceSet._entropyConvergenceDomain2F_InbetweenCentral(domain);
                            break;
                        case ForceSetType.Trinomial:
                            // No Central topology for Trinomial Force Set
                            break;
                    }
                    break;
            }

            // The store happens even for an empty result, so this builder never leaves the entry
            // null.
            forceSet.EntropyRateDomain[0] = entropyConvergenceDomain;
            return entropyConvergenceDomain;
        }
        /// <summary>
        /// A binomial set converges where the lines of action of its two forces meet. That point
        /// counts only when the solver finds one and the user domain contains it. The Domain then
        /// holds it as its single PointsIn entry, the form that later stages read back as
        /// PointsIn[0].
        /// </summary>
        private static LibraLib.Domain _entropyConvergenceDomain2F_InbetweenCentral(this ForceSet forceSet, LibraLib.Domain domain)
        {
            // The && short-circuits, so IsPtInside runs only when an intersection was found.
            // Otherwise interPt is the default origin and is not used.
            if (_convergence2F_InbetweenCentral(forceSet, out Point3d interPt) && domain.IsPtInside(interPt, false))
                return new LibraLib.Domain(new Point3d[] { interPt }, new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
            else
                return new LibraLib.Domain();
        }
        /// <summary>
        /// Same as the binomial case, but it uses the three-force solve and passes true instead of
        /// false as the second argument of IsPtInside.
        /// </summary>
        private static LibraLib.Domain _entropyConvergenceDomain3F_Inbetween(this ForceSet forceSet, LibraLib.Domain domain)
        {
            if (_convergence3F_Inbetween(forceSet, out Point3d interPt) && domain.IsPtInside(interPt, true))
                return new LibraLib.Domain(new Point3d[] { interPt }, new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
            else
                return new LibraLib.Domain();
        }

        /// <summary>
        /// Solves pt1 + t·dir1 = pt2 + s·dir2 for t without a matrix. Taking the cross product of
        /// both sides with dir2 removes s and leaves t·(dir2×dir1) = dir2×vec12, where vec12 = pt2
        /// − pt1. So |t| = mag12 / magDir, and t is positive when the two cross products point the
        /// same way, which the sign of their unit dot product decides. Because magDir already
        /// contains the length of dir1, scaling the unnormalized dir1 by this ratio gives the exact
        /// displacement.
        /// </summary>
        private static bool _convergence2F_InbetweenCentral(this ForceSet forceSet, out Point3d interPt)
        {
            interPt = new Point3d();
            Point3d pt1 = forceSet.Point1.Coord;
            Vector3d dir1 = forceSet.Force1.Direction;
            Vector3d dir2 = forceSet.Force2.Direction;
            Vector3d vec12 = forceSet.Point2.Coord - pt1;

            Vector3d normVec12 = Geometry.VecCrossProd(dir2, vec12);
            double mag12 = normVec12.Length;
            // magDir is zero when the two directions are parallel. mag12 is zero when Point1 lies
            // on the line of Force2 through Point2, including when the points coincide. Both cases
            // are rejected before the division by magDir.
            Vector3d normDir = Geometry.VecCrossProd(dir2, dir1);
            double magDir = normDir.Length;

            // Forces act in the same direction and on the same bar - cannot find convergence point
            if (mag12 == 0 || magDir == 0)
                return false;

            // Unitizing only matters for the sign test below; the magnitudes have already been
            // read.
            normVec12.Unitize();
            normDir.Unitize();

            // Example: pt1 (0,0,0), dir1 (1,0,0), pt2 (2,2,0), dir2 (0,1,0). Then vec12 is
            // (2,2,0), dir2×vec12 is (0,0,−2) with length 2, and dir2×dir1 is (0,0,−1) with length
            // 1, so the displacement is 2·dir1 = (2,0,0). The unit vectors agree, so the dot
            // product is 1 and interPt is (2,0,0), where the line through pt2 along y crosses the
            // x axis.
            Vector3d displacement = mag12 / magDir * dir1;

            if (Geometry.VecDotProd(normVec12, normDir) > 0)
                interPt = pt1 + displacement;
            else
                interPt = pt1 - displacement;

            return true;
        }

        /// <summary>
        /// Finds where the line of Force1 through Point1 crosses the plane through Point2 spanned
        /// by the direction of Force2 and the vector from Point2 to Point3. Writing the meeting
        /// point as pt1 + f1·dir1 = pt2 + f2·dir2 + f3·vec23 gives a 3×3 system whose columns are
        /// −dir1, dir2 and vec23. Only f1 is needed to place the point. The direction of Force3 is
        /// not read.
        /// </summary>
        private static bool _convergence3F_Inbetween(this ForceSet forceSet, out Point3d interPt)
        {
            interPt = new Point3d();
            Point3d pt1 = forceSet.Point1.Coord;
            Point3d pt2 = forceSet.Point2.Coord;
            Point3d pt3 = forceSet.Point3.Coord;
            Vector3d dir1 = forceSet.Force1.Direction;
            Vector3d dir2 = forceSet.Force2.Direction;
            Vector3d vec23 = pt3 - pt2;
            // The triple product dir1·(dir2×vec23) equals the determinant of that system up to
            // sign. When it is exactly zero, the line lies parallel to the plane and the solve is
            // skipped.
            double dotProd = Geometry.VecDotProd(dir1, Geometry.VecCrossProd(dir2, vec23));

            // Forces act in the same direction and on the same bar - cannot find convergence point
            if (dotProd == 0)
                return false;

            // The rows are the x, y and z components. The columns hold −dir1, dir2 and vec23, the
            // coefficients of f1, f2 and f3.
            double[][] linSysRaw = new double[][]
        {
            new double[]{-dir1.X, dir2.X, vec23.X},
            new double[]{-dir1.Y, dir2.Y, vec23.Y},
            new double[]{-dir1.Z, dir2.Z, vec23.Z}
        };

            // Moving pt1 and pt2 to one side of pt1 + f1·dir1 = pt2 + f2·dir2 + f3·vec23 gives the
            // right-hand side pt1 − pt2.
            double[] sumPts12 = new double[]{ pt1.X - pt2.X, pt1.Y - pt2.Y, pt1.Z - pt2.Z };

            Matrix<double> M = Matrix<double>.Build.DenseOfRowArrays(linSysRaw);
            Vector<double> Vsum = Vector<double>.Build.DenseOfArray(sumPts12);

            Vector<double> sol = M.Solve(Vsum);

            // Example: pt1 (0,0,0) with dir1 (0,0,1), pt2 (0,0,5) with dir2 (1,0,0), and pt3
            // (0,1,5). Then vec23 is (0,1,0) and the system reads −f1·(0,0,1) + f2·(1,0,0) +
            // f3·(0,1,0) = (0,0,−5). So f1 = 5 and the point is (0,0,5), where the z axis meets
            // the plane z = 5.
            double f1 = sol[0];

            interPt = new Point3d(pt1.X + (dir1.X * f1),
                                    pt1.Y + (dir1.Y * f1),
                                    pt1.Z + (dir1.Z * f1));

            return true;
        }

        #endregion


        #region Constructable Methods

        /// <summary>
        /// Mirrors the convergence dispatch: the same combinations get a builder, and the rest
        /// store an empty Domain at ConstructabilityDomain[0].
        /// </summary>
        private static LibraLib.Domain _constructConvergenceDomain(this ForceSet forceSet, LibraLib.Domain domain)
        {
            LibraLib.Domain constructableDomain = new LibraLib.Domain();

            switch (forceSet.Configuration)
            {
                case TopologicalConfiguration.Inbetween:
                    switch (forceSet.Type)
                    {
                        case ForceSetType.Monomial:
                            // No Inbetween topology for Monomial Force Set
                            break;
                        case ForceSetType.Binomial:
                            constructableDomain = forceSet._constructConvergenceDomain2F_InbetweenCentral(domain);
                            break;
                        case ForceSetType.Trinomial:
                            constructableDomain = forceSet._constructConvergenceDomain3F_Inbetween(domain);
                            break;
                    }
                    break;
                case TopologicalConfiguration.Peripheral:
                    // No Peripheral topology for any Force Set
                    break;
                case TopologicalConfiguration.Central:
                    switch (forceSet.Type)
                    {
                        case ForceSetType.Monomial:
                            // No Central topology for Monomial Force Set
                            break;
                        case ForceSetType.Binomial:
                            constructableDomain = forceSet._constructConvergenceDomain2F_InbetweenCentral(domain);
                            break;
                        case ForceSetType.Trinomial:
                            // No Central topology for Trinomial Force Set
                            break;
                    }
                    break;
            }

            forceSet.ConstructabilityDomain[0] = constructableDomain;
            return constructableDomain;
        }
        /// <summary>
        /// Keeps the convergence point only if bars from Point1 and from Point2 to it can both be
        /// laid within the user domain, as judged by Domain.IsPtReachable. EntropyRateDomain[0] is
        /// non-empty here, because ConstructDomain returned early otherwise.
        /// </summary>
        private static LibraLib.Domain _constructConvergenceDomain2F_InbetweenCentral(this ForceSet forceSet, LibraLib.Domain domain)
        {
            Point3d convergePt = forceSet.EntropyRateDomain[0].PointsIn[0];
            bool pt1Reachable = domain.IsPtReachable(forceSet.Point1.Coord, convergePt);
            bool pt2Reachable = domain.IsPtReachable(forceSet.Point2.Coord, convergePt);
            if (pt1Reachable && pt2Reachable)
                return new LibraLib.Domain(new Point3d[] { convergePt }, new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
            else
                return new LibraLib.Domain();
        }
        /// <summary>
        /// Three conditions apply. Point1 and Point2 must each reach the convergence point, and
        /// Point2 must reach Point3, the pair whose connecting vector defined the plane in the
        /// three-force solve.
        /// </summary>
        private static LibraLib.Domain _constructConvergenceDomain3F_Inbetween(this ForceSet forceSet, LibraLib.Domain domain)
        {
            Point3d convergePt = forceSet.EntropyRateDomain[0].PointsIn[0];
            bool pt1Reachable = domain.IsPtReachable(forceSet.Point1.Coord, convergePt);
            bool pt2Reachable = domain.IsPtReachable(forceSet.Point2.Coord, convergePt);
            bool pt23Reachable = domain.IsPtReachable(forceSet.Point2.Coord, forceSet.Point3.Coord);
            if (pt1Reachable && pt2Reachable && pt23Reachable)
                return new LibraLib.Domain(new Point3d[] { convergePt }, new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
            else
                return new LibraLib.Domain();
        }
        #endregion


        #region Construct Constrained Methods

        /// <summary>
        /// Uses the same combination table as the other convergence dispatchers. The result is
        /// stored at ConstrainedDomain[0] even when it is empty.
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_ConvergenceDomain(this ForceSet forceSet, TransformationConstraint constraint)
        {
            Domain constrainedDomain = new LibraLib.Domain();

            switch (forceSet.Configuration)
            {
                case TopologicalConfiguration.Inbetween:
                    switch (forceSet.Type)
                    {
                        case ForceSetType.Monomial:
                            break;
                        case ForceSetType.Binomial:
                            constrainedDomain = forceSet._constrainedBarLengths_ConvergenceDomain2F_InbetweenCentral(constraint);
                            break;
                        case ForceSetType.Trinomial:
                            constrainedDomain = forceSet._constrainedBarLengths_ConvergenceDomain3F_Inbetween(constraint);
                            break;
                    }
                    break;
                case TopologicalConfiguration.Peripheral:
                    break;
                case TopologicalConfiguration.Central:
                    switch (forceSet.Type)
                    {
                        case ForceSetType.Monomial:
                            break;
                        case ForceSetType.Binomial:
                            constrainedDomain = forceSet._constrainedBarLengths_ConvergenceDomain2F_InbetweenCentral(constraint);
                            break;
                        case ForceSetType.Trinomial:
                            break;
                    }
                    break;
            }

            forceSet.ConstrainedDomain[0] = constrainedDomain;
            return constrainedDomain;
        }
        /// <summary>
        /// Checks the two bar lengths, from Point1 and from Point2 to the convergence point,
        /// against the bounds. A bar longer than maximumLength rejects the point. A bar shorter
        /// than minimumLength also rejects it, unless its length is within Geometry.Tolerance,
        /// since a force point that is itself the convergence point needs no bar. Example: min 2
        /// and max 5 with distances 3 and 0 keep the point; distances 3 and 6 reject it.
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_ConvergenceDomain2F_InbetweenCentral(this ForceSet forceSet, TransformationConstraint constraint)
        {
            Point3d convergePt = forceSet.EntropyRateDomain[0].PointsIn[0];
            bool pt1AtMostMax = forceSet.Point1.Coord.DistanceTo(convergePt) <= constraint.maximumLength;
            if (!pt1AtMostMax)
                return new LibraLib.Domain();
            bool pt1AtLeastMin = forceSet.Point1.Coord.DistanceTo(convergePt) >= constraint.minimumLength;
            if (!pt1AtLeastMin && !(forceSet.Point1.Coord.DistanceTo(convergePt) <= Geometry.Tolerance))
                return new LibraLib.Domain();
            bool pt2AtMostMax = forceSet.Point2.Coord.DistanceTo(convergePt) <= constraint.maximumLength;
            if (!pt2AtMostMax)
                return new LibraLib.Domain();
            bool pt2AtLeastMin = forceSet.Point2.Coord.DistanceTo(convergePt) >= constraint.minimumLength;
            if (!pt2AtLeastMin && !(forceSet.Point2.Coord.DistanceTo(convergePt) <= Geometry.Tolerance))
                return new LibraLib.Domain();

            return new LibraLib.Domain(new Point3d[] { convergePt }, new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);

        }
        /// <summary>
        /// Returns three segments instead of a single point. The first is the stretch of bar 1,
        /// from Point1 toward the convergence point, lying between minimumLength and the smaller of
        /// maximumLength and the bar's own length. The second is the same stretch on bar 2, and the
        /// third is the segment from Point2 to Point3. PointAtLength measures from the bar's start,
        /// which is the force point.
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_ConvergenceDomain3F_Inbetween(this ForceSet forceSet, TransformationConstraint constraint)
        {
            Point3d convergePt = forceSet.EntropyRateDomain[0].PointsIn[0];
            LineCurve bar1 = new LineCurve(forceSet.Point1.Coord, convergePt);
            LineCurve bar2 = new LineCurve(forceSet.Point2.Coord, convergePt);
            // A bar shorter than minimumLength has no allowed stretch, so the point is ruled out.
            if (bar1.GetLength() < constraint.minimumLength || bar2.GetLength() < constraint.minimumLength)
                return new LibraLib.Domain();
            Point3d bar1MinPt = bar1.PointAtLength(constraint.minimumLength);
            Point3d bar1MaxPt = new Point3d();
            // A bar shorter than maximumLength ends at the convergence point. Example: a bar of
            // length 10 with min 2 and max 6 gives the stretch from 2 to 6. A bar of length 4 with
            // the same bounds gives the stretch from 2 to 4.
            if (bar1.GetLength() < constraint.maximumLength)
                bar1MaxPt = bar1.PointAtEnd;
            else
                bar1MaxPt = bar1.PointAtLength(constraint.maximumLength);

            Point3d bar2MinPt = bar2.PointAtLength(constraint.minimumLength);
            Point3d bar2MaxPt = new Point3d();
            if (bar2.GetLength() < constraint.maximumLength)
                bar2MaxPt = bar2.PointAtEnd;
            else
                bar2MaxPt = bar2.PointAtLength(constraint.maximumLength);

            return new LibraLib.Domain(new Point3d[] { },
                                        new Point3d[] { },
                                        new LineCurve[]
                                        {
                                            new LineCurve(bar1MinPt, bar1MaxPt),
                                            new LineCurve(bar2MinPt, bar2MaxPt),
                                            new LineCurve(forceSet.Point2.Coord, forceSet.Point3.Coord)
                                        },
                                        new LineCurve[] { },
                                        new Curve[] { },
                                        new Curve[] { },
                                        true);

        }
        /// <summary>
        /// At convergence, predefined bars go through the bounded-length route with the same
        /// constraint, so only its minimum and maximum are read. That route also stores the result
        /// at ConstrainedDomain[0].
        /// </summary>
        private static LibraLib.Domain _constrainedPredefinedBars_ConvergenceDomain(this ForceSet forceSet, TransformationConstraint constraint)
        {
            return forceSet._constrainedBarLengths_ConvergenceDomain(constraint);
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_ConvergenceDomain(this ForceSet forceSet, TransformationConstraint constraint, LibraLib.Domain domain)
        {
            switch (forceSet.Configuration)
            {
                case TopologicalConfiguration.Inbetween:
                    switch (forceSet.Type)
                    {
                        case ForceSetType.Monomial:
                            return new Domain();
                        case ForceSetType.Binomial:
                            return forceSet._constrainedEqualBarLengths_ConvergenceDomain2F_InbetweenCentral(constraint, domain);
                        case ForceSetType.Trinomial:
                            return forceSet._constrainedEqualBarLengths_ConvergenceDomain3F_InbetweenCentral(constraint);
                        default:
                            return new Domain();
                    }
                case TopologicalConfiguration.Peripheral:
                    return new LibraLib.Domain();
                case TopologicalConfiguration.Central:
                    switch (forceSet.Type)
                    {
                        case ForceSetType.Monomial:
                            return new Domain();
                        case ForceSetType.Binomial:
                            return forceSet._constrainedEqualBarLengths_ConvergenceDomain2F_InbetweenCentral(constraint, domain);
                        case ForceSetType.Trinomial:
                            return new Domain();
                        default:
                            return new Domain();
                    }
            }

            return new Domain();
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_ConvergenceDomain2F_InbetweenCentral(this ForceSet forceSet, TransformationConstraint constraint, LibraLib.Domain domain)
        {
            Domain bisector = Domain.PerpendicularBisector(domain, forceSet.Point1.Coord, forceSet.Point2.Coord);
            
            Line line;
            if (bisector.SegmentsIn.Length == 1)
                line = new Line(bisector.SegmentsIn[0].PointAtStart, bisector.SegmentsIn[0].PointAtEnd);
            else
                line = new Line(bisector.SegmentsIn[0].PointAtStart, bisector.SegmentsIn[bisector.SegmentsIn.Length-1].PointAtEnd);
            
            double lineDomainMin = line.ClosestParameter(line.PointAt(0));
            double lineDomainMax = line.ClosestParameter(line.PointAt(1));

            Point3d closestPt = line.ClosestPoint(forceSet.Point1.Coord, true);
            double closestDist = closestPt.DistanceTo(forceSet.Point1.Coord);

            SortedList<double, Point3d> newPts = new SortedList<double, Point3d>();

            // If closest point is less than min length, find intersection point
            if (closestDist <= constraint.minimumLength)
            {
                var newIntersectPts = Intersection.MeshLine(Mesh.CreateFromSphere(new Sphere(forceSet.Point1.Coord, constraint.minimumLength), 12, 12), line, out int[] faceIds);
                // Two mesh hits at the same parameter, such as a crossing on a mesh edge, are
                // added once.
                foreach (Point3d pt in newIntersectPts)
                    if (!newPts.ContainsKey(line.ClosestParameter(pt)))
                        newPts.Add(line.ClosestParameter(pt), pt);
            }
            // If closest point is less than max length, find intersection point
            if (closestDist <= constraint.maximumLength)
            {
                var newIntersectPts = Intersection.MeshLine(Mesh.CreateFromSphere(new Sphere(forceSet.Point1.Coord, constraint.maximumLength), 12, 12), line, out int[] faceIds);
                foreach (Point3d pt in newIntersectPts)
                    if (!newPts.ContainsKey(line.ClosestParameter(pt)))
                        newPts.Add(line.ClosestParameter(pt), pt);
            }

            if (newPts.Count < 1)
                return new Domain();

            foreach (LineCurve segment in bisector.SegmentsIn)
            {
                double startParam = line.ClosestParameter(segment.PointAtStart);
                double endParam = line.ClosestParameter(segment.PointAtEnd);

                try
                {
                    if (startParam >= lineDomainMin && startParam <= lineDomainMax)
                        newPts.Add(startParam, segment.PointAtStart);
                }
                catch { }
                try
                {
                    if (endParam >= lineDomainMin && endParam <= lineDomainMax)
                        newPts.Add(endParam, segment.PointAtEnd);
                }
                catch { }
            }

            var inOut = _inOutSegsFromSortedColinearPts_ConstrainedBarLengths(newPts.Values.ToArray(), forceSet, constraint, domain);

            if (inOut.Item1.Length != 0)
                if (inOut.Item1[0].PointAtStart.DistanceTo(forceSet.Point1.Coord) > inOut.Item1[inOut.Item1.Length - 1].PointAtEnd.DistanceTo(forceSet.Point1.Coord))
                    foreach (var seg in inOut.Item1)
                        seg.Reverse();

            return new LibraLib.Domain(new Point3d[] {}, new Point3d[] { }, inOut.Item1, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_ConvergenceDomain3F_InbetweenCentral(this ForceSet forceSet, TransformationConstraint constraint)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_ConvergenceDomain(this ForceSet forceSet)
        {
            switch (forceSet.Configuration)
            {
                case TopologicalConfiguration.Inbetween:
                    switch (forceSet.Type)
                    {
                        case ForceSetType.Monomial:
                            return new LibraLib.Domain();
                        case ForceSetType.Binomial:
                            return forceSet._constrainedNoIntersectingBars_ConvergenceDomain2F_InbetweenCentral();
                        case ForceSetType.Trinomial:
                            return forceSet._constrainedNoIntersectingBars_ConvergenceDomain3F_InbetweenCentral();
                        default:
                            return new LibraLib.Domain();
                    }
                case TopologicalConfiguration.Peripheral:
                    return new LibraLib.Domain();
                case TopologicalConfiguration.Central:
                    switch (forceSet.Type)
                    {
                        case ForceSetType.Monomial:
                            return new LibraLib.Domain();
                        case ForceSetType.Binomial:
                            return forceSet._constrainedNoIntersectingBars_ConvergenceDomain2F_InbetweenCentral();
                        case ForceSetType.Trinomial:
                            return new LibraLib.Domain();
                        default:
                            return new LibraLib.Domain();
                    }
            }

            return new LibraLib.Domain();
        }

        private static LibraLib.Domain _constrainedNoIntersectingBars_ConvergenceDomain2F_InbetweenCentral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_ConvergenceDomain3F_InbetweenCentral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        #endregion



        #region Stagnation

        /// <summary>
        /// Dispatches on type first. A single force, and a binomial set in the Inbetween or Central
        /// configuration, stagnate along the line of Force1 through Point1. A peripheral binomial
        /// set uses a line through Point2. The result is stored at EntropyRateDomain[1].
        /// </summary>
        private static LibraLib.Domain _entropyStagnationDomain(this ForceSet forceSet, LibraLib.Domain domain)
        {
            LibraLib.Domain entropyStagnationDomain = new LibraLib.Domain();

            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    entropyStagnationDomain = forceSet._entropyStagnationDomain1F(domain);
                    break;
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            entropyStagnationDomain = forceSet._entropyStagnationDomain2F_InbetweenCentral(domain);
                            break;
                        case TopologicalConfiguration.Peripheral:
                            entropyStagnationDomain = forceSet._entropyStagnationDomain2F_Peripheral(domain);
                            break;
                        case TopologicalConfiguration.Central:
                            entropyStagnationDomain = forceSet._entropyStagnationDomain2F_InbetweenCentral(domain);
                            break;
                    }
                    break;
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            throw new NotImplementedException();
                        case TopologicalConfiguration.Peripheral:
                            throw new NotImplementedException();
                        case TopologicalConfiguration.Central:
                            throw new NotImplementedException();
                        default:
                            return new Domain();
                    }
            }

            forceSet.EntropyRateDomain[1] = entropyStagnationDomain;
            return entropyStagnationDomain;
        }
        /// <summary>
        /// Returns the piece of the user domain along Force1 that contains Point1, reversed when
        /// needed so that it starts at the end nearer Point1. Reverse flips the LineCurve itself
        /// rather than returning a new curve.
        /// </summary>
        private static LibraLib.Domain _entropyStagnationDomain1F(this ForceSet forceSet, LibraLib.Domain domain)
        {

            bool valid = forceSet._stagnation1F(domain, out LineCurve crvContainingPt);
            if (valid)
            {
                if (crvContainingPt.PointAtStart.DistanceTo(forceSet.Point1.Coord) > crvContainingPt.PointAtEnd.DistanceTo(forceSet.Point1.Coord))
                    crvContainingPt.Reverse();
                return new LibraLib.Domain(new Point3d[] { }, new Point3d[] { }, new LineCurve[] { crvContainingPt }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
            }
            else
                return new LibraLib.Domain();
        }
        /// <summary>
        /// For Inbetween and Central binomial sets, the stagnation line is the one-force line of
        /// Force1 through Point1. Point2 comes in later, when ConstructDomain clips this line to
        /// Point2's visibility.
        /// </summary>
        private static LibraLib.Domain _entropyStagnationDomain2F_InbetweenCentral(this ForceSet forceSet, LibraLib.Domain domain)
        {
            return forceSet._entropyStagnationDomain1F(domain);
        }
        /// <summary>
        /// Same as the one-force case, but the line runs through Point2 along the combined
        /// direction built in _stagnation2F_Peripheral. The segment is oriented to start at the end
        /// nearer Point2.
        /// </summary>
        private static LibraLib.Domain _entropyStagnationDomain2F_Peripheral(this ForceSet forceSet, LibraLib.Domain domain)
        {
            bool valid = forceSet._stagnation2F_Peripheral(domain, out LineCurve crvContainingPt);
            if (valid)
            {
                if (crvContainingPt.PointAtStart.DistanceTo(forceSet.Point2.Coord) > crvContainingPt.PointAtEnd.DistanceTo(forceSet.Point2.Coord))
                    crvContainingPt.Reverse();
                return new LibraLib.Domain(new Point3d[] { }, new Point3d[] { }, new LineCurve[] { crvContainingPt }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
            }
            else
                return new LibraLib.Domain();
        }




        /// <summary>
        /// Intersects the user domain with the line through Point1 along Force1's direction and
        /// keeps the pieces that contain Point1. Point1 lies on two pieces when it sits on their
        /// shared end. Those pieces are joined and replaced by one straight LineCurve between the
        /// joined ends; for example, pieces A–P and P–B become A–B. If no piece contains Point1,
        /// the method returns false and the out parameter holds an empty LineCurve.
        /// </summary>
        private static bool _stagnation1F(this ForceSet forceSet, LibraLib.Domain domain, out LineCurve ptContainingSeg)
        {
            Point3d pt1 = forceSet.Point1.Coord;
            ptContainingSeg = new LineCurve();
            Domain intDomain = Domain.IntersectionLineDomain(domain, new Line(pt1, forceSet.Force1.Direction));
            List<Curve> contSegs = new List<Curve>();
            foreach (LineCurve line in intDomain.SegmentsIn)
                if (Geometry.IsPtOnSegment(pt1, line))
                    contSegs.Add(line);
            if (contSegs.Count > 1)
            {
                // JoinCurves returns an array. The collinear pieces sharing Point1 join into its
                // first element, and only that element's end points are kept.
                Curve joinedLine = Curve.JoinCurves(contSegs, Tolerance)[0];
                ptContainingSeg = new LineCurve(joinedLine.PointAtStart, joinedLine.PointAtEnd);
                return true;
            }
            else if (contSegs.Count == 1)
            {
                // The cast relies on the pieces being LineCurve, which the foreach over LineCurve
                // already required.
                ptContainingSeg = (LineCurve)contSegs[0];
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the line through Point2 along newDir. newDir is the force vector of Force2
        /// (direction times magnitude) plus the negated VecFromSubtraction of Point2 and Point1,
        /// scaled by N1. It then keeps the domain pieces that contain Point2, exactly as
        /// _stagnation1F does for Point1.
        /// </summary>
        private static bool _stagnation2F_Peripheral(this ForceSet forceSet, LibraLib.Domain domain, out LineCurve ptContainingSeg)
        {
            Point3d pt1 = forceSet.Point1.Coord;
            Point3d pt2 = forceSet.Point2.Coord;
            Vector3d f2 = forceSet.Force2.Direction * forceSet.Force2.Magnitude;
            ptContainingSeg = new LineCurve();

            // Since f2 is scaled by Force2's magnitude, the direction of newDir depends on that
            // magnitude and on N1, not only on the unit directions.
            Vector3d newDir = -Geometry.VecFromSubtraction(pt2, pt1, true) * forceSet.N1 + f2;
            Domain intDomain = Domain.IntersectionLineDomain(domain, new Line(pt2, newDir));
            List<Curve> contSegs = new List<Curve>();
            foreach (LineCurve line in intDomain.SegmentsIn)
                if (Geometry.IsPtOnSegment(pt2, line))
                    contSegs.Add(line);
            if (contSegs.Count > 1)
            {
                Curve joinedLine = Curve.JoinCurves(contSegs, Tolerance)[0];
                ptContainingSeg = new LineCurve(joinedLine.PointAtStart, joinedLine.PointAtEnd);
                return true;
            }
            else if (contSegs.Count == 1)
            {
                ptContainingSeg = (LineCurve)contSegs[0];
                return true;
            }
            return false;
        }
        #endregion


        #region Construct Stagnation

        /// <summary>
        /// Dispatches the same way as the stagnation entropy builder and stores the result at
        /// ConstructabilityDomain[1]. A single force and a peripheral binomial set keep their
        /// stagnation segment unchanged. Inbetween and Central binomial sets clip it to what Point2
        /// can see.
        /// </summary>
        private static LibraLib.Domain _constructStagnationDomain(this ForceSet forceSet, LibraLib.Domain domain)
        {
            LibraLib.Domain constructDomain = new LibraLib.Domain();

            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    constructDomain = forceSet._constructStagnationDomain1F();
                    break;
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            constructDomain = forceSet._constructStagnationDomain2F_InbetweenCentral(domain);
                            break;
                        case TopologicalConfiguration.Peripheral:
                            constructDomain = forceSet._constructStagnationDomain2F_Peripheral();
                            break;
                        case TopologicalConfiguration.Central:
                            constructDomain = forceSet._constructStagnationDomain2F_InbetweenCentral(domain);
                            break;
                    }
                break;
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            throw new NotImplementedException();
                        case TopologicalConfiguration.Peripheral:
                            throw new NotImplementedException();
                        case TopologicalConfiguration.Central:
                            throw new NotImplementedException();
                        default:
                            return new Domain();
                    }
                default:
                    return new Domain();
            }

            forceSet.ConstructabilityDomain[1] = constructDomain;
            return constructDomain;
        }

        /// <summary>
        /// Returns the stagnation domain itself, with no further test.
        /// </summary>
        private static LibraLib.Domain _constructStagnationDomain1F(this ForceSet forceSet)
        {
            return forceSet.EntropyRateDomain[1];
        }
        /// <summary>
        /// Works only for planar domains. IsoVist2D computes the region visible from Point2 inside
        /// the master region minus the void regions. IntersectionSegmentRegion keeps the parts of
        /// Point1's stagnation segment that lie inside the first visible region. Those parts become
        /// SegmentsIn, possibly as several collinear pieces, which is why the bar-length stage for
        /// this case takes the whole array. A non-planar domain, no visible region or no overlap
        /// gives an empty Domain.
        /// </summary>
        private static LibraLib.Domain _constructStagnationDomain2F_InbetweenCentral(this ForceSet forceSet, LibraLib.Domain domain)
        {
            if (!forceSet.EntropyRateDomain[1].IsEmpty)
            {
                // Only the first segment is read; the stagnation builders store exactly one.
                LineCurve pt1Seg = forceSet.EntropyRateDomain[1].SegmentsIn[0];
                if (domain.IsPlanar)
                {
                    Curve[] pt2VisMoves = GeometryLib.Visibility.IsoVist2D(domain.MasterRegion, domain.VoidRegions, forceSet.Point2.Coord);
                    if (pt2VisMoves.Length != 0)
                    {
                        var overlap = Geometry.IntersectionSegmentRegion(pt1Seg, pt2VisMoves[0]);
                        if (overlap.Item1)
                            return new LibraLib.Domain(new Point3d[] { }, new Point3d[] { }, overlap.Item2, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
                        else
                            return new LibraLib.Domain();
                    }
                    else
                        return new LibraLib.Domain();
                }
                else
                    return new LibraLib.Domain();
            }
            else
                return new LibraLib.Domain();
        }
        /// <summary>
        /// A peripheral set keeps the stagnation segment along the adjusted line through Point2,
        /// without a visibility test.
        /// </summary>
        private static LibraLib.Domain _constructStagnationDomain2F_Peripheral(this ForceSet forceSet)
        {
            return forceSet.EntropyRateDomain[1];
        }
        private static LibraLib.Domain _constructStagnationDomain3F_Inbetween(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constructStagnationDomain3F_Central(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constructStagnationDomain3F_Peripheral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Constrained Stagnation

        /// <summary>
        /// Reads the cached constructability pieces, which ConstrainedDomain has made sure are
        /// non-empty, and stores the result at ConstrainedDomain[1]. A single force and a
        /// peripheral binomial set pass their one segment. Inbetween and Central binomial sets pass
        /// every piece, since clipping to Point2's visibility may have split the segment.
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_StagnationDomain(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            Domain constrainedDomain = new Domain();

            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    constrainedDomain = forceSet._constrainedBarLengths_StagnationDomain1F(forceSet.ConstructabilityDomain[1].SegmentsIn[0], constraint, domain);
                    break;
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            constrainedDomain = forceSet._constrainedBarLengths_StagnationDomain2F_InbetweenCentral(forceSet.ConstructabilityDomain[1].SegmentsIn, constraint, domain);
                            break;
                        case TopologicalConfiguration.Central:
                            constrainedDomain = forceSet._constrainedBarLengths_StagnationDomain2F_InbetweenCentral(forceSet.ConstructabilityDomain[1].SegmentsIn, constraint, domain);
                            break;
                        case TopologicalConfiguration.Peripheral:
                            constrainedDomain = forceSet._constrainedBarLengths_StagnationDomain2F_Peripheral(forceSet.ConstructabilityDomain[1].SegmentsIn[0], constraint, domain);
                            break;
                    }
                    break;
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            constrainedDomain = forceSet._constrainedBarLengths_StagnationDomain3F_Inbetween(forceSet.ConstructabilityDomain[1].FlatRegionsIn, constraint);
                            break;
                        case TopologicalConfiguration.Central:
                            constrainedDomain = forceSet._constrainedBarLengths_StagnationDomain3F_Central(forceSet.ConstructabilityDomain[1].SegmentsIn[0], constraint, domain);
                            break;
                        case TopologicalConfiguration.Peripheral:
                            constrainedDomain = forceSet._constrainedBarLengths_StagnationDomain3F_Peripheral(forceSet.ConstructabilityDomain[1].SegmentsIn[0], constraint, domain);
                            break;
                    }
                    break;
            }

            forceSet.ConstrainedDomain[1] = constrainedDomain;
            return constrainedDomain;
        }
        /// <summary>
        /// Cuts the segment at the points minimumLength and maximumLength away from the force point
        /// on either side, adds the segment ends, and lets
        /// _inOutSegsFromSortedColinearPts_ConstrainedBarLengths decide each interval between them.
        /// The force point is Point1, Point2 or Point3, depending on the type. Keys are parameters
        /// on the line through the segment ends, so the SortedList yields the points in order along
        /// it.
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_StagnationDomain1F(this ForceSet forceSet, LineCurve segment, TransformationConstraint constraint, Domain domain)
        {
            SortedList<double, Point3d> newPts = new SortedList<double, Point3d>();

            Line line = new Line(segment.PointAtStart, segment.PointAtEnd);

            double forcePtParam = 0;
            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    forcePtParam = line.ClosestParameter(forceSet.Point1.Coord);
                    break;
                case ForceSetType.Binomial:
                    forcePtParam = line.ClosestParameter(forceSet.Point2.Coord);
                    break;
                case ForceSetType.Trinomial:
                    forcePtParam = line.ClosestParameter(forceSet.Point3.Coord);
                    break;
            }

            double lengthSeg = segment.GetLength();
            // Converts lengths into steps of normalized parameter. On a straight segment,
            // PointAtNormalizedLength and Line.ClosestParameter share the same 0-to-1 scale, so
            // the steps can be added to forcePtParam. Example: a segment of length 10 with min 1
            // and max 4 gives steps of 0.1 and 0.4.
            double minLengthParamInterval = constraint.minimumLength / lengthSeg;
            double maxLengthParamInterval = constraint.maximumLength / lengthSeg;

            // Each cut is added only if it falls on the segment. Example: a force point at 0.3
            // with steps 0.1 and 0.4 adds 0.4, 0.7 and 0.2, and skips 0.3 − 0.4 = −0.1. With the
            // segment ends, the keys are 0, 0.2, 0.4, 0.7 and 1.
            if (forcePtParam + minLengthParamInterval <= 1)
            {
                // plus min length domain
                Point3d minPtA = segment.PointAtNormalizedLength(forcePtParam + minLengthParamInterval);
                if (!newPts.ContainsKey(line.ClosestParameter(minPtA)))
                    newPts.Add(line.ClosestParameter(minPtA), minPtA);
            }
            if (forcePtParam + maxLengthParamInterval <= 1)
            {
                // plus max length domain
                Point3d maxPtA = segment.PointAtNormalizedLength(forcePtParam + maxLengthParamInterval);
                if (!newPts.ContainsKey(line.ClosestParameter(maxPtA)))
                    newPts.Add(line.ClosestParameter(maxPtA), maxPtA);
            }
            if (forcePtParam - minLengthParamInterval >= 0)
            {
                // minus min length domain
                Point3d minPtB = segment.PointAtNormalizedLength(forcePtParam - minLengthParamInterval);
                if (!newPts.ContainsKey(line.ClosestParameter(minPtB)))
                    newPts.Add(line.ClosestParameter(minPtB), minPtB);
            }
            if (forcePtParam - maxLengthParamInterval >= 0)
            {
                // minus max length domain
                Point3d maxPtB = segment.PointAtNormalizedLength(forcePtParam - maxLengthParamInterval);
                if (!newPts.ContainsKey(line.ClosestParameter(maxPtB)))
                    newPts.Add(line.ClosestParameter(maxPtB), maxPtB);
            }
            // The length points and the endpoints may coincide, for example when min is 0 or
            // equals max, or the force point sits at 0. ContainsKey avoids the duplicate-key exception.
            if (!newPts.ContainsKey(line.ClosestParameter(segment.PointAtStart)))
                newPts.Add(line.ClosestParameter(segment.PointAtStart), segment.PointAtStart);
            if (!newPts.ContainsKey(line.ClosestParameter(segment.PointAtEnd)))
                newPts.Add(line.ClosestParameter(segment.PointAtEnd), segment.PointAtEnd);


            // Continuing the example for a single force at Point1: the interval midpoints at 1, 3,
            // 5.5 and 8.5 units lie 2, 0, 2.5 and 5.5 from the force point. With bounds 1 to 4,
            // the intervals from 0 to 2 and from 4 to 7 units are kept, provided their midpoints
            // are inside the domain.
            var inOut = _inOutSegsFromSortedColinearPts_ConstrainedBarLengths(newPts.Values.ToArray(), forceSet, constraint, domain);

            return new LibraLib.Domain(new Point3d[] { }, new Point3d[] { }, inOut.Item1, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
        }
        /// <summary>
        /// Two-force version on the visibility-clipped pieces. Point1 lies on the stagnation line,
        /// so its bounds cut the spanning line at ±min and ±max as in the one-force case. The two
        /// max cuts also narrow a window, domainStart to domainEnd, outside which Point1's bar is
        /// too long. Inside that window, the piece ends and the crossings of spheres of radius min
        /// and max around Point2 are added. The classifier then keeps intervals whose midpoints
        /// satisfy both bars and lie on a piece.
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_StagnationDomain2F_InbetweenCentral(this ForceSet forceSet, LineCurve[] segmentsIn, TransformationConstraint constraint, Domain domain)
        {
            SortedList<double, Point3d> newPts = new SortedList<double, Point3d>();
            
            Line line;
            // The pieces are taken in order along the line, so the first start and the last end
            // span them all.
            if (segmentsIn.Length == 1)
                line = new Line(segmentsIn[0].PointAtStart, segmentsIn[0].PointAtEnd);
            else
                line = new Line(segmentsIn[0].PointAtStart, segmentsIn[segmentsIn.Length-1].PointAtEnd);
            
            // ClosestPoint limited to the finite line gives Point2's nearest distance to the whole
            // span. If even that exceeds maximumLength, no point of the span can carry Point2's
            // bar and the method returns empty.
            Point3d closestPt = line.ClosestPoint(forceSet.Point2.Coord, true);
            double closestDist = forceSet.Point2.Coord.DistanceTo(closestPt);
            if (closestDist <= constraint.maximumLength)
            {
                // Normalized steps are measured on the spanning line, the scale of forcePtParam
                // and of the keys.
                LineCurve pt1Seg = new LineCurve(line.From, line.To);
                double forcePtParam = line.ClosestParameter(forceSet.Point1.Coord);
                double lineLength = pt1Seg.GetLength();
                double minLengthParamInterval = constraint.minimumLength / lineLength;
                double maxLengthParamInterval = constraint.maximumLength / lineLength;

                double domainStart = 0;
                double domainEnd = 1;

                if (forcePtParam + minLengthParamInterval <= 1)
                {
                    // plus min length domain
                    Point3d minPtA = pt1Seg.PointAtNormalizedLength(forcePtParam + minLengthParamInterval);
                    if (!newPts.ContainsKey(line.ClosestParameter(minPtA)))
                        newPts.Add(line.ClosestParameter(minPtA), minPtA);
                }
                if (forcePtParam + maxLengthParamInterval <= 1)
                {
                    // plus max length domain
                    Point3d maxPtA = pt1Seg.PointAtNormalizedLength(forcePtParam + maxLengthParamInterval);
                    double param = line.ClosestParameter(maxPtA);
                    if (!newPts.ContainsKey(param))
                        newPts.Add(param, maxPtA);
                    // The +max cut ends the window and the −max cut below starts it. Example: a
                    // line of length 10 with Point1 at 0.5, min 1 and max 3 gives cuts at 0.6,
                    // 0.8, 0.4 and 0.2, and a window from 0.2 to 0.8. A cut that falls off the
                    // line leaves that side of the window at 0 or 1.
                    domainEnd = param;
                }
                if (forcePtParam - minLengthParamInterval >= 0)
                {
                    // minus min length domain
                    Point3d minPtB = pt1Seg.PointAtNormalizedLength(forcePtParam - minLengthParamInterval);
                    if (!newPts.ContainsKey(line.ClosestParameter(minPtB)))
                        newPts.Add(line.ClosestParameter(minPtB), minPtB);
                }
                if (forcePtParam - maxLengthParamInterval >= 0)
                {
                    // minus max length domain
                    Point3d maxPtB = pt1Seg.PointAtNormalizedLength(forcePtParam - maxLengthParamInterval);
                    double param = line.ClosestParameter(maxPtB);
                    if (!newPts.ContainsKey(param))
                        newPts.Add(param, maxPtB);
                    domainStart = param;
                }

                // No cut on the line at all means the line is shorter than minimumLength on both
                // sides of Point1.
                if (newPts.Count < 1)
                    return new Domain();

                // SortedList.Add throws on a key that is already present. The empty catch blocks
                // absorb that, dropping piece ends that coincide with a cut or with each other,
                // such as the shared end of two touching pieces. Piece ends outside the window are
                // left out, since every point there is more than maximumLength from Point1.
                foreach (LineCurve segment in segmentsIn)
                {
                    double startParam = line.ClosestParameter(segment.PointAtStart);
                    double endParam = line.ClosestParameter(segment.PointAtEnd);

                    try
                    {
                        if (startParam >= domainStart && startParam <= domainEnd)
                            newPts.Add(startParam, segment.PointAtStart);
                    }
                    catch { }
                    try
                    {
                        if (endParam >= domainStart && endParam <= domainEnd)
                            newPts.Add(endParam, segment.PointAtEnd);

                    }
                    catch { }
                }

                // The min sphere around Point2 reaches the line only when Point2 is closer than
                // minimumLength; the strict comparison also leaves out a sphere that just touches
                // the line.
                if (closestDist < constraint.minimumLength)
                {
                    var newIntersectPts = Intersection.LineSphere(line, new Sphere(forceSet.Point2.Coord, constraint.minimumLength), out Point3d pt1, out Point3d pt2);
                    try
                    {
                        double param = line.ClosestParameter(pt1);
                        // Sphere crossings are kept only strictly inside the window. A crossing
                        // exactly on the window's edge would share the key of the max cut already
                        // stored there.
                        if (param > domainStart && param < domainEnd)
                            newPts.Add(param, pt1);
                    }
                    catch { }

                    try
                    {
                        double param = line.ClosestParameter(pt2);
                        if (param > domainStart && param < domainEnd)
                            newPts.Add(param, pt2);
                    }
                    catch { }
                }
                // The max sphere is always intersected here, because the earlier check already
                // found Point2 within maximumLength of the span.
                var newIntersectPts2 = Intersection.LineSphere(line, new Sphere(forceSet.Point2.Coord, constraint.maximumLength), out Point3d pt3, out Point3d pt4);
                try
                {
                    double param = line.ClosestParameter(pt3);
                    if (param > domainStart && param < domainEnd)
                        newPts.Add(param, pt3);
                }
                catch { }

                try
                {
                    double param = line.ClosestParameter(pt4);
                    if (param > domainStart && param < domainEnd)
                        newPts.Add(param, pt4);
                }
                catch { }

                // Midpoints are tested against the pieces themselves, so the gaps between them,
                // which Point2 cannot see, are dropped.
                var inOut = _inOutSegsFromSortedColinearPts_ConstrainedBarLengths(newPts.Values.ToArray(), forceSet, constraint, new Domain(new Point3d[] { }, new Point3d[] { }, segmentsIn, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true));

                return new LibraLib.Domain(new Point3d[] { }, new Point3d[] { }, inOut.Item1, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
            }
            else
                return new Domain();
        }
        /// <summary>
        /// Reuses the one-force routine on the peripheral segment through Point2, with a ForceSet
        /// built from Force2 alone taking the place of the original set.
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_StagnationDomain2F_Peripheral(this ForceSet forceSet, LineCurve segment, TransformationConstraint constraint, Domain domain)
        {
            return _constrainedBarLengths_StagnationDomain1F(new ForceSet(forceSet.Force2), segment, constraint, domain);
        }

        private static LibraLib.Domain _constrainedBarLengths_StagnationDomain3F_Inbetween(this ForceSet forceSet, Curve[] flatRegionsIn, TransformationConstraint constraint)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedBarLengths_StagnationDomain3F_Central(this ForceSet forceSet, LineCurve segment, TransformationConstraint constraint, Domain domain)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedBarLengths_StagnationDomain3F_Peripheral(this ForceSet forceSet, LineCurve segment, TransformationConstraint constraint, Domain domain)
        {
            return _constrainedBarLengths_StagnationDomain1F(new ForceSet(forceSet.Force3), segment, constraint, domain);
        }
        #endregion

        #region Predefined

        /// <summary>
        /// Stores the predefined-bar result at ConstrainedDomain[1]. These builders return points,
        /// one for each place where a bar of a listed length fits on the stagnation segment.
        /// </summary>
        private static LibraLib.Domain _constrainedPredefinedBars_StagnationDomain(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            Domain constrainedDomain = new Domain();

            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    constrainedDomain = forceSet._constrainedPredefinedBars_StagnationDomain1F(constraint, domain);
                    break;
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            constrainedDomain = forceSet._constrainedPredefinedBars_StagnationDomain2F_InbetweenCentral(constraint, domain);
                            break;
                        case TopologicalConfiguration.Central:
                            constrainedDomain = forceSet._constrainedPredefinedBars_StagnationDomain2F_InbetweenCentral(constraint, domain);
                            break;
                        case TopologicalConfiguration.Peripheral:
                            constrainedDomain = forceSet._constrainedPredefinedBars_StagnationDomain2F_Peripheral(constraint, domain);
                            break;
                    }
                    break;
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            throw new NotImplementedException();
                        case TopologicalConfiguration.Central:
                            throw new NotImplementedException();
                        case TopologicalConfiguration.Peripheral:
                            throw new NotImplementedException();
                    }
                    break;
            }

            forceSet.ConstrainedDomain[1] = constrainedDomain;
            return constrainedDomain;
        }
        /// <summary>
        /// First narrows the segment to the min/max band using a BoundedBarLengths copy of the
        /// bounds. Then it puts a point wherever a sphere of a listed length around Point1 crosses
        /// a kept piece.
        /// </summary>
        private static LibraLib.Domain _constrainedPredefinedBars_StagnationDomain1F(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            // The bar-length routine reads only minimumLength and maximumLength, so this copy
            // carries the bounds without the list of lengths.
            TransformationConstraint tC = new TransformationConstraint(ConstraintType.BoundedBarLengths, constraint.minimumLength, constraint.maximumLength);
            // For a non-convex domain, ConstructDomain rebuilds and overwrites
            // ConstructabilityDomain[1] rather than reading it. Its first segment is the
            // stagnation segment, which is non-empty because ConstrainedDomain checked the entry
            // before dispatching here.
            Domain stagnate = forceSet.ConstructDomain(EntropyRate.Stagnate, domain);
            // The pieces that remain are the parts of the segment where the force point's bar
            // length lies between the bounds.
            Domain constrained = forceSet._constrainedBarLengths_StagnationDomain1F(stagnate.SegmentsIn[0], tC, domain);

            if (constrained.IsEmpty)
                return new Domain();
            else
            {
                SortedList<double, Point3d> newPts = new SortedList<double, Point3d>();
                // Keyed along the whole stagnation segment, so the points of every piece sort in order.
                Line stagnation = new Line(stagnate.SegmentsIn[0].PointAtStart, stagnate.SegmentsIn[0].PointAtEnd);
                foreach (var crv in constrained.SegmentsIn)
                {
                    Line line = new Line(crv.PointAtStart, crv.PointAtEnd);
                    // A crossing on a piece's end may come out a rounding step beyond it.
                    double param1 = line.ClosestParameter(crv.PointAtStart) - Tolerance / line.Length;
                    // Dividing Tolerance by the piece length turns a distance into a normalized
                    // parameter. For example, a piece of length 4 with a tolerance of 0.01 accepts
                    // parameters from −0.0025 to 1.0025.
                    double param2 = line.ClosestParameter(crv.PointAtEnd) + Tolerance / line.Length;

                    // Example, continuing the one-force case with pieces from 0 to 2 and from 4 to
                    // 7 units and Point1 at 3. A length of 2 crosses the line at 1 and 5, each
                    // inside a piece, so both are kept. A length of 5 crosses at −2 and 8, outside
                    // every piece, so neither is kept.
                    foreach (double length in constraint.predefinedLengths)
                    {
                        var newIntersectPts = Intersection.LineSphere(line, new Sphere(forceSet.Point1.Coord, length), out Point3d pt1, out Point3d pt2);
                        try
                        {
                            double param = line.ClosestParameter(pt1);
                            // Each kept piece is its line's own span, so param1 and param2 are 0 and 1
                            // within tolerance. Crossings beyond the piece are dropped. Duplicates, such
                            // as a tangent sphere giving two equal points, are absorbed.
                            if (param >= param1 && param <= param2)
                                newPts.Add(stagnation.ClosestParameter(pt1), pt1);
                        }
                        catch { }
                        try
                        {
                            double param = line.ClosestParameter(pt2);
                            if (param >= param1 && param <= param2)
                                newPts.Add(stagnation.ClosestParameter(pt2), pt2);
                        }
                        catch { }
                    }
                }

                // An empty newPts still yields a Domain built from an empty point array, not the
                // default empty Domain.
                return new LibraLib.Domain(newPts.Values.ToArray(), new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
            }
        }
        /// <summary>
        /// Two-force version: each kept point has one bar of a listed length and the other bar
        /// within the bounds. Candidates come from spheres of each length around Point1, tested for
        /// Point2's distance, and from spheres of the same length around Point2, tested for
        /// Point1's distance. The stagnation segment and its pieces come from a ForceSet built from
        /// Force1 alone. They are computed by that set's own ConstructDomain and bar-length pass,
        /// on its arrays rather than this set's.
        /// </summary>
        private static LibraLib.Domain _constrainedPredefinedBars_StagnationDomain2F_InbetweenCentral(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            SortedList<double, Point3d> newPts = new SortedList<double, Point3d>();

            TransformationConstraint tC = new TransformationConstraint(ConstraintType.BoundedBarLengths, constraint.minimumLength, constraint.maximumLength);
            ForceSet tF = new ForceSet(forceSet.Force1);
            Domain stagnate = tF.ConstructDomain(EntropyRate.Stagnate, domain);
            // An empty stagnation result on the temporary set ends with an empty Domain before
            // SegmentsIn[0] is read.
            if (stagnate.IsEmpty)
                return new Domain();
            else
            {
                Domain constrained = tF._constrainedBarLengths_StagnationDomain1F(stagnate.SegmentsIn[0], tC, domain);
                if (constrained.IsEmpty)
                    return new Domain();
                else
                {
                    // Keyed along the whole stagnation segment, so the points of every piece sort in order.
                    Line stagnation = new Line(stagnate.SegmentsIn[0].PointAtStart, stagnate.SegmentsIn[0].PointAtEnd);
                    foreach (var crv in constrained.SegmentsIn)
                    {
                        Line line = new Line(crv.PointAtStart, crv.PointAtEnd);
                        // A crossing on a piece's end may come out a rounding step beyond it.
                        double param1 = line.ClosestParameter(crv.PointAtStart) - Tolerance / line.Length;
                        double param2 = line.ClosestParameter(crv.PointAtEnd) + Tolerance / line.Length;

                        foreach (double length in constraint.predefinedLengths)
                        {
                            var newIntersectPts = Intersection.LineSphere(line, new Sphere(forceSet.Point1.Coord, length), out Point3d pt1, out Point3d pt2);

                            try
                            {
                                double param = line.ClosestParameter(pt1);
                                double dist = forceSet.Point2.Coord.DistanceTo(pt1);
                                // Point1's bar is exactly the listed length here, so only Point2's
                                // distance is checked against the bounds.
                                if (param >= param1 && param <= param2 && dist >= constraint.minimumLength && dist <= constraint.maximumLength)
                                    newPts.Add(stagnation.ClosestParameter(pt1), pt1);
                            }
                            catch { }
                            try
                            {
                                double param = line.ClosestParameter(pt2);
                                double dist = forceSet.Point2.Coord.DistanceTo(pt2);
                                if (param >= param1 && param <= param2 && dist >= constraint.minimumLength && dist <= constraint.maximumLength)
                                    newPts.Add(stagnation.ClosestParameter(pt2), pt2);
                            }
                            catch { }

                            // Line.ClosestParameter works on the unbounded line, so closestDist is
                            // Point2's perpendicular distance to the piece's line. It is the same
                            // for every length in the loop.
                            double closestParam = line.ClosestParameter(forceSet.Point2.Coord);
                            double closestDist = forceSet.Point2.Coord.DistanceTo(line.PointAt(closestParam));

                            // A sphere around Point2 reaches the line only when its radius is at
                            // least that distance; otherwise the crossing step is skipped for this
                            // length.
                            if (closestDist <= length)
                            {
                                var newIntersectPts2 = Intersection.LineSphere(line, new Sphere(forceSet.Point2.Coord, length), out Point3d pt3, out Point3d pt4);
                            
                                try
                                {
                                    double param = line.ClosestParameter(pt3);
                                    double dist = forceSet.Point1.Coord.DistanceTo(pt3);
                                    // Here Point2's bar is the listed length, so Point1's distance
                                    // is checked instead.
                                    if (param >= param1 && param <= param2 && dist >= constraint.minimumLength && dist <= constraint.maximumLength)
                                        newPts.Add(stagnation.ClosestParameter(pt3), pt3);
                                }
                                catch { }
                                try
                                {
                                    double param = line.ClosestParameter(pt4);
                                    double dist = forceSet.Point1.Coord.DistanceTo(pt4);
                                    if (param >= param1 && param <= param2 && dist >= constraint.minimumLength && dist <= constraint.maximumLength)
                                        newPts.Add(stagnation.ClosestParameter(pt4), pt4);
                                }
                                catch { }
                            }

                        }
                    }

                    return new LibraLib.Domain(newPts.Values.ToArray(), new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
                }
            }
        }
        private static LibraLib.Domain _constrainedPredefinedBars_StagnationDomain2F_Peripheral(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            // ConstructDomain rebuilds EntropyRateDomain[1] only when that entry is null. Copying
            // the entry into the temporary set makes the one-force routine start from this set's
            // line through Point2.
            ForceSet tF = new ForceSet(forceSet.Force2);
            // The temporary set keeps the adjusted peripheral line, not one along Force2 itself.
            tF.EntropyRateDomain[1] = forceSet.EntropyRateDomain[1];
            return _constrainedPredefinedBars_StagnationDomain1F(tF, constraint, domain);
        }
        #endregion

        #region Equal

        private static LibraLib.Domain _constrainedEqualBarLengths_StagnationDomain(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    return forceSet.ConstructabilityDomain[1];
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            return forceSet._constrainedEqualBarLengths_StagnationDomain2F_InbetweenCentral(constraint, domain);
                        case TopologicalConfiguration.Central:
                            return forceSet._constrainedEqualBarLengths_StagnationDomain2F_InbetweenCentral(constraint, domain);
                        case TopologicalConfiguration.Peripheral:
                            return forceSet._constrainedEqualBarLengths_StagnationDomain2F_Peripheral();
                        default:
                            return new Domain();
                    }
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            return forceSet._constrainedEqualBarLengths_StagnationDomain3F_Inbetween(constraint);
                        case TopologicalConfiguration.Central:
                            return forceSet._constrainedEqualBarLengths_StagnationDomain3F_Central(constraint);
                        case TopologicalConfiguration.Peripheral:
                            return forceSet._constrainedEqualBarLengths_StagnationDomain3F_Peripheral(constraint);
                        default:
                            return new Domain();
                    }
                default:
                    return new Domain();
            }
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_StagnationDomain2F_InbetweenCentral(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            return forceSet._constrainedEqualBarLengths_ConvergenceDomain2F_InbetweenCentral(constraint, domain);
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_StagnationDomain2F_Peripheral(this ForceSet forceSet)
        {
            LineCurve seg = forceSet.ConstructabilityDomain[1].SegmentsIn[0];
            double length = forceSet.Point1.Coord.DistanceTo(forceSet.Point2.Coord);
            if (seg.GetLength() < length)
                return new LibraLib.Domain();
            else
                return new LibraLib.Domain(new Point3d[] { seg.PointAtLength(length) }, new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, true);
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_StagnationDomain3F_Inbetween(this ForceSet forceSet, TransformationConstraint constraint)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_StagnationDomain3F_Central(this ForceSet forceSet, TransformationConstraint constraint)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_StagnationDomain3F_Peripheral(this ForceSet forceSet, TransformationConstraint constraint)
        {
           throw new NotImplementedException();
        }

        #endregion


        #region intersection

        private static LibraLib.Domain _constrainedNoIntersectingBars_StagnationDomain(this ForceSet forceSet)
        {
            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    return forceSet._constrainedNoIntersectingBars_StagnationDomain1F();
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            return forceSet._constrainedNoIntersectingBars_StagnationDomain2F_InbetweenCentral();
                        case TopologicalConfiguration.Central:
                            return forceSet._constrainedNoIntersectingBars_StagnationDomain2F_InbetweenCentral();
                        case TopologicalConfiguration.Peripheral:
                            return forceSet._constrainedNoIntersectingBars_StagnationDomain2F_Peripheral();
                        default:
                            return new LibraLib.Domain();
                    }
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            return forceSet._constrainedNoIntersectingBars_StagnationDomain3F_Inbetween();
                        case TopologicalConfiguration.Central:
                            return forceSet._constrainedNoIntersectingBars_StagnationDomain3F_Central();
                        case TopologicalConfiguration.Peripheral:
                            return forceSet._constrainedNoIntersectingBars_StagnationDomain3F_Peripheral();
                        default:
                            return new LibraLib.Domain();
                    }
            }

            return new LibraLib.Domain();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_StagnationDomain1F(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_StagnationDomain2F_InbetweenCentral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_StagnationDomain2F_Peripheral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_StagnationDomain3F_Inbetween(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_StagnationDomain3F_Central(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_StagnationDomain3F_Peripheral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        #endregion




        #endregion




        #region Divergence

        /// <summary>
        /// At divergence, the entropy-rate domain is the whole user domain for each of the three
        /// types. An unrecognized type stores an empty Domain at EntropyRateDomain[2].
        /// </summary>
        private static LibraLib.Domain _entropyDivergenceDomain(this ForceSet forceSet, LibraLib.Domain domain)
        {
            LibraLib.Domain entropyDivergenceDomain = new Domain();

            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    entropyDivergenceDomain = domain;
                    break;
                case ForceSetType.Binomial:
                    entropyDivergenceDomain = domain;
                    break;
                case ForceSetType.Trinomial:
                    entropyDivergenceDomain = domain;
                    break;
            }

            forceSet.EntropyRateDomain[2] = entropyDivergenceDomain;
            return entropyDivergenceDomain;
        }

        #region Construrt Divergence
        /// <summary>
        /// A single force may move anywhere Point1 can see, and a peripheral binomial set anywhere
        /// Point2 can see. Inbetween or Central binomial sets may move anywhere both points can
        /// see. The result is stored at ConstructabilityDomain[2].
        /// </summary>
        private static LibraLib.Domain _constructDivergenceDomain(this ForceSet forceSet, LibraLib.Domain domain)
        {
            LibraLib.Domain constructDomain = new LibraLib.Domain();

            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    constructDomain = forceSet._constructDivergenceDomain1F(domain);
                    break;
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            constructDomain = forceSet._constructDivergenceDomain2F_InbetweenCentral(domain);
                            break;
                        case TopologicalConfiguration.Peripheral:
                            constructDomain = forceSet._constructDivergenceDomain2F_Peripheral(domain);
                            break;
                        case TopologicalConfiguration.Central:
                            constructDomain = forceSet._constructDivergenceDomain2F_InbetweenCentral(domain);
                            break;
                    }
                    break;
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            throw new NotImplementedException();
                        case TopologicalConfiguration.Peripheral:
                            throw new NotImplementedException();
                        case TopologicalConfiguration.Central:
                            throw new NotImplementedException();
                    }
                    break;
            }

            forceSet.ConstructabilityDomain[2] = constructDomain;
            return constructDomain;
        }
        private static LibraLib.Domain _constructDivergenceDomain1F(this ForceSet forceSet, LibraLib.Domain domain)
        {
            // The visibility domain is built once and cached on the point, so later calls and
            // other stages reuse it.
            if (forceSet.Point1.VisibilityDomain == null)
                forceSet.Point1.BuildVisibilityDomain(domain);
            return forceSet.Point1.VisibilityDomain;
        }
        private static LibraLib.Domain _constructDivergenceDomain2F_InbetweenCentral(this ForceSet forceSet, LibraLib.Domain domain)
        {
            // Unlike the one-force case, an empty cached visibility domain is rebuilt as well as a
            // null one.
            if (forceSet.Point1.VisibilityDomain == null || forceSet.Point1.VisibilityDomain.IsEmpty)
                forceSet.Point1.BuildVisibilityDomain(domain);
            if (forceSet.Point2.VisibilityDomain == null || forceSet.Point2.VisibilityDomain.IsEmpty)
                forceSet.Point2.BuildVisibilityDomain(domain);

            Curve[] crvIntersect = new Curve[] { };
            try
            {
                // Only the first flat region of each visibility domain is intersected. Any
                // exception, including an index error when a point has no region, is caught.
                // crvIntersect then keeps whatever it held: empty, or the first attempt's result.
                Curve crvA = forceSet.Point1.VisibilityDomain.FlatRegionsIn[0];
                Curve crvB = forceSet.Point2.VisibilityDomain.FlatRegionsIn[0];
                crvIntersect = Curve.CreateBooleanIntersection(crvA, crvB, Tolerance);
                // When the boolean intersection of the raw curves finds nothing, it is tried once
                // more on the curves returned by Simplify with all options at Tolerance.
                if (crvIntersect.Length == 0)
                    crvIntersect = Curve.CreateBooleanIntersection(crvA.Simplify(CurveSimplifyOptions.All, Tolerance, Tolerance), crvB.Simplify(CurveSimplifyOptions.All, Tolerance, Tolerance), Tolerance);
            }
            catch
            {

            }

            // The intersection becomes the Domain's inside regions, even when it is empty.
            return new LibraLib.Domain(new Point3d[] { }, new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, crvIntersect, new Curve[] { }, true);
        }
        private static LibraLib.Domain _constructDivergenceDomain2F_Peripheral(this ForceSet forceSet, LibraLib.Domain domain)
        {
            if (forceSet.Point2.VisibilityDomain == null)
                forceSet.Point2.BuildVisibilityDomain(domain);
            return forceSet.Point2.VisibilityDomain;
        }
        

        #endregion


        #region Construct Constrained Divergence
        /// <summary>
        /// Stores the bounded-length divergence result at ConstrainedDomain[2].
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_DivergenceDomain(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            Domain constrainedDomain = new Domain();

            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    constrainedDomain = forceSet._constrainedBarLengths_DivergenceDomain1F(constraint, domain);
                    break;
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            constrainedDomain = forceSet._constrainedBarLengths_DivergenceDomain2F_InbetweenCentral(constraint, domain);
                            break;
                        case TopologicalConfiguration.Central:
                            constrainedDomain = forceSet._constrainedBarLengths_DivergenceDomain2F_InbetweenCentral(constraint, domain);
                            break;
                        case TopologicalConfiguration.Peripheral:
                            constrainedDomain = forceSet._constrainedBarLengths_DivergenceDomain2F_Peripheral(constraint, domain);
                            break;
                    }
                    break;
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            constrainedDomain = forceSet._constrainedBarLengths_DivergenceDomain3F_Inbetween(constraint);
                            break;
                        case TopologicalConfiguration.Central:
                            constrainedDomain = forceSet._constrainedBarLengths_DivergenceDomain3F_Central(constraint);
                            break;
                        case TopologicalConfiguration.Peripheral:
                            constrainedDomain = forceSet._constrainedBarLengths_DivergenceDomain3F_Peripheral(constraint);
                            break;
                    }
                    break;
            }

            forceSet.ConstrainedDomain[2] = constrainedDomain;
            return constrainedDomain;
        }


        /// <summary>
        /// Intersects the disk of radius maximumLength around Point1, drawn in the plane of the
        /// master region, with the constructability regions. It then removes the disk of radius
        /// minimumLength. The returned Domain carries the remaining regions, with the removed disk
        /// as its second region list. Example: min 2 and max 5 leave the part of Point1's visible
        /// region lying between 2 and 5 from Point1.
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_DivergenceDomain1F(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            if (domain.IsPlanar)
            {
                Plane plane = Geometry.PlaneFromRegion(domain.MasterRegion);
                var constraintCircle = _getConstrainedCircle(plane, forceSet.Point1.Coord, constraint);
                Curve[] possibleIntX = new Curve[] { constraintCircle.Item1.ToNurbsCurve() };
                Curve[] impossibleIntX = constraintCircle.Item2.IsValid ? new Curve[] { constraintCircle.Item2.ToNurbsCurve() } : new Curve[] { };
                // ConstructabilityDomain[2] holds the constructable regions for this set here;
                // ConstrainedDomain filled it before dispatching.
                Curve[] constrainedEquation = Geometry.IntersectionRegionRegion(possibleIntX, forceSet.ConstructabilityDomain[2].FlatRegionsIn, plane);
                Curve[] outD = new Curve[] { };
                // impossibleIntX is empty when min is within tolerance, since the min circle is then
                // a default, invalid Circle, and the difference is skipped.
                if (impossibleIntX.Length != 0)
                    outD = Geometry.DifferenceRegionRegion(constrainedEquation, impossibleIntX, plane);
                else
                    outD = constrainedEquation;
                return new LibraLib.Domain(new Point3d[] { }, new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, outD, impossibleIntX, true);
            }
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// Two-force version. The lens where both max disks overlap, minus the min disks, is
        /// intersected with the region both points can see. Any impossible region returned by
        /// _getConstrainedCircles is removed again and passed on as the second region list.
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_DivergenceDomain2F_InbetweenCentral(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            if (domain.IsPlanar)
            {
                Plane plane = Geometry.PlaneFromRegion(domain.MasterRegion);
                var constraintCircle = _getConstrainedCircles(plane, forceSet.Point1.Coord, forceSet.Point2.Coord, constraint);
                Curve[] possibleIntX = constraintCircle.Item1;
                Curve[] impossibleIntX = constraintCircle.Item2;
                Curve[] constrainedEquation = Geometry.IntersectionRegionRegion(forceSet.ConstructabilityDomain[2].FlatRegionsIn, possibleIntX, plane);
                Curve[] outD = new Curve[] { };
                if (impossibleIntX.Length != 0)
                    outD = Geometry.DifferenceRegionRegion(constrainedEquation, impossibleIntX, plane);
                else
                    outD = constrainedEquation;
                return new LibraLib.Domain(new Point3d[] { }, new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, outD, impossibleIntX, true);
            }
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// Same as the one-force case, with the disks centred on Point2.
        /// </summary>
        private static LibraLib.Domain _constrainedBarLengths_DivergenceDomain2F_Peripheral(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            if (domain.IsPlanar)
            {
                Plane plane = Geometry.PlaneFromRegion(domain.MasterRegion);
                var constraintCircle = _getConstrainedCircle(plane, forceSet.Point2.Coord, constraint);
                Curve[] possibleIntX = new Curve[] { constraintCircle.Item1.ToNurbsCurve() };
                Curve[] impossibleIntX = constraintCircle.Item2.IsValid ? new Curve[] { constraintCircle.Item2.ToNurbsCurve() } : new Curve[] { };
                Curve[] constrainedEquation = Geometry.IntersectionRegionRegion(possibleIntX, forceSet.ConstructabilityDomain[2].FlatRegionsIn, plane);
                Curve[] outD = new Curve[] { };
                if (impossibleIntX.Length != 0)
                    outD = Geometry.DifferenceRegionRegion(constrainedEquation, impossibleIntX, plane);
                else
                    outD = constrainedEquation;
                return new LibraLib.Domain(new Point3d[] { }, new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, outD, impossibleIntX, true);
            }
            else
                throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedBarLengths_DivergenceDomain3F_Inbetween(this ForceSet forceSet, TransformationConstraint constraint)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedBarLengths_DivergenceDomain3F_Central(this ForceSet forceSet, TransformationConstraint constraint)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedBarLengths_DivergenceDomain3F_Peripheral(this ForceSet forceSet, TransformationConstraint constraint)
        {
            throw new NotImplementedException();
        }
        #region Predefined
        /// <summary>
        /// Stores the predefined divergence result at ConstrainedDomain[2]. These builders return
        /// points rather than regions.
        /// </summary>
        private static LibraLib.Domain _constrainedPredefinedBars_DivergenceDomain(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            Domain constrainedDomain = new Domain();

            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    constrainedDomain = forceSet._constrainedPredefinedBars_DivergenceDomain1F(constraint, domain);
                    break;
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            constrainedDomain = forceSet._constrainedPredefinedBars_DivergenceDomain2F_InbetweenCentral(constraint, domain);
                            break;
                        case TopologicalConfiguration.Central:
                            constrainedDomain = forceSet._constrainedPredefinedBars_DivergenceDomain2F_InbetweenCentral(constraint, domain);
                            break;
                        case TopologicalConfiguration.Peripheral:
                            constrainedDomain = forceSet._constrainedPredefinedBars_DivergenceDomain2F_Peripheral(constraint, domain);
                            break;
                    }
                    break;
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            throw new NotImplementedException();
                        case TopologicalConfiguration.Central:
                            throw new NotImplementedException();
                        case TopologicalConfiguration.Peripheral:
                            throw new NotImplementedException();
                    }
                    break;
            }

            forceSet.ConstrainedDomain[2] = constrainedDomain;
            return constrainedDomain;
        }
        /// <summary>
        /// Draws a circle of each listed length around Point1 in the domain plane and collects
        /// where each circle meets the domain. Domain.IntersectionCircleDomain splits these into
        /// PointsIn and PointsOut, which become the result's first and second point lists. Unlike
        /// the bounded case, the constructability regions are not read.
        /// </summary>
        private static LibraLib.Domain _constrainedPredefinedBars_DivergenceDomain1F(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            if (domain.IsPlanar)
            {
                List<Point3d> possibleIntX = new List<Point3d>();
                List<Point3d> impossibleIntX = new List<Point3d>();
                // Uses DomainPlane, whereas the bounded-length builders derive the plane from the
                // master region.
                Plane plane = domain.DomainPlane;
                var constraintCircles = _getPredefinedCircles(plane, forceSet.Point1.Coord, constraint);
                List<Curve> constrainedEquation = new List<Curve> { };
                foreach (var circle in constraintCircles)
                {
                    var intPts = Domain.IntersectionCircleDomain(domain, circle);
                    possibleIntX.AddRange(intPts.PointsIn);
                    impossibleIntX.AddRange(intPts.PointsOut);
                }
                return new LibraLib.Domain(possibleIntX.ToArray(), impossibleIntX.ToArray(), new LineCurve[] { }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, false);
            }
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// Every pair of listed lengths is tried, including the same length twice, with len1 on
        /// Point1 and len2 on Point2. A list of n lengths therefore gives n² pairs and up to 2n²
        /// points. Example: Point1 (0,0,0), Point2 (5,0,0) and lengths 3 and 4 meet at (1.8, ±2.4,
        /// 0) in the xy plane. Points outside the domain are then dropped.
        /// </summary>
        private static LibraLib.Domain _constrainedPredefinedBars_DivergenceDomain2F_InbetweenCentral(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            if (domain.IsPlanar)
            {
                Vector3d normal = domain.DomainPlane.Normal;
                List<Point3d> possibleIntX = new List<Point3d>();
                foreach (double len1 in constraint.predefinedLengths)
                {
                    foreach (double len2 in constraint.predefinedLengths)
                    {
                        var intPt = Geometry.IntersectionCircleCircle(forceSet.Point1.Coord, len1, forceSet.Point2.Coord, len2, normal);
                        if (intPt.Item1)
                            possibleIntX.AddRange(intPt.Item2);
                    }

                }
                if (possibleIntX.Any())
                {
                    // Walking backwards keeps the indices of unvisited items valid while RemoveAt
                    // shifts later items down.
                    for (int i = possibleIntX.Count - 1; i >= 0; i--)
                    {
                        if (!domain.IsPtInside(possibleIntX[i], true))
                            possibleIntX.RemoveAt(i);
                    }
                    // If every candidate falls outside, the result holds an empty point array
                    // rather than the default Domain returned when no circles met.
                    return new LibraLib.Domain(possibleIntX.ToArray(), new Point3d[] { }, new LineCurve[] { }, new LineCurve[] { }, new Curve[] { }, new Curve[] { }, false);
                }
                else
                    return new LibraLib.Domain();
            }
            else
                throw new NotImplementedException();
        }
        /// <summary>
        /// A peripheral set applies the one-force routine to a ForceSet built from Force2 alone.
        /// </summary>
        private static LibraLib.Domain _constrainedPredefinedBars_DivergenceDomain2F_Peripheral(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            return _constrainedPredefinedBars_DivergenceDomain1F(new ForceSet(forceSet.Force2), constraint, domain);
        }
        #endregion
        #region Equal

        private static LibraLib.Domain _constrainedEqualBarLengths_DivergenceDomain(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    return forceSet.ConstructabilityDomain[1];
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            return forceSet._constrainedEqualBarLengths_DivergenceDomain2F_InbetweenCentral(constraint, domain);
                        case TopologicalConfiguration.Central:
                            return forceSet._constrainedEqualBarLengths_DivergenceDomain2F_InbetweenCentral(constraint, domain);
                        case TopologicalConfiguration.Peripheral:
                            return forceSet._constrainedEqualBarLengths_DivergenceDomain2F_Peripheral();
                        default:
                            return new Domain();
                    }
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            return forceSet._constrainedEqualBarLengths_DivergenceDomain3F_Inbetween();
                        case TopologicalConfiguration.Central:
                            return forceSet._constrainedEqualBarLengths_DivergenceDomain3F_Central();
                        case TopologicalConfiguration.Peripheral:
                            return forceSet._constrainedEqualBarLengths_DivergenceDomain3F_Peripheral();
                        default:
                            return new Domain();
                    }
            }
            return new Domain();
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_DivergenceDomain2F_InbetweenCentral(this ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            return forceSet._constrainedEqualBarLengths_ConvergenceDomain2F_InbetweenCentral(constraint, domain);
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_DivergenceDomain2F_Peripheral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_DivergenceDomain3F_Inbetween(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_DivergenceDomain3F_Central(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedEqualBarLengths_DivergenceDomain3F_Peripheral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }

        #endregion


        #region Constrained No Intersections Divergence
        private static LibraLib.Domain _constrainedNoIntersectingBars_DivergenceDomain(this ForceSet forceSet)
        {
            switch (forceSet.Type)
            {
                case ForceSetType.Monomial:
                    return forceSet._constrainedNoIntersectingBars_DivergenceDomain1F();
                case ForceSetType.Binomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            return forceSet._constrainedNoIntersectingBars_DivergenceDomain2F_InbetweenCentral();
                        case TopologicalConfiguration.Central:
                            return forceSet._constrainedNoIntersectingBars_DivergenceDomain2F_InbetweenCentral();
                        case TopologicalConfiguration.Peripheral:
                            return forceSet._constrainedNoIntersectingBars_DivergenceDomain2F_Peripheral();
                        default:
                            return new LibraLib.Domain();
                    }
                case ForceSetType.Trinomial:
                    switch (forceSet.Configuration)
                    {
                        case TopologicalConfiguration.Inbetween:
                            return forceSet._constrainedNoIntersectingBars_DivergenceDomain3F_Inbetween();
                        case TopologicalConfiguration.Central:
                            return forceSet._constrainedNoIntersectingBars_DivergenceDomain3F_Central();
                        case TopologicalConfiguration.Peripheral:
                            return forceSet._constrainedNoIntersectingBars_DivergenceDomain3F_Peripheral();
                        default:
                            return new LibraLib.Domain();
                    }
            }
            return new LibraLib.Domain();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_DivergenceDomain1F(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_DivergenceDomain2F_InbetweenCentral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_DivergenceDomain2F_Peripheral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_DivergenceDomain3F_Inbetween(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_DivergenceDomain3F_Central(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }
        private static LibraLib.Domain _constrainedNoIntersectingBars_DivergenceDomain3F_Peripheral(this ForceSet forceSet)
        {
            throw new NotImplementedException();
        }

        #endregion


        #region Helper Divergence Methods
        /// <summary>
        /// Turns points sorted along one line into in and out segments between consecutive points,
        /// each tested at its midpoint. Callers add the cuts at the bounds and the piece ends as
        /// points, so the midpoint's status stands for the whole interval between two of them. The
        /// third tuple item is always an empty array.
        /// </summary>
        private static Tuple<LineCurve[], LineCurve[], Point3d[]> _inOutSegsFromSortedColinearPts_ConstrainedBarLengths(Point3d[] pts, ForceSet forceSet, TransformationConstraint constraint, Domain domain)
        {
            List<LineCurve> inSegs = new List<LineCurve>();
            List<LineCurve> outSegs = new List<LineCurve>();

            // A single point gives one in segment from Point1 to it, with no bound or domain test.
            // No points at all leaves both lists empty, since the loop below then runs zero times.
            if (pts.Length == 1)
            {
                inSegs.Add(new LineCurve(forceSet.Point1.Coord, pts[0]));
            }
            else
            {
                for (int j = 0; j < pts.Length - 1; j++)
                {
                    Point3d ptA = pts[j];
                    Point3d ptB = pts[j + 1];
                    // Consecutive points within Tolerance form no segment in either list.
                    if (ptA.DistanceTo(ptB) > Tolerance)
                    {
                        Point3d midPt = Geometry.MidPt(ptA, ptB);
                        if (forceSet.Type == ForceSetType.Monomial)
                        {
                            double distA = midPt.DistanceTo(forceSet.Point1.Coord);
                            // A single force needs its one bar between the bounds and the midpoint
                            // inside the domain.
                            if (distA >= constraint.minimumLength && distA <= constraint.maximumLength && domain.IsPtInside(midPt, false))
                                inSegs.Add(new LineCurve(ptA, ptB));
                            else
                                outSegs.Add(new LineCurve(ptA, ptB));
                        }

                        else if (forceSet.Type == ForceSetType.Binomial)
                        {
                            double distA = midPt.DistanceTo(forceSet.Point1.Coord);
                            double distB = midPt.DistanceTo(forceSet.Point2.Coord);
                            // A binomial set needs both bars, from Point1 and from Point2, between
                            // the bounds, and the midpoint inside the domain.
                            if (distA >= constraint.minimumLength && distA <= constraint.maximumLength && distB >= constraint.minimumLength && distB <= constraint.maximumLength && domain.IsPtInside(midPt, false))
                                inSegs.Add(new LineCurve(ptA, ptB));
                            else
                                outSegs.Add(new LineCurve(ptA, ptB));
                        }

                        else if (forceSet.Type == ForceSetType.Trinomial)
                        {
                            throw new NotImplementedException();
                        }
                    }
                }
            }
            return new Tuple<LineCurve[], LineCurve[], Point3d[]>(inSegs.ToArray(), outSegs.ToArray(), new Point3d[] { });
        }

        #endregion


        #region Helper Construction Methods

        /// <summary>
        /// Makes one circle per listed length, in list order, each centred on pt in the given
        /// plane. An empty list gives an empty array.
        /// </summary>
        private static Circle[] _getPredefinedCircles(Plane plane, Point3d pt, TransformationConstraint constraint)
        {
            Circle[] circles = new Circle[constraint.predefinedLengths.Count];
            foreach (var inst in constraint.predefinedLengths.Select((value, index) => new { value, index }))
            {
                circles[inst.index] = new Circle(plane, pt, inst.value);
            }
            return circles;
        }
        /// <summary>
        /// Returns the max circle and the min circle around pt. When minimumLength is within
        /// Tolerance, the second item is a default Circle, which callers detect with IsValid and
        /// treat as nothing to subtract.
        /// </summary>
        private static Tuple<Circle, Circle> _getConstrainedCircle(Plane plane, Point3d pt, TransformationConstraint constraint)
        {
            double min = constraint.minimumLength;
            double max = constraint.maximumLength;
            if (min > Tolerance)
            {
                Circle possCircle = new Circle(plane, pt, max);
                Circle impossibleCircle = new Circle(plane, pt, min);
                return new Tuple<Circle, Circle>(possCircle, impossibleCircle);
            }
            return new Tuple<Circle, Circle>(new Circle(plane, pt, max), new Circle());
        }
        /// <summary>
        /// Builds the region reachable by two bars from pt1 and pt2 within the bounds: the lens
        /// where the two max disks overlap, minus the min disks where they reach into it. Item1 is
        /// the possible region and Item2 the excluded min-disk region. Centres at least twice
        /// maximumLength apart give disks that do not overlap, and both items stay empty.
        /// </summary>
        private static Tuple<Curve[], Curve[]> _getConstrainedCircles(Plane plane, Point3d pt1, Point3d pt2, TransformationConstraint constraint)
        {
            double min = constraint.minimumLength;
            double max = constraint.maximumLength;
            // With minimumLength within Tolerance, the min curves stay empty LineCurves rather
            // than circles.
            Curve circleMinA = new LineCurve();
            Curve circleMinB = new LineCurve();
            if (min > Tolerance)
            {
                circleMinA = new Circle(plane, pt1, min).ToNurbsCurve();
                circleMinB = new Circle(plane, pt2, min).ToNurbsCurve();
            }
            Curve circleMaxA = new Circle(plane, pt1, max).ToNurbsCurve();
            Curve circleMaxB = new Circle(plane, pt2, max).ToNurbsCurve();
            double dist = pt1.DistanceTo(pt2);
            Curve[] possibleInt = new Curve[] { };
            Curve[] impossibleInt = new Curve[] { };
            if (dist < 2 * max)
            {
                // The boolean intersection of the two max circles gives the lens outline. An empty
                // result leaves both items empty.
                possibleInt = Curve.CreateBooleanIntersection(circleMaxA, circleMaxB, Tolerance);
                if (possibleInt.Length != 0)
                {
                    possibleInt[0].Domain = new Interval(0, 1);
                    // Example with max 5 and min 4. At a distance of 9.5, which is at least max +
                    // min, a point within 4 of one centre is at least 5.5 from the other, so it
                    // lies outside that centre's max disk and the lens is returned unchanged. At a
                    // distance of 6, the min disks reach into the lens. They also overlap each
                    // other, since 6 is at most 8, so their union is subtracted and returned as
                    // the excluded region.
                    if (dist >= max)
                    {
                        if (dist >= max + min)
                        {
                            //For cases where (dist >= (max + min)) || (max <= dist < max + min)
                            //Simply return original possibility region
                        }
                        else
                        {
                            Curve[] union = Curve.CreateBooleanUnion(new Curve[] { circleMinA, circleMinB }, Tolerance);
                            union[0].Domain = new Interval(0, 1);
                            possibleInt = Curve.CreateBooleanDifference(possibleInt[0], union[0], Tolerance);
                            impossibleInt = union;
                        }
                    }
                    else if (dist < max)
                    {
                        // This branch covers centres closer than maximumLength. Min disks that
                        // overlap, at most 2·min apart, are unioned and subtracted here. Disks
                        // further apart are only returned as Item2 and the lens is left whole, so
                        // the caller's difference removes them. Example: max 5, min 1 and a
                        // distance of 4 give two separate unit disks as Item2.
                        if (dist <= 2 * min)
                        {
                            //Combine the two min circles then subtract the resultant from the original object intersection
                            Curve[] union = Curve.CreateBooleanUnion(new Curve[] { circleMinA, circleMinB }, Tolerance);
                            union[0].Domain = new Interval(0, 1);
                            possibleInt = Curve.CreateBooleanDifference(possibleInt[0], union[0], Tolerance);
                            impossibleInt = union;
                        }
                        else
                            impossibleInt = Curve.CreateBooleanUnion(new Curve[] { circleMinA, circleMinB }, Tolerance);
                    }
                }
            }
            return new Tuple<Curve[], Curve[]>(possibleInt, impossibleInt);
        }

        private static Tuple<Mesh, Mesh> _getConstrainedSphere(Point3d pt, TransformationConstraint constraint)
        {
            double min = constraint.minimumLength;
            double max = constraint.maximumLength;
            Mesh sphereMin = new Mesh();
            if (min > Tolerance)
            {
                sphereMin = Mesh.CreateFromSphere(new Sphere(pt, min), 12, 12);
            }
            
            Mesh sphereMax = Mesh.CreateFromSphere(new Sphere(pt, max), 12, 12);
            if (sphereMin.IsValid)
                return new Tuple<Mesh, Mesh>(sphereMax, sphereMin);
            else
                return new Tuple<Mesh, Mesh>(sphereMax, new Mesh());
        }
        private static Tuple<Mesh[], Mesh[]> _getConstrainedSpheres(Point3d pt1, Point3d pt2, TransformationConstraint constraint)
        {
            double min = constraint.minimumLength;
            double max = constraint.maximumLength;
            Mesh sphereMinA = new Mesh();
            Mesh sphereMinB = new Mesh();
            if (min > Tolerance)
            {
                sphereMinA = Mesh.CreateFromSphere(new Sphere(pt1, min), 12, 12);
                sphereMinB = Mesh.CreateFromSphere(new Sphere(pt2, min), 12, 12);
            }
            Mesh sphereMaxA = Mesh.CreateFromSphere(new Sphere(pt1, max), 12, 12);
            Mesh sphereMaxB = Mesh.CreateFromSphere(new Sphere(pt2, max), 12, 12);
            double dist = pt1.DistanceTo(pt2);
            Mesh[] possibleInt = new Mesh[] { };
            Mesh[] impossibleInt = new Mesh[] { };
            if (dist < 2 * max)
            {
                possibleInt = Mesh.CreateBooleanIntersection(new Mesh[] { sphereMaxA }, new Mesh[] { sphereMaxB });
                if (possibleInt.Length != 0)
                {
                    if (dist >= max)
                    {
                        if (dist >= 2 * min)
                        {
                            Mesh[] temp = Mesh.CreateBooleanDifference(possibleInt, new Mesh[] { sphereMinA });
                            possibleInt = Mesh.CreateBooleanDifference(temp, new Mesh[] { sphereMinB });
                        }
                        else
                        {
                            Mesh[] temp = Mesh.CreateBooleanUnion(new Mesh[] { sphereMinA, sphereMinB });
                            possibleInt = Mesh.CreateBooleanDifference(possibleInt, temp);
                        }
                    }
                    else if (dist < max)
                    {
                        if (dist + min > max)
                        {
                            //Subtract both min spheres from the original object intersection
                            Mesh[] temp = Mesh.CreateBooleanDifference(possibleInt, new Mesh[] { sphereMinA });
                            possibleInt = Mesh.CreateBooleanDifference(temp, new Mesh[] { sphereMinB });
                        }
                        else
                            impossibleInt = Mesh.CreateBooleanUnion(new Mesh[] { sphereMinA, sphereMinB });
                    }
                }
            }
            return new Tuple<Mesh[], Mesh[]>(Mesh.CreateBooleanUnion(possibleInt), impossibleInt);
        }
        #endregion



        #endregion

        #endregion




        /// <summary>
        /// Read from Geometry.Tolerance once, when the class is initialized. This double is the
        /// tolerance used for joins, boolean operations, simplification and most length checks in
        /// this class.
        /// </summary>
        private static double Tolerance = Geometry.Tolerance;
    }
}
