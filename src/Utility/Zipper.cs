/*
 * Wraps data as the single entry "data.dat" of a zip archive and reads back the first entry of an
 * archive.
 */
using System.IO;
using DrateVex.Services;
using ICSharpCode.SharpZipLib.Zip;

namespace DrateVex.Utility
{
    /// <summary>
    /// Compresses data into a zip with one entry "data.dat", as the service sends it.
    /// </summary>
    public class Zipper : ICompression
    {
        public byte[] Compress(byte[] data)
        {
            var ms = new MemoryStream();
            // IsStreamOwner false keeps ms open when the zip stream is disposed and finishes the
            // archive, so ToArray afterwards returns the complete zip.
            using (var zip = new ZipOutputStream(ms) { IsStreamOwner = false })
            {
                zip.PutNextEntry(new ZipEntry("data.dat"));
                zip.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }

        public byte[] UnCompress(byte[] data)
        {
            using (var zip = new ZipInputStream(new MemoryStream(data)))
            {
                var ms = new MemoryStream();
                // Only the first entry is read; any further entries are ignored.
                zip.GetNextEntry();
                zip.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
