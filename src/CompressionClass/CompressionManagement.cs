/*
 * Converts byte arrays to and from GZip format entirely in memory.
 */
using System.IO;
using System.IO.Compression;

namespace SnippetStore.CompressionClass
{
    public static class CompressionManagement
    {
        public static byte[] Compress(byte[] data)
        {
            using (var compressedStream = new MemoryStream())
            {
                using (var gzip = new GZipStream(compressedStream, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                // Runs after the GZip stream is disposed, because disposal writes the final block
                // and footer. ToArray still works even though the MemoryStream is closed by then.
                return compressedStream.ToArray();
            }
        }

        public static async Task<byte[]> Decompress(byte[] compressedData)
        {
            using (var compressedStream = new MemoryStream(compressedData))
            using (var gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
            using (var decompressedStream = new MemoryStream())
            {
                // Copies until the end of the GZip data, so memory use grows with the decompressed
                // size.
                gzipStream.CopyTo(decompressedStream);
                return decompressedStream.ToArray();
            }
        }
    }
}
