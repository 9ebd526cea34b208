// Stand-in for the reinstall engine's item, enum, event-argument, exception and logging types that
// AppsDriversRecovery's callers name.
using System;
using System.Diagnostics;

namespace VAIOREAD
{
    /// <summary>
    /// One application or driver of the list; the user's check box sets IsSelected.
    /// </summary>
    public class ModuleView
    {
        internal ModuleView(string name, string description, string source, int discIndex)
        {
            Name = name;
            Description = description;
            Source = source;
            DiscIndex = discIndex;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public bool IsSelected { get; set; }
        internal string Source { get; private set; }
        internal int DiscIndex { get; private set; }
    }

    public enum ListStatus { SUCCESS, CANCELLED, NO_ASSEMBLY, NO_XPAIR, EXCEPTION }

    public enum MismatchType { NONE, BITNESS, OS, BOTH }

    public enum GotAppDriverList { OK, NOT_OK, NOT_READY }

    public enum InstallFilter { AppsDrivers }

    public enum InstallStatus { Successful, Failed, Canceled }

    public enum InstallAction { Copying, Installing, Finished }

    public enum VRCErrorCodes
    {
        AccessDenied, BootPERecoveryFailed, CopyFailed, FailedToCreateFolder, IDFNotFound, InstallationFailed, InvalidArg,
        MissingOrCorruptedFiles, NoACPower, NoOpticalDrive, NoRecoveryPartition, OutOfMemory, ProcessingIDF, Subsystem
    }

    public class VRCException : Exception
    {
        public VRCException(VRCErrorCodes errorCode, Exception inner)
            : base(errorCode.ToString() + ": " + inner.Message, inner)
        {
            ErrorCode = errorCode;
        }

        public VRCErrorCodes ErrorCode { get; private set; }
    }

    public class InstallStatusEventArgs : EventArgs
    {
        public InstallStatusEventArgs(InstallAction action, string moduleName)
        {
            Action = action;
            ModuleName = moduleName;
        }

        public InstallAction Action { get; private set; }
        public string ModuleName { get; private set; }
    }

    public class InstallFinishedEventArgs : EventArgs
    {
        public InstallFinishedEventArgs(InstallStatus status, VRCException error)
        {
            Status = status;
            Error = error;
        }

        public InstallStatus Status { get; private set; }
        public VRCException Error { get; private set; }
    }

    public class SetupFailedEventArgs : EventArgs
    {
        public SetupFailedEventArgs(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }

    public enum LoggingLevel { NOLOGGING, ERROR_LOGGING, WARNING_LOGGING, INFO_LOGGING, DEBUG_LOGGING }

    /// <summary>
    /// The engine writes its log to the trace, up to the level enabled here.
    /// </summary>
    public static class Utility
    {
        private static LoggingLevel level = LoggingLevel.NOLOGGING;

        public static void EnableLog(LoggingLevel logLevel)
        {
            level = logLevel;
        }

        internal static void Log(LoggingLevel messageLevel, string message)
        {
            if (messageLevel <= level)
            {
                Trace.WriteLine("Reinstall engine: " + message);
            }
        }
    }
}
