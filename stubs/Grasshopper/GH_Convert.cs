// Stand-in for the node editor's conversions (Grasshopper.Kernel.GH_Convert): geometry to bytes
// and back through the geometry library's own serialization (ISerializable).
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Rhino.Runtime;

namespace Grasshopper.Kernel
{
    public static class GH_Convert
    {
        public static byte[] CommonObjectToByteArray(CommonObject data)
        {
            if (data == null) return null;
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, data);
                return stream.ToArray();
            }
        }

        public static T ByteArrayToCommonObject<T>(byte[] data) where T : CommonObject
        {
            if (data == null || data.Length == 0) return null;
            using (var stream = new MemoryStream(data))
                return new BinaryFormatter().Deserialize(stream) as T;
        }
    }
}
