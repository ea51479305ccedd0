using System;
using System.Collections.Generic;
using System.Linq;

namespace LibraLib
{
    /// <summary>
    /// Conversions shared by the library and the plug-in: integers back to the enums they were
    /// written from, value remapping, random values, and the row and column bookkeeping of Graph.
    /// </summary>
    public static class TransformationHelper
    {
        /// <summary>
        /// A uniform value in [lower, upper] drawn from the given (seeded) generator.
        /// </summary>
        public static double RandomBoundedValue(Random random, double lower, double upper)
        {
            return lower + random.NextDouble() * (upper - lower);
        }

        /// <summary>
        /// Maps value linearly from [fromMin, fromMax] onto [toMin, toMax].
        /// </summary>
        public static double RemapValue(double value, double fromMin, double fromMax, double toMin, double toMax)
        {
            if (fromMax == fromMin) return toMin;
            return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
        }

        /// <summary>
        /// Turns one normalized parameter into normalized (u, v) or (u, v, w) parameters: the
        /// point at t along the diagonal of the parameter box.
        /// </summary>
        public static double[] RemapTparamToThreeValues(double tParam, bool planar)
        {
            return planar ? new double[] { tParam, tParam } : new double[] { tParam, tParam, tParam };
        }

        /// <summary>
        /// One step down: Converge to Stagnate to Diverge. Every other rate ends at Diverge.
        /// </summary>
        public static EntropyRate DowngradeEntropyRate(EntropyRate eR)
        {
            return eR == EntropyRate.Converge ? EntropyRate.Stagnate : EntropyRate.Diverge;
        }

        /// <summary>
        /// Reads back a rate stored as its value less one.
        /// </summary>
        public static EntropyRate RemapEntropyRate(int value) => _remap<EntropyRate>(value + 1);

        public static NodePlacementRule RemapNodePlacementRule(int value) => _remap<NodePlacementRule>(value);

        public static ForceSelectionRule RemapForceSelectionRule(int value) => _remap<ForceSelectionRule>(value);

        public static ForceSetType RemapForceSetType(int value) => _remap<ForceSetType>(value);

        public static TopologicalConfiguration RemapTopologicalConfiguration(int value) => _remap<TopologicalConfiguration>(value);

        public static ForceIndeterminaciesRule RemapForceIndeterminaciesRule(int value) => _remap<ForceIndeterminaciesRule>(value);

        public static ConstraintType RemapTransformationConstraint(int value) => _remap<ConstraintType>(value);

        /// <summary>
        /// The enum member of that value, or the enum's Undefined member outside its range.
        /// </summary>
        private static E _remap<E>(int value) where E : struct
        {
            if (Enum.IsDefined(typeof(E), value)) return (E)Enum.ToObject(typeof(E), value);
            return (E)Enum.Parse(typeof(E), "Undefined");
        }

        /// <summary>
        /// Puts the known values back at their ids into the solution of the reduced system, so
        /// that there is one value per bar in bar order.
        /// </summary>
        internal static List<double> _assembleXvector(MathNet.Numerics.LinearAlgebra.Vector<double> solution, double[] knownValues, int[] knownIds)
        {
            List<double> x = solution.ToList();
            foreach (var known in knownIds.Zip(knownValues, (id, value) => new { id, value }).OrderBy(k => k.id))
                x.Insert(known.id, known.value);
            return x;
        }

        internal static double[][] _removeZeroRowsMatrix(List<List<double>> A, int[] zeroRows)
        {
            return A.Where((row, index) => !zeroRows.Contains(index)).Select(row => row.ToArray()).ToArray();
        }

        internal static double[] _removeZeroRowsVector(List<double> b, int[] zeroRows)
        {
            return b.Where((value, index) => !zeroRows.Contains(index)).ToArray();
        }
    }
}
