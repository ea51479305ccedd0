/*
 * Converts between three-element double arrays and Point3d, Vector3d or Vector values, mapping
 * indices 0, 1 and 2 to X, Y and Z.
 */
using GeometryLib;
using Rhino.Geometry;

namespace LibraLib {
    internal static class GooUtilities {

        /// <summary>
        /// An array shorter than three elements throws IndexOutOfRangeException, and any elements
        /// past index 2 are ignored.
        /// </summary>
        internal static Point3d DoubleArrayToPoint3d(double[] array) {
            return new Point3d(array[0], array[1], array[2]);
        }

        internal static Vector DoubleArrayToVector(double[] array) {
            return new Vector(array[0], array[1], array[2]);
        }

        internal static double[] Point3dToDoubleArray(Point3d pt) {
            return new double[] { pt.X, pt.Y, pt.Z };
        }

        internal static double[] Vector3dToDoubleArray(Vector3d vec) {
            return new double[] { vec.X, vec.Y, vec.Z };
        }

        internal static double[] VectorToDoubleArray(Vector coord) {
            return new double[] { coord.X, coord.Y, coord.Z };
        }
    }
}
