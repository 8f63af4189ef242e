/// <summary>
/// The rest of StatisticsReportWriter (written for the build): the name its texts are looked up
/// by. It hands on to the hidden-string lookup StringDecoder (018); nothing is decoded here.
/// </summary>
internal sealed partial class StatisticsReportWriter
{
    private static class StringTable
    {
        internal static string cv(int id)
        {
            return StringDecoder.GetString(id);
        }
    }
}
