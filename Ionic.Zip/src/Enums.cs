namespace Ionic.Zip
{
    /// <summary>
    /// When zip64 records are written: only where the entry count, a size or an offset passes the
    /// classic limits.
    /// </summary>
    public enum Zip64Option
    {
        AsNecessary,
    }

    /// <summary>
    /// What extraction does with a file that is already on disk.
    /// </summary>
    public enum ExtractExistingFileAction
    {
        OverwriteSilently,
    }

    /// <summary>
    /// How the entries added from now on are encrypted; None is the unset state.
    /// </summary>
    public enum EncryptionAlgorithm
    {
        None,
        WinZipAes256,
    }
}
