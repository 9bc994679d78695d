/// <summary>
/// Constant class representing all resources of the project: achievements, leaderboards, and events.
/// </summary>
public static class GPGSIds
{
    /// <summary>
    /// These are constants, so their values are copied into callers, and a change needs any
    /// assembly using them rebuilt.
    /// </summary>
    public const string achievement_test_01 = "ACHIEVEMENT_ID_TEST_01";
    public const string achievement_test_02 = "ACHIEVEMENT_ID_TEST_02";
    public const string achievement_test_03 = "ACHIEVEMENT_ID_TEST_03";
    public const string achievement_test_04 = "ACHIEVEMENT_ID_TEST_04";
}
