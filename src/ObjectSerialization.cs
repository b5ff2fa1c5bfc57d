/*
 * Converts between objects and JSON text with DataContractJsonSerializer, in both directions. Text
 * input is turned into UTF-16 bytes and handed to the byte overload. Null or empty input on either
 * read path yields default(T) without touching the serializer.
 */
using System.IO;
using System.Runtime.Serialization.Json;

namespace GarviNo
{
    class ObjectSerialization
    {
        public static T JsonToObject<T>(string json)
        {
            if (json == null || json == string.Empty)
                return default(T);
            return JsonToObject<T>(System.Text.UnicodeEncoding.Unicode.GetBytes(json));
        }

        public static T JsonToObject<T>(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return default(T);

            T obj = default(T);
            using (MemoryStream reader = new MemoryStream(bytes))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                obj = (T)ser.ReadObject(reader);
            }

            return obj;
        }

        public static string ObjectToJson<T>(T obj)
        {
            if (obj == null)
                return "";
            MemoryStream stream = new MemoryStream();
            // Uses the runtime type rather than T, so members of a derived type passed as its base
            // are written too.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
            ser.WriteObject(stream, obj);
            // The writer leaves the position at the end, so it is rewound before the text is read
            // back.
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            string strReturn = sr.ReadToEnd();
            stream.Close();
            return strReturn;
        }
    }
}
