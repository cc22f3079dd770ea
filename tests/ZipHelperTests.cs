/*
 * Checks ZipHelper's AES password archives: choosing files by pattern or by list, the
 * empty-password case, wrong passwords, and reading after ArchiveHelper appends a plain file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zip;
using Xunit;

public class ZipHelperTests
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly string _zip;

    /// <summary>
    /// bom.txt is UTF-8 with a byte-order mark, sub/cp.txt is code page 1252 text.
    /// </summary>
    public ZipHelperTests()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "in", "sub"));
        // Content read back as "zażółć" shows that ExtractWithPassword decodes the text and drops
        // the byte-order mark.
        File.WriteAllBytes(Path.Combine(_dir, "in", "bom.txt"), Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes("zażółć")).ToArray());
        File.WriteAllBytes(Path.Combine(_dir, "in", "sub", "cp.txt"), new byte[] { (byte)'c', (byte)'a', (byte)'f', 0xE9 });
        // skip.bin does not match "*.txt", so it must never appear in the results.
        File.WriteAllText(Path.Combine(_dir, "in", "sub", "skip.bin"), "x");
        _zip = Path.Combine(_dir, "a.zip");
    }

    private string[] Read(string password)
    {
        // Each entry becomes "name=content", with folder paths kept, and is sorted by ordinal for
        // a stable comparison.
        return ZipHelper.ExtractWithPassword(_zip, password).Select(f => f.FileName + "=" + f.Content).OrderBy(s => s, StringComparer.Ordinal).ToArray();
    }

    [Fact]
    public void CompressWithPasswordOfASelectionWritesAes256ThatExtractWithPasswordReads()
    {
        // true includes subfolders. The false call at 587 leaves only bom.txt, which also shows
        // that the archive is rewritten rather than added to.
        ZipHelper.CompressWithPassword("*.txt", Path.Combine(_dir, "in"), _zip, "sekret", true);
        Assert.Equal(new[] { "bom.txt=zażółć", "sub/cp.txt=café" }, Read("sekret"));
        // Compression method 99 in the first local record.
        Assert.Equal(99, File.ReadAllBytes(_zip)[8]);

        ZipHelper.CompressWithPassword("*.txt", Path.Combine(_dir, "in"), _zip, "sekret", false);
        Assert.Equal(new[] { "bom.txt=zażółć" }, Read("sekret"));
    }

    [Fact]
    public void CompressWithPasswordOfFileNamesWithAnEmptyPasswordGivesAPlainArchive()
    {
        // With an empty password, the framework reader can open the result. The entry is named
        // "cp.txt", without its source folders.
        ZipHelper.CompressWithPassword(new[] { Path.Combine(_dir, "in", "sub", "cp.txt") }, _zip, "");
        using (var archive = System.IO.Compression.ZipFile.OpenRead(_zip))
        {
            Assert.Equal("cp.txt", archive.Entries.Single().FullName);
        }
        ZipHelper.CompressWithPassword(new[] { Path.Combine(_dir, "in", "sub", "cp.txt") }, _zip, "sekret");
        Assert.Equal(new[] { "cp.txt=café" }, Read("sekret"));
    }

    [Fact]
    public void AWrongPasswordThrowsWhenItsEntryIsReached()
    {
        ZipHelper.CompressWithPassword(new[] { Path.Combine(_dir, "in", "bom.txt") }, _zip, "sekret");
        // The call itself does not throw: the wrong password only fails while the results are
        // enumerated.
        var files = ZipHelper.ExtractWithPassword(_zip, "wrong");
        Assert.Throws<CryptographicException>(() => files.ToArray());
    }

    [Fact]
    public void AnUntouchedAesEntryStillReadsAfterAPlainFileIsAppended()
    {
        ZipHelper.CompressWithPassword(new[] { Path.Combine(_dir, "in", "bom.txt") }, _zip, "sekret");
        // AppendFile rewrites the archive, yet the AES entry still decrypts, and the plain entry
        // is read through the same password call.
        ArchiveHelper.AppendFile(_zip, "plain.txt", Path.Combine(_dir, "in", "sub", "cp.txt"));
        Assert.Equal(new[] { "bom.txt=zażółć", "plain.txt=café" }, Read("sekret"));
    }
}
