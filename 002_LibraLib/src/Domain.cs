/*
 * Domain models a set of allowed positions as inner geometry (points, line segments and closed
 * flat regions) minus void geometry of the same three kinds. It answers membership, nearest-point,
 * parameter and random-sampling queries against that set. The constructor stores the six arrays,
 * then derives IsPlanar and, for planar domains with inner regions, the master boundary, voids and
 * plane; every other property is recomputed from the arrays on each read. IsPtInside and
 * _isPtInsideOutFields are the core tests that ClosestPt, UserSelectedParam, IsPtReachable and the
 * intersection builders all rely on. The static Intersection* and PerpendicularBisector methods
 * build new Domain instances without changing their inputs, mostly by collecting candidate points
 * and then classifying the gaps between them with IsPtInside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;

using MathNet.Numerics.LinearAlgebra.Double;

using GeometryLib;

namespace LibraLib
{
    public partial class Domain
    {

        // points of the boundary curves of the positive domain
        public Point3d[] PointsIn;
        // points of the void of the positive domain
        public Point3d[] PointsOut;

        // segments of the boundary curves of the positive domain
        public LineCurve[] SegmentsIn;
        // segments of the void of the positive domain
        public LineCurve[] SegmentsOut;

        // flat regions of the boundary curves of the positive domain
        public Curve[] FlatRegionsIn;
        // flat regions of the void of the positive domain
        public Curve[] FlatRegionsOut;

        /// <summary>
        /// Shared distance tolerance taken from Geometry; used below for zero-length checks, curve
        /// joining and region Boolean intersections.
        /// </summary>
        private static readonly double Tolerance = Geometry.Tolerance;

        /// <summary>
        /// Set once by the constructor, so later changes to the public arrays do not update it, nor
        /// MasterRegion, VoidRegions or DomainPlane. The default constructor leaves it false.
        /// </summary>
        public bool IsPlanar; // Check if the domain is planar

        /// <summary>
        /// MasterRegion, VoidRegions and DomainPlane are filled only when the domain is planar and
        /// FlatRegionsIn is not empty; otherwise they keep their default values (null curves and a
        /// default Plane value).
        /// </summary>
        public Curve MasterRegion; // Outer boundary
        public Curve[] VoidRegions; // Inner voids
        public Plane DomainPlane; // Plane of the domain

        /// <summary>
        /// Constructs a default empty 3D domain.
        /// </summary>
        public Domain()
        {
            // Empty arrays rather than null, so every Length check and foreach in this class works
            // on a default instance, which IsEmpty then reports as empty.
            PointsIn = new Point3d[0];
            PointsOut = new Point3d[0];

            SegmentsIn = new LineCurve[0];
            SegmentsOut = new LineCurve[0];

            FlatRegionsIn = new Curve[0];
            FlatRegionsOut = new Curve[0];
        }


        /// <summary>
        /// Constructs a 3D specifying the points, segments and regions of the inner and outer boundaries.
        /// </summary>
        /// <param name="ptsIn"> array of points that are located in the positive boundary</param>
        /// <param name="ptsOut"> array of points that are located in the negative boundary</param>
        /// <param name="segsIn"> array of segments that are located in the positive boundary</param>
        /// <param name="segsOut"> array of segments that are located in the negative boundary</param>
        /// <param name="flatRegsIn"> array of closed planar curves that are located in the positive boundary</param>
        /// <param name="flatRegsOut"> array of closed planar curves that are located in the negative boundary</param>
        /// <param name="isClean"> Check idf the curves have been validated or they contains inconsistencies</param>

        public Domain(Point3d[] ptsIn, Point3d[] ptsOut, LineCurve[] segsIn, LineCurve[] segsOut, Curve[] flatRegsIn, Curve[] flatRegsOut, bool isClean = false)
        {
            // The arrays are stored as given, so the caller and this instance share the same array
            // objects.
            PointsIn = ptsIn;
            PointsOut = ptsOut;

            SegmentsIn = segsIn;
            SegmentsOut = segsOut;
            
            FlatRegionsIn = flatRegsIn;
            FlatRegionsOut = flatRegsOut;

            // Must run after all six arrays are assigned, because _isPlanar reads FlatRegionsIn,
            // SegmentsIn and PointsIn.
            IsPlanar = _isPlanar();

            if (IsPlanar)
            {
                if(FlatRegionsIn.Length != 0)
                {
                    // Inner and void regions are passed together to Geometry.MasterRegionVoids,
                    // whose tuple supplies the outer boundary, the voids and the plane in that
                    // order.
                    var masterVoidsTuple = _masterVoidsIdentification();
                    MasterRegion = masterVoidsTuple.Item1;
                    VoidRegions = masterVoidsTuple.Item2;
                    DomainPlane = masterVoidsTuple.Item3;
                }
            }
        }



        // Properties
        public bool IsEmpty { get { return _isEmpty(); } }
        /// <summary>
        /// Like IsEmpty, these properties call their helper on every read with no caching, so each
        /// reflects the current array contents; BBoxDiagonal builds the bounding box twice per
        /// read.
        /// </summary>
        public bool IsConvex { get { return _isConvex(); } }
        public bool IsPoint { get { return _isPoint(); } }
        public bool IsPunctual { get { return _isPunctual(); } }
        public bool IsLinear { get { return _isLinear(); } }
        public Point3d Centroid { get { return _centroid(); } }
        public BoundingBox BBox { get { return _boundingBox(); } }
        public double BBoxDiagonal { get { return _bboxDiagonal(); } }


        /// <summary>
        /// Returns true if the positive flat regions, segments and points lie in the same plane.
        /// </summary>
        private bool _isPlanar()
        {
            // Collects the inner segments' points and the inner points for one coplanarity test
            // that runs after the region check.
            var pts = new List<Point3d>();

            // Check planarity of flat regions
            if(FlatRegionsIn.Length != 0)
            {
                // Coplanar regions fall through to the point test, and non-coplanar ones end the
                // check at once. The two tests run on separate sets, and void geometry never takes
                // part.
                if (Geometry.AreCoplanar(FlatRegionsIn))
                {
                    
                }
                else
                {
                    return false;
                }
            }
                
            // GeometryLib.RhinoConverter.ToPoints turns the inner segments into points so they can
            // join PointsIn in a single coplanarity test.
            pts.AddRange(GeometryLib.RhinoConverter.ToPoints(SegmentsIn, false));
            pts.AddRange(PointsIn);
            if(Geometry.AreCoplanar(pts.ToArray()))
            {
                return true;
            }
            else
                return false;
        }

        private bool _isEmpty()
        {
            // Empty only when all six arrays, inner and void, have zero length; a domain holding
            // only void geometry therefore counts as non-empty.
            if (PointsIn.Length == 0 && SegmentsIn.Length == 0 && FlatRegionsIn.Length == 0 &&
                PointsOut.Length == 0 && SegmentsOut.Length == 0 && FlatRegionsOut.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if the region is convex.
        /// </summary>
        private bool _isConvex()
        {
            // An empty domain is reported convex. A non-empty one is convex only if it has no void
            // regions, is planar and every inner region passes Geometry.IsConvex. Points and
            // segments never make it non-convex, so a planar domain of points only returns true.
            if (!IsEmpty)
            {
                if(FlatRegionsOut.Length == 0)
                {
                    if (IsPlanar)
                    {
                        foreach(Curve region in FlatRegionsIn)
                        {
                            if (!Geometry.IsConvex(region))
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true if the domain is a point.
        /// </summary>
        private bool _isPoint()
        {
            // Exactly one inner point and nothing in any other array; PointsIn of length 2 fails
            // here but can still pass _isPunctual.
            if (PointsIn.Length == 1 && PointsOut.Length == 0 && 
                SegmentsIn.Length == 0 && SegmentsOut.Length == 0 &&
                FlatRegionsIn.Length == 0 && FlatRegionsOut.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if the domain is punctual.
        /// </summary>
        private bool _isPunctual()
        {
            // At least one inner point and no segments or regions of either kind. PointsOut is not
            // checked, so void points may be present. Every point domain is also punctual, which
            // is why _randomPtAdvanced tests IsPoint first.
            if (PointsIn.Length != 0 &&
                SegmentsIn.Length == 0 && SegmentsOut.Length == 0 &&
                FlatRegionsIn.Length == 0 && FlatRegionsOut.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if the domain is linear.
        /// </summary>
        private bool _isLinear()
        {
            
            // Requires inner segments with no points or regions of either kind; SegmentsOut is not
            // part of the test.
            if (PointsIn.Length == 0 && PointsOut.Length == 0 &&
                SegmentsIn.Length != 0 &&
                FlatRegionsIn.Length == 0 && FlatRegionsOut.Length == 0)
            {
                // A single segment is linear by definition; with more than one, each segment's
                // direction is compared with the first.
                if (SegmentsIn.Length == 1)
                {
                    return true;
                }
                else
                {
                    // there are more than one segments in
                    Vector3d first_seg_vec = SegmentsIn[0].PointAtEnd - SegmentsIn[0].PointAtStart;
                    for (int i = 1; i < SegmentsIn.Length; i++)
                    {
                        Vector3d vec = SegmentsIn[i].PointAtEnd - SegmentsIn[i].PointAtStart;
                        // Geometry.VecAngle gives the angle between the two direction vectors, and
                        // any absolute value above 0.001 rejects the set. The segments need not
                        // touch or lie on one line, only be parallel within that bound.
                        double angle = Math.Abs(Geometry.VecAngle(first_seg_vec, vec));
                        if (angle > 0.001)
                        {
                            // the segments are not parallel
                            return false;
                        }
                    }
                    return true;
                }
                
            }
            return false;
        }

        /// <summary>
        /// True when pt hits any void geometry: exact equality with a void point, lying on a void
        /// segment, or lying inside a void region with the strict flag set to true. Planar domains
        /// pass DomainPlane to the region test.
        /// </summary>
        private bool _isPtInsideOutFields(Point3d pt)
        {
            
            if (PointsOut.Length != 0)
            {
                foreach (Point3d ptOut in PointsOut)
                {
                    // Point3d == compares coordinates exactly, with no tolerance, so a point off
                    // by rounding error is not matched.
                    if (pt == ptOut)
                    {
                        return true;
                    }
                }
            }
            if (SegmentsOut.Length != 0)
            {
                foreach (LineCurve segOut in SegmentsOut)
                {
                    if (Geometry.IsPtOnSegment(pt, segOut))
                    {
                        return true;
                    }
                }
            }
            if (FlatRegionsOut.Length != 0)
            {
                foreach (Curve frOut in FlatRegionsOut)
                {
                    if (IsPlanar)
                    {
                        if (Geometry.IsPtInsideRegion(pt, frOut, DomainPlane, true))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (Geometry.IsPtInsideRegion(pt, frOut, true))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get the centroid of the element
        /// </summary>
        private Point3d _centroid()
        {
            // Takes one representative point per inner element: each point, each segment's
            // midpoint and each region's area centroid. Each element counts once whatever its
            // size, so a tiny region weighs as much as a large one; void geometry is ignored.
            var ptCPs = new List<Point3d>();

            // Convert Point3d[] to List and add the elements to ptCPs
            ptCPs.AddRange(PointsIn.ToArray());

            foreach (LineCurve ls in SegmentsIn)
            {
                
                // 0.5 of the normalized length is the midpoint of the line segment.
                ptCPs.Add(ls.PointAtNormalizedLength(0.5));
            }
            foreach(Curve cFlat in FlatRegionsIn)
            {
                // AreaMassProperties.Compute on a closed planar curve gives the centroid of the
                // enclosed area.
                ptCPs.Add(AreaMassProperties.Compute(cFlat).Centroid);
            }

            return Geometry.CentroidPts(ptCPs.ToArray());
        }

        /// <summary>
        /// Used by UserSelectedParam when a sampled point falls inside a void. It finds the first
        /// void region containing pt (non-strict) and returns the point Geometry.ClosestPtToRegion
        /// gives for it. If the domain is non-planar, has no void regions, or no void contains pt,
        /// pt is returned unchanged.
        /// </summary>
        private Point3d _closestPtOnOutBoundary(Point3d pt)
        {
            if (IsPlanar && FlatRegionsOut.Length != 0)
            {
                // An empty LineCurve has zero length and fails IsValid, so it marks that no
                // containing void was found when checked after the loop.
                Curve closestOutFlat = new LineCurve();
                foreach(Curve outFlat in FlatRegionsOut)
                {
                    if(Geometry.IsPtInsideRegion(pt, outFlat, false))
                    {
                        closestOutFlat = outFlat;
                        // Only the first containing void is used; any further overlapping voids
                        // are not considered.
                        break;
                    }
                }
                if(closestOutFlat.IsValid)
                    return Geometry.ClosestPtToRegion(pt, closestOutFlat, false);
                return pt;
            }
            else
            {
                return pt;
            }
        }

        /// <summary>
        /// Evaluates the first inner region at (U, V) through Geometry.PtAtParam. Any exception,
        /// including the index error when FlatRegionsIn is empty, falls back to the first inner
        /// segment evaluated at curve parameter U, and V is then unused.
        /// </summary>
        private Point3d _ptAtParam(double U, double V)
        {
            try
            {
                return Geometry.PtAtParam(FlatRegionsIn[0], U, V);
            }
            catch
            {
                return SegmentsIn[0].PointAt(U);
            }
        }
        
        private Point3d _ptAtParam(double U, double V, double W)
        {
            // W is never used: planar domains drop it, and non-planar ones get the default Point3d
            // at the origin.
            if (IsPlanar)
            {
                return _ptAtParam(U, V);
            }
            else
            {
                return new Point3d();
            }
        }

        /// <summary>
        /// Picks a candidate by domain kind, then always passes it through ClosestPt so the result
        /// respects voids and inner geometry. Only planar domains get a candidate; for a non-planar
        /// domain randPt is still Point3d.Unset when it reaches that call.
        /// </summary>
        private Point3d _randomPtAdvanced(Random random)
        {
            if (!IsEmpty)
            {
                // Generate a random point in the set of points this way
                Point3d randPt = Point3d.Unset;

                // The checks run from most to least specific: a single point, then several points,
                // then parallel segments, and otherwise a random inner region.
                if (IsPlanar)
                {
                    // Check if domain is not point or punctual

                    if (IsPoint)
                    {
                        randPt = PointsIn[0];
                    }
                    else if (IsPunctual)
                    {
                        // Random.Next's upper bound is exclusive, so the index lies in
                        // 0..Length-1.
                        int randPtIndex = random.Next(0, PointsIn.Length);
                        try
                        {
                            // Any exception caught by the empty catch blocks leaves randPt as
                            // Point3d.Unset, which is still handed to ClosestPt.
                            randPt = PointsIn[randPtIndex];
                        }
                        catch
                        {

                        }
                    }
                    else if (IsLinear)
                    {
                        int randSegIndex = random.Next(0, SegmentsIn.Length);
                        try
                        {
                            randPt = Geometry.RandomPtOnSeg(SegmentsIn[randSegIndex], random);
                        }
                        catch
                        { }
                    }
                    else
                    {
                        // This branch also covers mixed planar domains, for example regions plus
                        // points; only a region is sampled then, chosen uniformly by index rather
                        // than by area.
                        int randFlatIndex = random.Next(0, FlatRegionsIn.Length);
                        try
                        {
                            randPt = Geometry.RandomPtInFlatRegion(FlatRegionsIn[randFlatIndex], random);
                        }
                        catch
                        { }
                    }
                }

                // ClosestPt returns the candidate unchanged when it is inside, otherwise the
                // nearest inner candidate that lies outside the voids.
                return ClosestPt(randPt);
            }
            // An empty domain yields the default Point3d at the origin.
            return new Point3d();
        }



        /// <summary>
        /// With planar set, only uvw[0] and uvw[1] are used. Otherwise the three-value overload is
        /// called, and that overload tests the IsPlanar field, not the planar argument.
        /// </summary>
        private Point3d _UVWtoPoint3d(double[] uvw, bool planar)
        {
            
            if (planar)
            {
                return _ptAtParam(uvw[0], uvw[1]);
            }
            else
                return _ptAtParam(uvw[0], uvw[1], uvw[2]);
         }

        /// <summary>
        /// Built from inner geometry only: inner points, both endpoints of each inner segment, and
        /// the points GeometryLib.RhinoConverter.ToPoints gives for each inner region. Voids never
        /// enlarge the box.
        /// </summary>
        private BoundingBox _boundingBox()
        {
            var pts = new List<Point3d>();

            if(PointsIn.Length != 0)
            {
                foreach(Point3d pt in PointsIn)
                {
                    pts.Add(pt);
                }
            }
            if( SegmentsIn.Length != 0 )
            {
                foreach( LineCurve seg in SegmentsIn)
                {
                    pts.Add(seg.PointAtStart);
                    pts.Add(seg.PointAtEnd);
                }
            }
            if( FlatRegionsIn.Length != 0 )
            {
                foreach( Curve flat in FlatRegionsIn )
                {
                    pts.AddRange(GeometryLib.RhinoConverter.ToPoints(flat, false));
                }
            }

            return new BoundingBox(pts);
        }

        private double _bboxDiagonal()
        {
            // Distance from the box's Min corner to its Max corner; a box from (0,0,0) to (3,4,0)
            // gives 5. Each BBox read recomputes the box.
            return BBox.Min.DistanceTo(BBox.Max);
        }

        /// <summary>
        /// Inner regions come first in the concatenated array passed to Geometry.MasterRegionVoids,
        /// followed by the void regions.
        /// </summary>
        private Tuple<Curve, Curve[], Plane> _masterVoidsIdentification()
        {
            Curve[] allCurves = CollectionRoutines.Concat(FlatRegionsIn, FlatRegionsOut);
            return Geometry.MasterRegionVoids(allCurves);
        }

        /// <summary>
        /// Void membership wins over inner membership, so a point on an inner segment that is also
        /// inside a void region returns false. Inner points match by exact equality, segments
        /// through Geometry.IsPtOnSegment, and regions through Geometry.IsPtInsideRegion with the
        /// caller's strict flag; the void test always uses true.
        /// </summary>
        public bool IsPtInside(Point3d pt, bool strict)
        {
            // First check if the domain is empty
            if (IsEmpty)
            {
                // An empty domain contains nothing, so no geometry test is run.
                return false;
            }
            // Check void
            else if (_isPtInsideOutFields(pt))
            {
                return false;
            }
            else
            {
                if(PointsIn.Length != 0)
                {
                    foreach(Point3d ptIn in PointsIn)
                    {
                        if (pt == ptIn)
                        {
                            return true;
                        }
                    }
                }
                if(SegmentsIn.Length != 0)
                {
                    foreach(LineCurve segIn in SegmentsIn)
                    {
                        if (Geometry.IsPtOnSegment(pt, segIn))
                        {
                            return true;
                        }
                    }
                }
                if(FlatRegionsIn.Length != 0)
                {
                    foreach(Curve frIn in FlatRegionsIn)
                    {
                        if (IsPlanar)
                        {
                            // Planar domains pass DomainPlane, which the constructor set from the
                            // master and void regions.
                            if (Geometry.IsPtInsideRegion(pt, frIn, DomainPlane, strict))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if(Geometry.IsPtInsideRegion(pt, frIn, strict))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Returns true is the target point is reachable from the base point
        /// </summary>
        internal bool IsPtReachable(Point3d ptBase, Point3d ptTarget)
        {
            // Both points must be inside the domain (non-strict). The domain is then cut by the
            // straight line from ptBase to ptTarget, and the target is reachable only if one
            // joined run of the resulting inner segments holds both points. Any gap along the
            // straight path therefore returns false.
            if (IsPtInside(ptBase, false) && IsPtInside(ptTarget, false))
            {
                // Points that coincide within Tolerance are reachable without building a line
                // whose direction would have zero length.
                if (ptBase.DistanceTo(ptTarget) < Tolerance)
                {
                    return true;
                }
                // The Line runs from ptBase to ptBase + (ptTarget - ptBase), which is exactly
                // ptTarget.
                Domain ln_domain = IntersectionLineDomain(this, new Line(ptBase, ptTarget - ptBase));
                // Joining merges touching inner pieces into continuous curves. For example, pieces
                // spanning 0–2 and 2–5 along the path become one curve spanning 0–5, which holds
                // both ends of a path from 1 to 4.
                Curve[] joined_crvs = Curve.JoinCurves(ln_domain.SegmentsIn, Tolerance);
                foreach (Curve c in joined_crvs)
                {
                    if (Geometry.IsPtOnCurve(ptBase, c) && Geometry.IsPtOnCurve(ptTarget, c))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first inner region containing pt (non-strict) and returns
        /// Geometry.ClosestPtToRegion for it. With no inner regions, or none containing pt, pt is
        /// returned unchanged, and inner segments and points are not considered.
        /// </summary>
        internal Point3d ClosestPtOnBoundary(Point3d pt)
        {
            if (FlatRegionsIn.Length != 0)
            {
                Curve closestInFlat = new LineCurve();

                foreach (Curve inFlat in FlatRegionsIn)
                {
                    if (Geometry.IsPtInsideRegion(pt, inFlat, false))
                    {
                        closestInFlat = inFlat;
                        break;
                    }
                }
                if (closestInFlat.IsValid)
                    return Geometry.ClosestPtToRegion(pt, closestInFlat, false);
                return pt;
            }
            else
                return pt;
        }
        /// <summary>
        /// Returns pt itself when it is inside. Otherwise it gathers one nearest candidate from the
        /// inner point cloud, one per inner segment and one per inner region, sorts them by
        /// distance, and returns the nearest candidate not in a void.
        /// </summary>
        internal Point3d ClosestPt(Point3d pt)
        {
            // First, if the pt is inside the domain, return it
            if (IsPtInside(pt, false))
            {
                return pt;
            }
            // Else if the domain is empty, return the input pt
            else if (IsEmpty)
            {
                return pt;
            }
            else
            {

                // Collect the closest candidate points sorted by distance:
                SortedList<double, Point3d> ptDistance = new SortedList<double, Point3d>();

                // search through pts
                Point3d ptInCP;
                // The SortedList is keyed by distance and filled through its indexer, so two
                // candidates at exactly the same distance keep only the later one. For example, a
                // segment point at 2.0 replaces a point-cloud candidate at 2.0.
                if (PointsIn.Length != 0)
                {
                    ptInCP = Geometry.ClosestPtOnPtCloud(pt, PointsIn);
                    ptDistance[pt.DistanceTo(ptInCP)] = ptInCP;
                }

                // search through segs
                double crvParam;
                Point3d crvPtCP;
                if (SegmentsIn.Length != 0)
                {
                    foreach (Curve segIn in SegmentsIn)
                    {
                        // The parameter from ClosestPoint is evaluated back into a point on the
                        // segment, its nearest point to pt.
                        segIn.ClosestPoint(pt, out crvParam);
                        crvPtCP = segIn.PointAt(crvParam);
                        ptDistance[pt.DistanceTo(crvPtCP)] = crvPtCP;
                    }
                }

                // search through fields
                Point3d frPtCP;
                if (FlatRegionsIn.Length != 0)
                {
                    foreach (Curve frIn in FlatRegionsIn)
                    {
                        if (IsPlanar)
                        {
                            // Produces one candidate per inner region; planar domains pass
                            // DomainPlane to Geometry.ClosestPtToRegion.
                            frPtCP = Geometry.ClosestPtToRegion(pt, frIn, DomainPlane, true);
                        }
                        else
                        {
                            frPtCP = Geometry.ClosestPtToRegion(pt, frIn, true);
                        }
                        ptDistance[pt.DistanceTo(frPtCP)] = frPtCP;
                    }
                }

                // SortedList created
                if (ptDistance.Values == null)
                {
                    return new Point3d();
                }

                // Values come out in ascending distance, so the first candidate outside every void
                // is the nearest usable one. If every candidate lies in a void, the method falls
                // through to the default Point3d at the origin.
                foreach (Point3d orderedPt in ptDistance.Values)
                {
                    if (!_isPtInsideOutFields(orderedPt))
                    {
                        return orderedPt;
                    }
                }
            }
            return new Point3d();
        }

        /// <summary>
        /// FurthestPossible and ClosestPossible are UserSelectedParam at the two ends of its 0–1
        /// range.
        /// </summary>
        internal Point3d FurthestPossible()
        { 
            return UserSelectedParam(1);
        }

        internal Point3d ClosestPossible()
        {
            return UserSelectedParam(0);
        }

        /// <summary>
        /// Snaps an arbitrary user point onto the domain with ClosestPt.
        /// </summary>
        internal Point3d UserSelectedPt(Point3d userSelectedPt)
        {
            return ClosestPt(userSelectedPt);
        }

        /// <summary>
        /// Maps tParam in 0..1 to a position in the domain. Linear domains use arc length across
        /// the inner segments, punctual ones use a point index, and all others go through a UVW
        /// remap.
        /// </summary>
        internal Point3d UserSelectedParam(double tParam)
        {
            if (IsLinear)
            {

                if (SegmentsIn.Length == 1)
                {
                    // With one segment, tParam is a normalized length: 0.25 on an 8-unit segment
                    // gives the point 2 units from its start.
                    return SegmentsIn[0].PointAtNormalizedLength(tParam);
                }

                // more than one curve and more specifically to linear case
                // Determine the total cumulated length:
                List<double> cumulativeLengths = new List<double>() { 0 };
                double tot_l = 0;

                foreach (LineCurve line in SegmentsIn)
                {
                    tot_l += line.GetLength();
                    cumulativeLengths.Add(tot_l);
                }

                // Cumulative lengths are scaled to 0..1 breakpoints, so segments of lengths 2, 3
                // and 5 give 0, 0.2, 0.5 and 1. The order of SegmentsIn is the order along this
                // parameter, whether or not the segments touch.
                var remappedValues = cumulativeLengths.Select(r => r / tot_l).ToArray();

                double a;
                double b;
                Curve selectedCrv;
                // A tParam of exactly 1 is handled first because the search loop below would keep
                // advancing past the final breakpoint of 1 and run off the array.
                if (tParam == 1)
                {
                    selectedCrv = SegmentsIn[SegmentsIn.Length - 1];
                    a = remappedValues[remappedValues.Length - 2];
                    b = remappedValues[remappedValues.Length - 1];

                }
                else
                {
                    int i = 0;
                    double remappedValue = remappedValues[i];
                    // Stops at the first breakpoint above tParam. With breakpoints 0, 0.2, 0.5, 1
                    // and tParam 0.3, i ends at 2, which selects SegmentsIn[1] with a = 0.2 and b
                    // = 0.5.
                    while (remappedValue <= tParam)
                    {
                        i++;
                        remappedValue = remappedValues[i];
                    }
                    if (i > 0)
                    {
                        selectedCrv = SegmentsIn[i - 1];
                        a = remappedValues[i - 1];
                        b = remappedValues[i];
                    }
                    else
                    {
                        // Reached only when tParam is below 0, where the first breakpoint already
                        // exceeds it; the first segment is then used.
                        selectedCrv = SegmentsIn[i];
                        a = remappedValues[0];
                        b = remappedValues[1];
                    }
                }

                // Gives the local normalized length within the chosen segment: (0.3 - 0.2) / (0.5
                // - 0.2) = 1/3 in the example above, so the point lies a third of the way along
                // SegmentsIn[1].
                double remappedTParam = (tParam - a) / (b - a);
                return selectedCrv.PointAtNormalizedLength(remappedTParam);
            }
            else if (IsPunctual)
            {
                // TransformationHelper.RemapValue is given the ranges 0..1 and 0..(count-1), and
                // Convert.ToInt32 rounds the resulting double to the nearest integer, with halves
                // going to the even one.
                int ptIndex = Convert.ToInt32(TransformationHelper.RemapValue(
                    tParam,
                    0,
                    1,
                    0,
                    Convert.ToDouble(PointsIn.Length - 1)));

                return PointsIn[ptIndex];
            }
            else
            {
                // TransformationHelper.RemapTparamToThreeValues turns tParam into UVW values,
                // which _UVWtoPoint3d evaluates on the first inner region, or on the first segment
                // as a fallback.
                Point3d unpruned_pt = _UVWtoPoint3d(TransformationHelper.RemapTparamToThreeValues(tParam, IsPlanar), IsPlanar);

                // Verify if the found ptOut is inside an outside field
                if (_isPtInsideOutFields(unpruned_pt))
                {
                    // A point in a void moves to a nearest point of that void region, not to the
                    // nearest inner point that ClosestPt would return.
                    return _closestPtOnOutBoundary(unpruned_pt);
                }
                else if (!IsPtInside(unpruned_pt, false))
                {
                    // Points outside the inner geometry are snapped to its nearest usable point.
                    return ClosestPt(unpruned_pt);
                }
                return unpruned_pt;
            }
            
        }


        /// <summary>
        /// The same seed always gives the same point for the same domain, because a fresh Random is
        /// built from it on every call.
        /// </summary>
        internal Point3d RandomPtInDomain(int seed)
        {
            return _randomPtAdvanced(new Random(seed));
        }


        /// <summary>
        /// Builds a new domain from what both inputs share, kind by kind: equal points, overlapping
        /// or crossing segments, and Boolean intersections of closed regions. It then adds mixed
        /// cases where one domain's points or segments lie inside the other, and finally drops
        /// points that sit on a result segment.
        /// </summary>
        public static Domain IntersectionDomainDomain(Domain domain, Domain other_domain)
        {
            var ptsIn = new List<Point3d>();
            var ptsOut = new List<Point3d>();
            var segsIn = new List<LineCurve>();
            var segsOut = new List<LineCurve>();
            var flatsIn = new List<Curve>();
            var flatsOut = new List<Curve>();

            // Points
            // First evaluate the points that are common to both domains
            if (domain.PointsIn.Length != 0 && other_domain.PointsIn.Length != 0)
            {
                foreach (Point3d pt in domain.PointsIn)
                {
                    // Contains on Point3d uses exact equality, so points must match coordinate for
                    // coordinate.
                    if (other_domain.PointsIn.Contains(pt))
                    {
                        ptsIn.Add(pt);
                    }
                }
            }

            if (domain.PointsOut.Length != 0 && other_domain.PointsOut.Length != 0)
            {
                foreach (Point3d pt in domain.PointsOut)
                {
                    if (other_domain.PointsOut.Contains(pt))
                    {
                        ptsOut.Add(pt);
                    }
                }
            }

            // Segments
            if (domain.SegmentsIn.Length != 0 && other_domain.SegmentsIn.Length != 0)
            {
                foreach (LineCurve seg in domain.SegmentsIn)
                {
                    Point3d segStart = seg.PointAtStart;
                    Point3d segEnd = seg.PointAtEnd;
                    foreach (LineCurve otherSeg in other_domain.SegmentsIn)
                    {
                        Point3d otherStart = otherSeg.PointAtStart;
                        Point3d otherEnd = otherSeg.PointAtEnd;
                        // Identical segments, in either direction, are kept once as this domain's
                        // segment.
                        if ((segStart == otherStart && segEnd == otherEnd) || (segStart == otherEnd && segEnd == otherStart))
                        {
                            segsIn.Add(seg);
                        }
                        else
                        {
                            // Otherwise the other segment's endpoints are projected onto seg, and
                            // the projections span the overlap. For seg (0,0)-(4,0) and otherSeg
                            // (2,0)-(6,0), they are (2,0) and (4,0).
                            double paramStart;
                            seg.ClosestPoint(otherStart, out paramStart);
                            double paramEnd;
                            seg.ClosestPoint(otherEnd, out paramEnd);
                            Point3d projStart = seg.PointAt(paramStart);
                            Point3d projEnd = seg.PointAt(paramEnd);
                            Tuple<bool, Point3d> segSegInt = Geometry.IntersectionSegmentSegment(seg, otherSeg);
                            // An overlap is kept only if it is longer than Tolerance and otherSeg
                            // lies on seg's line; failing that, a single crossing point, if any,
                            // becomes an inner point.
                            if (projStart.DistanceTo(projEnd) > Tolerance && Geometry.IsSegOnLine(otherSeg, seg.Line))
                            {
                                segsIn.Add(new LineCurve(projStart, projEnd));
                            }
                            else if (segSegInt.Item1)
                            {
                                ptsIn.Add(segSegInt.Item2);
                            }
                        }
                    }
                }
            }

            if (domain.SegmentsOut.Length != 0 && other_domain.SegmentsOut.Length != 0)
            {
                foreach (LineCurve seg in domain.SegmentsOut)
                {
                    Point3d segStart = seg.PointAtStart;
                    Point3d segEnd = seg.PointAtEnd;
                    foreach (LineCurve otherSeg in other_domain.SegmentsOut)
                    {
                        Point3d otherStart = otherSeg.PointAtStart;
                        Point3d otherEnd = otherSeg.PointAtEnd;
                        // Void segments go through the same overlap logic as inner ones, with
                        // results going to the void lists.
                        if (segStart == otherStart && segEnd == otherEnd)
                        {
                            segsOut.Add(seg);
                        }
                        else
                        {
                            double paramStart;
                            seg.ClosestPoint(otherStart, out paramStart);
                            double paramEnd;
                            seg.ClosestPoint(otherEnd, out paramEnd);
                            Point3d projStart = seg.PointAt(paramStart);
                            Point3d projEnd = seg.PointAt(paramEnd);
                            Tuple<bool, Point3d> segSegInt = Geometry.IntersectionSegmentSegment(seg, otherSeg);
                            if (projStart.DistanceTo(projEnd) > Tolerance && Geometry.IsSegOnLine(otherSeg, seg.Line))
                            {
                                segsOut.Add(new LineCurve(projStart, projEnd));
                            }
                            else if (segSegInt.Item1)
                            {
                                ptsOut.Add(segSegInt.Item2);
                            }
                        }
                    }
                }
            }

            // Planar Regions
            if (domain.FlatRegionsIn.Length != 0 && other_domain.FlatRegionsIn.Length != 0)
            {
                foreach (Curve reg in domain.FlatRegionsIn)
                {
                    foreach (Curve otherReg in other_domain.FlatRegionsIn)
                    {
                        if (reg.IsClosed && otherReg.IsClosed)
                        {
                            // CreateBooleanIntersection may return several closed curves for one
                            // pair, and all are kept; a null result adds nothing. Curves that are
                            // not closed are skipped.
                            Curve[] regsInt = Curve.CreateBooleanIntersection(reg, otherReg, Tolerance);
                            if (regsInt != null)
                            {
                                flatsIn.AddRange(regsInt);
                            }
                        }
                    }
                }
            }

            if (domain.FlatRegionsOut.Length != 0 && other_domain.FlatRegionsOut.Length != 0)
            {
                foreach (Curve reg in domain.FlatRegionsOut)
                {
                    foreach (Curve otherReg in other_domain.FlatRegionsOut)
                    {
                        if (reg.IsClosed && otherReg.IsClosed)
                        {
                            Curve[] regsInt = Curve.CreateBooleanIntersection(reg, otherReg, Tolerance);
                            if (regsInt != null)
                            {
                                flatsOut.AddRange(regsInt);
                            }
                        }
                    }
                }
            }

            // Planar Regions - points and segments of either domain inside the other
            foreach (var (one, other) in new[] { (domain, other_domain), (other_domain, domain) })
            {
                // Runs once in each direction: points of one domain that are inside the other
                // (non-strict) are added unless already present.
                foreach (Point3d pt in one.PointsIn)
                {
                    if (other.IsPtInside(pt, false) && !ptsIn.Contains(pt))
                    {
                        ptsIn.Add(pt);
                    }
                }

                foreach (LineCurve seg in one.SegmentsIn)
                {
                    foreach (Curve freg in other.FlatRegionsIn)
                    {
                        // A segment of one domain is kept whole when it does not cross a region
                        // boundary of the other and its start lies inside that region. The break
                        // stops it being added again for a later region, and segments that cross a
                        // boundary add nothing here.
                        CurveIntersections crvInt = Intersection.CurveCurve(seg, freg, Tolerance, Tolerance);
                        if (crvInt.Count == 0 && Geometry.IsPtInsideRegion(seg.PointAtStart, freg, false))
                        {
                            segsIn.Add(seg);
                            break;
                        }
                    }
                }
            }



            // Points lying on any result segment are redundant and are removed; the loop runs
            // backwards so RemoveAt does not shift indices still to be visited.
            var new_pts_in = new List<Point3d>(ptsIn);
            if (ptsIn.Count > 0 && segsIn.Count > 0)
            {
                for (int i = new_pts_in.Count - 1; i > -1; i--)
                {
                    foreach (LineCurve seg in segsIn)
                    {
                        if (Geometry.IsPtOnSegment(new_pts_in[i], seg))
                        {
                            new_pts_in.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            var new_pts_out = new List<Point3d>(ptsOut);
            if (ptsOut.Count > 0 && segsOut.Count > 0)
            {
                for (int i = new_pts_out.Count - 1; i > -1; i--)
                {
                    foreach (LineCurve seg in segsOut)
                    {
                        if (Geometry.IsPtOnSegment(new_pts_out[i], seg))
                        {
                            new_pts_out.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            // The constructor derives planarity and the master region and voids for the result.
            return new Domain(new_pts_in.ToArray(), new_pts_out.ToArray(), segsIn.ToArray(), segsOut.ToArray(), 
                flatsIn.ToArray(), flatsOut.ToArray(), true);
        }

        /// <summary>
        /// Reduces the domain to its part along line. Isolated hits become points, while collinear
        /// segment endpoints and multi-point region crossings are gathered by their parameter on
        /// the line. Consecutive pairs of those are then turned into inner or void segments by
        /// testing their midpoints with IsPtInside.
        /// </summary>
        internal static Domain IntersectionLineDomain(Domain domain, Line line)
        {
            var pts_in = new List<Point3d>();
            var pts_out = new List<Point3d>();

            if (!domain.IsEmpty)
            {
                // Keyed by the parameter along line, so Values come out in order along it; a
                // parameter already present keeps its first point.
                var params_pts = new SortedList<double, Point3d>();
                // PTS
                if (domain.PointsIn.Length != 0)
                {
                    foreach (Point3d pt in domain.PointsIn)
                    {
                        // Inner points lying on the line are copied, each only once.
                        if (Geometry.IsPtOnLine(pt, line) && !pts_in.Contains(pt) && !pts_out.Contains(pt))
                        {
                            pts_in.Add(pt);
                        }
                    }
                }
                if(domain.PointsOut.Length != 0)
                {
                    foreach (Point3d pt in domain.PointsOut)
                    {
                        if (Geometry.IsPtOnLine(pt, line) && !pts_out.Contains(pt))
                        {
                            pts_out.Add(pt);
                        }
                    }
                }

                // SEGS
                if (domain.SegmentsIn.Length != 0)
                {
                    foreach (LineCurve seg in domain.SegmentsIn)
                    {
                        // A collinear segment adds its two endpoints as breakpoints, and the span
                        // between them is classified later by its midpoint. A segment that only
                        // crosses the line adds the crossing as an inner point.
                        if (Geometry.IsSegOnLine(seg, line))
                        {
                            Point3d segPtA = seg.PointAtStart;
                            Point3d segPtB = seg.PointAtEnd;
                            double paramSegPtA = line.ClosestParameter(segPtA);
                            double paramSegPtB = line.ClosestParameter(segPtB);
                            if (!params_pts.ContainsKey(paramSegPtA))
                            {
                                params_pts.Add(paramSegPtA, segPtA);
                            }
                            if (!params_pts.ContainsKey(paramSegPtB))
                            {
                                params_pts.Add(paramSegPtB, segPtB);
                            }
                        }
                        else
                        {
                            Tuple<bool, Point3d> segIntPts = Geometry.IntersectionSegmentLine(seg, line);
                            Point3d intPt = segIntPts.Item2;
                            if (segIntPts.Item1 && !pts_in.Contains(intPt))
                            {
                                pts_in.Add(intPt);
                            }
                        }
                    }
                }

                if (domain.SegmentsOut.Length != 0)
                {
                    foreach (LineCurve seg in domain.SegmentsOut)
                    {

                        // Void segments feed the same breakpoint list as inner ones; the midpoint
                        // test later decides which side each piece falls on.
                        if (Geometry.IsSegOnLine(seg, line))
                        {
                            Point3d segPtA = seg.PointAtStart;
                            Point3d segPtB = seg.PointAtEnd;
                            double paramSegPtA = line.ClosestParameter(segPtA);
                            double paramSegPtB = line.ClosestParameter(segPtB);
                            if (!params_pts.ContainsKey(paramSegPtA))
                            {
                                params_pts.Add(paramSegPtA, segPtA);
                            }
                            if (!params_pts.ContainsKey(paramSegPtB))
                            {
                                params_pts.Add(paramSegPtB, segPtB);
                            }
                        }
                        else
                        {
                            Tuple<bool, Point3d> segIntPts = Geometry.IntersectionSegmentLine(seg, line);
                            Point3d intPt = segIntPts.Item2;
                            if (segIntPts.Item1 && !pts_out.Contains(intPt))
                            {
                                pts_out.Add(intPt);
                            }
                        }
                    }
                }

                // REGIONS IN
                if (domain.FlatRegionsIn.Length != 0)
                {
                    foreach (Curve reg in domain.FlatRegionsIn)
                    {
                        // A single crossing becomes an inner point; two or more crossings become
                        // breakpoints on the line, except those equal to one of the domain's void
                        // points.
                        Tuple<bool, Point3d[]> lineRegIntPts = Geometry.IntersectionLineRegion(line, reg);
                        if (lineRegIntPts.Item1)
                        {
                            if (lineRegIntPts.Item2.Length == 1 && !pts_in.Contains(lineRegIntPts.Item2[0])) 
                            {
                                pts_in.Add(lineRegIntPts.Item2[0]);
                            }
                            else
                            {
                                foreach (Point3d ptInBoundary in lineRegIntPts.Item2)
                                {
                                    if (!domain.PointsOut.Contains(ptInBoundary))
                                    {
                                        double paramValue = line.ClosestParameter(ptInBoundary);
                                        if (!params_pts.ContainsKey(paramValue))
                                        {
                                            params_pts.Add(paramValue, ptInBoundary);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                

                // REGIONS OUT
                if (domain.FlatRegionsOut.Length != 0)
                {
                    foreach (Curve reg in domain.FlatRegionsOut)
                    {
                        Tuple<bool, Point3d[]> lineRegIntPts = Geometry.IntersectionLineRegion(line, reg);
                        if (lineRegIntPts.Item1)
                        {
                            // Void region crossings follow the same rule, with lone crossings
                            // becoming void points.
                            if (lineRegIntPts.Item2.Length == 1 && !pts_out.Contains(lineRegIntPts.Item2[0]))
                            {
                                pts_out.Add(lineRegIntPts.Item2[0]);
                            }
                            else
                            {
                                foreach (Point3d ptInBoundary in lineRegIntPts.Item2)
                                {
                                    if (!domain.PointsOut.Contains(ptInBoundary))
                                    {
                                        double paramValue = line.ClosestParameter(ptInBoundary);
                                        if (!params_pts.ContainsKey(paramValue))
                                        {
                                            params_pts.Add(paramValue, ptInBoundary);
                                        }
                                    }
                                }
                            }
                        }


                    }
                }

                // Segments management
                var segs_tuple = _inOutSegsFromSortedColinearPts(domain, params_pts.Values.ToArray());
                // The result holds no regions, so it never gets a MasterRegion or DomainPlane.
                return new Domain(pts_in.ToArray(), pts_out.ToArray(), segs_tuple.Item1, segs_tuple.Item2, new Curve[0], new Curve[0], false );
                
            }
            else
            {
                // An empty input yields an empty default Domain.
                return new Domain();
            }
        }

        /// <summary>
        /// Reduces the domain to points on the circle: inner and void points lying on it, crossings
        /// with inner and void segments, and samples along the arcs where the circle passes through
        /// inner and void regions. The result holds only points, with no segments or regions.
        /// </summary>
        internal static Domain IntersectionCircleDomain(Domain domain, Circle circle)
        {
            var pts_in = new List<Point3d>();
            var pts_out = new List<Point3d>();

            var arcs_regs_in = new List<Curve>();
            var arcs_regs_out = new List<Curve>();
            if (!domain.IsEmpty)
            {
                // The circle is converted once to a NURBS curve for all the curve tests below.
                var nurbCircle = circle.ToNurbsCurve();
                // PTS
                if (domain.PointsIn.Length != 0)
                {
                    foreach (Point3d pt in domain.PointsIn)
                    {
                        if (Geometry.IsPtOnCurve(pt, nurbCircle) && !pts_in.Contains(pt) && !pts_in.Contains(pt))
                        {
                            pts_in.Add(pt);
                        }
                    }
                }
                if (domain.PointsOut.Length != 0)
                {
                    foreach (Point3d pt in domain.PointsOut)
                    {
                        if (Geometry.IsPtOnCurve(pt, nurbCircle) && !pts_out.Contains(pt) && !pts_out.Contains(pt))
                        {
                            pts_out.Add(pt);
                        }
                    }
                }

                // SEGS
                if (domain.SegmentsIn.Length != 0)
                {
                    foreach (LineCurve seg in domain.SegmentsIn)
                    {
                        Tuple<bool, Point3d[]> circleSegIntPts = Geometry.IntersectionPtSegmentRegion(seg, nurbCircle);
                        if (circleSegIntPts.Item1)
                        {
                            // All crossing points are appended without removing duplicates.
                            pts_in.AddRange(circleSegIntPts.Item2);
                        }
                    }
                }

                if (domain.SegmentsOut.Length != 0)
                {
                    foreach (LineCurve seg in domain.SegmentsOut)
                    {
                        Tuple<bool, Point3d[]> circleSegIntPts = Geometry.IntersectionPtSegmentRegion(seg, nurbCircle);
                        if (circleSegIntPts.Item1)
                        {
                            pts_out.AddRange(circleSegIntPts.Item2);
                        }
                    }
                }

                // REGIONS IN
                if (domain.FlatRegionsIn.Length != 0)
                {
                    foreach (Curve reg in domain.FlatRegionsIn)
                    {
                        // Each region is intersected with the circle in the plane that
                        // Geometry.PlaneFromRegion gives for that region.
                        Tuple<bool, Curve[]> circleRegIntArcs =
                            Geometry.IntersectionArcsRegionRegion(
                                reg,
                                nurbCircle,
                                Geometry.PlaneFromRegion(reg));

                        if (circleRegIntArcs.Item1)
                        {
                            arcs_regs_in.AddRange(circleRegIntArcs.Item2);
                        }
                    }
                }
                

                // REGIONS OUT
                if (domain.FlatRegionsOut.Length != 0)
                {
                    foreach (Curve reg in domain.FlatRegionsOut)
                    {
                        Tuple<bool, Curve[]> circleRegIntArcs =
                            Geometry.IntersectionArcsRegionRegion(
                                reg,
                                nurbCircle,
                                Geometry.PlaneFromRegion(reg));

                        if (circleRegIntArcs.Item1)
                        {
                            arcs_regs_out.AddRange(circleRegIntArcs.Item2);
                        }
                    }
                }

                if (arcs_regs_in.Any())
                {
                    
                    foreach (Curve crv in arcs_regs_in)
                    {
                        // Each arc is split into 11 spans and only the interior division
                        // parameters are sampled, so the arc endpoints themselves are not added.
                        double[] parameters = crv.DivideByCount(11, false);

                        foreach(double param in parameters)
                        {
                            pts_in.Add(crv.PointAt(param));
                        }
                    }
                }

                if (arcs_regs_out.Any())
                {
                    foreach (Curve crv in arcs_regs_out)
                    {
                        double[] parameters = crv.DivideByCount(11, false);

                        foreach (double param in parameters)
                        {
                            pts_out.Add(crv.PointAt(param));
                        }
                    }
                }

                return new Domain(pts_in.ToArray(), pts_out.ToArray(), new LineCurve[0], new LineCurve[0], new Curve[0], new Curve[0], false);
            }
            else
            {
                return new Domain();
            }
        }

        /// <summary>
        /// Returns the part of the domain that is equidistant from pt1 and pt2.
        /// </summary>
        internal static Domain PerpendicularBisector(Domain domain, Point3d pt1, Point3d pt2)
        {
            // Without regions the domain has no DomainPlane, so its part in the bisecting plane is taken.
            if (!domain.IsPlanar || domain.FlatRegionsIn.Length == 0)
            {
                return _perpendicularBisectorPlane(domain, pt1, pt2);
            }
            else
            {
                // For planar domains with regions, the bisector is a line in DomainPlane through
                // the midpoint of pt1-pt2.
                Vector3d normal = domain.DomainPlane.Normal;
                Point3d ptMid = Geometry.MidPt(pt1, pt2);
                double[] diff = { pt2.X - pt1.X, pt2.Y - pt1.Y, pt2.Z - pt1.Z };
                // vec is the cross product (pt2 - pt1) × normal, perpendicular to both the pair
                // and the plane normal. For pt1 (0,0,0), pt2 (2,0,0) and normal (0,0,1), vec is
                // (0,-2,0), so the line runs from (1,0,0) toward (1,-2,0).
                Vector3d vec = new Vector3d(diff[1] * normal.Z - diff[2] * normal.Y,
                     diff[2] * normal.X - diff[0] * normal.Z,
                     diff[0] * normal.Y - diff[1] * normal.X);
                // The Line spans ptMid to ptMid + vec, so its length equals the pt1-pt2 distance.
                return IntersectionLineDomain(domain, new Line(ptMid, vec));
            }
        }

        /// <summary>
        /// The part of a non-planar domain, or of one without regions, that lies in the plane
        /// bisecting pt1-pt2: its points and segments in that plane and the points where its other
        /// segments cross it.
        /// </summary>
        private static Domain _perpendicularBisectorPlane(Domain domain, Point3d pt1, Point3d pt2)
        {
            // The plane passes through the midpoint with normal pt2 - pt1, which makes it the set
            // of points equidistant from pt1 and pt2.
            Plane plane = new Plane(Geometry.MidPt(pt1, pt2), pt2 - pt1);
            // Inner and void parts are built the same way. Segments are kept whole only when both
            // endpoints lie on the plane, and the result has no regions.
            return new Domain(_ptsInPlane(domain.PointsIn, domain.SegmentsIn, plane), _ptsInPlane(domain.PointsOut, domain.SegmentsOut, plane),
                domain.SegmentsIn.Where(seg => seg.PointAtStart.IsPtOnPlane(plane) && seg.PointAtEnd.IsPtOnPlane(plane)).ToArray(),
                domain.SegmentsOut.Where(seg => seg.PointAtStart.IsPtOnPlane(plane) && seg.PointAtEnd.IsPtOnPlane(plane)).ToArray(),
                new Curve[0], new Curve[0], false);
        }

        private static Point3d[] _ptsInPlane(Point3d[] pts, LineCurve[] segs, Plane plane)
        {
            // Points already on the plane are kept, then each segment whose line meets the plane
            // within the segment adds that crossing point.
            var ptsInPlane = pts.Where(pt => pt.IsPtOnPlane(plane)).ToList();
            foreach (LineCurve seg in segs)
            {
                var intersection = Geometry.IntersectionLinePlane(seg.Line, plane);
                if (intersection.Item1 && intersection.Item2.IsPtOnSegment(seg))
                    ptsInPlane.Add(intersection.Item2);
            }
            return ptsInPlane.ToArray();
        }

        /// <summary>
        /// pts must be ordered along one line. Each consecutive pair more than Tolerance apart
        /// becomes a segment: inner if its midpoint is inside the domain (non-strict), void
        /// otherwise. With pts at 0, 1 and 3 along the line and only the 1–3 midpoint inside, the
        /// first span is void and the second inner.
        /// </summary>
        private static Tuple < LineCurve[], LineCurve[], Point3d[] > 
            _inOutSegsFromSortedColinearPts(Domain domain, Point3d[] pts)
        {
            if (domain.IsEmpty)
            {
                return new Tuple<LineCurve[], LineCurve[], Point3d[]>
                    (new LineCurve[0], new LineCurve[0], new Point3d[0]);
            }
            else if (pts.Length == 1)
            {
                // A single point makes no segment and is returned as the third item; with no
                // points at all, the loop below does not run and every list stays empty.
                return new Tuple<LineCurve[], LineCurve[], Point3d[]>
                    (new LineCurve[0], new LineCurve[0], new Point3d[1] { pts[0] });
            }
            else
            {
                var in_segs = new List<LineCurve>();
                var out_segs = new List<LineCurve>();
                for (int i = 0; i < pts.Length - 1; i++)
                {
                    Point3d ptIni = pts[i];
                    Point3d ptEnd = pts[i + 1];
                    if (ptIni.DistanceTo(ptEnd) > Tolerance)
                    { 
                        Point3d ptMid = Geometry.MidPt(ptIni, ptEnd);
                        if (domain.IsPtInside(ptMid, false))
                        {
                            in_segs.Add(new LineCurve(ptIni, ptEnd));
                        }
                        else
                        {
                            out_segs.Add(new LineCurve(ptIni, ptEnd));
                        }
                        
                    }
                }
                return new Tuple<LineCurve[], LineCurve[], Point3d[]>
                    (in_segs.ToArray(), out_segs.ToArray(), new Point3d[0]);
            }
        }

        /// <summary>
        /// Reads IsEmpty and IsConvex, which recomputes both, then reports the element counts of
        /// all six arrays.
        /// </summary>
        public override string ToString()
        {
            return "Is Domain Empty: " + IsEmpty.ToString() + ", " +
                "\nIs Domain Convex: " + IsConvex.ToString() + ", " +
                "\nPointsIn: " + PointsIn.Length.ToString() + ", " +
                "\nPointsOut: " + PointsOut.Length.ToString() + ", " +
                "\nSegmentsIn: " + SegmentsIn.Length.ToString() + ", " +
                "\nSegmentsOut: " + SegmentsOut.Length.ToString() + ", " +
                "\nFlatRegionsIn: " + FlatRegionsIn.Length.ToString() + ", " +
                "\nFlatRegionsOut: " + FlatRegionsOut.Length.ToString();
        }
    }

}
