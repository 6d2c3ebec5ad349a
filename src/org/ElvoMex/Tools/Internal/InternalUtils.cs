/*
 * Returns the id it is given, or a fresh random key when the id is null or empty, and converts
 * protobuf byte strings to gzip byte arrays and back, compressing at the fastest level.
 */
using System.IO;
using System.IO.Compression;
using Google.Protobuf;

namespace org.ElvoMex.Tools.Internal
{
    public static class InternalUtils
    {
        /// <summary>
        /// The id given, or a new random one when it is empty.
        /// </summary>
        public static ByteString CheckAndGetTrx(ByteString trx)
        {
            return trx == null || trx.IsEmpty ? ByteString.CopyFrom(KeyGenUtils.GenerateKey()) : trx;
        }

        public static byte[] Compress(ByteString data)
        {
            using var output = new MemoryStream();
            // The gzip stream is disposed at the end of this block, before ToArray, so that its
            // last bytes reach output; reading output any earlier would give cut-short data.
            using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
            {
                data.WriteTo(gzip);
            }
            return output.ToArray();
        }

        public static byte[] Decompress(ByteString data)
        {
            using var gzip = new GZipStream(new MemoryStream(data.ToByteArray()), CompressionMode.Decompress);
            using var output = new MemoryStream();
            gzip.CopyTo(output);
            return output.ToArray();
        }
    }
}
