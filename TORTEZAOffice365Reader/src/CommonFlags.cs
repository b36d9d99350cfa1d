/*
 * Holds two shared flags, stop and pause, both false at start.
 */
namespace TORTEZA.Office365Reader
{
    static class CommonFlags
    {
        internal static bool IsStop = false;
        internal static bool IsPause = false;
    }
}
