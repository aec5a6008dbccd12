// Stand-in for the in-game log viewer's Reporter (only whether its window is on screen), written for this game's calls.
namespace LogReporter
{
    public class Reporter
    {
        /// <summary>
        /// True while the log window is shown; menus block their input then.
        /// </summary>
        public static bool ShowReporter;
    }
}
