// This class helps us to serialize and de-serialize objects

using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;

internal class XmlUtil
{
    private static string Utf8ByteArrayToString(byte[] characters)
    {
        // The parameterless UTF8Encoding replaces invalid bytes with replacement characters
        // instead of throwing.
        UTF8Encoding encoding = new UTF8Encoding();
        return encoding.GetString(characters);
    }

    private static byte[] StringToUtf8ByteArray(string pXmlString)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        return encoding.GetBytes(pXmlString);
    }
    internal static string SerializeObject<T>(T obj)
    {
        try
        {
            MemoryStream memoryStream = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(typeof(T));
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, System.Text.Encoding.UTF8);

            xs.Serialize(xmlTextWriter, obj);

            // BaseStream is memoryStream, so this decodes exactly the bytes the serializer wrote.
            return Utf8ByteArrayToString(((MemoryStream)xmlTextWriter.BaseStream).ToArray());
        }
        catch
        {
            // The bare rethrow passes the exception up with its original stack trace.
            throw;
        }
    }

    /// <summary>
    /// The string is encoded back to UTF-8 bytes for the serializer. If the XML does not match T,
    /// Deserialize throws an InvalidOperationException.
    /// </summary>
    internal static T DeserializeObject<T>(string xml)
    {
        XmlSerializer xs = new XmlSerializer(typeof(T));
        MemoryStream memoryStream = new MemoryStream(StringToUtf8ByteArray(xml));

        return (T)xs.Deserialize(memoryStream);
    }
}
