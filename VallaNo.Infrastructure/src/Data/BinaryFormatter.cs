using System.IO;

namespace VallaNo.Infrastructure.Data
{
    /// <summary>
    /// Saves and loads an object graph as a binary file (the catalogue caches).
    /// </summary>
    public static class BinaryFormatter
    {
        /// <summary>
        /// With append the object is added after what the file holds; otherwise the file is replaced.
        /// </summary>
        public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
        {
            using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
            {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, objectToWrite);
            }
        }

        public static T ReadFromBinaryFile<T>(string filePath)
        {
            using (Stream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                return ReadFromBinaryStream<T>(stream);
            }
        }

        public static T ReadFromBinaryStream<T>(Stream stream)
        {
            return (T)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
        }
    }
}
