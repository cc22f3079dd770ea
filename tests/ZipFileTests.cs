/*
 * Checks Ionic ZipFile behaviour that the helpers rely on: entry order, how names are encoded,
 * Zip64 records and CRC checking. Some results are confirmed by reading raw bytes in ZIP format.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Xunit;

public class ZipFileTests
{
    private readonly string _zip = Path.Combine(Directory.CreateTempSubdirectory().FullName, "a.zip");

    [Fact]
    public void EntriesAreWalkedInArchiveOrderByForeachAndLinq()
    {
        using (var zip = new ZipFile(_zip))
        {
            zip.AddEntry("b.txt", new byte[] { 1 });
            zip.AddEntry("a/c.txt", new byte[] { 2 });
            zip.Save();
        }
        using (var zip = new ZipFile(_zip))
        {
            var names = new System.Collections.Generic.List<string>();
            // Both foreach and LINQ return entries in the order they were added, not sorted by
            // name.
            foreach (ZipEntry e in zip)
            {
                names.Add(e.FileName);
            }
            Assert.Equal(new[] { "b.txt", "a/c.txt" }, names);
            Assert.Equal("a/c.txt", zip.Where(e => e.FileName.StartsWith("a/")).Single().FileName);
        }
    }

    [Fact]
    public void NamesGoInTheArchiveEncodingWhereItHoldsThemElseInUtf8()
    {
        using (var zip = new ZipFile(_zip))
        {
            // "café" fits IBM437, so it is stored without the UTF-8 flag. "zażółć" does not fit,
            // so it falls back to UTF-8.
            zip.AddEntry("café.txt", new byte[] { 1 });
            zip.AddEntry("zażółć.txt", new byte[] { 2 });
            zip.Save();
        }
        byte[] data = File.ReadAllBytes(_zip);
        // The first local record: flags at 6, name at 30; é is 0x82 in IBM437.
        Assert.Equal(0, BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(6)) & 0x800);
        // Byte 30 + 3 is the fourth character of the first name, "é".
        Assert.Equal(0x82, data[30 + 3]);
        using (var zip = new ZipFile(_zip))
        {
            Assert.Equal(437, zip["café.txt"].ActualEncoding.CodePage);
            Assert.Equal(Encoding.UTF8, zip["zażółć.txt"].ActualEncoding);
        }
    }

    [Fact]
    public void Zip64RecordsAreWrittenWhenTheEntryCountPassesTheClassicLimit()
    {
        using (var zip = new ZipFile(_zip))
        {
            // 65536 entries is one more than the 16-bit count field of the classic end record can
            // hold. The archive therefore needs Zip64 records, and the framework reader at 526
            // must count them too.
            for (int i = 0; i < 65536; i++)
            {
                zip.AddEntry("e" + i, new byte[0]);
            }
            zip.Save();
        }
        using (var zip = new ZipFile(_zip))
        {
            Assert.Equal(65536, zip.Entries.Count);
        }
        using (var archive = System.IO.Compression.ZipFile.OpenRead(_zip))
        {
            Assert.Equal(65536, archive.Entries.Count);
        }
    }

    [Fact]
    public void ExtractThrowsOnACrcMismatch()
    {
        using (var zip = new ZipFile(_zip))
        {
            zip.AddEntry("a.txt", Encoding.ASCII.GetBytes("some text"));
            zip.Save();
        }
        byte[] data = File.ReadAllBytes(_zip);
        // With no archive comment, the end record is the last 22 bytes, and its offset 12 holds
        // the central directory size. Subtracting that size gives the start of the single entry's
        // central header, whose byte 16 begins its CRC-32.
        int central = data.Length - 22 - (int)BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(data.Length - 22 + 12));
        data[central + 16] ^= 0xFF;
        File.WriteAllBytes(_zip, data);
        using (var zip = new ZipFile(_zip))
        {
            // The archive still opens, but extracting compares the data with the changed CRC and
            // throws InvalidDataException.
            Assert.Throws<InvalidDataException>(() => zip["a.txt"].Extract(new MemoryStream()));
        }
    }
}
