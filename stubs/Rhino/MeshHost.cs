// Stand-in for the CAD host's API: the 3D mesh members, which no job reaches; each says it is not
// available here.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public static class MeshHost
    {
        extension(Mesh)
        {
            public static Mesh CreateFromSphere(Sphere sphere, int xCount, int yCount) => throw NotHere("Mesh.CreateFromSphere");
            public static Mesh[] CreateBooleanUnion(IEnumerable<Mesh> meshes) => throw NotHere("Mesh.CreateBooleanUnion");
            public static Mesh[] CreateBooleanDifference(IEnumerable<Mesh> firstSet, IEnumerable<Mesh> secondSet) => throw NotHere("Mesh.CreateBooleanDifference");
            public static Mesh[] CreateBooleanIntersection(IEnumerable<Mesh> firstSet, IEnumerable<Mesh> secondSet) => throw NotHere("Mesh.CreateBooleanIntersection");
        }

        static NotSupportedException NotHere(string member) => new NotSupportedException(member + " is not available in the stand-in.");
    }
}
