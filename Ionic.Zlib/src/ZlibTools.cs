using System;
using System.IO;

namespace Ionic.Zlib
{
	public class ZlibTools
	{
        /// <summary>
        /// Runs the whole input through a zlib compressor writing into memory, and returns the
        /// compressed bytes, or null if anything throws.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            try
            {
                using (MemoryStream outStream = new MemoryStream())
                {
                    using (ZlibStream compressor = new ZlibStream(outStream, CompressionMode.Compress, CompressionLevel.Default))
                    {
                        compressor.Write(data, 0, data.Length);
                    }
                    // The compressor must be disposed first so its final bytes reach outStream;
                    // MemoryStream.ToArray still works if that dispose closed outStream.
                    return outStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                // One tick value names both files, pairing the exception text with the input bytes
                // in the working directory.
                long n = DateTime.Now.Ticks;
                File.WriteAllText(string.Format("ZlibCompressException_{0}.log", n), ex.ToString());
                File.WriteAllBytes(string.Format("ZlibCompressExceptionData_{0}.log", n), data);
            }
            return null;
        }
        /// <summary>
        /// Writing compressed input through a decompressing stream leaves the inflated bytes in
        /// outStream.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            try
            {
                using (MemoryStream outStream = new MemoryStream())
                {
                    using (ZlibStream decompressor = new ZlibStream(outStream, CompressionMode.Decompress, CompressionLevel.Default))
                    {
                        decompressor.Write(data, 0, data.Length);
                    }
                    return outStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                long n = DateTime.Now.Ticks;
                // Failures are logged under the same file-name patterns Compress uses.
                File.WriteAllText(string.Format("ZlibCompressException_{0}.log", n), ex.ToString());
                File.WriteAllBytes(string.Format("ZlibCompressExceptionData_{0}.log", n), data);
            }
            return null;
        }
	}
}
