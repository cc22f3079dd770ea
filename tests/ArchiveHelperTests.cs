/*
 * Builds one sample archive for each test and checks ArchiveHelper against it. The archive is read
 * back through Ionic ZipFile, and in one case through System.IO.Compression. The tests cover
 * packing, appending, replacing, extracting, searching and removing entries. They show that
 * backslashes in internal paths become forward slashes, and that a leading slash is dropped.
 * Folder arguments match only from the archive root. The methods that take an open ZipFile leave
 * saving to the caller.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Xunit;
using ZipFile = Ionic.Zip.ZipFile;

public class ArchiveHelperTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test works on its own temp folder and
    /// its own freshly built archive, and may change it freely.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly string _zip;

    /// <summary>
    /// Packs a folder with subfolders, a non-ASCII name and an empty file:
    /// top.txt, docs/a.xml, docs/sub/zażółć.txt, docs/sub/empty.bin.
    /// </summary>
    public ArchiveHelperTests()
    {
        string input = Path.Combine(_dir, "in");
        Directory.CreateDirectory(Path.Combine(input, "docs", "sub"));
        File.WriteAllText(Path.Combine(input, "top.txt"), "top");
        File.WriteAllText(Path.Combine(input, "docs", "a.xml"), "<a/>");
        File.WriteAllText(Path.Combine(input, "docs", "sub", "zażółć.txt"), "polish");
        File.WriteAllBytes(Path.Combine(input, "docs", "sub", "empty.bin"), new byte[0]);
        _zip = Path.Combine(_dir, "a.zip");
        // With true, subfolders are packed along with their own directory entries, which is why
        // "docs/" and "docs/sub/" show up in the names at 233.
        ArchiveHelper.CreateArchive(_zip, input, true);
    }

    /// <summary>
    /// GetFileData returns raw bytes; the sample files were written as UTF-8, so decoding them that
    /// way gives the text back.
    /// </summary>
    private string Text(string internalPath)
    {
        return Encoding.UTF8.GetString(ArchiveHelper.GetFileData(_zip, internalPath));
    }

    private string[] Names()
    {
        using (var zip = new ZipFile(_zip))
        {
            // Sorting by ordinal makes the expected arrays independent of the order entries sit in
            // the archive and of the current culture.
            return zip.Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }

    [Fact]
    public void CreateArchivePacksSubfoldersAndTopFilesOrMakesAnEmptyOne()
    {
        Assert.Equal(new[] { "docs/", "docs/a.xml", "docs/sub/", "docs/sub/empty.bin", "docs/sub/zażółć.txt", "top.txt" }, Names());
        string empty = Path.Combine(_dir, "empty.zip");
        // The overload without a source folder writes an archive that has no entries at all.
        ArchiveHelper.CreateArchive(empty, false);
        using (var zip = new ZipFile(empty))
        {
            Assert.Empty(zip.Entries);
        }
    }

    [Fact]
    public void AppendFileFromDiskStoresItUnderTheInternalPathWithItsComment()
    {
        // The backslash path is stored as "x/y/renamed.txt", and the comment is attached to that
        // entry.
        ArchiveHelper.AppendFile(_zip, "x\\y\\renamed.txt", Path.Combine(_dir, "in", "top.txt"), "a comment", true);
        using (var zip = new ZipFile(_zip))
        {
            Assert.Equal("a comment", zip["x/y/renamed.txt"].Comment);
        }
        Assert.Equal("top", Text("x/y/renamed.txt"));
        // "/top.txt" loses its leading slash and replaces the existing top.txt, so the name list
        // grows only by the renamed entry.
        ArchiveHelper.AppendFile(_zip, "/top.txt", Path.Combine(_dir, "in", "top.txt"));
        Assert.Equal(new[] { "docs/", "docs/a.xml", "docs/sub/", "docs/sub/empty.bin", "docs/sub/zażółć.txt", "top.txt", "x/y/renamed.txt" }, Names());
    }

    [Fact]
    public void AppendBytesReplacingAnEntryKeepsItsCreationTimeAfterAReopen()
    {
        // Replacing "b.txt" must keep the creation time of the first write, both through the
        // path-based AppendFile and through AddEntry on an open ZipFile. Reopening checks that the
        // saved value survives.
        ArchiveHelper.AppendFile(_zip, "b.txt", Encoding.UTF8.GetBytes("one"), true);
        DateTime created;
        using (var zip = new ZipFile(_zip))
        {
            created = zip["b.txt"].CreationTime;
        }
        ArchiveHelper.AppendFile(_zip, "b.txt", Encoding.UTF8.GetBytes("two"), "second", true);
        using (var zip = new ZipFile(_zip))
        {
            Assert.Equal(created, zip["b.txt"].CreationTime);
            // AddEntry only changes the open ZipFile, so Save at 270 is what puts "three" on disk.
            ArchiveHelper.AddEntry(zip, "b.txt", Encoding.UTF8.GetBytes("three"), null);
            Assert.Equal(created, zip["b.txt"].CreationTime);
            zip.Save();
        }
        Assert.Equal("three", Text("b.txt"));
    }

    [Fact]
    public void ExtractArchiveWritesEveryEntry()
    {
        string target = Path.Combine(_dir, "out");
        ArchiveHelper.ExtractArchive(_zip, target);
        Assert.Equal("polish", File.ReadAllText(Path.Combine(target, "docs", "sub", "zażółć.txt")));
        Assert.Equal(0, new FileInfo(Path.Combine(target, "docs", "sub", "empty.bin")).Length);
        Assert.Equal("top", File.ReadAllText(Path.Combine(target, "top.txt")));
    }

    [Fact]
    public void ExtractArchiveOfAnInternalFolderKeepsItsSubfolders()
    {
        string target = Path.Combine(_dir, "out");
        // Extracting the internal folder "docs" writes its contents relative to that folder: a.xml
        // lands directly in the target, and top.txt is left out.
        ArchiveHelper.ExtractArchive(_zip, target, "docs");
        Assert.Equal("polish", File.ReadAllText(Path.Combine(target, "sub", "zażółć.txt")));
        Assert.Equal("<a/>", File.ReadAllText(Path.Combine(target, "a.xml")));
        Assert.False(File.Exists(Path.Combine(target, "top.txt")));
        string none = Path.Combine(_dir, "none");
        // "sub" is not a folder at the archive root, so nothing is extracted. The target folder is
        // still created, because GetFileSystemEntries would throw if it were missing.
        ArchiveHelper.ExtractArchive(_zip, none, "sub");
        Assert.Empty(Directory.GetFileSystemEntries(none));
    }

    [Fact]
    public void ExtractEntryWritesOneEntryFlat()
    {
        // ExtractEntry drops the entry's internal folders and returns the full path of the file it
        // wrote.
        string path = ArchiveHelper.ExtractEntry(_zip, Path.Combine(_dir, "one"), "docs/sub/zażółć.txt");
        Assert.Equal(Path.Combine(_dir, "one", "zażółć.txt"), path);
        Assert.Equal("polish", File.ReadAllText(path));
    }

    [Fact]
    public void GetFileDataFindsANameWrittenInALegacyCodePage()
    {
        // The provider has to be registered before code page 1250 can be requested on .NET Core.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        using (var zip = new ZipFile(Encoding.GetEncoding(1250)))
        {
            zip.AddEntry("łódź.txt", Encoding.UTF8.GetBytes("1250"));
            zip.Save(_zip);
        }
        using (var zip = new ZipFile(_zip))
        {
            // A plain ZipFile opened with its default encoding does not match the name, yet
            // GetFileData at 319 still finds the entry.
            Assert.Null(zip["łódź.txt"]);
        }
        Assert.Equal("1250", Text("łódź.txt"));
    }

    [Fact]
    public void GetFilesReadsTheEntriesUnderAPathWithAnExtension()
    {
        // The extension is matched without regard to case and with or without its leading dot:
        // "XML" finds a.xml, and ".txt" works below.
        var items = ArchiveHelper.GetFiles(_zip, "docs", "XML").ToArray();
        Assert.Equal("docs/a.xml", Assert.Single(items).FileName);
        Assert.Equal("<a/>", Encoding.UTF8.GetString(items[0].FileData));
        // The filter keeps only top-level names, so this check holds whether or not the null path
        // also returns deeper entries.
        Assert.Equal(new[] { "top.txt" }, ArchiveHelper.GetFiles(_zip, null, ".txt").Select(i => i.FileName).Where(n => !n.Contains("/")));
    }

    [Fact]
    public void RemoveFileTakesOutOneEntry()
    {
        // RemoveFile returns true when it took an entry out, and false when no entry matched. The
        // second call finds nothing to remove.
        Assert.True(ArchiveHelper.RemoveFile(_zip, "docs\\a.xml"));
        Assert.False(ArchiveHelper.RemoveFile(_zip, "docs/a.xml"));
        using (var zip = new ZipFile(_zip))
        {
            // The overload for an open ZipFile does not save, so the change needs the Save call
            // after it.
            Assert.True(ArchiveHelper.RemoveFile(zip, "top.txt"));
            zip.Save();
        }
        Assert.Equal(new[] { "docs/", "docs/sub/", "docs/sub/empty.bin", "docs/sub/zażółć.txt" }, Names());
    }

    [Fact]
    public void RemoveDirectoryTakesOutAFolderAndAllInIt()
    {
        // "sub" is not a root path, so all six entries remain; "docs/sub" then removes the folder
        // entry and everything under it.
        ArchiveHelper.RemoveDirectory(_zip, "sub");
        Assert.Equal(6, Names().Length);
        ArchiveHelper.RemoveDirectory(_zip, "docs/sub");
        Assert.Equal(new[] { "docs/", "docs/a.xml", "top.txt" }, Names());
        using (var zip = new ZipFile(_zip))
        {
            ArchiveHelper.RemoveDirectory(zip, "docs");
            zip.Save();
        }
        Assert.Equal(new[] { "top.txt" }, Names());
    }

    [Fact]
    public void FileAndDirectoryExistAnswerForWhatIsInTheArchive()
    {
        Assert.True(ArchiveHelper.FileExists(_zip, "docs\\sub\\zażółć.txt"));
        Assert.False(ArchiveHelper.FileExists(_zip, "docs/none.txt"));
        Assert.True(ArchiveHelper.DirectoryExists(_zip, "docs\\sub"));
        Assert.False(ArchiveHelper.DirectoryExists(_zip, "doc"));
        string notZip = Path.Combine(_dir, "in", "top.txt");
        // A file that is not a zip archive gives false here, whereas a missing archive at 386
        // throws.
        Assert.False(ArchiveHelper.FileExists(notZip, "top.txt"));
    }

    [Fact]
    public void FindFindPatternAndGetFilesFromPathListNames()
    {
        // Find matches a plain substring of the entry name, while FindPattern takes a regular
        // expression.
        Assert.Equal(new[] { "docs/sub/zażółć.txt" }, ArchiveHelper.Find(_zip, "żół"));
        Assert.Equal(new[] { "docs/sub/empty.bin" }, ArchiveHelper.FindPattern(_zip, @"\.bin$"));
        // GetFilesFromPath lists the folder's own entry and everything below it, in no fixed
        // order. A null path gives only top-level files, not "docs/".
        Assert.Equal(new[] { "docs/sub/", "docs/sub/empty.bin", "docs/sub/zażółć.txt" }, ArchiveHelper.GetFilesFromPath(_zip, "docs\\sub").OrderBy(n => n, StringComparer.Ordinal));
        Assert.Equal(new[] { "top.txt" }, ArchiveHelper.GetFilesFromPath(_zip, null));
    }

    [Fact]
    public void HarmlessMistakesThrowAsWritten()
    {
        Assert.Throws<FileNotFoundException>(() => ArchiveHelper.AppendFile(_zip, "a.txt", Path.Combine(_dir, "none.txt")));
        Assert.Throws<DirectoryNotFoundException>(() => ArchiveHelper.CreateArchive(_zip, Path.Combine(_dir, "none"), true));
        // An empty internal path is rejected with ArgumentNullException, not ArgumentException.
        Assert.Throws<ArgumentNullException>(() => ArchiveHelper.GetFileData(_zip, ""));
        // Assert.Throws needs the exact type, so empty data must raise the base Exception itself.
        Assert.Throws<Exception>(() => ArchiveHelper.AppendFile(_zip, "a.txt", new byte[0]));
        Assert.Throws<FileNotFoundException>(() => ArchiveHelper.DirectoryExists(Path.Combine(_dir, "none.zip"), "docs"));
    }

    [Fact]
    public void UntouchedEntriesOfAnotherWriterAreCopiedRaw()
    {
        File.Delete(_zip);
        // System.IO.Compression writes this entry uncompressed, to show what happens to entries
        // made by another writer.
        using (var archive = System.IO.Compression.ZipFile.Open(_zip, ZipArchiveMode.Create))
        {
            var entry = archive.CreateEntry("stored.txt", CompressionLevel.NoCompression);
            using (var s = entry.Open())
            {
                s.Write(Encoding.ASCII.GetBytes("stored stored stored stored"));
            }
        }
        ArchiveHelper.AppendFile(_zip, "new.txt", Encoding.ASCII.GetBytes("new"), true);
        using (var archive = System.IO.Compression.ZipFile.OpenRead(_zip))
        {
            var stored = archive.GetEntry("stored.txt");
            // Length equal to CompressedLength proves the untouched entry is still stored after
            // the append, rather than recompressed.
            Assert.Equal(stored.Length, stored.CompressedLength);
        }
        Assert.Equal("stored stored stored stored", Text("stored.txt"));
    }
}
