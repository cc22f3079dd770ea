using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Hashing;
using System.Text;

namespace Ionic.Zip
{
    /// <summary>
    /// One entry of a ZipFile: its name, times and comment, and its data as the archive stores it.
    /// Entries read from a file keep their stored bytes, so a Save copies them as they are.
    /// </summary>
    public class ZipEntry
    {
        private readonly ZipFile _zip;
        private string _fileName;
        private readonly byte[] _source;
        private readonly int _dataOffset;
        private readonly long _compressedSize;
        private readonly long _uncompressedSize;
        private readonly uint _crc;
        private readonly ushort _method;
        private readonly ushort _flags;
        private readonly ushort _versionMadeBy = 20;
        private readonly uint _externalAttributes;
        // Extra fields kept as read; zip64 and NTFS times are written anew from the properties.
        private readonly byte[] _extra = new byte[0];

        /// <summary>
        /// A new entry, deflated at the archive's CompressionLevel, and encrypted with WinZip
        /// AES-256 where the archive's Encryption asks for it and a password is set.
        /// </summary>
        internal ZipEntry(ZipFile zip, string fileName, byte[] content, DateTime modified, DateTime created)
        {
            _zip = zip;
            _fileName = fileName;
            LastModified = ModifiedTime = modified;
            CreationTime = created;
            _uncompressedSize = content.Length;
            _crc = Crc32.HashToUInt32(content);
            _source = content;
            if (IsDirectory)
            {
                _externalAttributes = 0x10;
            }
            else
            {
                var deflated = new MemoryStream();
                using (var deflater = new System.IO.Compression.DeflateStream(deflated, zip.CompressionLevel == Ionic.Zlib.CompressionLevel.BestCompression
                    ? System.IO.Compression.CompressionLevel.SmallestSize
                    : System.IO.Compression.CompressionLevel.Optimal))
                {
                    deflater.Write(content, 0, content.Length);
                }
                _source = deflated.ToArray();
                _method = 8;
                if (zip.Encryption == EncryptionAlgorithm.WinZipAes256 && !string.IsNullOrEmpty(zip.Password))
                {
                    _source = WinZipAes.Encrypt(_source, zip.Password);
                    _method = 99;
                    _flags = 1;
                    _crc = 0;
                    _extra = WinZipAes.ExtraField;
                }
            }
            _compressedSize = _source.Length;
        }

        /// <summary>
        /// An entry read from the central directory record at p, which is moved past it.
        /// </summary>
        internal ZipEntry(ZipFile zip, byte[] data, ref int p)
        {
            if (U32(data, p) != 0x02014b50)
            {
                throw new InvalidDataException("Bad central directory record");
            }
            _zip = zip;
            _source = data;
            _versionMadeBy = U16(data, p + 4);
            _flags = U16(data, p + 8);
            _method = U16(data, p + 10);
            LastModified = ModifiedTime = CreationTime = FromDosTime(U32(data, p + 12));
            _crc = U32(data, p + 16);
            _compressedSize = U32(data, p + 20);
            _uncompressedSize = U32(data, p + 24);
            int nameLength = U16(data, p + 28), extraLength = U16(data, p + 30), commentLength = U16(data, p + 32);
            _externalAttributes = U32(data, p + 38);
            long offset = U32(data, p + 42);
            // General-purpose bit 11 marks a UTF-8 name; other names are in the archive's encoding.
            ActualEncoding = (_flags & 0x800) != 0 ? Encoding.UTF8 : zip._encoding;
            _fileName = ActualEncoding.GetString(data, p + 46, nameLength);
            if (commentLength > 0)
            {
                Comment = ActualEncoding.GetString(data, p + 46 + nameLength + extraLength, commentLength);
            }
            var kept = new MemoryStream();
            for (int x = p + 46 + nameLength, end = x + extraLength; x + 4 <= end; x += 4 + U16(data, x + 2))
            {
                int id = U16(data, x), q = x + 4;
                if (id == 0x0001)
                {
                    // Zip64: the values whose classic fields are full, in this order.
                    if (_uncompressedSize == uint.MaxValue) { _uncompressedSize = (long)U64(data, q); q += 8; }
                    if (_compressedSize == uint.MaxValue) { _compressedSize = (long)U64(data, q); q += 8; }
                    if (offset == uint.MaxValue) { offset = (long)U64(data, q); }
                }
                else if (id == 0x000A)
                {
                    // NTFS: 4 reserved bytes, tag 1 of 24 bytes: modified, accessed, created.
                    ModifiedTime = DateTime.FromFileTime((long)U64(data, q + 8));
                    CreationTime = DateTime.FromFileTime((long)U64(data, q + 24));
                }
                else
                {
                    kept.Write(data, x, 4 + U16(data, x + 2));
                }
            }
            _extra = kept.ToArray();
            _dataOffset = checked((int)(offset + 30 + U16(data, (int)offset + 26) + U16(data, (int)offset + 28)));
            p += 46 + nameLength + extraLength + commentLength;
        }

        /// <summary>
        /// Setting it renames the entry, and the archive finds it under the new name.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _zip.Rename(this, value);
                _fileName = value;
            }
        }

        public string Comment { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime ModifiedTime { get; set; }

        /// <summary>
        /// The DOS time of the entry's header.
        /// </summary>
        public DateTime LastModified { get; set; }

        public bool IsDirectory
        {
            get { return _fileName.EndsWith("/"); }
        }

        /// <summary>
        /// The encoding the name was read with; null for an entry not read from a file.
        /// </summary>
        public Encoding ActualEncoding { get; private set; }

        public void Extract(Stream stream)
        {
            ExtractWithPassword(stream, null);
        }

        /// <summary>
        /// Writes the entry's content to stream, after checking its CRC-32 (AE-2 entries have none:
        /// their HMAC is checked). The password opens WinZip AES entries; plain ones ignore it.
        /// </summary>
        public void ExtractWithPassword(Stream stream, string password)
        {
            var data = new MemoryStream(_source, _dataOffset, checked((int)_compressedSize));
            var content = new MemoryStream();
            ushort method = _method;
            if (_method == 99)
            {
                int x = 0;
                while (U16(_extra, x) != 0x9901)
                {
                    x += 4 + U16(_extra, x + 2);
                }
                data = new MemoryStream(WinZipAes.Decrypt(data.ToArray(), password, _extra[x + 8]));
                method = U16(_extra, x + 9);
            }
            else if ((_flags & 1) != 0)
            {
                throw new NotSupportedException(string.Format("{0}: unsupported encryption", _fileName));
            }
            if (method == 0)
            {
                data.CopyTo(content);
            }
            else if (method == 8)
            {
                using (var inflater = new System.IO.Compression.DeflateStream(data, System.IO.Compression.CompressionMode.Decompress))
                {
                    inflater.CopyTo(content);
                }
            }
            else
            {
                throw new NotSupportedException(string.Format("{0}: unsupported compression method {1}", _fileName, method));
            }
            if ((_method != 99 || _crc != 0) && Crc32.HashToUInt32(content.GetBuffer().AsSpan(0, (int)content.Length)) != _crc)
            {
                throw new InvalidDataException(string.Format("{0}: CRC-32 mismatch", _fileName));
            }
            content.WriteTo(stream);
        }

        /// <summary>
        /// Writes the local record and data to archive, and the central record to central. The
        /// name and comment go in the archive's encoding where it holds them, else in UTF-8 with
        /// bit 11.
        /// </summary>
        internal void Write(Stream archive, BinaryWriter central, Encoding encoding)
        {
            string comment = Comment ?? string.Empty;
            Encoding used = encoding.CodePage != 65001 && Holds(encoding, _fileName) && Holds(encoding, comment) ? encoding : Encoding.UTF8;
            ushort flags = (ushort)(_flags & ~0x808 | (used.CodePage == 65001 ? 0x800 : 0));
            byte[] name = used.GetBytes(_fileName), commentBytes = used.GetBytes(comment);
            long offset = archive.Position;
            bool zip64 = _compressedSize >= uint.MaxValue || _uncompressedSize >= uint.MaxValue || offset >= uint.MaxValue;

            byte[] localExtra = Extra(zip64, 16, offset);
            var local = new BinaryWriter(archive);
            local.Write(0x04034b50);
            WriteCommon(local, flags, zip64, name, localExtra);
            local.Write(name);
            local.Write(localExtra);
            archive.Write(_source, _dataOffset, checked((int)_compressedSize));

            byte[] extra = Extra(zip64, 24, offset);
            central.Write(0x02014b50);
            central.Write(_versionMadeBy);
            WriteCommon(central, flags, zip64, name, extra);
            central.Write((ushort)commentBytes.Length);
            central.Write(0);
            central.Write(_externalAttributes);
            central.Write(zip64 ? uint.MaxValue : (uint)offset);
            central.Write(name);
            central.Write(extra);
            central.Write(commentBytes);
        }

        private void WriteCommon(BinaryWriter w, ushort flags, bool zip64, byte[] name, byte[] extra)
        {
            w.Write((ushort)(_method == 99 ? 51 : zip64 ? 45 : 20));
            w.Write(flags);
            w.Write(_method);
            w.Write(ToDosTime(LastModified));
            w.Write(_crc);
            w.Write(zip64 ? uint.MaxValue : (uint)_compressedSize);
            w.Write(zip64 ? uint.MaxValue : (uint)_uncompressedSize);
            w.Write((ushort)name.Length);
            w.Write((ushort)extra.Length);
        }

        /// <summary>
        /// The extra fields: zip64 sizes (and, in the central record, the offset) where needed,
        /// NTFS times, then the fields kept as read.
        /// </summary>
        private byte[] Extra(bool zip64, ushort zip64Size, long offset)
        {
            var extra = new MemoryStream();
            var w = new BinaryWriter(extra);
            if (zip64)
            {
                w.Write((ushort)0x0001);
                w.Write(zip64Size);
                w.Write(_uncompressedSize);
                w.Write(_compressedSize);
                if (zip64Size == 24)
                {
                    w.Write(offset);
                }
            }
            w.Write((ushort)0x000A);
            w.Write((ushort)32);
            w.Write(0);
            w.Write((ushort)1);
            w.Write((ushort)24);
            w.Write(ModifiedTime.ToFileTime());
            w.Write(ModifiedTime.ToFileTime());
            w.Write(CreationTime.ToFileTime());
            w.Write(_extra);
            return extra.ToArray();
        }

        private static bool Holds(Encoding encoding, string text)
        {
            return encoding.GetString(encoding.GetBytes(text)) == text;
        }

        private static DateTime FromDosTime(uint t)
        {
            try
            {
                return new DateTime((int)(t >> 25) + 1980, (int)(t >> 21) & 15, (int)(t >> 16) & 31, (int)(t >> 11) & 31, (int)(t >> 5) & 63, (int)(t & 31) * 2);
            }
            catch (ArgumentOutOfRangeException)
            {
                return new DateTime(1980, 1, 1);
            }
        }

        private static uint ToDosTime(DateTime t)
        {
            if (t.Year < 1980)
            {
                t = new DateTime(1980, 1, 1);
            }
            return (uint)((t.Year - 1980) << 25 | t.Month << 21 | t.Day << 16 | t.Hour << 11 | t.Minute << 5 | t.Second / 2);
        }

        private static ushort U16(byte[] data, int p)
        {
            return BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(p));
        }

        private static uint U32(byte[] data, int p)
        {
            return BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(p));
        }

        private static ulong U64(byte[] data, int p)
        {
            return BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(p));
        }
    }
}
