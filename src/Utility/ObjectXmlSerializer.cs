/*
 * Wraps XmlSerializer to write and read an instance of T to and from a file path or a text stream.
 * The path overloads open the stream, pass it to the stream overloads and dispose it afterwards.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace DrateVex.Utility
{
    public static class ObjectXmlSerializer<T>
        where T : class
    {
        public static void Save(T serializableObject, String path)
        {
            using (var writer = CreateTextWriter(path))
                Save(serializableObject, writer);
        }

        public static void Save(T serializableObject, TextWriter s)
        {
            // Output is written without indentation.
            var set = new XmlWriterSettings { Indent = false, NewLineOnAttributes = false };
            CreateXmlSerializer().Serialize(XmlWriter.Create(s, set), serializableObject);
        }

        public static T Load(String path)
        {
            using (var reader = CreateTextReader(path))
                return Load(reader);
        }

        public static T Load(TextReader s)
        {
            // DTDs are skipped and no resolver is set, so no external resources are fetched while
            // reading.
            var set = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            return (T)CreateXmlSerializer().Deserialize(XmlReader.Create(s, set)); 
        }

        static TextReader CreateTextReader(String path)
        {
            return new StreamReader(path);
        }
        static TextWriter CreateTextWriter(String path)
        {
            // false means an existing file is overwritten.
            return new StreamWriter(path, false);
        }

        /// <summary>
        /// Extra types let the serializer handle derived types; without them it uses typeof(T)
        /// alone.
        /// </summary>
        static XmlSerializer CreateXmlSerializer(Type[] extraTypes = null)
        {
            if (extraTypes == null)
                return new XmlSerializer(typeof(T));

            return new XmlSerializer(typeof(T), extraTypes);
        }
    }
}
