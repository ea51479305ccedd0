// Stand-in for the node editor's persistence API (GH_IO): an in-memory chunk that keeps typed
// items by (name, index) and nested chunks by (name, index).
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetInt32(string item_name, int item_value);
        void SetInt32(string item_name, int item_index, int item_value);
        void SetString(string item_name, int item_index, string item_value);
        void SetBoolean(string item_name, int item_index, bool item_value);
        void SetDouble(string item_name, int item_index, double item_value);
        void SetDoubleArray(string item_name, int item_index, double[] data);
        void SetByteArray(string item_name, int item_index, byte[] data);
        GH_IWriter CreateChunk(string name, int index);
    }

    public interface GH_IReader
    {
        bool ItemExists(string name);
        bool ItemExists(string name, int index);
        int GetInt32(string item_name);
        int GetInt32(string item_name, int item_index);
        string GetString(string item_name, int item_index);
        bool GetBoolean(string item_name, int item_index);
        double GetDouble(string item_name, int item_index);
        double[] GetDoubleArray(string item_name, int item_index);
        byte[] GetByteArray(string item_name, int item_index);
        GH_IReader FindChunk(string name, int index);
    }

    /// <summary>
    /// One chunk of an archive: items and child chunks, each keyed by name and index (an item
    /// written without an index has index -1). Reading an item of another type or a missing item
    /// throws, as a wrong key is a fault of the caller.
    /// </summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<(string, int), object> _items = new Dictionary<(string, int), object>();
        private readonly Dictionary<(string, int), GH_Chunk> _chunks = new Dictionary<(string, int), GH_Chunk>();

        public string Name { get; }
        public int Index { get; }

        public GH_Chunk(string name = "root", int index = -1)
        {
            Name = name;
            Index = index;
        }

        public int ItemCount => _items.Count;

        private void _set(string name, int index, object value) => _items[(name, index)] = value;
        private T _get<T>(string name, int index) => (T)_items[(name, index)];

        public void SetInt32(string item_name, int item_value) => _set(item_name, -1, item_value);
        public void SetInt32(string item_name, int item_index, int item_value) => _set(item_name, item_index, item_value);
        public void SetString(string item_name, int item_index, string item_value) => _set(item_name, item_index, item_value);
        public void SetBoolean(string item_name, int item_index, bool item_value) => _set(item_name, item_index, item_value);
        public void SetDouble(string item_name, int item_index, double item_value) => _set(item_name, item_index, item_value);
        public void SetDoubleArray(string item_name, int item_index, double[] data) => _set(item_name, item_index, (double[])data.Clone());
        public void SetByteArray(string item_name, int item_index, byte[] data) => _set(item_name, item_index, (byte[])data.Clone());

        public GH_IWriter CreateChunk(string name, int index)
        {
            var chunk = new GH_Chunk(name, index);
            _chunks[(name, index)] = chunk;
            return chunk;
        }

        public bool ItemExists(string name) => _items.ContainsKey((name, -1));
        public bool ItemExists(string name, int index) => _items.ContainsKey((name, index));
        public int GetInt32(string item_name) => _get<int>(item_name, -1);
        public int GetInt32(string item_name, int item_index) => _get<int>(item_name, item_index);
        public string GetString(string item_name, int item_index) => _get<string>(item_name, item_index);
        public bool GetBoolean(string item_name, int item_index) => _get<bool>(item_name, item_index);
        public double GetDouble(string item_name, int item_index) => _get<double>(item_name, item_index);
        public double[] GetDoubleArray(string item_name, int item_index) => (double[])_get<double[]>(item_name, item_index).Clone();
        public byte[] GetByteArray(string item_name, int item_index) => (byte[])_get<byte[]>(item_name, item_index).Clone();

        public GH_IReader FindChunk(string name, int index)
        {
            return _chunks.TryGetValue((name, index), out GH_Chunk chunk) ? chunk : null;
        }
    }
}
