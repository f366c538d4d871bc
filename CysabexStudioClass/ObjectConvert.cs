/*
 * Serializes any serializable object graph into a byte array with BinaryFormatter, through an
 * in-memory stream.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace CysabexStudioClass
{
    /// <summary>
    /// 对象与字节数组的转换
    /// </summary>
    public class ObjectConvert
    {
        /// <summary>
        /// 对象序列化为字节数组
        /// </summary>
        public static byte[] ObjectToBytes(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                // ToArray copies only the written bytes, whatever the stream's capacity.
                return ms.ToArray();
            }
        }
    }
}
