/*
 * Writes an object graph to a file with BinaryFormatter and reads it back.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace GartaLin.Utils
{
    public static class BinarySerializer
    {
        public static void Serialize(string path, object obj)
        {
            // Creates any missing folders first, since File.Create fails when the folder does not
            // exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // File.Create replaces an existing file.
            using (FileStream stream = File.Create(path))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        public static object Deserialize(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// True when the file reads back as an object.
        /// </summary>
        public static bool CheckDeserialize(string path)
        {
            // Any exception, such as a missing file or unreadable data, gives false. The object
            // that was read is discarded.
            try
            {
                Deserialize(path);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
