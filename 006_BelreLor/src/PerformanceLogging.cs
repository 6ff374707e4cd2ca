/*
 * Keeps timestamped messages in one in-memory string, timed by a shared stopwatch; every call does
 * nothing unless the enabled flag is true.
 */
namespace BelreLor
{
    public class PerformanceLogging
    {

        private static bool performanceLoggingEnabled = false;
        private static string LoggedMessages = "";
        private static System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        private static long previousElapsedMs = 0;

        public static void LogMessage(string message)
        {
            if (performanceLoggingEnabled == true)
            {
                // Each line holds the total elapsed time, the time since the previous message,
                // then the text; at 250 ms after a prior 100 it reads "250 ms\t150 ms\tmessage".
                LoggedMessages += string.Format("{0} ms\t{1} ms\t{2}\r\n", stopwatch.ElapsedMilliseconds, stopwatch.ElapsedMilliseconds - previousElapsedMs, message);
                previousElapsedMs = stopwatch.ElapsedMilliseconds;
            }
        }

        public static void StartStopwatch()
        {
            if (performanceLoggingEnabled == true)
            {
                stopwatch.Start();
            }
        }

        public static void InterruptStopwatch()
        {
            if (performanceLoggingEnabled == true)
            {
                LoggedMessages += "---------------PAUZE---------------\r\n";
                // Stopping keeps the accumulated time, so a later StartStopwatch resumes the
                // running totals.
                stopwatch.Stop();
            }
        }

        public static void AppendToLogFileAndReset()
        {
        }
    }
}
