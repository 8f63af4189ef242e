/// <summary>
/// Resource keys the test actions hand to their lazy localizer.
/// </summary>
internal sealed partial class TestActionFactory
{
    /// <summary>Keys of the Google (GData) connectivity checks.</summary>
    private static class GDataHelper
    {
        public const string ConnectivityErrorMessage = nameof(ConnectivityErrorMessage);
    }
}
