/*
 * Saves an object of type T, or a list of them, to a file as UTF-8 JSON using Newtonsoft.Json, and
 * reads it back. Each save replaces the file's whole content.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace ELLEDEX.Infrastructure
{
    public static class SerializableHelp<T> where T : class
    {
        public static void Serialize(T obj,string fileSavePath)
        {
            using (FileStream fs = new FileStream(fileSavePath, FileMode.OpenOrCreate))
            {
                // OpenOrCreate keeps the old bytes, so the length is cut to zero first. Otherwise
                // a shorter new document would leave the old tail behind and break the JSON.
                fs.SetLength(0);
                byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
                fs.Write(data, 0, data.Length);
            }
        }

        public static T Reserialize(string fileSavePath)
        {
            // FileMode.Open throws FileNotFoundException when the file is absent. A file holding
            // the JSON literal null yields null.
            using (FileStream fs = new FileStream(fileSavePath, FileMode.Open))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }


        /// <summary>
        /// Same file handling as Serialize, with the list written as one JSON array.
        /// </summary>
        public static void SerializeList(List<T> obj, string fileSavePath)
        {
            using (FileStream fs = new FileStream(fileSavePath, FileMode.OpenOrCreate))
            {
                fs.SetLength(0);
                byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
                fs.Write(data, 0, data.Length);
            }
        }

        public static List<T> ReserializeList(string fileSavePath)
        {
            using (FileStream fs = new FileStream(fileSavePath, FileMode.Open))
            using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<List<T>>(reader.ReadToEnd());
            }
        }
    }
}
