using System;
using System.IO;

namespace Ionic.Zlib
{
    public enum CompressionMode
    {
        Compress,
        Decompress,
    }

    public enum CompressionLevel
    {
        Default,
        BestCompression,
    }

    /// <summary>
    /// Writes data in the zlib format (RFC 1950). In Compress mode the bytes written go out
    /// compressed to the given stream; in Decompress mode the zlib bytes written go out inflated.
    /// Disposing finishes the data and closes the given stream.
    /// </summary>
    public class ZlibStream : IDisposable
    {
        private readonly Stream _output;
        private readonly System.IO.Compression.ZLibStream _compressor;
        private readonly MemoryStream _compressed;

        public ZlibStream(Stream stream, CompressionMode mode, CompressionLevel level)
        {
            _output = stream;
            if (mode == CompressionMode.Compress)
            {
                _compressor = new System.IO.Compression.ZLibStream(stream, level == CompressionLevel.BestCompression
                    ? System.IO.Compression.CompressionLevel.SmallestSize
                    : System.IO.Compression.CompressionLevel.Optimal);
            }
            else
            {
                _compressed = new MemoryStream();
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (_compressor != null)
                _compressor.Write(buffer, offset, count);
            else
                _compressed.Write(buffer, offset, count);
        }

        public void Dispose()
        {
            if (_compressor != null)
            {
                _compressor.Dispose();
                return;
            }
            _compressed.Position = 0;
            try
            {
                using (var inflater = new System.IO.Compression.ZLibStream(_compressed, System.IO.Compression.CompressionMode.Decompress))
                {
                    inflater.CopyTo(_output);
                }
            }
            finally
            {
                _output.Dispose();
            }
        }
    }
}
