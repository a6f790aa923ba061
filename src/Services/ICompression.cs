/*
 * Pairs compress and uncompress operations over byte arrays.
 */
namespace DrateVex.Services
{
    public interface ICompression
    {
        byte[] Compress(byte[] data);
        byte[] UnCompress(byte[] data);
    }
}
