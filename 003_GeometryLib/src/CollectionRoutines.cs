/*
 * Array and list helpers: Concat joins two arrays into a new one, Transpose2D swaps the rows and
 * columns of a jagged array, and Remove deletes the items of one list from another.
 */
using System.Collections.Generic;
using System.Linq;

namespace GeometryLib
{
    public static class CollectionRoutines
    {
        public static T[] Concat<T>(T[] first, T[] second)
        {
            return first.Concat(second).ToArray();
        }

        /// <summary>
        /// Transposes a rectangular jagged array (rows of equal length).
        /// </summary>
        public static double[][] Transpose2D(double[][] array)
        {
            int rows = array.Length;
            // Columns come from the first row only, and an empty array gives an empty result.
            int columns = rows > 0 ? array[0].Length : 0;
            double[][] transposed = new double[columns][];
            for (int j = 0; j < columns; j++)
            {
                transposed[j] = new double[rows];
                for (int i = 0; i < rows; i++)
                    transposed[j][i] = array[i][j];
            }
            return transposed;
        }

        /// <summary>
        /// Removes every item of toRemove from list.
        /// </summary>
        public static void Remove<E>(List<E> list, List<E> toRemove)
        {
            // List.Remove drops only the first equal item, so each entry of toRemove removes one
            // copy.
            foreach (E item in toRemove)
                list.Remove(item);
        }
    }
}
