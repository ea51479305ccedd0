using System;
using System.Collections.Generic;

namespace LibraLib
{
    /// <summary>
    /// Each index array in <see cref="SequenceComparerCustom"/> corresponds to the 
    /// <see cref="bool"/> value at the same index in markers array. The marker is of canonical size
    /// for an index array.
    /// </summary>
    public class SequenceComparerCustom : IComparer<IList<double>>
    {
        /// <summary>
        /// Markers[i] true sorts position i ascending and false sorts it descending. Its length
        /// must equal the length of every compared list.
        /// </summary>
        public SequenceComparerCustom(bool[] markers)
        {
            Markers = markers;
        }

        public bool[] Markers { get; }

        public int Compare(IList<double> x, IList<double> y)
        {
            // inputs cannot be null
            if (x == null || y == null || Markers == null)
            {
                // This check runs on every comparison, so a sort throws on the first bad pair.
                throw new Exception("Null arrays are not valid");
            }

            // inputs must be same in size
            if (x.Count != y.Count || x.Count != Markers.Length)
            {
                // Lists of different lengths are rejected rather than compared by prefix.
                throw new Exception("Invalid count");
            }

            // max size found now
            var maxSize = x.Count;

            // travel each index array
            for (int i = 0; i < maxSize; i++)
            {
                // if the two values are exactly same, move on
                if (x[i].Equals(y[i]))
                {
                    // Equals treats NaN as equal to NaN, so matching NaN entries fall through to
                    // the next position.
                    continue;
                }

                // if the values are not equal, return either of 1 or -1 depending upon the fact which one is 
                // greater
                var returnValue = (x[i] > y[i] ? 1 : -1);

                // we need to reverse the sorting based on the marker input to this class 
                return Markers[i] ? returnValue : returnValue * -1;
            }

            //all sequential comparisons of all equal valued indices completed so they are equal in all 
            //sequential comparisons
            return 0;
        }
    }

    /// <summary>
    /// A sequence comparer
    /// </summary>
    ///<typeparam name="T">Type of elements of the enumerable to be compared</typeparam>
    public class SequenceComparerGeneric<T> : IComparer<IEnumerable<T>>
    {
        private IComparer<T> comparer;

        /// <param name="comparer">
        /// The element comparer to be used; 
        /// Use <see langword="null"/> to engage <see cref="Comparer{T}.Default"/>
        /// </param>
        public SequenceComparerGeneric(IComparer<T> comparer = null)
        {
            // A null argument falls back to the default ordering of T.
            this.comparer = comparer ?? Comparer<T>.Default;
        }

        public int Compare(IEnumerable<T> x, IEnumerable<T> y)
        {
            using (var iterator1 = x.GetEnumerator())
            using (var iterator2 = y.GetEnumerator())
            {
                while (true)
                {
                    var moved1 = iterator1.MoveNext();
                    var moved2 = iterator2.MoveNext();

                    // When one sequence is a prefix of the other, the longer one sorts after it,
                    // so {1,2} comes before {1,2,3}.
                    if (moved1 && !moved2) return 1;
                    if (moved2 && !moved1) return -1;
                    // Both sequences ended together with every element equal, so they compare as
                    // equal.
                    if (!moved1) return 0;

                    var difference = comparer.Compare(iterator1.Current, iterator2.Current);
                    // The first unequal element decides the order, and later elements are never
                    // read.
                    if (difference != 0) return difference;
                }
            }
        }
    }
}
