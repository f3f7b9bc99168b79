/*
 * Converts objects to and from XML with XmlSerializer, using the runtime type when writing and a
 * caller-given type when reading. Output goes to a file or to a UTF-8 string. Input comes from a
 * file, an XmlDocument or a string. Every read path loads an XmlDocument with its XmlResolver set
 * to null and then deserializes from its root element, so no external entity or DTD is fetched
 * while parsing.
 */
using System.Xml.Serialization;

namespace MyDock {
    public class ObjectSerializer {
        public ObjectSerializer() { }

        /// <summary>
        /// Creates or overwrites the file at path, and disposes the writer even if serialization
        /// throws.
        /// </summary>
        public static void Serialize(object obj, string path) {
            using (System.IO.TextWriter writer = new System.IO.StreamWriter(path)) {
                XmlSerializer x = new XmlSerializer(obj.GetType());
                x.Serialize(writer, obj);
            }
        }

        public static string SeralizeToString(object obj) {
            string result = null;
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            XmlSerializer x = new XmlSerializer(obj.GetType());
            System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.UTF8);
            x.Serialize(writer, obj);
            // BaseStream is the same MemoryStream that was passed in, so this reassignment only
            // re-reads it.
            stream = (System.IO.MemoryStream)writer.BaseStream;
            result = new System.Text.UTF8Encoding().GetString(stream.ToArray());
            return result;
        }


        /// <summary>
        /// A missing file gives null rather than an exception, so callers must check for null.
        /// </summary>
        public static object Deserialize(System.Type type, string path) {
            if (!System.IO.File.Exists(path))
                return null;

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            return Deserialize(type, xmlDoc);
        }

        public static object Deserialize(System.Type type, System.Xml.XmlDocument xmlDoc) {
            object result;
            // Reading from the root element means anything before it in the document, such as the
            // declaration, plays no part in deserialization.
            using (var reader = new System.Xml.XmlNodeReader(xmlDoc.DocumentElement)) {
                XmlSerializer x = new XmlSerializer(type);
                result = x.Deserialize(reader);
            }
            return result;
        }

        public static object DeserializeFromString(System.Type type, string xml) {
            // Drops anything before the first '<', such as a byte order mark left by
            // SeralizeToString, which LoadXml would otherwise reject. When i is 0 or -1 the string
            // is left as it is.
            int i = xml.IndexOf("<");
            if (i > 0) xml = xml.Substring(i);
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            System.Xml.XmlNodeReader reader = new System.Xml.XmlNodeReader(xmlDoc.DocumentElement);
            try {
                XmlSerializer x = new XmlSerializer(type);
                return x.Deserialize(reader);
            }
            finally {
                if (reader != null)
                    reader.Dispose();
            }
        }
    }
}
