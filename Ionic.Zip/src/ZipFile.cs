using System.Collections.Generic;

namespace Ionic.Zip
{
    /// <summary>
    /// The ZipFile type represents a zip archive file.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
    [System.Runtime.InteropServices.Guid("ebc25cf6-9120-4283-b972-0e5520d00005")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class ZipFile : System.Collections.Generic.IEnumerable<ZipEntry>,
                                   System.Collections.IEnumerable,
                                   System.IDisposable
    {
        /// <summary>
        /// Returns an enumerator that walks the entries in this ZipFile.
        /// </summary>
        IEnumerator<ZipEntry> IEnumerable<ZipEntry>.GetEnumerator()
        {
            // The iterator is deferred, so _entries is read only as the caller advances, one entry
            // per step. Entries come in the order _entries.Values gives them.
            foreach (ZipEntry e in _entries.Values)
                yield return e;
        }
    }
}
