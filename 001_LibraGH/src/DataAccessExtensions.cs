using System.Collections.Generic;
using Grasshopper.Kernel;

namespace LibraGH
{
    /// <summary>
    /// Reads that give false, not an exception, when an input can't give the asked type.
    /// </summary>
    public static class DataAccessExtensions
    {
        public static bool TryGetItem<T>(this IGH_DataAccess DA, int index, out T item)
        {
            item = default(T);
            return DA.GetData(index, ref item);
        }

        public static bool TryGetList<T>(this IGH_DataAccess DA, int index, out List<T> list)
        {
            list = new List<T>();
            return DA.GetDataList(index, list);
        }
    }
}
