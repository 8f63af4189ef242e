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
        None
    }
}
