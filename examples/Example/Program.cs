/*
 * Runs a demo on a folder and an archive path taken from the arguments. It packs the folder into
 * the archive and prints the names GetFilesFromPath gives for it, with the byte count of the first
 * name that is not a folder. It then builds a password archive beside the first archive and prints
 * each file extracted from it, and round-trips a short text through zlib.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Cpp2IlInjected;
using Ionic.Zip;
using Ionic.Zlib;

// Usage: dotnet run --project examples/Example -- <folder> <archive.zip>
string folder = Path.GetFullPath(args[0]), zip = Path.GetFullPath(args[1]);

ArchiveHelper.CreateArchive(zip, folder, true);
Console.WriteLine("Packed {0} into {1}", folder, zip);

var names = ArchiveHelper.GetFilesFromPath(zip, null).ToList();
Console.WriteLine("At the archive's root: {0}", string.Join(", ", names));

// Folder entries end in "/", so this picks the first file; when there is none, the size line is
// skipped.
string file = names.FirstOrDefault(n => !n.EndsWith("/"));
if (file != null)
{
    Console.WriteLine("{0} holds {1} bytes", file, ArchiveHelper.GetFileData(zip, file).Length);
}

// Only the last extension is replaced, so "out.zip" becomes "out.aes.zip".
string secure = Path.ChangeExtension(zip, ".aes.zip");
ZipHelper.CompressWithPassword("*", folder, secure, "example password", true);
foreach (ExtractedFile f in ZipHelper.ExtractWithPassword(secure, "example password"))
{
    Console.WriteLine("From the password archive {0}: {1} ({2} chars)", secure, f.FileName, f.Content.Length);
}

byte[] text = Encoding.UTF8.GetBytes("zlib zlib zlib zlib zlib zlib");
byte[] packed = ZlibTools.Compress(text);
Console.WriteLine("Zlib: {0} bytes packed to {1}, back to \"{2}\"", text.Length, packed.Length, Encoding.UTF8.GetString(ZlibTools.Decompress(packed)));

var token = new TokenAttribute { Token = "0x06000001" };
Console.WriteLine("TokenAttribute on the IL2CPP stand-in holds Token {0}", token.Token);
