using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ionic.Zip
{
    /// <summary>
    /// Reads, changes and writes a zip archive. The archive's bytes are read into memory when it is
    /// opened, so a Save may write over the file it was read from, and the same ZipFile goes on
    /// working after a Save.
    /// </summary>
    public partial class ZipFile
    {
        private readonly OrderedDictionary<string, ZipEntry> _entries = new OrderedDictionary<string, ZipEntry>();
        internal readonly Encoding _encoding;
        private string _name;

        static ZipFile()
        {
            // Code pages (437, 852, 1250, 1252 ...) are found only once this provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Opens the archive fileName; where none exists, makes a new one that Save() writes there.
        /// </summary>
        public ZipFile(string fileName)
            : this(fileName, null)
        {
        }

        /// <summary>
        /// Makes a new archive whose names are written in the given encoding.
        /// </summary>
        public ZipFile(Encoding encoding)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// Opens the archive fileName, reading the names that have no UTF-8 flag in the given
        /// encoding (IBM437 when null).
        /// </summary>
        public ZipFile(string fileName, Encoding encoding)
        {
            _encoding = encoding ?? Encoding.GetEncoding(437);
            _name = fileName;
            if (File.Exists(fileName))
            {
                Read(File.ReadAllBytes(fileName));
            }
        }

        public Zip64Option UseZip64WhenSaving { get; set; }

        /// <summary>
        /// CompressionLevel, Encryption and Password apply to the entries added after they are set.
        /// </summary>
        public Ionic.Zlib.CompressionLevel CompressionLevel { get; set; }

        public EncryptionAlgorithm Encryption { get; set; }

        public string Password { get; set; }

        public ICollection<ZipEntry> Entries
        {
            get { return _entries.Values; }
        }

        /// <summary>
        /// The entry of that name, with "\" read as "/", or null.
        /// </summary>
        public ZipEntry this[string fileName]
        {
            get
            {
                ZipEntry e;
                return _entries.TryGetValue(fileName.Replace('\\', '/'), out e) ? e : null;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<ZipEntry>)this).GetEnumerator();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Adds a file under its own disk folder, with the root dropped.
        /// </summary>
        public ZipEntry AddFile(string fileName)
        {
            string dir = Path.GetDirectoryName(fileName) ?? string.Empty;
            return AddFile(fileName, dir.Substring(Path.GetPathRoot(dir).Length));
        }

        /// <summary>
        /// Adds a file under directoryPathInArchive; "/", "." or "" mean the root.
        /// </summary>
        public ZipEntry AddFile(string fileName, string directoryPathInArchive)
        {
            return Add(PathInArchive(directoryPathInArchive) + Path.GetFileName(fileName), File.ReadAllBytes(fileName),
                File.GetLastWriteTime(fileName), File.GetCreationTime(fileName));
        }

        public void AddFiles(IEnumerable<string> fileNames, string directoryPathInArchive)
        {
            foreach (string fileName in fileNames)
            {
                AddFile(fileName, directoryPathInArchive);
            }
        }

        public ZipEntry AddEntry(string entryName, byte[] byteContent)
        {
            return Add(entryName, byteContent, DateTime.Now, DateTime.Now);
        }

        /// <summary>
        /// Adds a folder with all in it: a folder entry for each folder, and the files under it.
        /// </summary>
        public void AddDirectory(string directoryName, string directoryPathInArchive)
        {
            string prefix = PathInArchive(directoryPathInArchive);
            if (prefix.Length > 0)
            {
                Add(prefix, new byte[0], Directory.GetLastWriteTime(directoryName), Directory.GetCreationTime(directoryName));
            }
            foreach (string file in Directory.GetFiles(directoryName))
            {
                AddFile(file, prefix);
            }
            foreach (string dir in Directory.GetDirectories(directoryName))
            {
                AddDirectory(dir, prefix + Path.GetFileName(dir));
            }
        }

        /// <summary>
        /// Adds the files whose names match the wildcard selectionCriteria ("*.txt"); with
        /// recurseDirectories, also those of subfolders, named by their path below directoryOnDisk.
        /// </summary>
        public void AddSelectedFiles(string selectionCriteria, string directoryOnDisk, string directoryPathInArchive, bool recurseDirectories)
        {
            foreach (string file in Directory.GetFiles(directoryOnDisk, selectionCriteria,
                recurseDirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                AddFile(file, PathInArchive(directoryPathInArchive) + Path.GetDirectoryName(Path.GetRelativePath(directoryOnDisk, file)));
            }
        }

        public void RemoveEntry(ZipEntry entry)
        {
            _entries.Remove(entry.FileName);
        }

        public void RemoveEntries(ICollection<ZipEntry> entriesToRemove)
        {
            foreach (ZipEntry entry in entriesToRemove)
            {
                RemoveEntry(entry);
            }
        }

        /// <summary>
        /// Writes every entry to disk under path, making its folders.
        /// </summary>
        public void ExtractAll(string path, ExtractExistingFileAction extractExistingFile)
        {
            foreach (ZipEntry e in _entries.Values)
            {
                string target = Path.Combine(path, e.FileName);
                if (e.IsDirectory)
                {
                    Directory.CreateDirectory(target);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (FileStream fs = File.Create(target))
                {
                    e.Extract(fs);
                }
            }
        }

        public void Save(string fileName)
        {
            _name = fileName;
            Save();
        }

        /// <summary>
        /// Writes the archive: the local records with their data, the central directory, and the
        /// end records, with zip64 ones only where the classic fields overflow.
        /// </summary>
        public void Save()
        {
            var archive = new MemoryStream();
            var central = new BinaryWriter(new MemoryStream());
            foreach (ZipEntry e in _entries.Values)
            {
                e.Write(archive, central, _encoding);
            }
            long count = _entries.Count, offset = archive.Position, size = central.BaseStream.Length;
            central.BaseStream.Position = 0;
            central.BaseStream.CopyTo(archive);
            var w = new BinaryWriter(archive);
            if (count >= 0xFFFF || offset >= 0xFFFFFFFF || size >= 0xFFFFFFFF)
            {
                long zip64End = archive.Position;
                w.Write(0x06064b50);
                w.Write(44L);
                w.Write((ushort)45);
                w.Write((ushort)45);
                w.Write(0L);
                w.Write(count);
                w.Write(count);
                w.Write(size);
                w.Write(offset);
                w.Write(0x07064b50);
                w.Write(0);
                w.Write(zip64End);
                w.Write(1);
            }
            w.Write(0x06054b50);
            w.Write(0);
            w.Write((ushort)Math.Min(count, 0xFFFF));
            w.Write((ushort)Math.Min(count, 0xFFFF));
            w.Write((uint)Math.Min(size, 0xFFFFFFFF));
            w.Write((uint)Math.Min(offset, 0xFFFFFFFF));
            w.Write((ushort)0);
            File.WriteAllBytes(_name, archive.ToArray());
        }

        internal void Rename(ZipEntry entry, string newName)
        {
            _entries.SetAt(_entries.IndexOf(entry.FileName), newName, entry);
        }

        private ZipEntry Add(string entryName, byte[] content, DateTime modified, DateTime created)
        {
            var e = new ZipEntry(this, entryName.Replace('\\', '/'), content, modified, created);
            _entries.Add(e.FileName, e);
            return e;
        }

        /// <summary>
        /// "" for the root, else the folder with one "/" at its end.
        /// </summary>
        private static string PathInArchive(string directoryPathInArchive)
        {
            string dir = (directoryPathInArchive ?? string.Empty).Replace('\\', '/').Trim('/');
            return dir.Length == 0 || dir == "." ? string.Empty : dir + "/";
        }

        private void Read(byte[] data)
        {
            int end = data.Length - 22;
            while (end >= 0 && BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(end)) != 0x06054b50)
            {
                end--;
            }
            if (end < 0)
            {
                throw new InvalidDataException(string.Format("{0} is not a zip file", _name));
            }
            long count = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(end + 10));
            long offset = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(end + 16));
            if (count == 0xFFFF || offset == 0xFFFFFFFF)
            {
                // The zip64 locator stands just before the end record and points at the zip64 end record.
                int zip64End = checked((int)BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(end - 12)));
                count = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(zip64End + 32));
                offset = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(zip64End + 48));
            }
            int p = checked((int)offset);
            for (long i = 0; i < count; i++)
            {
                var e = new ZipEntry(this, data, ref p);
                _entries.Add(e.FileName, e);
            }
        }
    }
}
