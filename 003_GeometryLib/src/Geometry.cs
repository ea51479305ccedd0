using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;

namespace GeometryLib
{
  public static class Geometry
  {


    /// <summary>
    /// A tolerance of the current Rhino document is initialised at the very first time when the class is used.
    /// </summary>
    public static readonly double Tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;


    /// <summary>
    /// Tests whether two points are overlapping with respect to Rhino's absolute tolerance.
    /// </summary>
    /// <param name="pt1">The 1st input point location.</param>
    /// <param name="pt2">The 2nd input point location.</param>
    /// <returns>True if the points are overlapping.</returns>
    public static bool AreOverlapping(Point3d pt1, Point3d pt2)
    {
      // The comparison is strict, so points exactly Tolerance apart do not overlap.
      return pt1.DistanceTo(pt2) < Tolerance;
    }


    /// <summary>
    /// Tests whether two points are overlapping with respect to a supplied function base tolerance.
    /// </summary>
    /// <param name="pt1">The 1st input point location.</param>
    /// <param name="pt2">The 2nd input point location.</param>
    /// <param name="tolerance">The base tolerance to use.</param>
    /// <returns>True if the points are overlapping, false otherwise.</returns>
    public static bool AreOverlapping(Point3d pt1, Point3d pt2, double tolerance)
    {
      return pt1.DistanceTo(pt2) < tolerance;
    }


    /// <summary>
    /// Calculates a mid-point (Euclidean centroid) between two input points. It uses simple vector addition.
    /// </summary>
    /// <param name="pt1">The 1st input point location.</param>
    /// <param name="pt2">The 2nd input point location.</param>
    /// <returns>A Rhino.Geometry.Point3d as midpoint.</returns>
    public static Point3d MidPt(Point3d pt1, Point3d pt2)
    {
      return new Point3d((pt1.X+pt2.X)/2,(pt1.Y+pt2.Y)/2,(pt1.Z+pt2.Z)/2);
    }


    /// <summary>
    /// A helper function that calculates the geometrical centroid of an array of Rhino.Geometry.Point3d's.
    /// It uses simple vector addition.
    /// </summary>
    /// <param name="pts">The input array of Rhino.Geometry.Point3d's</param>
    /// <returns>A Rhino.Geometry.Point3d representing the centroid of the input point set.</returns>
    public static Point3d CentroidPts(this Point3d[] pts)
    {
      int n = pts.Length;
      double sum_x = 0;
      double sum_y = 0;
      double sum_z = 0;

      foreach (Point3d p in pts) {
        sum_x += p.X;
        sum_y += p.Y;
        sum_z += p.Z;
      }

      // An empty array gives 0/0, so every coordinate is NaN.
      return new Point3d(sum_x/n,sum_y/n,sum_z/n);
    }


    /// <summary>
    /// Mirrors a Rhino.Geometry.Point3d about a defined plane
    /// </summary>
    /// <param name="pt">Point to be mirrored.</param>
    /// <param name="plane_equation">Parametric equation of the plane in the form ax+by+cz+d=0</param>
    /// <returns>Mirrored point</returns>
    public static Point3d MirrorPt(this Point3d pt, double[] plane_equation)
    {
      double a = plane_equation[0];
      double b = plane_equation[1];
      double c = plane_equation[2];
      double d = plane_equation[3];

      // t moves the point along (a,b,c) to the plane's foot, and the mirror is twice the foot
      // minus the point. Example: plane z=0 (0,0,1,0) maps (1,2,3) to (1,2,−3).
      double t = (- a * pt.X - b * pt.Y - c * pt.Z - d) / (a * a + b * b + c * c);
      double x = a * t + pt.X;
      double y = b * t + pt.Y;
      double z = c * t + pt.Z;
      double rx = 2 * x - pt.X;
      double ry = 2 * y - pt.Y;
      double rz = 2 * z - pt.Z;

      return new Point3d(rx,ry,rz);
    }


    /// <summary>
    /// A helper function that returns a parametric equation of the plane out of Rhino.Geometry.Plane.
    /// </summary>
    /// <param name="plane">Rhino.Geometry.Plane input.</param>
    /// <returns>Plane parameters in ax+by+cz+d=0</returns>
    public static double[] PlaneAsEquation(Plane plane)
    {
      Point3d pt = plane.Origin;
      Vector3d unit = plane.Normal;
      // d = −n·origin. Plane.Normal is a unit vector, so (a,b,c) is unit length.
      return new double[] {unit.X,unit.Y,unit.Z, -unit.X*pt.X - unit.Y*pt.Y - unit.Z*pt.Z};
    }


    /// <summary>
    /// Finding a closest point on a plane to the supplied point.
    /// </summary>
    /// <param name="pt">Input point.</param>
    /// <param name="plane">Input Rhino.Geometry.Plane.</param>
    /// <returns>A point on the plane.</returns>
    public static Point3d ClosestPtOnPlane(Point3d pt, Plane plane)
    {
      Vector3d n = plane.ZAxis;
      Point3d O = plane.Origin;

      n.Unitize();

      double d = n.X*O.X + n.Y*O.Y + n.Z*O.Z;
      // The normal is unitised, so the denominator is 1, and t is the signed distance from the
      // point to the plane.
      double t = (n.X*pt.X + n.Y*pt.Y + n.Z*pt.Z - d) /
              (AlgebraRoutines.Pow(n.X, 2) + AlgebraRoutines.Pow(n.Y, 2) + AlgebraRoutines.Pow(n.Z, 2));

      return new Point3d(pt.X - t * n.X,pt.Y - t * n.Y, pt.Z - t * n.Z);
    }


    /// <summary>
    /// Finding a closest point on a set of points to the supplied point.
    /// </summary>
    /// <param name="pt">The input point.</param>
    /// <param name="pts">The input point cloud.</param>
    /// <returns>The closest point among the input point cloud.</returns>
    public static Point3d ClosestPtOnPtCloud(Point3d pt, Point3d[] pts)
    {
      SortedList<double, Point3d> dist_pt_pair = new SortedList<double, Point3d>();

      foreach (Point3d p in pts)
      {
        double dist = pt.DistanceTo(p);
        if (!dist_pt_pair.ContainsKey(dist))
          dist_pt_pair.Add(dist, p);
      }

      // Keys are distances, so Values[0] is the nearest point. An equal later distance is skipped,
      // and ties keep the first point. An empty pts array throws.
      return dist_pt_pair.Values[0];
    }


    /// <summary>
    /// Finding a closest point on a segment (LineCurve with end points as start and end) to the a supplied point.
    /// </summary>
    /// <param name="pt">The input point.</param>
    /// <param name="segment">The input Rhino.Geometry.LineCurve.</param>
    /// <returns>The closest point on the LineCurve.</returns>
    public static Point3d ClosestPtOnSegment(this Point3d pt, LineCurve segment)
    {
      // A point already on the segment is returned unchanged.
      if (pt.IsPtOnSegment(segment)) return pt; // if the given point lies on the segment

      Point3d X = segment.PointAtStart;
      Point3d Y = segment.PointAtEnd;
      Point3d temp_pt = pt.ClosestPtOnLine(segment);

      double a2 = AlgebraRoutines.Pow(X.DistanceTo(Y),2);
      double b2 = AlgebraRoutines.Pow(X.DistanceTo(temp_pt),2);
      double c2 = AlgebraRoutines.Pow(Y.DistanceTo(temp_pt),2);

      // If the projected foot is farther than the segment length from either end, it lies outside,
      // and the nearer end point is returned instead.
      if (b2 > a2 || c2 > a2) // if the closest point of a perpendicular line lies beyond the segment
      {
        if (b2 < c2) return X;
        else return Y;
      }
      else return temp_pt;
    }


    /// <summary>
    /// Finding a closest point on a line to the a supplied point.
    /// </summary>
    /// <param name="pt">The input point.</param>
    /// <param name="ln">The input Rhino.Geometry.Line.</param>
    /// <returns>The closest point on the line.</returns>
    public static Point3d ClosestPtOnLine(this Point3d pt, LineCurve ln)
    {
      Point3d A = ln.PointAtStart;
      Vector3d B = ln.PointAtEnd - A;
      Vector3d P = pt - A;
      Vector3d B_P = _vecComponent(P,B);
      return A + B_P;
    }


    /// <summary>
    /// Finding an internal closest point on a region out of the supplied point location. This function ignores the supplied plane (non-planar regions are not allowed).
    /// </summary>
    /// <param name="pt">The input point.</param>
    /// <param name="crv">The input region as Rhino.Geometry.Curve which represents a queried polygon.</param>
    /// <param name="inside">If false, it returns the closest point on a polygon.</param>
    /// <returns>The closest point on the region. If the point lies inside the polygon, a point is not moved and its location is returned.</returns>
    public static Point3d ClosestPtToRegion(Point3d pt, Curve crv, bool inside = true)
    {
      // With inside set, a point inside the region is returned unchanged. Otherwise the
      // four-argument overload is used, which projects the point onto the plane first.
      Plane plane = crv.PlaneFromRegion();
      if (inside && IsPtInsideRegion(pt,crv,plane)) return pt;
      else return ClosestPtToRegion(pt,crv,plane,inside);
    }


    /// <summary>
    /// Finding an internal closest point on a region out of the supplied point location. This function ignores the supplied plane (non-planar regions are not allowed).
    /// </summary>
    /// <param name="pt">The input point.</param>
    /// <param name="crv">The input region as Rhino.Geometry.Curve which represents a queried polygon.</param>
    /// <param name="plane">The plane in which the queried polygon should be.</param>
    /// <param name="inside">If false, it returns the closest point on a polygon.</param>
    /// <returns>The closest point on the region. If the point lies inside the polygon, a point is not moved and its location is returned.</returns>
    public static Point3d ClosestPtToRegion(Point3d pt, Curve crv, Plane plane, bool inside = true)
    {
      Point3d p;

      // The point is projected onto the plane before any containment test, so points above the
      // region map onto their foot inside it.
      if (IsPtOnPlane(pt,plane)) p = pt;
      else p = ClosestPtOnPlane(pt,plane);

      if (inside && IsPtInsideRegion(p,crv,plane))
      {
        return p;
      }

      else
      {
        double param;

        // The result of ClosestPoint is ignored. If it fails, param keeps whatever value was
        // written to it.
        crv.ClosestPoint(p,out param);
        return crv.PointAt(param);
      }
    }


    /// <summary>
    /// Verifies if a set of points lie on a same planar surface (with precision Tolerance^2).
    /// </summary>
    /// <param name="pts">Points to be checked if they are coplanar.</param>
    /// <returns>True if the input points lie on a same plane.</returns>
    public static bool AreCoplanar(this Point3d[] pts)
    {
      double toleranceSquare = AlgebraRoutines.Pow(Tolerance,2);
      int numPts = pts.Length;

      // Three or fewer points always define a plane.
      if (numPts < 4)
      {
        return true;
      }
      else if (numPts == 4)
      {
        Vector3d vec1 = pts[1] - pts[0];
        Vector3d vec2 = pts[2] - pts[0];
        Vector3d vec3 = pts[3] - pts[0];

        // This is the scalar triple product: six times the tetrahedron volume. It is compared with
        // Tolerance² rather than a length, so the test depends on scale.
        double det = Geometry.VecDotProd(vec2,Geometry.VecCrossProd(vec1,vec3));

        return AlgebraRoutines.Pow(det,2) < toleranceSquare;
      }
      else
      {
        Point3d A = pts[0];
        Point3d B = pts[1];
        Point3d C = pts[2];
        Vector3d AB = B - A;
        Vector3d BC = C - A;
        Vector3d norm = Geometry.VecCrossProd(AB,BC);

        // Each consecutive edge pair's normal is crossed with the first normal, and a component
        // above Tolerance flags a non-parallel normal. This is not normalised, so long edges make
        // the test stricter.
        for (int i = 0; i < numPts-2; i++)
        {
          AB = BC;
          BC = pts[i+2] - pts[i+1];

          Vector3d cp = Geometry.VecCrossProd(norm,Geometry.VecCrossProd(AB,BC));
          if (AlgebraRoutines.Pow(cp.X,2) > toleranceSquare || AlgebraRoutines.Pow(cp.Y,2) > toleranceSquare || AlgebraRoutines.Pow(cp.Z,2) > toleranceSquare)
          {
            return false;
          }
        }

        return true;
      }
    }


    public static bool AreCoplanar(this Curve region1, Curve region2)
    {
      if (!region1.IsPlanar() || !region2.IsPlanar()) return false;

      Plane plane = region1.PlaneFromRegion();
      // One point of region2 on region1's plane is taken as proof that the two regions are
      // coplanar. Since region2 is already planar, this does not check that the planes are
      // parallel.
      if (IsPtOnPlane(region2.PointAtStart,plane)) return true;
      else return false;
    }


    public static bool AreCoplanar(this Curve[] regions)
    {
      foreach (Curve r in regions)
      {
        if (!r.IsPlanar()) return false;
      }

      // regions must be non-empty, because regions[0] is read after the planarity loop.
      Plane plane = PlaneFromRegion(regions[0]);
      for (int i = 1; i < regions.Length; i++)
      {
        if (!IsPtOnPlane(regions[i].PointAtStart,plane)) return false;
      }

      return true;
    }


    /// <summary>
    /// Checks if a point lies on a Rhino.Geometry.Line.
    /// </summary>
    /// <param name="pt">Point to be tested.</param>
    /// <param name="ln">Rhino.Geometry.Line where a point exists.</param>
    /// <returns>True if a point lies on the line, false otherwise.</returns>
    public static bool IsPtOnLine(this Point3d pt, Line ln)
    {
      // With false the line is treated as unbounded, so the point may lie beyond the end points.
      Point3d p = ln.ClosestPoint(pt,false); // unbounded domain

      if (pt.DistanceTo(p) < Tolerance)
      {
        return true;
      }
      else return false;
    }


    public static bool IsPtOnCurve(this Point3d pt, Curve curve)
    {
      double t;
      curve.ClosestPoint(pt,out t);
      Point3d ptCurve = curve.PointAt(t);

      if (pt.DistanceTo(ptCurve) > Tolerance) return false;
      else return true;
    }

    /// <summary>
    /// Checks if a point lies on a Rhino.Geometry.LineCurve.
    /// </summary>
    /// <param name="pt">Point to be tested.</param>
    /// <param name="segment">Rhino.Geometry.LineCurve where a point exists.</param>
    /// <returns>True if the point lies on a segment, false otherwise.</returns>
    public static bool IsPtOnSegment(this Point3d pt, LineCurve segment)
    {
      Point3d start_pt = segment.PointAtStart;
      Point3d end_pt = segment.PointAtEnd;

      if (!pt.IsPtOnLine(new Line(start_pt,end_pt)))
      {
        return false;
      }
      else
      {
        double Lel = start_pt.DistanceTo(end_pt);
        // A zero-length segment never contains a point.
        if (Lel == 0) return false;

        double L1 = start_pt.DistanceTo(pt);
        double L2 = end_pt.DistanceTo(pt);

        // On the segment, L1 + L2 equals its length. A point beyond an end makes the sum larger by
        // twice its overshoot.
        if (Math.Abs(L1 + L2 - Lel) <= Tolerance)
        {
          return true;
        }
        else return false;
      }
    }


    /// <summary>
    /// Checks if a point lies on a plane.
    /// </summary>
    /// <param name="pt">Point to be tested.</param>
    /// <param name="plane">Rhino.Geometry.plane where a point exists.</param>
    /// <returns>True if the point lies on a plane, false otherwise.</returns>
    public static bool IsPtOnPlane(this Point3d pt, Plane plane)
    {
      double d = plane.DistanceTo(pt);
      if (Math.Abs(d) > Tolerance)
      {
        return false;
      }
      else return true;
    }


    /// <summary>
    /// Checks if a point is inside a planar closed curve.
    /// </summary>
    /// <param name="pt">An input point.</param>
    /// <param name="region">The input region that possibly encloses the input point.</param>
    /// <param name="strict">If true it returns true only if the point is fully inside, not on a curve.</param>
    /// <returns>True if a point lies inside a planar closed curve.</returns>
    public static bool IsPtInsideRegion(this Point3d pt, Curve region, bool strict = false)
    {
      Plane plane = region.PlaneFromRegion();
      return IsPtInsideRegion(pt,region,plane,strict);
    }


    /// <summary>
    /// Checks if a point is inside a supplied planar closed curve.
    /// </summary>
    /// <param name="pt">An input point.</param>
    /// <param name="region">The input region that probably encloses the input point.</param>
    /// <param name="plane">The plane in which the region lies.</param>
    /// <param name="strict">If true it returns true only if the point is fully inside, not on a curve.</param>
    /// <returns>True if a point lies inside a planar closed curve.</returns>
    public static bool IsPtInsideRegion(this Point3d pt, Curve region, Plane plane, bool strict = false)
    {
      // Points off the plane are rejected first, because Contains projects onto the plane and
      // would otherwise accept them.
      if (!pt.IsPtOnPlane(plane)) return false;

      var res = region.Contains(pt,plane,Geometry.Tolerance);

      if (!strict)
      {
        if (res == PointContainment.Inside || res == PointContainment.Coincident)
          return true;
      }
      else
      {
        if (res == PointContainment.Inside)
          return true;
      }

      return false;
    }


    /// <summary>
    /// Checks if a segment inside a supplied line.
    /// </summary>
    /// <param name="seg">An input segment.</param>
    /// <param name="ln">The line that possibly encloses the input segment.</param>
    /// <returns>True if a segment lies inside a line.</returns>
    public static bool IsSegOnLine(this LineCurve seg, Line ln)
    {
      return IsPtOnLine(seg.PointAtStart,ln) && IsPtOnLine(seg.PointAtEnd,ln);
    }


    /// <summary>
    /// Finds an outter boundary and inner voids (if any) of the supplied coplanar regions.
    /// </summary>
    /// <param name="regions">Coplanar closed curves.</param>
    /// <returns>Curve for the right and hole curves. If there are no holes, the array is empty.</returns>
    public static Tuple<Curve,Curve[],Plane> MasterRegionVoids(this Curve[] regions)
    {
      if (regions.AreCoplanar())
      {
        List<Curve> holes = new List<Curve>(); // temporarily in a list
        Curve region;
        // WorldZX is only a placeholder, because both branches below overwrite it.
        var plane = Plane.WorldZX;

        if (regions.Length > 1)
        {
          SortedList<double, Curve> areas_curves = new SortedList<double, Curve>();

          foreach (var region1 in regions)
          {
            double area = AreaMassProperties.Compute(region1).Area;
            if (!areas_curves.ContainsKey(area)) areas_curves.Add(area,region1);
          }

          // SortedList orders by area, so the last entry has the largest area and is taken as the
          // outer boundary. Curves with equal area keep only the first one.
          region = areas_curves.Values[areas_curves.Count-1];
          plane = region.PlaneFromRegion();

          if (region.IsValid)
          {
            // Only curves lying wholly inside the outer boundary count as holes. Curves that cross
            // it or lie outside are silently dropped.
            for (int i = 0; i < areas_curves.Count-1; i++)
            {
              Curve temp = areas_curves.Values[i];
              var res = Curve.PlanarClosedCurveRelationship(region,temp,plane,Tolerance);
              if (res == RegionContainment.BInsideA) holes.Add(temp);
            }
          }
          else return null;
        }
        else
        {
          region = regions[0];
          plane = region.PlaneFromRegion();
        }

        return new Tuple<Curve,Curve[],Plane>(region,holes.ToArray(),plane);
      }

      else return null;
    }


    /// <summary>
    /// Gets a plane out of a set of 3 points (no checking).
    /// </summary>
    /// <param name="pts">The input set of (3) Rhino.Geometry.Point3d.</param>
    /// <returns>The Rhino.Geometry.Plane equation.</returns>
    public static Plane PlaneFrom3Pt(this Point3d[] pts)
    {
      Point3d A = pts[0];
      Point3d B = pts[1];
      Point3d C = pts[2];

      return new Plane(A,new Vector3d(B) - new Vector3d(A), new Vector3d(C) - new Vector3d(A));
    }


    /// <summary>
    /// Finds a Rhino.Geometry.Plane out of a closed planar region.
    /// </summary>
    /// <param name="region">A closed planar curve.</param>
    /// <returns>A Rhino.Geometry.Plane.</returns>
    public static Plane PlaneFromRegion(this Curve region)
    {
      if (region.IsClosed && region.IsPlanar())
      {
        // The plane is built through three points at 0, 33 and 66 percent of the length. If these
        // are collinear, for example on a straight stretch, the plane is invalid.
        Point3d a = region.PointAtNormalizedLength(0);
        Point3d b = region.PointAtNormalizedLength(0.33);
        Point3d c = region.PointAtNormalizedLength(0.66);
        return new Plane(a,new Vector3d(b) - new Vector3d(a), new Vector3d(c) - new Vector3d(a));
      }
      else return new Plane();
    }


    /// <summary>
    /// Finds a point inside a supplied polygon.
    /// </summary>
    /// <param name="region">The input planar closed curve.</param>
    /// <param name="U">Normalised [0...1] U parameter</param>
    /// <param name="V">Normalised [0...1] V parameter</param>
    /// <returns>Internal point for the polygon at normalised parameters</returns>
    public static Point3d PtAtParam(this Curve region, double U, double V)
    {
      // Only the first face of the first planar brep is used. For several loops this is whatever
      // CreatePlanarBreps returns first.
      Brep[] temp = Brep.CreatePlanarBreps(region,Tolerance);
      BrepFace region_face = temp[0].Faces[0];

      var domainU = region_face.Domain(0);
      var domainV = region_face.Domain(1);

      double t = domainU.ParameterAt(U);
      double s = domainV.ParameterAt(V);

      Point3d pt = region_face.PointAt(t,s);

      Plane plane = region.PlaneFromRegion();
      var pointContainment = region.Contains(pt, plane, Geometry.Tolerance);
      // A (U,V) point can fall in a trimmed-away part of the face, and such points are pulled back
      // onto the region.
      if (pointContainment == PointContainment.Inside || pointContainment == PointContainment.Coincident)
      {
        return pt;
      }
      else
      {
        return ClosestPtToRegion(pt,region,plane);
      }
    }


    /// <summary>
    /// Differences two sets of planar regions within a given plane.
    /// </summary>
    /// <param name="regionsA">First array of curves.</param>
    /// <param name="regionsB">Second array of curves.</param>
    /// <param name="plane">The plane in which the boolean operation takes place.</param>
    /// <returns>Array of boolean-differenced curves.</returns>
    public static Curve[] DifferenceRegionRegion(Curve[] regionsA, Curve[] regionsB, Plane plane)
    {
      // ctm is a struct with fields set one by one, so both fields must be assigned before it is
      // passed by ref.
      CoplanarTrimManager ctm;
      ctm.plane = plane;
      ctm.resultCurves = new List<Curve>();
      foreach (Curve _curve in regionsA)
      {
        // Each region in regionsA is trimmed separately, and its surviving pieces are appended in
        // input order.
        TrimCurveWithRegionsRecursive(_curve, regionsB.ToList(), ref ctm);
      }
      return ctm.resultCurves.ToArray();
    }


    /// <summary>
    /// Intersects a line with a planar region.
    /// </summary>
    /// <param name="ln">The Rhino.Geometry.Line which will be a subject of intersection.</param>
    /// <param name="region">The Rhino.Geometry.Curve that only has non-zero segments.</param>
    /// <returns>A tuple with a bool stating if the intersection was velid, and an array of Point3d pairs internal to the line.</returns>
    public static Tuple<bool,Point3d[]> IntersectionLineRegion(Line ln, Curve region)
    {
      Rhino.Geometry.Intersect.CurveIntersections ci = Rhino.Geometry.Intersect.Intersection.CurveLine(region,ln,Tolerance,Tolerance);

      if (ci != null) // if the intersection exists
      {
        List<Point3d> internal_points = new List<Point3d>();

        // point of an intersection that is the same as a point of initial line (impossible in segment intersection case)
        for (int i = 0; i < ci.Count; i++)
        {
          var item = ci[i];
          Point3d ptA = item.PointA;
          Point3d ptB = item.PointB;
          // Only point-like hits, where the two sides agree within Tolerance, are taken. For
          // overlaps PointA and PointB are the overlap ends.
          if (ptA.DistanceTo(ptB) < Tolerance) internal_points.Add(ptA);
        }

        // line points which are in the middle of some region's segments (and also not the regions's corners)
        // the state of Rhino.Geometry.Intersect.CurveIntersections.Count = 0 is usually transient,
        // and two points of a line may or may not be a part of boundary points
        foreach (Curve current_segment in region.DuplicateSegments())
        {
          Point3d cs_pt_start = current_segment.PointAtStart;
          Point3d cs_pt_end = current_segment.PointAtEnd;
          // Contains compares exact coordinates, so a corner found by CurveLine at slightly
          // different values can be added twice.
          if (cs_pt_start.IsPtOnLine(ln) && !internal_points.Contains(cs_pt_start))
          {
            internal_points.Add(cs_pt_start);
          }
          if (cs_pt_end.IsPtOnLine(ln) && !internal_points.Contains(cs_pt_end))
          {
            internal_points.Add(cs_pt_end);
          }
        }

        if (internal_points.Count == 0)
        {
          // On failure a one-element array holding the default point (0,0,0) is returned, not an
          // empty array.
          return new Tuple<bool, Point3d[]>(false,new Point3d[1]);
        }
        else return new Tuple<bool,Point3d[]>(true,internal_points.ToArray());
      }

      else return new Tuple<bool,Point3d[]>(false,new Point3d[1]);
    }


    /// <summary>
    /// Intersects a line with a segment.
    /// </summary>
    /// <param name="seg">The segment input.</param>
    /// <param name="ln">The line input.</param>
    /// <returns>A tuple with the bool result, and a point on the segment (if such exists).</returns>
    public static Tuple<bool,Point3d> IntersectionSegmentLine(LineCurve seg, Line ln)
    {
      var resInt = IntersectionLineLine(new Line(seg.PointAtStart,seg.PointAtEnd),ln);

      if (!resInt.Item1) return new Tuple<bool, Point3d>(false,new Point3d());

      Point3d pt = resInt.Item2;
      if (IsPtOnSegment(pt,seg))
      {
        return new Tuple<bool, Point3d>(true,pt);
      }
      else return new Tuple<bool, Point3d>(false,new Point3d());
    }


    /// <summary>
    /// Intersects two lines.
    /// </summary>
    /// <param name="ln1">The 1st line.</param>
    /// <param name="ln2">The 2nd line.</param>
    /// <returns>A tuple with the bool result, and an apparent point of an intersection (if such exists).</returns>
    public static Tuple<bool,Point3d> IntersectionLineLine(Line ln1, Line ln2)
    {
      Vector3d point_dir1 = VecFromSubtraction(ln1.PointAt(1),ln1.PointAt(0));
      Vector3d point_dir2 = VecFromSubtraction(ln2.PointAt(1),ln2.PointAt(0));
      // cross_vec1 is normal to both directions. Each plane below contains one line and the common
      // normal, so each plane cuts the other line at its closest point.
      Vector3d cross_vec1 = VecCrossProd(point_dir1,point_dir2); // n1
      Vector3d cross_vec2 = VecCrossProd(point_dir1,cross_vec1);
      Vector3d cross_vec3 = VecCrossProd(point_dir2,cross_vec1);
      cross_vec2.Unitize();
      cross_vec3.Unitize();

      Plane plane1 = new Plane(ln1.PointAt(0),cross_vec2);
      Plane plane2 = new Plane(ln2.PointAt(0),cross_vec3);

      Tuple<bool,Point3d> pl_int1 = IntersectionLinePlane(ln1,plane2);
      Tuple<bool,Point3d> pl_int2 = IntersectionLinePlane(ln2,plane1);

      if (pl_int1.Item1 && pl_int2.Item1) // if 2 planar intersections with out 2 pencil lines exist
      {
        Point3d test_point = pl_int1.Item2;

        // The two closest points agree only when the lines truly meet within Tolerance. Parallel
        // lines give zero normals, and the plane intersections then fail.
        if (test_point.DistanceTo(pl_int2.Item2) < Tolerance)
        {
          return new Tuple<bool, Point3d>(true,pl_int1.Item2);
        }
        else
        {
          Point3d empty = new Point3d(0,0,0);
          return new Tuple<bool, Point3d>(false,empty);
        }
      }
      else
      {
        Point3d empty = new Point3d(0,0,0);
        return new Tuple<bool, Point3d>(false,empty);
      }
    }


    /// <summary>
    /// Intersects two segments.
    /// </summary>
    /// <param name="seg1">The 1st segment.</param>
    /// <param name="seg2">The 2nd segment.</param>
    /// <returns>A tuple with the bool result, and a point of an intersection (if such exists).</returns>
    public static Tuple<bool,Point3d> IntersectionSegmentSegment(LineCurve seg1, LineCurve seg2)
    {
      Rhino.Geometry.Intersect.CurveIntersections ci = Rhino.Geometry.Intersect.Intersection.CurveCurve(seg1,seg2,Tolerance,Tolerance);

      // CurveCurve may return null, which this loop tests, like TrimByCircle.
      for (int i = 0; ci != null && i < ci.Count; i++)
      {
        Point3d ptA = ci[i].PointA;
        if (ptA.DistanceTo(ci[i].PointB) < Tolerance)
          return new Tuple<bool, Point3d>(true,ptA);
      }

      return new Tuple<bool, Point3d>(false,new Point3d());
    }


    /// <summary>
    /// Intersects a line with a plane.
    /// </summary>
    /// <param name="ln">The input line.</param>
    /// <param name="plane">The input plane.</param>
    /// <returns>A tuple with the bool result, and a point of an intersection (if such exists).</returns>
    public static Tuple<bool,Point3d> IntersectionLinePlane(Line ln, Plane plane)
    {
      Point3d ln_ptA = ln.PointAt(0);
      Point3d ln_ptB = ln.PointAt(1);
      Point3d plane_origin = plane.Origin;
      Vector3d plane_normal = plane.Normal;

      Vector3d ln_vector = ln_ptB - ln_ptA;

      double denum = VecDotProd(plane_normal,ln_vector);

      // Here denum is compared with the raw line vector, not a unit one, so the parallel test
      // scales with line length.
      if (AlgebraRoutines.Abs(denum) <= Tolerance)
      {
        return new Tuple<bool, Point3d>(false,new Point3d());
      }

      else
      {
        Vector3d PtA_Ouv = ln_ptA - plane_origin;
        // t is measured along ln from PointAt(0) to PointAt(1), so the result can lie off the
        // segment.
        double t = -VecDotProd(plane_normal,PtA_Ouv) / denum;

        Point3d x = ln_ptA + ln_vector*t;

        return new Tuple<bool, Point3d>(true,x);
      }
    }


    /// <summary>
    /// Finds points of intersection between a segment and a planar region.
    /// </summary>
    /// <param name="seg">The segment input.</param>
    /// <param name="region">The region input.</param>
    /// <returns>An array of in points, and an array of out points.</returns>
    public static Tuple<bool,LineCurve[],LineCurve[],Point3d[]> IntersectionSegmentRegion(LineCurve seg, Curve region)
    {
      if (!seg.AreCoplanar(region))
      {
        return new Tuple<bool,LineCurve[],LineCurve[],Point3d[]>(false,new LineCurve[0],new LineCurve[0],new Point3d[0]);
      }

      Line ln = new Line(seg.PointAtStart,seg.PointAtEnd);
      Tuple<bool,Point3d[]> intersectLine = IntersectionLineRegion(ln,region);

      if (intersectLine.Item1)
      {
        SortedList<double,Point3d> params_points = new SortedList<double, Point3d>();
        // The start parameter is 0 and the end parameter is 1, so both Add calls always succeed.
        double param_start = ln.ClosestParameter(seg.PointAtStart);
        double param_end = ln.ClosestParameter(seg.PointAtEnd);
        params_points.Add(param_start,seg.PointAtStart);
        params_points.Add(param_end,seg.PointAtEnd);

        foreach (Point3d p in intersectLine.Item2)
        {
          double param = ln.ClosestParameter(p);
          // SortedList keys must be unique, so equal parameters are skipped. Points within
          // Tolerance of the segment ends are also dropped, measured in the Line parameter, which
          // is relative to segment length.
          if (!params_points.ContainsKey(param) && p.IsPtOnSegment(seg) && Math.Abs(param_start - param) > Tolerance && Math.Abs(param_end - param) > Tolerance)
            params_points.Add(param,p);
        }

        // This is never true, because both end points are always present.
        bool err = !params_points.Any();
        if (!err)
        {
          Point3d[] res_pts = params_points.Values.ToArray();
          var seg_lists = _inOutSegsFromSortedColinearPts(ln.Direction,res_pts,region,region.PlaneFromRegion());
          return new Tuple<bool,LineCurve[],LineCurve[],Point3d[]>(true,seg_lists.Item1,seg_lists.Item2,seg_lists.Item3);
        }
        else return new Tuple<bool,LineCurve[],LineCurve[],Point3d[]>(false,new LineCurve[0],new LineCurve[0],new Point3d[0]);
      }
      else
      {
        // When the line misses the region, true is returned with empty arrays. Compare
        // IntersectionPtSegmentRegion, which returns false here.
        return new Tuple<bool,LineCurve[],LineCurve[],Point3d[]>(true,new LineCurve[0],new LineCurve[0],new Point3d[0]);
      }
    }


    /// <summary>
    /// Alternative function for calculation of points of an intersection between a segment and a planar region. Returns a boolean result and an array of an intersection points.
    /// </summary>
    /// <param name="seg">The segment input.</param>
    /// <param name="region">The region input.</param>
    /// <returns>The indication whether an intersection is present: If true, an array of Rhino.Geometry.Point3d that indicate the intersection points, or an empty Rhino.Geometry.Point3d[] if an intersection does not exist.</returns>
    public static Tuple<bool,Point3d[]> IntersectionPtSegmentRegion(LineCurve seg, Curve region)
    {
      if (!seg.AreCoplanar(region))
      {
        return new Tuple<bool,Point3d[]>(false,new Point3d[0]);
      }

      Line ln = new Line(seg.PointAtStart,seg.PointAtEnd);
      Tuple<bool,Point3d[]> intersectLine = IntersectionLineRegion(ln,region);

      if (intersectLine.Item1)
      {
        SortedList<double,Point3d> params_points = new SortedList<double, Point3d>();
        double param_start = ln.ClosestParameter(seg.PointAtStart);
        double param_end = ln.ClosestParameter(seg.PointAtEnd);
        params_points.Add(param_start,seg.PointAtStart);
        params_points.Add(param_end,seg.PointAtEnd);

        foreach (Point3d p in intersectLine.Item2)
        {
          double param = ln.ClosestParameter(p);
          if (!params_points.ContainsKey(param) && p.IsPtOnSegment(seg) && Math.Abs(param_start - param) > Tolerance && Math.Abs(param_end - param) > Tolerance)
            params_points.Add(param,p);
        }

        bool err = !params_points.Any();
        if (!err)
        {
          return new Tuple<bool,Point3d[]>(true,params_points.Values.ToArray());
        }
      }
      return new Tuple<bool,Point3d[]>(false,new Point3d[0]);
    }


    /// <summary>
    /// Intersects a closed planar circular arc with a Rhino.Geometry.Curve representing a polygon.
    /// </summary>
    /// <param name="crvA">The 1st curve, e.g. circular arc.</param>
    /// <param name="crvB">The 2nd curve, e.g. polygon.</param>
    /// <param name="plane">Plane for the queried regions (in most cases wrong result will be produced in a different plane).</param>
    /// <returns>A bool indicating if the intersection exists, and an array of Rhino.Geometry.Curve for the intersection segments.</returns>
    public static Tuple<bool,Curve[]> IntersectionArcsRegionRegion(Curve crvA, Curve crvB, Plane plane)
    {
      // Only MutualIntersection and BInsideA give a result. AInsideB and disjoint cases return
      // false.
      var resState = Curve.PlanarClosedCurveRelationship(crvA,crvB,plane,Tolerance);

      List<double> intParams = new List<double>();
      switch (resState)
      {
        case RegionContainment.MutualIntersection:
          Rhino.Geometry.Intersect.CurveIntersections ci = Rhino.Geometry.Intersect.Intersection.CurveCurve(crvA,crvB,Tolerance,Tolerance);
          foreach (var item in ci)
          {
            // The split uses crvB's parameters, so the pieces come from crvB and are kept when
            // their midpoint is strictly inside crvA.
            intParams.Add(item.ParameterB);
          }
          break;
        case RegionContainment.BInsideA:
          return new Tuple<bool, Curve[]>(true,new Curve[1]{crvB});
        default:
          return new Tuple<bool, Curve[]>(false,new Curve[0]);
      }

      List<Curve> retCurves = new List<Curve>();
      if (intParams.Count != 0)
      {
        Curve[] pieces = crvB.Split(intParams);

        foreach (var item in pieces)
        {
          // Reparametrising to [0,1] makes 0.5 the parameter midpoint, though not always the
          // midpoint by length.
          item.Domain = new Interval(0,1);
          Point3d mp = item.PointAt(0.5);
          var pointContainment = crvA.Contains(mp, plane, Geometry.Tolerance);
          if (pointContainment == PointContainment.Inside)
          {
            retCurves.Add(item);
          }
        }

        return new Tuple<bool,Curve[]>(true,retCurves.ToArray());
      }
      else return new Tuple<bool,Curve[]>(false,new Curve[0]);
    }


    /// <summary>
    /// Intersects two collections of polygons and returns their intersection (with respect to Rhino's absolute tolerance).
    /// </summary>
    /// <param name="curvesA">Closed planar curves representing a region.</param>
    /// <param name="curvesB">Closed planar curves representing a region.</param>
    /// <param name="plane">Planar information (may be wrongly eppluied if not in the same plane as regions).</param>
    /// <returns>Closed planar curves representing a region.</returns>
    public static Curve[] IntersectionRegionRegion(Curve[] curvesA, Curve[] curvesB, Plane plane)
    {
      List<Curve> previousRegions = new List<Curve>();
      // With combineRegions true, CreateBooleanRegions merges holes into their outer loops, so
      // each planar curve is tested pairwise against the other set.
      CurveBooleanRegions regionsA = Curve.CreateBooleanRegions(curvesA,plane,true,Tolerance);
      CurveBooleanRegions regionsB = Curve.CreateBooleanRegions(curvesB,plane,true,Tolerance);
      for (int i = 0; i < regionsA.PlanarCurveCount; i++)
      {
        for (int j = 0; j < regionsB.PlanarCurveCount; j++)
        {
          var intResult = Curve.CreateBooleanIntersection(regionsA.PlanarCurve(i),regionsB.PlanarCurve(j),Tolerance);
          if (intResult != null)
          {
            previousRegions.AddRange(intResult);
          }
        }
      }

      // The overlaps of every pair are unioned together, so pieces that touch or overlap merge
      // into one.
      return Curve.CreateBooleanUnion(previousRegions,Tolerance);
    }


    /// <summary>
    /// Trims a segment by a circle (currently does not work correctly with segments with circular arcs).
    /// </summary>
    /// <param name="seg">The input segment that has a valid intersection with circle.</param>
    /// <param name="circle">The input circle.</param>
    /// <param name="trimCloserPart">If true, will trim the part which is closer to the center of a circle.</param>
    /// <returns>An instance of Rhino.Geometry.LineCurve, either entirely internal, and the 2nd is external, and vice-versa..</returns>
    public static LineCurve TrimByCircle(LineCurve seg, Circle circle, bool trimCloserPart)
    {
      var intPts = Rhino.Geometry.Intersect.Intersection.CurveCurve(seg,new ArcCurve(circle),Tolerance,Tolerance);

      if (intPts == null || intPts.Count == 0) return seg;
      List<Point3d> lsPtCoinc = new List<Point3d>();
      foreach (var item in intPts)
      {
        // Only point intersections are used. Overlap events are ignored.
        if (item.IsPoint) lsPtCoinc.Add(item.PointA);
      }
      if (lsPtCoinc.Count == 0) return seg;

      Point3d intPt = lsPtCoinc[0];
      foreach (var item in lsPtCoinc)
      {
        // The hit nearest the segment start is the cut point.
        if (seg.PointAtStart.DistanceTo(item) < seg.PointAtStart.DistanceTo(intPt)) intPt = item;
      }

      if (trimCloserPart)
      {
        // The end nearer the centre is the one replaced by the cut point, and the farther end
        // stays.
        if (seg.PointAtStart.DistanceTo(circle.Center) < seg.PointAtEnd.DistanceTo(circle.Center))
        {
          seg = new LineCurve(intPt,seg.PointAtEnd);
        }
        else
        {
          seg = new LineCurve(seg.PointAtStart,intPt);
        }
      }
      else
      {
        if (seg.PointAtStart.DistanceTo(circle.Center) > seg.PointAtEnd.DistanceTo(circle.Center))
        {
          seg = new LineCurve(intPt,seg.PointAtEnd);
        }
        else
        {
          seg = new LineCurve(seg.PointAtStart,intPt);
        }
      }

      return seg;
    }


    //
    // Point sorting section
    //


    #region Point sorting functions

    // helper
    private static Tuple<LineCurve[],LineCurve[],Point3d[]> _inOutSegsFromSortedColinearPts(Vector3d direction, Point3d[] pts, Curve region, Plane plane)
    {
      List<LineCurve> inSegs = new List<LineCurve>();
      List<LineCurve> outSegs = new List<LineCurve>();

      for (int i = 0; i < pts.Length-1; i++)
      {
        Point3d ptA = pts[i];
        Point3d ptB = pts[i+1];

        // Only gaps longer than Tolerance that run in the line direction are kept, which skips
        // duplicates and reversed pairs.
        if (ptA.DistanceTo(ptB) > Tolerance && Geometry.IsDirectedLike(direction,ptB-ptA))
        {
          Point3d mp = MidPt(ptA,ptB);
          // The midpoint decides the classification: a midpoint inside the region is stored in
          // inSegs, and one outside goes to outSegs.
          if (mp.IsPtInsideRegion(region,plane))
          {
            inSegs.Add(new LineCurve(ptA,ptB));
          }
          else
          {
            outSegs.Add(new LineCurve(ptA,ptB));
          }
        }
      }

      // When no gap is inside, the segments are discarded and only the points lying in the region
      // are returned.
      if (inSegs.Count == 0 && outSegs.Count != 0) // if all boundary plane points lie at the inside of all of region segments
      {
        List<Point3d> res = new List<Point3d>();
        foreach (Point3d p in pts)
        {
          if (p.IsPtInsideRegion(region,plane)) res.Add(p);
        }
        return new Tuple<LineCurve[], LineCurve[], Point3d[]>(new LineCurve[0],new LineCurve[0],res.ToArray());
      }

      else return new Tuple<LineCurve[],LineCurve[],Point3d[]>(inSegs.ToArray(),outSegs.ToArray(),new Point3d[0]);
    }

    #endregion


    //
    // Brep creation section
    //


    #region Brep creation functions

    // helper
    internal static Brep TriangularBrep(Point3d pt, LineCurve segment)
    {
      return Brep.CreateFromCornerPoints(pt,segment.PointAtStart,segment.PointAtEnd,Tolerance);
    }


    // helper
    internal static Tuple<Rectangle3d,double> PolygonBoundingBoxProperties(this Curve region)
    {
      Plane plane = region.PlaneFromRegion();
      // The world-aligned box corners are projected onto the region plane, so the rectangle bounds
      // that box rather than bounding the region tightly.
      BoundingBox bb = region.GetBoundingBox(false);
      Point3d[] pts = bb.GetCorners();
      // The sentinels only hold while the plane coordinates stay within ±1e8.
      double vmin = 100000000;
      double vmax = -100000000;
      double umin = 100000000;
      double umax = -100000000;

      foreach (Point3d pt in pts)
      {
        double u;
        double v;
        plane.ClosestParameter(pt,out u,out v);
        if (vmin > v) vmin = v;
        if (vmax < v) vmax = v;
        if (umin > u) umin = u;
        if (umax < u) umax = u;
      }

      Point3d min = plane.PointAt(umin,vmin);
      Point3d max = plane.PointAt(umax,vmax);
      Rectangle3d retRect = new Rectangle3d(plane,min,max);

      // The second value is the diagonal length of the rectangle.
      return new Tuple<Rectangle3d,double>(retRect,min.DistanceTo(max));
    }

    #endregion


    //
    // RNG section
    //


    #region RNG functions

    /// <summary>
    /// An RNG function that returns a random point inside a linear segment.
    /// </summary>
    /// <param name="segment">The segment containing the desired point.</param>
    /// <param name="random">and a random number.</param>
    /// <returns>A randomised point inside a segment.</returns>
    public static Point3d RandomPtOnSeg(this LineCurve segment, Random random) // covers unbounded case
    {
      Interval domain = segment.Domain;
      // The parameter is drawn uniformly in [T0, T1), so the end point itself is never returned.
      double t0 = domain.T0;
      double t1 = domain.T1;
      double t = (t1 - t0) * random.NextDouble() + t0;

      return segment.PointAt(t);
    }


    /// <summary>
    /// An RNG function that returns a random point inside a flat related area.
    /// </summary>
    /// <param name="curve">The area containing the desired point.</param>
    /// <param name="random">and a random number.</param>
    /// <returns>A randomised point inside an area.</returns>
    public static Point3d RandomPtInFlatRegion(this Curve curve, Random random) // covers unbounded case
    {
      Brep[] temp = Brep.CreatePlanarBreps(curve,Tolerance);
      BrepFace region_face = temp[0].Faces[0];
      var domainU = region_face.Domain(0);
      var domainV = region_face.Domain(1);

      // Random (u,v) pairs are tried on the trimmed face's untrimmed domain, up to 1000 times. If
      // none lands on the face, the origin (0,0,0) is returned.
      for (int i = 0; i < 1000; i++)
      {
        double t = domainU.ParameterAt(random.NextDouble());
        double s = domainV.ParameterAt(random.NextDouble());

        // A point on the trim boundary is accepted, because only Exterior is rejected.
        if (region_face.IsPointOnFace(t,s) != PointFaceRelation.Exterior)
          return region_face.PointAt(t,s);
      }

      return new Point3d();
    }

    #endregion


    //
    // Testing for convexity section
    //


    #region Convexity functions

    /// <summary>
    /// A simple function to check if a planar orientable and finite polygon curve is convex.
    /// This algorithm checks that the points of a polygon lie within its convex hull.
    /// </summary>
    /// <param name="region">The input closed planar region.</param>
    /// <returns>Is the input polygon convex.</returns>
    public static bool IsConvex(this Curve region)
    {
      // The vertex turn test needs an ordered vertex list. ToPoints is called with false.
      return RhinoConverter.ToPoints(region,false)._isConvex();
    }


    /// <summary>
    /// A complacated function to check if the polyline is convex if a curve does not lie within its convex hull correctly.
    /// </summary>
    /// <param name="region">The input closed planar curve.</param>
    /// <returns>Is the input polygon convex.</returns>
    public static bool IsConvexAdv(this Curve region)
    {
      int divisions = 100;

      // The closed region is sampled at 100 parameters with ends included, which gives 101
      // tangents in total.
      double[] div_params = region.DivideByCount(divisions,true);
      bool bool_convex = true;

      Vector3d last_vector = Vector3d.Zero;
      double last_curvature = 0;

      for (int i = 0; i < div_params.Length; i++)
      {
        double param = div_params[i];
        Vector3d cur_vector = region.TangentAt(param);
        var curvature = region.CurvatureAt(param);
        // CurvatureAt returns a vector, and Length is never negative. So the sign test below only
        // fails when a value is exactly zero.
        double cur_curvature = curvature.Length;

        if (i > 0)
        {
          // This dot product is the direction test. A negative value means consecutive sampled
          // tangents turn by more than 90 degrees.
          double d_prod = Vector3d.Multiply(last_vector,cur_vector);
          if (d_prod < 0) // direction test
          {
            bool_convex = false;
            break;
          }

          if ((last_curvature > 0 && cur_curvature < 0) || (last_curvature < 0 && cur_curvature > 0)) // 2nd order test
          {
            bool_convex = false;
            break;
          }
        }

        last_vector = cur_vector;
        last_curvature = cur_curvature;
      }

      return bool_convex;
    }


    public static List<int> CurvedSegIDs(Curve crv)
    {
      Curve[] curves = crv.DuplicateSegments();
      List<int> res = new List<int>();
      var query = curves.Select((value,index) => new { value,index });

      foreach (var item in query)
      {
        Curve segment = curves[item.index];
        Vector3d crv_vec = new Vector3d(segment.PointAtEnd) - new Vector3d(segment.PointAtStart);
        // Tangents at 3 sample points are compared with the chord. Any tangent off by more than
        // one degree marks the segment as curved.
        var param_div = segment.DivideByCount(3,false);

        foreach (var param_div_item in param_div)
        {
          var tangent = segment.TangentAt(param_div_item);
          if (!IsParallel(crv_vec,tangent))
          {
            res.Add(item.index); // the index of a segment
            break;
          }
        }
      }

      return res;
    }


    public static Curve[] TesselatePartOfCurve(Curve[] segments, List<int> ids, int div_count)
    {
      Curve[] ret_segments = new Curve[segments.Length];
      var indexed_segments = segments.Select((value,index) => new { value,index });

      foreach (var item in indexed_segments)
      {
        if (ids.Contains(item.index))
        {
          ret_segments[item.index] = _tesselateCurve(item.value,div_count);
        }
        else
        {
          ret_segments[item.index] = segments[item.index];
        }
      }

      // JoinCurves may give several curves if the tessellated pieces no longer meet within
      // Tolerance.
      return Curve.JoinCurves(ret_segments,Tolerance);
    }


    public static int noCurvedSegs(Curve crv)
    {
      return CurvedSegIDs(crv).Count;
    }


    public static Curve ConvexHull2D(List<Point3d> inputPoints)
    {
      // The three steps must run in this order: the pivot goes to index 0, then the rest are
      // sorted by angle, then the hull is scanned. The input list is reordered in place.
      List<Point3d> coord = _grahamSort(_angleSort(_findLowest(inputPoints)));
      Polyline plln = new Polyline(coord);
      return plln.ToNurbsCurve();
    }

    #endregion


    //
    // Vector section
    //


    #region Vector functions

    /// <summary>
    /// Creates a vector from the difference of two points.
    /// </summary>
    /// <param name="end_pt">The end point of the vector.</param>
    /// <param name="start_pt">The start point of the vector.</param>
    /// <param name="unitize">If true, the resulting vector is unitized.</param>
    /// <returns>The vector from the start point to the end point.</returns>
    public static Vector3d VecFromSubtraction(Point3d end_pt, Point3d start_pt, bool unitize = false)
    {
      Vector3d vec = new Vector3d(end_pt.X - start_pt.X, end_pt.Y - start_pt.Y, end_pt.Z - start_pt.Z);
      if (unitize) vec.Unitize();
      return vec;
    }


    /// <summary>
    /// Calculates a cross product of two vectors.
    /// </summary>
    /// <param name="vec1">The 1st vector.</param>
    /// <param name="vec2">The 2nd vector.</param>
    /// <returns>The cross product vector.</returns>
    public static Vector3d VecCrossProd(Vector3d vec1, Vector3d vec2)
    {
      return new Vector3d(vec1.Y*vec2.Z - vec1.Z*vec2.Y, vec1.Z*vec2.X - vec1.X*vec2.Z, vec1.X*vec2.Y - vec1.Y*vec2.X);
    }


    /// <summary>
    /// Calculates a dot product of two vectors.
    /// </summary>
    /// <param name="vec1">The 1st vector.</param>
    /// <param name="vec2">The 2nd vector.</param>
    /// <returns>The dot product.</returns>
    public static double VecDotProd(Vector3d vec1, Vector3d vec2)
    {
      return vec1.X*vec2.X + vec1.Y*vec2.Y + vec1.Z*vec2.Z;
    }


    /// <summary>
    /// Calculates an angle between two vectors.
    /// </summary>
    /// <param name="vec1">The 1st vector.</param>
    /// <param name="vec2">The 2nd vector.</param>
    /// <returns>The angle in radians.</returns>
    public static double VecAngle(Vector3d vec1, Vector3d vec2)
    {
      // Rounding error can push the cosine slightly past ±1, where Acos returns NaN, so those
      // values are clamped to 0 or π. A zero-length vector gives NaN, which fails both tests and
      // returns π.
      double cos_angle = VecDotProd(vec1,vec2) / (vec1.Length * vec2.Length);

      if (cos_angle >= -1 && cos_angle <= 1) return Math.Acos(cos_angle);
      else if (cos_angle - 1 > 0) return 0;
      else return Math.PI;
    }


    /// <summary>
    /// Calculates an area of a polygon as a sum of triangles spanned from its centroid.
    /// </summary>
    /// <param name="pts">The polygon vertices.</param>
    /// <returns>The area of the polygon.</returns>
    public static double AreaPolygon(this Point3d[] pts)
    {
      int n = pts.Length;
      Point3d centroid = CentroidPts(pts);
      // The wrap-around triangle, last vertex to first, is added before the loop. Lengths of cross
      // products are summed, so the result assumes the polygon is star-shaped from its centroid.
      Vector3d prev_vec = pts[n-1] - centroid;
      Vector3d next_vec = pts[0] - centroid;
      double area = 0.5 * VecCrossProd(prev_vec,next_vec).Length;

      for (int i = 0; i < n-1; i++)
      {
        prev_vec = next_vec;
        next_vec = pts[i+1] - centroid;
        area += 0.5 * VecCrossProd(prev_vec,next_vec).Length;
      }

      return area;
    }


    /// <summary>
    /// Checks if two vectors are parallel or antiparallel within an angle tolerance of one degree.
    /// </summary>
    /// <param name="vecA">The 1st vector.</param>
    /// <param name="vecB">The 2nd vector.</param>
    /// <returns>True if the vectors are parallel.</returns>
    public static bool IsParallel(Vector3d vecA, Vector3d vecB)
    {
      // This is one degree in radians. IsParallelTo returns 1 for parallel and -1 for
      // antiparallel, and both count here.
      int parallel = vecA.IsParallelTo(vecB,RhinoMath.DefaultAngleTolerance); // one degree in radians
      if (parallel == -1 || parallel == 1) return true;
      else return false;
    }

    #endregion


    //
    // Rotation section
    //


    #region Rotation functions

    /// <summary>
    /// Rotates a vector by applying a rotation vector about some arbitrary axis.
    /// </summary>
    /// <param name="vec">Input vector.</param>
    /// <param name="rot_axis">Input unit vector for a rotation axis.</param>
    /// <param name="angle_radians">Rotation angle in radians.</param>
    /// <returns>Rotated vector.</returns>
    public static Vector3d RotateVec(this Vector3d vec, Vector3d rot_axis, double angle_radians)
    {
      // rot_axis is a value copy, so unitising it does not change the caller's vector. A zero axis
      // leaves the rotation undefined.
      rot_axis.Unitize();

      double rot = VecDotProd(rot_axis,vec);
      Vector3d res = VecCrossProd(rot_axis,vec);

      // This is Rodrigues' formula: v·cosθ + (k×v)·sinθ + k(k·v)(1−cosθ). Example: v=X, k=Z, θ=π/2
      // gives Y.
      return vec * Math.Cos(angle_radians) + res * Math.Sin(angle_radians) + rot_axis * rot * (1 - Math.Cos(angle_radians));
    }


    // DEPRECATED. Helper for special rotation approach (that does not guarantee rotated vector unit length routine).
    public static Vector3d RotateVec_special(this Vector3d vec, Vector3d rot_axis, double angle)
    {
      // The angle is multiplied by π, so this overload expects the angle in units of π: 0.5 means
      // 90 degrees.
      double angle_radians = angle*Math.PI;

      double[][] matrix = _rotationMatrix(rot_axis, angle_radians);

      return new Vector3d(VecDotProd(new Vector3d(matrix[0][0],matrix[0][1],matrix[0][2]),vec),
                          VecDotProd(new Vector3d(matrix[1][0],matrix[1][1],matrix[1][2]),vec),
                          VecDotProd(new Vector3d(matrix[2][0],matrix[2][1],matrix[2][2]),vec));

    }

    #endregion


    // helper
    private static Vector3d _vecComponent(Vector3d u, Vector3d v)
    {
      // This projects u onto v. v must be non-zero, otherwise the division by its squared length
      // is 0/0.
      double scalr = VecDotProd(u,v)/AlgebraRoutines.Pow(v.Length,2);
      return scalr * v;
    }


    // helper
    private static bool _equals(this Vector3d vec1, Vector3d vec2) // a vector equals function with global absolute tolerance
    {
      bool x = AlgebraRoutines.AlmostEqual(vec1.X,vec2.X);
      bool y = AlgebraRoutines.AlmostEqual(vec1.Y,vec2.Y);
      bool z = AlgebraRoutines.AlmostEqual(vec1.Z,vec2.Z);

      return x && y && z;
    }


    // helper
    public static bool AreEqual(this Vector3d vec1, Vector3d vec2)
    {
      return vec1._equals(vec2);
    }


    // helper
    public static bool IsDirectedLike(this Vector3d vec1, Vector3d vec2) // compares two unit vectors
    {
      // The copies are unitised, so only the directions are compared, each axis within
      // AlmostEqual's tolerance. Opposite directions do not match.
      vec1.Unitize();
      vec2.Unitize();

      return vec1._equals(vec2);
    }


    // helper
    private static double[][] _rotationMatrix(Vector3d rot_axis, double theta) // outputs transposed rotation matrix
    {
      // The axis is normalised here, so rot_axis need not be a unit vector but must be non-zero.
      Vector3d uhat = rot_axis/AlgebraRoutines.Sqrt(VecDotProd(rot_axis,rot_axis));
      double costheta = AlgebraRoutines.Cos(theta/2);
      // The entries are built from the half-angle cosine and the negated sine-scaled axis, which
      // is a quaternion rotation form. The rows are used as the transposed matrix.
      Vector3d rotation = -uhat * AlgebraRoutines.Sin(theta/2);

      double omega_x = rotation.X;
      double omega_y = rotation.Y;
      double omega_z = rotation.Z;

      double[] row1 = {costheta * costheta + omega_x * omega_x - omega_y * omega_y - omega_z * omega_z,
                       2 * (omega_x * omega_y + costheta * omega_z),
                       2 * (omega_x * omega_z - costheta * omega_y)};
      double[] row2 = {2 * (omega_x * omega_y - costheta * omega_z),
                       costheta * costheta + omega_y * omega_y - omega_x * omega_x - omega_z * omega_z,
                       2 * (omega_y * omega_z + costheta * omega_x)};
      double[] row3 = {2 * (omega_x * omega_z + costheta * omega_y),
                       2 * (omega_y * omega_z - costheta * omega_x),
                       costheta * costheta + omega_z * omega_z - omega_x * omega_x - omega_y * omega_y};

      return new double[][] {row1,row2,row3};
    }


    // helper
    private static Vector3d _vecCrossProd(double Ax, double Ay, double Az, double Bx, double By, double Bz, double Cx, double Cy, double Cz)
    {
      Vector3d AB = new Vector3d(Bx - Ax, By - Ay, Bz - Az);
      Vector3d BC = new Vector3d(Cx - Bx, Cy - By, Cz - Bz);
      return new Vector3d(AB.Y*BC.Z - AB.Z*BC.Y, AB.Z*BC.X - AB.X*BC.Z, AB.X*BC.Y - AB.Y*BC.X);
    }


    #region Intersection of Circle functions

    /// <summary>
    /// Intersects two circles lying in a common plane.
    /// </summary>
    /// <param name="pt1">Center of circle 1</param>
    /// <param name="rad1">Radius of circle 1</param>
    /// <param name="pt2">Center of circle 2</param>
    /// <param name="rad2">Radius of circle 2</param>
    /// <param name="normal">Normal of the common plane</param>
    /// <returns>A tuple with the bool result, and the intersection points (one if the circles touch, two otherwise).
    /// Identical circles, separated circles and a circle inside the other give false.
    /// </returns>
    public static Tuple<bool,Point3d[]> IntersectionCircleCircle(Point3d pt1, double rad1, Point3d pt2, double rad2, Vector3d normal)
    {
      double dist_between_centers = pt1.DistanceTo(pt2);
      // Distances are rounded to 4 decimals so that a tangency within 1e-4 compares as exactly 0
      // below.
      double dist1 = AlgebraRoutines.Round(dist_between_centers - (rad1 + rad2),4);

      if (dist1 > 0)
      {
        return new Tuple<bool,Point3d[]>(false,new Point3d[0]);
      }
      else if (dist1 == 0)
      {
        // For touching outside, the single point lies on the centre line at rad1 from pt1.
        // Example: centres 0 and 5, radii 2 and 3 give x=2.
        Point3d[] pts = new Point3d[]{new Point3d(pt1.X + (pt2.X - pt1.X)*(rad1/dist_between_centers), pt1.Y + (pt2.Y - pt1.Y)*(rad1/dist_between_centers), pt1.Z + (pt2.Z - pt1.Z)*(rad1/dist_between_centers))};
        return new Tuple<bool,Point3d[]>(true,pts);
      }
      else
      {
        double dist2 = AlgebraRoutines.Round(dist_between_centers + rad1 - rad2,4);
        double dist3 = AlgebraRoutines.Round(dist_between_centers - rad1 + rad2,4);
        // A negative value means one circle lies inside the other without touching, so there is no
        // intersection.
        if (dist2 < 0 || dist3 < 0)
        {
          return new Tuple<bool,Point3d[]>(false,new Point3d[0]);
        }
        else if (dist2 == 0 || dist3 == 0)
        {
          // Concentric circles with equal radii are identical, and they give no discrete points.
          if (AlgebraRoutines.AlmostEqual(rad1,rad2)) // circles are the same
          {
            return new Tuple<bool,Point3d[]>(false,new Point3d[0]);
          }

          else
          {
            // For internal tangency the point lies rad1 from pt1, on the side of pt2 when rad1 is
            // the larger radius and on the far side otherwise.
            double sign = Math.Sign(rad1 - rad2);
            Point3d[] pts = new Point3d[]{new Point3d(pt1.X + sign*(pt2.X - pt1.X)*(rad1/dist_between_centers), pt1.Y + sign*(pt2.Y - pt1.Y)*(rad1/dist_between_centers), pt1.Z + sign*(pt2.Z - pt1.Z)*(rad1/dist_between_centers))};
            return new Tuple<bool,Point3d[]>(true,pts);
          }
        }
        else
        {
          // arc_length is the distance from pt1 to the chord along the centre line:
          // (r1²−r2²+d²)/(2d). height is half the chord. Example: r1=r2=5, d=6 give 3 and 4.
          double arc_length = (AlgebraRoutines.Pow(rad1,2) - AlgebraRoutines.Pow(rad2,2) + AlgebraRoutines.Pow(dist_between_centers,2))/(2*dist_between_centers);
          double height = Math.Sqrt(AlgebraRoutines.Pow(rad1,2) - AlgebraRoutines.Pow(arc_length,2));
          double[] delta = {pt2.X - pt1.X, pt2.Y - pt1.Y, pt2.Z - pt1.Z};
          // delta×normal is perpendicular to the centre line within the plane. It is divided by d
          // with delta, so normal must be a unit vector for height to be in scale.
          double[] cross = {delta[1] * normal.Z - delta[2] * normal.Y, delta[2] * normal.X - delta[0] * normal.Z, delta[0] * normal.Y - delta[1] * normal.X};
          Point3d[] pts = new Point3d[]{new Point3d(pt1.X + (delta[0] * arc_length + cross[0] * height)/dist_between_centers, pt1.Y + (delta[1] * arc_length + cross[1] * height)/dist_between_centers, pt1.Z + (delta[2] * arc_length + cross[2] * height)/dist_between_centers),
                                        new Point3d(pt1.X + (delta[0] * arc_length - cross[0] * height)/dist_between_centers, pt1.Y + (delta[1] * arc_length - cross[1] * height)/dist_between_centers, pt1.Z + (delta[2] * arc_length - cross[2] * height)/dist_between_centers)};

          return new Tuple<bool,Point3d[]>(true,pts);
        }
      }
    }

    #endregion


    #region Intersection of Planar Regions functions (old)

    /// <summary>
    /// Intersects two planar closed curves with identical normal lying on the same plane as polygons.
    /// </summary>
    /// <param name="ps1">'First' closed array of polygons.</param>
    /// <param name="ps2">'Second' closed array of polygons.</param>
    /// <param name="pl">Global plane of two polygon arrays.</param>
    /// <param name="count">Index of intersected polygons, in an initial call always 0.</param>
    /// <param name="inOut">Array of polygons for a rough guess if 2 polygons are actually intersected.</param>
    /// <returns>A named Tuple with two arrays: The 'first' and 'second', resulting again from the same intersection operation polygon arrays.</returns>
    internal static Tuple<Curve[], Curve[]> IntersectionRegionRegion_old(Curve[] ps1, Curve[] ps2, Plane pl, int count = 0, Curve[] inOut = null)
    {
      // count walks ps2, and the recursion ends once every polygon of ps2 has been applied.
      if (count == ps2.Length)
      {
        return new Tuple<Curve[], Curve[]>(ps1,inOut.ToArray());
      }
      else
      {
        List<Curve> ps1_new = new List<Curve>(ps1);
        inOut = inOut ?? new Curve[0];
        List<Curve> inOut_copy = new List<Curve>(inOut); // explicitly generating a local copy, otherwise pointer to same object
        // The loop runs backwards so that RemoveAt(i) and AddRange do not shift the indices still
        // to be visited. Appended pieces are not revisited in this pass.
        for (int i = ps1_new.Count-1; i >= 0; i--) // decreasing loop, as during iteration objects are removed
        {
          RegionContainment containment = Curve.PlanarClosedCurveRelationship(ps1_new[i],ps2[count],pl,Tolerance);
          if (containment == RegionContainment.MutualIntersection)
          {
            Curve[] tempArr = Curve.CreateBooleanIntersection(ps1_new[i],ps2[count],Tolerance);
            ps1_new.RemoveAt(i);
            ps1_new.AddRange(tempArr);
          }
          else if (containment == RegionContainment.BInsideA)
          {
            inOut_copy.Add(ps2[count]);
          }
        }
        return IntersectionRegionRegion_old(ps1_new.ToArray(),ps2,pl,count+1,inOut_copy.ToArray());
      }
    }

    #endregion


    #region Difference of Planar Regions functions (old)

    /// <summary>
    /// Differences two sets of orientable planar regions.
    /// </summary>
    /// <param name="region1">'First' closed array of polygons.</param>
    /// <param name="region2">'Second' also an array of closed polygons.</param>
    /// <param name="plane">Global plane of two polygon arrays.</param>
    /// <param name="count">Index of intersected polygons, in an initial call always 0.</param>
    /// <returns>The new 'first' polygon array.</returns>
    internal static Curve[] DifferenceRegionRegion_old(Curve[] region1, Curve[] region2, Plane plane, int count = 0)
    {
      if (count == region2.Length)
      {
        return region1;
      }
      else
      {
        List<Curve> region1L = new List<Curve>(region1);
        for (int i = region1L.Count-1; i >= 0; i--) // decreasing loop, as during iteration objects are removed
        {
          Curve curve1 = region1L[i];
          Curve curve2 = region2[count];
          // Setting Domain rewrites the caller's curve objects, because region arrays hold
          // references.
          curve1.Domain = new Interval(0,1);
          curve2.Domain = new Interval(0,1);
          if (curve1.AreCoplanar(curve2))
          {
            RegionContainment containment = Curve.PlanarClosedCurveRelationship(curve1,curve2,plane,Tolerance);
            if (containment == RegionContainment.MutualIntersection) // if the two polygons intersect each other
            {
              Curve[] diff = Curve.CreateBooleanDifference(curve1,curve2,Tolerance);
              if (diff.Length != 0) // if at least one region exists after boolean difference
              {
                region1L.RemoveAt(i);
                region1L.AddRange(diff);
              }
            }
          }
        }
        return DifferenceRegionRegion_old(region1L.ToArray(),region2,plane,count+1);
      }
    }

    #endregion


    // helper
    private static Curve _tesselateCurve(Curve seg, int div_count)
    {
      // DivideByCount with ends included gives div_count+1 parameters, which exactly fills this
      // array.
      Point3d[] tes_pts = new Point3d[div_count+1];
      var params_set = seg.DivideByCount(div_count,true).Select((value,index) => new { value,index});

      foreach (var item in params_set)
      {
        tes_pts[item.index] = seg.PointAt(item.value);
      }

      return new Polyline(tes_pts).ToNurbsCurve();
    }


    // helper
    private static bool _isConvex(this Point3d[] pts)
    {
      // The first two points are appended again so the turn test wraps around the closing
      // vertices.
      List<Point3d> pts_list = pts.ToList();
      pts_list.Add(pts[0]);
      pts_list.Add(pts[1]);

      Vector3d ab = pts_list[0] - pts_list[1];
      Vector3d bc = pts_list[2] - pts_list[1];

      // The first corner's cross product is the reference orientation. Every other corner must
      // point the same way, so a negative dot product means a reflex turn.
      Vector3d cross = VecCrossProd(ab,bc);

      for (int i = 0; i < pts_list.Count-2; i++)
      {
        ab = pts_list[i] - pts_list[i+1];
        bc = pts_list[i+2] - pts_list[i+1];

        Vector3d new_cross = VecCrossProd(ab,bc);
        double dot_prod = Geometry.VecDotProd(new_cross,cross);

        // A zero dot product is accepted, so collinear or repeated vertices do not make the
        // polygon non-convex.
        if (dot_prod >= 0) continue;
        else return false;
      }
      return true;
    }


    // helper
    private static List<Point3d> _findLowest(List<Point3d> inputPoints)
    {
      // The pivot is the lowest Y, and on equal Y the largest X. It is swapped into index 0, which
      // mutates the caller's list.
      int bottomindex = 0;
      for (int i = 1; i < inputPoints.Count; i++)
        if ((inputPoints[i].Y < inputPoints[bottomindex].Y) ||
          (inputPoints[i].Y == inputPoints[bottomindex].Y &&
          inputPoints[i].X > inputPoints[bottomindex].X))
          bottomindex = i;
      Point3d temp = inputPoints[0];
      inputPoints[0] = inputPoints[bottomindex];
      inputPoints[bottomindex] = temp;
      return inputPoints;
    }


    // helper
    private static List<Point3d> _angleSort(List<Point3d> inputPoints)
    {
      // This is a selection-style sort by angle from the world X axis, measured from the pivot at
      // index 0. Index 0 is never moved.
      for (int i = 1; i < inputPoints.Count - 1; i++)
      {
        for (int j = i + 1; j < inputPoints.Count; j++)
        {
          // Vector3d.VectorAngle is unsigned in the range 0 to π. That range fits here because
          // every point lies at or above the pivot's Y.
          double angle1 = Vector3d.VectorAngle(Vector3d.XAxis,new Vector3d(inputPoints[i] - inputPoints[0]));
          double angle2 = Vector3d.VectorAngle(Vector3d.XAxis,new Vector3d(inputPoints[j] - inputPoints[0]));
          if (angle1 > angle2)
          {
            Point3d temp = inputPoints[i];
            inputPoints[i] = inputPoints[j];
            inputPoints[j] = temp;
          }
          else if (Math.Abs(angle1 - angle2) < Tolerance)
          {
            double dist1 = ((inputPoints[i]) - (inputPoints[0])).Length;
            double dist2 = ((inputPoints[j]) - (inputPoints[0])).Length;
            if (dist2 < dist1)
            {
              Point3d temp = inputPoints[i];
              inputPoints[i] = inputPoints[j];
              inputPoints[j] = temp;
            }
          }
        }
      }
      return inputPoints;
    }


    // helper
    private static List<Point3d> _grahamSort(List<Point3d> inputPoints)
    {
      // This assumes at least two points, sorted with the pivot at index 0.
      List<Point3d> output = new List<Point3d>() { inputPoints[0], inputPoints[1] };
      int i = 2;
      // This loop advances i only when a point is accepted. If det is between -Tolerance and 0,
      // the point is accepted, so the loop cannot stall there.
      while (i < inputPoints.Count)
      {
        double det = _determinant(output[output.Count - 2], output[output.Count - 1], inputPoints[i]);
        // A det above -Tolerance counts as a left turn or as collinear, so points that are nearly
        // collinear are kept on the hull rather than popped.
        if (det > -Tolerance) {
          output.Add(inputPoints[i]);
          i++;
        }
        else if (det < 0 && output.Count > 2) {
          output.RemoveAt(output.Count - 1);
        }
      }
      // The start point is appended again so the Polyline in ConvexHull2D comes out closed.
      output.Add(output[0]);
      return output;
    }


    // helper
    private static double _determinant(Point3d pt1, Point3d pt2, Point3d pt3)
    {
      double[] u = new double[3] { 1, pt1.X, pt1.Y };
      double[] v = new double[3] { 1, pt2.X, pt2.Y };
      double[] w = new double[3] { 1, pt3.X, pt3.Y };
      return u[0] * v[1] * w[2] + u[1] * v[2] * w[0] + u[2] * v[0] * w[1] - u[0] * v[2] * w[1] - u[1] * v[0] * w[2] - u[2] * v[1] * w[0];
    }


    #region Boolean difference functions

    /// <summary>
    /// Recursive boolean difference: each subtractor cuts the current piece in turn, and when a cut
    /// splits it, every extra piece restarts against the whole subtractor list. Only the final
    /// surviving piece of each call is added to ctm.resultCurves.
    /// </summary>
    private static void TrimCurveWithRegionsRecursive(Curve curve, List<Curve> subtractors, ref CoplanarTrimManager ctm)
    {
      foreach (Curve subtractor in subtractors)
      {
        if (curve.AreCoplanar(subtractor))
        {
          RegionContainment containment = Curve.PlanarClosedCurveRelationship(curve,subtractor,ctm.plane,Tolerance);
          if (containment == RegionContainment.MutualIntersection)
          {
            Curve[] diff = Curve.CreateBooleanDifference(curve,subtractor,Tolerance);
            if (diff != null && diff.Length != 0) // if at least one region exists after boolean difference
            {
              // The first piece carries on through the remaining subtractors of this loop, while
              // the other pieces are handled by the recursive calls below.
              curve = diff[0];
              if (diff.Length > 1)
              {
                for (int i = 1; i < diff.Length; i++)
                {
                  // The recursion passes ctm by ref so every level appends to the same
                  // resultCurves list. The list reference is shared, so the adds would land in it
                  // even without ref.
                  TrimCurveWithRegionsRecursive(diff[i],subtractors,ref ctm);
                }
              }
            }
          }
        }
      }
      // A curve that meets no subtractor in MutualIntersection is added unchanged, so an input
      // fully inside a subtractor survives here.
      ctm.resultCurves.Add(curve);
    }


    // helper
    private struct CoplanarTrimManager
    {
      public Plane plane;
      public List<Curve> resultCurves;
    }

    #endregion
  }
}
