// Stand-in for the disc and USB recovery-media library: its log switch. Once enabled, the library writes
// what it does at the given level or above to the trace.
using System.Diagnostics;

namespace PELVOVANRecoveryMedia
{
    public static class Utility
    {
        private static LoggingLevel _level = LoggingLevel.None;

        public static void EnableLog(LoggingLevel level)
        {
            _level = level;
        }

        internal static void Log(LoggingLevel level, string message)
        {
            if (_level != LoggingLevel.None && level >= _level)
            {
                Trace.WriteLine("RecoveryMedia: " + message);
            }
        }
    }
}
