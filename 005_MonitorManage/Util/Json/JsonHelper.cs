using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Util.Json
{
    public static class JsonHelper
    {
        /// <summary>Serialises a payload object to JSON, with its property names as keys.</summary>
        public static string GetJson<T>(T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
