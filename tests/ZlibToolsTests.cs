/*
 * Checks that ZlibTools writes standard zlib data, reads it back, and on bad input returns null
 * and writes log files.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zlib;
using Xunit;

public class ZlibToolsTests
{
    [Fact]
    public void CompressGivesZlibDataThatTheFrameworkInflates()
    {
        byte[] text = Encoding.UTF8.GetBytes("zlib zlib zlib zlib zażółć");
        byte[] packed = ZlibTools.Compress(text);

        // 0x78 is the first zlib header byte for deflate with a 32 KiB window; ZLibStream then
        // inflates the data.
        Assert.Equal(0x78, packed[0]);
        using (var inflater = new System.IO.Compression.ZLibStream(new MemoryStream(packed), System.IO.Compression.CompressionMode.Decompress))
        using (var result = new MemoryStream())
        {
            inflater.CopyTo(result);
            Assert.Equal(text, result.ToArray());
        }
    }

    [Fact]
    public void DecompressGivesTheTextBack()
    {
        byte[] text = Encoding.UTF8.GetBytes("round trip through zlib");
        Assert.Equal(text, ZlibTools.Decompress(ZlibTools.Compress(text)));
    }

    [Fact]
    public void DecompressOfBadDataGivesNullAndWritesTwoLogs()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string old = Environment.CurrentDirectory;
        // The log files go to the current directory, so the test points it at a temp folder and
        // restores it in finally.
        Environment.CurrentDirectory = dir;
        try
        {
            // Bad input gives null instead of an exception. One log records the exception, and the
            // other holds the input bytes unchanged.
            Assert.Null(ZlibTools.Decompress(Encoding.ASCII.GetBytes("not zlib data")));
            Assert.Single(Directory.GetFiles(dir, "ZlibCompressException_*.log"));
            Assert.Equal("not zlib data", File.ReadAllText(Directory.GetFiles(dir, "ZlibCompressExceptionData_*.log")[0]));
        }
        finally
        {
            Environment.CurrentDirectory = old;
        }
    }
}
