/*
 * Converts objects to byte arrays and back with BinaryFormatter over an in-memory stream. A null
 * object gives a null array, and a null array gives default(T).
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SelraNor.Helpers
{
    public class BinaryHelper
    {
        public static byte[] ToByteArray<T>(T obj)
        {
            if (obj == null)
                return null;
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        // Convert a byte array to an Object
        public static T FromByteArray<T>(byte[] data)
        {
            if (data == null)
                return default(T);
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream(data))
            {
                object obj = bf.Deserialize(ms);
                // The deserialized object is cast to T, so an InvalidCastException is thrown when
                // the stored type does not match.
                return (T)obj;
            }
        }
    }
}
