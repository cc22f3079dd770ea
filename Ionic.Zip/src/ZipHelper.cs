/*
 * Reads each entry of a zip archive into a string, and writes archives from either a file list or
 * a selection under a directory, using DotNetZip's ZipFile. Extraction yields lazily, so the
 * archive stays open until the caller finishes enumerating. Both writers replace any existing
 * entries, and they encrypt with AES-256 only when a password is given.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;

namespace Ionic.Zip
{
	public class ExtractedFile
	{
		public ExtractedFile(string fileName, string content)
		{
			this.FileName = fileName;
			this.Content = content;
		}

		public string FileName { get; private set; }
		public string Content { get; private set; }
	}

	public static class ZipHelper
	{
		private static string ReadWithEncodingDetection(Stream s, Encoding encoding)
		{
			// Rewinds because extraction leaves the position at the end; with detection on, a byte
			// order mark overrides the given encoding.
			s.Seek(0, SeekOrigin.Begin);
			using (StreamReader sr = new StreamReader(s, encoding, true))
			{
				return sr.ReadToEnd();
			}
		}


		public static IEnumerable<ExtractedFile> ExtractWithPassword(string sourceFile,
			string password)
		{
			using (ZipFile zip = new ZipFile(sourceFile))
			{
				foreach (var e in zip.Entries)
				{
					using (var ms = new MemoryStream())
					{
						e.ExtractWithPassword(ms, password);
						// Code page 1252 applies only when an entry has no byte order mark.
						var s = ReadWithEncodingDetection(ms, Encoding.GetEncoding(1252));
						yield return new ExtractedFile(e.FileName, s);
					}
				}
			}
		}

		public static void CompressWithPassword(string selectionCriteria, string directoryOnDisk,
			string targetFile, string password,
			bool recurseDirectories)
		{
			using (var zip = new ZipFile(targetFile))
			{
				zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
				// Copied to an array so removal does not alter the collection being read; clearing
				// leaves only the newly added files.
				var entries = zip.Entries.ToArray();
				zip.RemoveEntries(entries);

				if (!string.IsNullOrEmpty(password))
				{
					zip.Encryption = EncryptionAlgorithm.WinZipAes256;
					zip.Password = password;
				}
				zip.AddSelectedFiles(selectionCriteria, directoryOnDisk, ".", recurseDirectories);
				zip.Save();
			}
		}

		public static void CompressWithPassword(IEnumerable<string> fileNames, 
			string targetFile, string password)
		{
			using (var zip = new ZipFile(targetFile))
			{
				var entries = zip.Entries.ToArray();
				zip.RemoveEntries(entries);
				zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
				if (!string.IsNullOrEmpty(password))
				{
					zip.Encryption = EncryptionAlgorithm.WinZipAes256;
					zip.Password = password;
				}
				zip.AddFiles(fileNames, ".");
				zip.Save();
			}
		}
	}
}
