/*
 * Wraps the Ionic.Zip ZipFile type in static helpers that create archives, add or replace entries
 * from disk files or byte arrays, extract entries, remove them, test whether they exist and list
 * them, each addressed by a path inside the archive. Most public methods take the archive's file
 * path, open a ZipFile in a using block, do their work and, when they change the archive, call
 * Save before the ZipFile is disposed. The overloads that take an already open ZipFile never save,
 * so the caller must call Save. Inner paths are mostly normalised so backslashes become the
 * forward slash used in entry names before any lookup by name. The AppendFile methods call
 * CreateArchive first so that an archive file exists before it is opened for reading, and GetFiles
 * returns names and bytes in ArchiveItem objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ionic.Zip
{
    /// <summary>
    /// Holds no state of its own. Every method works only on the ZipFile it opens or is given, so
    /// separate calls share nothing but the archive file on disk.
    /// </summary>
    public static class ArchiveHelper
    {
        /// <summary>
        /// Separator used in entry names inside the archive. Inner paths are normalised to it, and
        /// folder prefixes are built with it, e.g. 'docs' becomes 'docs/'.
        /// </summary>
        internal const string INTERNAL_SEPARATOR = "/";
        /// <summary>
        /// Backslash that callers may use in inner paths. Methods replace it with
        /// INTERNAL_SEPARATOR before looking entries up.
        /// </summary>
        internal const string WINDOWS_SEPARATOR = "\\";

        /// <summary>
        /// Appends file to archive.
        /// </summary>
        /// <param name="zipFilePath">Path to zip file.</param>
        /// <param name="internalPath">Internal path to file - includes file name.</param>
        /// <param name="sourceFileName">Source file path in the filesystem.</param>
        public static void AppendFile(string zipFilePath, string internalPath, string sourceFileName)
        {
            // Delegates with _save true, so the archive on disk is rewritten by this call.
            ArchiveHelper.AppendFile(zipFilePath, internalPath, sourceFileName, true);
        }

        /// <summary>
        /// Appends file to archive.
        /// </summary>
        /// <param name="zipFilePath">Path to zip file.</param>
        /// <param name="internalPath">Internal path to file - includes file name.</param>
        /// <param name="sourceFileName">Source file path in the filesystem.</param>
        /// <param name="_save">Saves to disk or not. If false there is a need to call manually to Save()</param>
        public static void AppendFile(string zipFilePath, string internalPath, string sourceFileName, bool _save)
        {
            // Delegates with a null comment, which leaves the entry's comment untouched.
            ArchiveHelper.AppendFile(zipFilePath, internalPath, sourceFileName, null, _save);
        }

        /// <summary>
        /// Appends file to archive.
        /// </summary>
        /// <param name="zipFilePath">Path to zip file.</param>
        /// <param name="internalPath">Internal path to file - includes file name.</param>
        /// <param name="sourceFileName">Source file path in the filesystem.</param>
        /// <param name="comment">Comment.</param>
        /// <param name="_save">Saves to disk or not. If false there is a need to call manually to Save()</param>
        public static void AppendFile(string zipFilePath, string internalPath, string sourceFileName, string comment, bool _save)
        {
            // All arguments are checked before CreateArchive runs, so a rejected call leaves no
            // new empty archive on disk.
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (string.IsNullOrEmpty(internalPath))
            {
                throw new ArgumentNullException("internalPath");
            }

            // Leading separators are dropped, so "/a.txt" names the entry "a.txt" at the root.
            internalPath = internalPath.Replace(ArchiveHelper.WINDOWS_SEPARATOR, ArchiveHelper.INTERNAL_SEPARATOR).TrimStart(ArchiveHelper.INTERNAL_SEPARATOR[0]);

            if (string.IsNullOrEmpty(sourceFileName))
            {
                throw new ArgumentNullException("sourceFileName");
            }
            // The source file must exist before the archive is touched. A missing source throws
            // FileNotFoundException carrying the path.
            if (!System.IO.File.Exists(sourceFileName))
            {
                throw new FileNotFoundException("Wskazany plik nie istnieje!", sourceFileName);
            }

            // Called with overwrite false: an existing archive is kept, and a missing one is
            // created empty so that the ZipFile constructor below has a file to read.
            ArchiveHelper.CreateArchive(zipFilePath, false);

            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath))
            {
                // ZIP64 extensions are written only when sizes or entry counts need them, so small
                // archives keep the classic format.
                zip.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;

                string fileName = internalPath;
                string path = string.Empty;

                // Splits internalPath into a folder part and a file name. For example,
                // 'docs/sub/a.txt' gives fileName 'a.txt' and path 'docs/sub/', which is then
                // trimmed to 'docs/sub'. With no separator, path stays empty and fileName is the
                // whole name.
                if (internalPath.Contains(ArchiveHelper.INTERNAL_SEPARATOR))
                {
                    // RemoveEmptyEntries drops empty pieces, so 'docs//a.txt' splits into the same
                    // pieces as 'docs/a.txt'.
                    string[] p = internalPath.Split(new string[] { ArchiveHelper.INTERNAL_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                    fileName = p[p.Length - 1];

                    for (int i = 0; i < p.Length - 1; i++)
                    {
                        path = path + p[i] + ArchiveHelper.INTERNAL_SEPARATOR;
                    }
                    // Drops the trailing separator that the loop leaves after the last folder. The
                    // result is the folder argument AddFile expects.
                    if (path.EndsWith(ArchiveHelper.INTERNAL_SEPARATOR))
                    {
                        path = path.Substring(0, path.LastIndexOf(ArchiveHelper.INTERNAL_SEPARATOR));
                    }
                }

                Ionic.Zip.ZipEntry f = null;
                // A non-empty path means the file goes into that folder of the archive. An empty
                // path means it goes to the root.
                if (path != string.Empty)
                {
                    // An entry already stored under the full name is removed first, so the new
                    // file replaces it instead of clashing with an entry of the same name.
                    if (zip[internalPath] != null)
                        zip.RemoveEntry(zip[internalPath]);

                    // AddFile stores the entry under path plus the source file's own name. For
                    // example, source 'C:\tmp\x.tmp' with path 'docs' gives the entry
                    // 'docs/x.tmp'.
                    f = zip.AddFile(sourceFileName, path);
                    // When the source file's name differs from the wanted name, the entry is
                    // renamed to the full internalPath, so 'docs/x.tmp' becomes 'docs/a.txt' for
                    // internalPath 'docs/a.txt'.
                    if (Path.GetFileName(sourceFileName) != fileName)
                        f.FileName = internalPath;
                }
                else
                {
                    // Same replace step, this time for an entry at the archive root.
                    if (zip[internalPath] != null)
                        zip.RemoveEntry(zip[internalPath]);

                    // fileName equals internalPath exactly when internalPath has no separator, and
                    // passing INTERNAL_SEPARATOR as the folder then puts the entry at the root.
                    // The other case is a name whose only separators are trailing, such as 'a/',
                    // which the split reduced to fileName 'a'.
                    if (fileName == internalPath)
                        f = zip.AddFile(sourceFileName, ArchiveHelper.INTERNAL_SEPARATOR);
                    else
                        f = zip.AddFile(sourceFileName);

                    // Renames the entry to the bare fileName when the source name differs. For
                    // example, source 'x.tmp' with internalPath 'a.txt' gives the root entry
                    // 'a.txt'.
                    if (Path.GetFileName(sourceFileName) != fileName)
                        f.FileName = fileName;
                }

                // A null or empty comment leaves the entry's comment as AddFile set it.
                if (!string.IsNullOrEmpty(comment))
                {
                    f.Comment = comment;
                }

                // The archive on disk is rewritten only when _save is true.
                if (_save)
                {
                    zip.Save();
                }
            }
        }

        /// <summary>
        /// Creates archive if do not exist.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="overwrite"></param>
        public static void CreateArchive(string zipFilePath, bool overwrite)
        {
            // With overwrite, any file at zipFilePath is deleted so the next step writes a fresh
            // empty archive. Without it, an existing file, whatever it holds, is left as is.
            if (overwrite)
            {
                if (System.IO.File.Exists(zipFilePath))
                {
                    System.IO.File.Delete(zipFilePath);
                }
            }

            if (!System.IO.File.Exists(zipFilePath))
            {
                // Saving a ZipFile that has no entries writes an empty archive, which later
                // ZipFile constructors can open. UTF8 is the encoding given for entry names.
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(System.Text.Encoding.UTF8))
                {
                    zip.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;

                    zip.Save(zipFilePath);
                }
            }
        }

        /// <summary>
        /// Creates archive and packs a content of directory to it.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="dirToCompress"></param>
        /// <param name="overwrite"></param>
        public static void CreateArchive(string zipFilePath, string dirToCompress, bool overwrite)
        {
            // All checks run before any delete, so a missing source folder leaves an old archive
            // in place.
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (string.IsNullOrEmpty(dirToCompress))
            {
                throw new ArgumentNullException("dirToCompress");
            }
            if (!Directory.Exists(dirToCompress))
            {
                throw new DirectoryNotFoundException(string.Format("Nie znaleziono katalogu '{0}'", dirToCompress));
            }

            if (overwrite)
            {
                if (System.IO.File.Exists(zipFilePath))
                {
                    // A delete error is thrown, so a locked or read-only old archive is not
                    // silently kept in place of the new one.
                    System.IO.File.Delete(zipFilePath);
                }
            }

            // When the archive exists and overwrite is false, nothing is packed and the existing
            // file stays unchanged.
            if (!System.IO.File.Exists(zipFilePath))
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(System.Text.Encoding.UTF8))
                {
                    zip.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;

                    var di = new DirectoryInfo(dirToCompress);

                    // pakujemy w archiwum wszystkie pliki z podkatalogów
                    foreach (var dir in di.GetDirectories())
                    {
                        // Subfolder names become relative by removing the root path with a
                        // trailing directory separator added. For root "C:\in" and subfolder "C:\in\x"
                        // (or "/in" and "/in/x") the name in the archive is "x".
                        string dp = dirToCompress;
                        if (!dp.EndsWith(Path.DirectorySeparatorChar))
                        {
                            dp += Path.DirectorySeparatorChar;
                        }
                        var d = dir.FullName.Replace(dp, string.Empty);
                        // AddDirectory stores the subfolder and everything beneath it under the
                        // relative name d. Only top-level subfolders are listed because deeper
                        // ones come in through their parent.
                        zip.AddDirectory(dir.FullName, d);
                    }

                    // pakujemy pliki zlokalizowane tylko w katalogu głównym, bez składowania katalogu
                    foreach (var file in di.GetFiles("*.*", System.IO.SearchOption.TopDirectoryOnly))
                    {
                        // Passing INTERNAL_SEPARATOR as the folder stores each top-level file at
                        // the archive root under its own name.
                        zip.AddFile(file.FullName, INTERNAL_SEPARATOR);
                    }

                    // Save with a path writes the new archive. This ZipFile had no file behind it
                    // until now.
                    zip.Save(zipFilePath);
                }
            }
        }

        /// <summary>
        /// Appends file to archive.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="internalPath"></param>
        /// <param name="byteContent"></param>
        public static void AppendFile(string zipFilePath, string internalPath, byte[] byteContent)
        {
            // Delegates with _save true, so the archive is rewritten at once.
            ArchiveHelper.AppendFile(zipFilePath, internalPath, byteContent, true);
        }

        /// <summary>
        /// Appends file to archive.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="internalPath"></param>
        /// <param name="byteContent"></param>
        /// <param name="_save">Saves to disk or not. If false there is a need to call manually to Save()</param>
        public static void AppendFile(string zipFilePath, string internalPath, byte[] byteContent, bool _save)
        {
            // Delegates with a null comment.
            ArchiveHelper.AppendFile(zipFilePath, internalPath, byteContent, null, _save);
        }

        /// <summary>
        /// Appends file to archive.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="internalPath"></param>
        /// <param name="byteContent"></param>
        /// <param name="comment">Comment.</param>
        /// <param name="_save">Saves to disk or not. If false there is a need to call manually to Save()</param>
        public static void AppendFile(string zipFilePath, string internalPath, byte[] byteContent, string comment, bool _save)
        {
            // Arguments are checked before CreateArchive, so a rejected call creates no empty
            // archive.
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (string.IsNullOrEmpty(internalPath))
            {
                throw new ArgumentNullException("internalPath");
            }
            // Only backslashes are replaced; the name is otherwise used exactly as given.
            internalPath = internalPath.Replace(ArchiveHelper.WINDOWS_SEPARATOR, ArchiveHelper.INTERNAL_SEPARATOR);
          
            if (byteContent == null)
            {
                throw new ArgumentNullException("byteContent");
            }
            // An empty array is rejected with a plain Exception instead of being stored as a
            // zero-length entry.
            if (byteContent.Length == 0)
            {
                throw new Exception("byteContent is empty");
            }

            // Makes sure an archive file exists before it is opened.
            ArchiveHelper.CreateArchive(zipFilePath, false);

            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath))
            {
                zip.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;

                Ionic.Zip.ZipEntry file = null;

                // Replacing an entry keeps its original CreationTime, so only the modification
                // stamps move. Removing it before AddEntry avoids two entries under one name. A
                // brand-new entry gets the current local time as its creation time.
                if (zip[internalPath] != null)
                {
                    DateTime creationtime = zip[internalPath].CreationTime;
                    zip.RemoveEntry(zip[internalPath]);
                    file = zip.AddEntry(internalPath, byteContent);
                    file.CreationTime = creationtime;
                }
                else
                {
                    file = zip.AddEntry(internalPath, byteContent);
                    file.CreationTime = DateTime.Now;
                }
                // Both modification stamps are set to the current local time on every add or
                // replace.
                file.LastModified = DateTime.Now;
                file.ModifiedTime = DateTime.Now;

                if (!string.IsNullOrEmpty(comment))
                {
                    file.Comment = comment;
                }

                // The archive file is rewritten only when _save is true.
                if (_save)
                {
                    zip.Save();
                }
            }
        }

        /// <summary>
        /// Appends file to archive.
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="internalPath"></param>
        /// <param name="byteContent"></param>
        public static void AddEntry(Ionic.Zip.ZipFile zip, string internalPath, byte[] byteContent, string comment)
        {
            // Works on an archive the caller has already opened and never saves it. The caller
            // calls Save on zip, which allows several entries to be added with one write.
            if (zip == null)
            {
                throw new ArgumentNullException("zip");
            }
            if (string.IsNullOrEmpty(internalPath))
            {
                throw new ArgumentNullException("internalPath");
            }
            internalPath = internalPath.Replace(ArchiveHelper.WINDOWS_SEPARATOR, ArchiveHelper.INTERNAL_SEPARATOR);

            if (byteContent == null)
            {
                throw new ArgumentNullException("byteContent");
            }
            if (byteContent.Length == 0)
            {
                throw new Exception("byteContent is empty");
            }

            Ionic.Zip.ZipEntry file = null;

            // Same replace rule as the byte-array AppendFile: an existing entry's CreationTime
            // survives, and a new entry gets the current local time.
            if (zip[internalPath] != null)
            {
                DateTime creationtime = zip[internalPath].CreationTime;
                zip.RemoveEntry(zip[internalPath]);
                file = zip.AddEntry(internalPath, byteContent);
                file.CreationTime = creationtime;
            }
            else
            {
                file = zip.AddEntry(internalPath, byteContent);
                file.CreationTime = DateTime.Now;
            }
            file.LastModified = DateTime.Now;
            file.ModifiedTime = DateTime.Now;

            if (!string.IsNullOrEmpty(comment))
            {
                file.Comment = comment;
            }
        }

        /// <summary>
        /// Extract content of archive to disk.
        /// </summary>
        /// <param name="zipFilePath">Path to compressed file.</param>
        /// <param name="targetDirectory">Directory to extract.</param>
        public static void ExtractArchive(string zipFilePath, string targetDirectory)
        {
            // A null internalPath makes the other overload extract the whole archive.
            ArchiveHelper.ExtractArchive(zipFilePath, targetDirectory, null);
        }

        /// <summary>
        /// Extracts content of archive to disk.
        /// </summary>
        /// <param name="zipFilePath">Path to compressed file.</param>
        /// <param name="targetDirectory">Directory to extract.</param>
        /// <param name="internalPath">Traget file.</param>
        public static void ExtractArchive(string zipFilePath, string targetDirectory, string internalPath)
        {
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (string.IsNullOrEmpty(targetDirectory))
            {
                throw new ArgumentNullException("targetDirectory");
            }

            // The target folder is created if it is missing, parents included.
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            // Without internalPath, every entry is extracted and files already in the target are
            // overwritten without prompting.
            if (string.IsNullOrEmpty(internalPath))
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath))
                {
                    zip.ExtractAll(targetDirectory, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
            }
            else
            {
                // With internalPath, only files under that folder are written, with the folder
                // prefix removed. For example, 'docs/sub/a.txt' lands at
                // targetDirectory/sub/a.txt.
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath))
                {
                    foreach (var entry in zip)
                    {
                        // Only entries under the folder internalPath are selected, so "docs" does
                        // not select entries under "olddocs/" or "x/docs/".
                        // Folder entries pass; their folders are made for the files under them.
                        if (entry.FileName.StartsWith(internalPath.TrimEnd(INTERNAL_SEPARATOR[0]) + INTERNAL_SEPARATOR) && !entry.IsDirectory)
                        {
                            // The leading internalPath is cut from the entry name. For internalPath
                            // "docs" and entry "docs/a.txt" the result is "\a.txt" ("/a.txt" off
                            // Windows), which is trimmed below to "a.txt".
                            var tryFileName = entry.FileName.Substring(internalPath.Length).Replace(INTERNAL_SEPARATOR, Path.DirectorySeparatorChar.ToString());
                            // The cut leaves a leading separator when internalPath had no trailing
                            // one. It is removed because Path.Combine treats a rooted second part
                            // as the whole result and would drop targetDirectory.
                            if (tryFileName.StartsWith(Path.DirectorySeparatorChar))
                            {
                                tryFileName = tryFileName.Substring(1);
                            }
                            var tryOnPath = Path.Combine(targetDirectory, tryFileName);
                            // Entries whose name resolves outside targetDirectory, such as
                            // 'docs/../../x.txt', are skipped without an error.
                            if (!isInsideDirectory(targetDirectory, tryOnPath))
                            {
                                continue;
                            }
                            // Subfolders named in the entry are created before the file is written
                            // into them.
                            var tryOnPathDir = Path.GetDirectoryName(tryOnPath);

                            if (!Directory.Exists(tryOnPathDir))
                            {
                                Directory.CreateDirectory(tryOnPathDir);
                            }

                            // FileMode.CreateNew below throws if the file already exists, so an
                            // existing file is deleted first. This is how extraction overwrites.
                            if (File.Exists(tryOnPath))
                            {
                                File.Delete(tryOnPath);
                                System.Threading.Thread.Sleep(30);
                            }

                            // Extract writes the entry's uncompressed content into the stream.
                            using (var fs = new FileStream(tryOnPath, FileMode.CreateNew, FileAccess.Write))
                            {
                                entry.Extract(fs);
                                fs.Close();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extract content of archive to disk.
        /// </summary>
        /// <param name="zipFilePath">Path to compressed file.</param>
        /// <param name="targetDirectory">Directory to extract.</param>
        /// <param name="internalPath">Traget file.</param>
        /// <returns>full path of extracted file.</returns>
        public static string ExtractEntry(string zipFilePath, string targetDirectory, string internalPath)
        {
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (string.IsNullOrEmpty(targetDirectory))
            {
                throw new ArgumentNullException("targetDirectory");
            }

            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            // The file is written flat into targetDirectory under the last segment of
            // internalPath, so 'docs/sub/a.txt' gives targetDirectory/a.txt and no subfolders are
            // made.
            var tryOnPath = Path.Combine(targetDirectory, Path.GetFileName(internalPath));

            // A failed delete is ignored here. The old file then still exists, and
            // FileMode.CreateNew below throws.
            try
            {
                if (File.Exists(tryOnPath))
                {
                    File.Delete(tryOnPath);
                }
            }
            catch { }

            using (var zip = new Ionic.Zip.ZipFile(zipFilePath))
            {
                var entry = zip[internalPath];
                // The entry is found by its exact name. If it is missing, nothing is written and
                // the path is still returned.
                if (entry != null)
                {
                    using (var fs = new FileStream(tryOnPath, FileMode.CreateNew, FileAccess.Write))
                    {
                        entry.Extract(fs);
                        fs.Close();
                    }
                }
            }

            // Returned whether or not a file was written.
            return tryOnPath;
        }

        /// <summary>
        /// Remove file from archive.
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="internalPath"></param>
        public static bool RemoveFile(Ionic.Zip.ZipFile zip, string internalPath)
        {
            // Looks the entry up by exact name without normalising separators and does not save;
            // the caller saves zip. Returns whether an entry was removed.
            if (zip[internalPath] != null)
            {
                zip.RemoveEntry(zip[internalPath]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove file from archive.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="internalPath"></param>
        public static bool RemoveFile(string zipFilePath, string internalPath)
        {
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (string.IsNullOrEmpty(internalPath))
            {
                throw new ArgumentNullException("internalPath");
            }
            internalPath = internalPath.Replace(ArchiveHelper.WINDOWS_SEPARATOR, ArchiveHelper.INTERNAL_SEPARATOR);

            // The archive is saved only when an entry was removed. Otherwise the file is not
            // rewritten and false is returned.
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath))
            {
                if (zip[internalPath] != null)
                {
                    zip.RemoveEntry(zip[internalPath]);
                    zip.Save();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if fragment of path exists ad lest in one entry.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public static bool DirectoryExists(string zipFilePath, string directoryName)
        {
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (!System.IO.File.Exists(zipFilePath))
            {
                throw new System.IO.FileNotFoundException("Nie znaleziono pliku", zipFilePath);
            }
            // A zero-length file is rejected before ZipFile tries to read it.
            if (new System.IO.FileInfo(zipFilePath).Length == 0)
            {
                throw new Exception(string.Format("Plik {0} nie zawiera danych", zipFilePath));
            }
            if (string.IsNullOrEmpty(directoryName))
            {
                throw new Exception("Nie przekazano nazwy katalogu!");
            }

            // Backslashes become forward slashes, so callers may pass either form.
            if (directoryName.Contains(WINDOWS_SEPARATOR))
            {
                directoryName = directoryName.Replace(WINDOWS_SEPARATOR[0], INTERNAL_SEPARATOR[0]);
            }

            using (var zip = new Ionic.Zip.ZipFile(zipFilePath))
            {
                // A folder counts as present when any entry name starts with directoryName plus
                // '/'. For example, 'docs' matches 'docs/a.txt' and 'docs/', but not
                // 'docs2/a.txt'.
                return  zip.Where(x => x.FileName.StartsWith(directoryName + INTERNAL_SEPARATOR)).Count() > 0;
            }
        }

        /// <summary>
        /// Sprawdza czy plik wskazany przez zadaną ścieżkę istnieje w archiwum.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="internalPath"></param>
        /// <returns></returns>
        public static bool FileExists(string zipFilePath, string internalPath)
        {
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (!System.IO.File.Exists(zipFilePath))
            {
                throw new System.IO.FileNotFoundException("Nie znaleziono pliku", zipFilePath);
            }
            if (new System.IO.FileInfo(zipFilePath).Length==0)
            {
                throw new Exception(string.Format("Plik {0} nie zawiera danych",zipFilePath));
            }
            if (string.IsNullOrEmpty(internalPath))
            {
                throw new ArgumentNullException("internalPath");
            }
            internalPath = internalPath.Replace(ArchiveHelper.WINDOWS_SEPARATOR, ArchiveHelper.INTERNAL_SEPARATOR);

            // Errors while opening or reading the archive are swallowed and reported as false,
            // unlike the argument checks above, which throw.
            try
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath))
                {
                    // True when an entry with this exact name exists.
                    return !(zip[internalPath] == null);
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Gets data to array of bytes.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="internalPath"></param>
        /// <returns></returns>
        public static byte[] GetFileData(string zipFilePath, string internalPath)
        {
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (string.IsNullOrEmpty(internalPath))
            {
                throw new ArgumentNullException("internalPath");
            }
            internalPath = internalPath.Replace(ArchiveHelper.WINDOWS_SEPARATOR, ArchiveHelper.INTERNAL_SEPARATOR);

            // buffer stays null until an attempt finds the entry. Each later block runs only while
            // it is still null, so the first encoding that finds the name wins. The encoding
            // passed to ZipFile is used to read entry names, which is why a name stored in another
            // encoding may only match on a later attempt.
            byte[] buffer = null;
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath))
            {
                if (zip[internalPath] != null)
                {
                    MemoryStream ms = new MemoryStream();
                    zip[internalPath].Extract(ms);
                    buffer = ms.ToArray();
                }
            }

            if (buffer == null)
            {
                // Second attempt, reading names with the system's default encoding.
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath, Encoding.Default))
                {
                    if (zip[internalPath] != null)
                    {
                        MemoryStream ms = new MemoryStream();
                        zip[internalPath].Extract(ms);
                        buffer = ms.ToArray();
                    }
                }
            }

            if (buffer == null)
            {
                // Encoding.GetEncoding throws for a name the runtime cannot resolve. The empty
                // catch then leaves buffer null so the next attempt runs.
                try
                {
                    // spróbuj w jakimś kodowaniu
                    var e = Encoding.GetEncoding("Cp852");
                    if (e != null)
                    {
                        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath, e))
                        {
                            if (zip[internalPath] != null)
                            {
                                MemoryStream ms = new MemoryStream();
                                zip[internalPath].Extract(ms);
                                buffer = ms.ToArray();
                            }
                        }
                    }
                }
                catch { }
            }

            if (buffer == null)
            {
                // Same guarded pattern with the next code page name.
                try
                {
                    // spróbuj w jakimś kodowaniu
                    var e = Encoding.GetEncoding("Windows-1250");
                    if (e != null)
                    {
                        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath, e))
                        {
                            if (zip[internalPath] != null)
                            {
                                MemoryStream ms = new MemoryStream();
                                zip[internalPath].Extract(ms);
                                buffer = ms.ToArray();
                            }
                        }
                    }
                }
                catch { }
            }

            if (buffer == null)
            {
                // Same guarded pattern with a third code page name.
                try
                {
                    // spróbuj w jakimś kodowaniu
                    var e = Encoding.GetEncoding("Windows-1252");
                    if (e != null)
                    {
                        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath, e))
                        {
                            if (zip[internalPath] != null)
                            {
                                MemoryStream ms = new MemoryStream();
                                zip[internalPath].Extract(ms);
                                buffer = ms.ToArray();
                            }
                        }
                    }
                }
                catch { }
            }

            // The last two attempts use ASCII and then UTF8. They are not wrapped in try, so an
            // error here propagates to the caller.
            if (buffer == null)
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath, Encoding.ASCII))
                {
                    if (zip[internalPath] != null)
                    {
                        MemoryStream ms = new MemoryStream();
                        zip[internalPath].Extract(ms);
                        buffer = ms.ToArray();
                    }
                }
            }

            if (buffer == null)
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath, Encoding.UTF8))
                {
                    if (zip[internalPath] != null)
                    {
                        MemoryStream ms = new MemoryStream();
                        zip[internalPath].Extract(ms);
                        buffer = ms.ToArray();
                    }
                }
            }

            // Null when no attempt found an entry with that name.
            return buffer;
        }

        /// <summary>
        /// Removes all directory content from zip.
        /// </summary>
        /// <param name="zip">Zip file.</param>
        /// <param name="internalPath">Path to directory inside zip.</param>
        public static void RemoveDirectory(Ionic.Zip.ZipFile zip, string internalPath)
        {
            // Works on an open archive and never saves; the caller saves zip.
            if (string.IsNullOrEmpty(internalPath))
            {
                throw new ArgumentNullException("internalPath");
            }
            internalPath = internalPath.Replace(ArchiveHelper.WINDOWS_SEPARATOR, ArchiveHelper.INTERNAL_SEPARATOR);
            // A trailing separator is added so the prefix match covers only that folder. For
            // example, 'a' becomes 'a/'.
            if (!internalPath.EndsWith(ArchiveHelper.INTERNAL_SEPARATOR))
            {
                internalPath += ArchiveHelper.INTERNAL_SEPARATOR;
            }

            // Files are removed before folder entries. Matching is by prefix, so "a/" does not
            // match entries under "xa/" or "b/a/".
            var files = from xe in zip where xe.FileName.StartsWith(internalPath) && !xe.IsDirectory select xe;
            // The LINQ queries are deferred over zip. removeEntries copies the matches into an
            // array before removing any, so zip is not changed while it is being enumerated.
            removeEntries(zip, files, false);

            // This query runs after the files are gone and also matches the folder's own entry,
            // e.g. 'a/' itself.
            var dirs = from xe in zip where xe.FileName.StartsWith(internalPath) && xe.IsDirectory select xe;
            removeEntries(zip, dirs, false);
        }

        /// <summary>
        /// Removes all directory content from zip.
        /// </summary>
        /// <param name="zipFilePath">Path to zip file.</param>
        /// <param name="internalPath">Path to directory inside zip.</param>
        public static void RemoveDirectory(string zipFilePath, string internalPath)
        {
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (string.IsNullOrEmpty(internalPath))
            {
                throw new ArgumentNullException("internalPath");
            }
            internalPath = internalPath.Replace(ArchiveHelper.WINDOWS_SEPARATOR, ArchiveHelper.INTERNAL_SEPARATOR);
            if (!internalPath.EndsWith(ArchiveHelper.INTERNAL_SEPARATOR))
            {
                internalPath += ArchiveHelper.INTERNAL_SEPARATOR;
            }

            // Opens the archive file. Each removeEntries call saves when it removed anything, so
            // the archive can be written twice.
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath))
            {
                var files = from xe in zip where xe.FileName.StartsWith(internalPath) && !xe.IsDirectory select xe;
                removeEntries(zip, files, true);

                var dirs = from xe in zip where xe.FileName.StartsWith(internalPath) && xe.IsDirectory select xe;
                removeEntries(zip, dirs, true);
            }
        }

        /// <summary>
        /// Gets files from achive.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="internalPath"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static IEnumerable<ArchiveItem> GetFiles(string zipFilePath, string internalPath, string extension)
        {
            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            // internalPath stays null or empty when not given, which selects the second branch
            // below.
            if (!string.IsNullOrEmpty(internalPath))
            {
                internalPath = internalPath.Replace(ArchiveHelper.WINDOWS_SEPARATOR, ArchiveHelper.INTERNAL_SEPARATOR);
            }
            
            var buffers = new List<ArchiveItem>();
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath))
            {
                IEnumerable<Ionic.Zip.ZipEntry> items = null;

                // With internalPath, an entry matches when internalPath occurs anywhere in its
                // name, not only as a prefix. For example, 'sub' matches both 'docs/sub/a.txt' and
                // 'subtitles.txt'.
                if (!string.IsNullOrEmpty(internalPath))
                {
                    var found = zip.Where(xe => 
                        {
                            return !string.IsNullOrEmpty(xe.FileName) && xe.FileName.Contains(internalPath); 
                        });

                    if (!string.IsNullOrEmpty(extension))
                    {
                        items = found.Where(xx => 
                        {
                            // Only the entry's extension has its dots removed, while the wanted
                            // value is just trimmed and lowercased. So 'txt' and 'TXT' match
                            // 'a.txt', but '.txt' matches nothing.
                            var currExt = Path.GetExtension(xx.FileName).Replace(".", "").Trim().ToLower();
                            var wantedExt = extension.Trim().ToLower();
                            return currExt == wantedExt; 
                        });
                    }
                    else
                    {
                        items = found;
                    }

                }
                else
                {
                    // Without internalPath, extension is matched as a case-sensitive substring of
                    // the extension including its dot. For example, both 'tx' and '.txt' match
                    // 'a.txt'.
                    items = from xe in zip
                            where string.IsNullOrEmpty(extension) || Path.GetExtension(xe.FileName).Contains(extension)
                            select xe;
                }

                // The deferred query is run here, while zip is still open. Each selected entry is
                // read fully into memory, so the returned list holds the bytes after the archive
                // is closed.
                foreach (Ionic.Zip.ZipEntry item in items)
                {
                    var ms = new MemoryStream();
                    item.Extract(ms);
                    buffers.Add(new ArchiveItem() { FileName = item.FileName, FileData = ms.ToArray() });
                }
            }
            
            return buffers;
        }

        /// <summary>
        /// Finds file in archive by given pattern of file name.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static IEnumerable<string> FindPattern(string zipFilePath, string pattern)
        {
            var buffers = new List<string>();
            {
                // pattern is a regular expression tested against the full entry name, folders
                // included. A match anywhere in the name counts unless the pattern is anchored.
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(pattern);
                using (var zip = new Ionic.Zip.ZipFile(zipFilePath))
                {
                    var x = from xe in zip where xe.FileName != null && reg.IsMatch(xe.FileName) select xe.FileName;
                    // Matching names are copied into a list so they stay usable after the archive
                    // is disposed.
                    if (x.Count() > 0)
                    {
                        buffers.AddRange(x);
                    }
                }
            }

            return buffers;
        }

        /// <summary>
        /// Find file in archive.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="fileNameFragments"></param>
        /// <returns></returns>
        public static IEnumerable<string> Find(string zipFilePath, params string[] fileNameFragments)
        {
            var buffers = new List<string>();

            // A null or empty fragment list returns an empty list without opening the archive.
            if (fileNameFragments != null && fileNameFragments.Length > 0)
            {
                using (var zip = new Ionic.Zip.ZipFile(zipFilePath))
                {
                    foreach (var fileNameFragment in fileNameFragments)
                    {
                        if (string.IsNullOrEmpty(zipFilePath))
                        {
                            throw new ArgumentNullException("zipFilePath");
                        }
                        
                        // Only the last segment of each name is searched, case-sensitively. An
                        // entry that matches several fragments is added once per fragment.
                        var x = from xe in zip where xe.FileName!=null && System.IO.Path.GetFileName(xe.FileName).Contains(fileNameFragment) select xe.FileName;
                        if (x.Count() > 0)
                        {
                            buffers.AddRange(x);
                        }
                    }
                }
            }

            return buffers;
        }

        /// <summary>
        /// Gets files and directories form specified location.
        /// </summary>
        /// <param name="zipFilePath"></param>
        /// <param name="internalPath"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetFilesFromPath(string zipFilePath, string internalPath)
        {
            var buffers = new List<string>();

            if (string.IsNullOrEmpty(zipFilePath))
            {
                throw new ArgumentNullException("zipFilePath");
            }
            if (!string.IsNullOrEmpty(internalPath))
            {
                internalPath = internalPath.Replace(ArchiveHelper.WINDOWS_SEPARATOR, ArchiveHelper.INTERNAL_SEPARATOR);
            }

            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath))
            {
                IEnumerable<Ionic.Zip.ZipEntry> items = null;
                if (string.IsNullOrEmpty(internalPath))
                {
                    // Without internalPath, only names with no '/' are returned, which are files
                    // at the root. Folder entries end in '/' and are left out.
                    items = from xe in zip where !xe.FileName.Contains(INTERNAL_SEPARATOR) select xe;
                }
                else
                {
                    // With internalPath, every entry whose name starts with it is returned, at any
                    // depth and including folder entries. For example, 'docs' also matches
                    // 'docs2/a.txt'.
                    items = from xe in zip where xe.FileName.StartsWith(internalPath) select xe;
                }

                if(items!=null && items.Count()>0)
                {
                    foreach (Ionic.Zip.ZipEntry item in items)
                    {
                        buffers.Add(item.FileName);
                    }
                }
            }

            return buffers;
        }

        /// <summary>
        /// Checks whether the path resolves to a location inside the base directory.
        /// </summary>
        /// <param name="baseDirectory"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool isInsideDirectory(string baseDirectory, string path)
        {
            // GetFullPath resolves '..' and relative parts, so the comparison sees the location a
            // write would really reach.
            var basePath = Path.GetFullPath(baseDirectory);
            // The trailing separator keeps a base of 'C:\out' from accepting 'C:\outer\x'.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // The comparison ignores case.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes entries form zip.
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="q"></param>
        /// <param name="save"></param>
        private static void removeEntries(Ionic.Zip.ZipFile zip, IEnumerable<Ionic.Zip.ZipEntry> q, bool save)
        {
            // When the query finds no entries, nothing is removed and nothing is saved.
            if (q.Count() > 0)
            {
                // The matches are copied to an array before any RemoveEntry. Removing while the
                // deferred query was still enumerating zip would change the collection under it.
                var entries = q.ToArray();
                for (int i = 0; i < entries.Length; i++)
                {
                    Ionic.Zip.ZipEntry entry = entries[i];
                    if (entry != null)
                    {
                        zip.RemoveEntry(entries[i]);
                    }
                }
                if (save)
                {
                    zip.Save();
                }
            }
        }
    }

    /// <summary>
    /// Represents archive zipped item.
    /// </summary>
    public sealed class ArchiveItem
    {
        /// <summary>
        /// File name.
        /// </summary>
        public string FileName { get; internal set; }

        /// <summary>
        /// File data.
        /// </summary>
        public byte[] FileData { get; internal set; }
    }
}
