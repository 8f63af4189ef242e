namespace mireza.Common
{
    /// <summary>
    /// None comes last, so it is not the default value of 0.
    /// </summary>
    public enum FileHashType
    {
        Md5,
        Sha1,
        DropBoxSha256,
        QuickXor,
        None,
        CRC32C,
        TempJSon,
        Sha512,

        // Other names callers give the hashes above.
        MD5 = Md5,
        dropbox = DropBoxSha256,
        XSHA256 = QuickXor,
        Hex = Md5
    }
}
