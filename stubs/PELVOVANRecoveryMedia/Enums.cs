// Stand-in for the disc and USB recovery-media library: its enumerations. Its callers were written against
// different versions of the library, so a state carries each version's name, and names that mean the same
// state share one value.
namespace PELVOVANRecoveryMedia
{
    public enum InitState
    {
        Success,
        P1FromSinkBladhNotFoundSuccess,
        VolumeSerialMismatchMinorApply,
        VolumeSerialMismatchMinorCorrupt,
        SupportVCIv1,
        ApplyMVFailed,
        FreeSpaceNotEnough,
        SupportNothing,
        P1FromSinkBladhCorrupt,
        Exception,
        NoExistDisc,
        STATE_INIT_VCI = Success,
        STATE_RECOVERY_USB,
        STATE_INIT_WRITE_DEVICE,
        STATE_SEARCH_STORAGES,
        STATE_WINPE,
        FAIL_INIT_RECOVERY_USB = SupportNothing,
        FAIL_INIT_FILE_ERROR = Exception,
        INIT_FAIL = Exception
    }

    public enum MediaType
    {
        Unknown,
        Cd,
        Dvd,
        DvdDualLayer,
        BluRay,
        BluRayDualLayer,
        DVD_RECOVERY = Dvd,
        DVD_RECOVERY_DUAL_LAYER = DvdDualLayer,
        BD_RECOVERY = BluRay,
        BD_RECOVERY_DUAL_LAYER = BluRayDualLayer,
        DVD_ALL = Dvd,
        DVD_DL = DvdDualLayer,
        BluRay_DL = BluRayDualLayer
    }

    public enum HDDState
    {
        SpaceEnough,
        SpaceNotEnough,
        STATE_HDD_INSUFFICIENT_SPACE = SpaceNotEnough,
        HDD_ENOUGH_SPACE = SpaceEnough,
        HDD_NOTENOUGH_SPACE = SpaceNotEnough,
        NO_ENOUGH_SPACE = SpaceNotEnough,
        Error = SpaceNotEnough
    }

    public enum UFDInitStateEnum
    {
        Success,
        Prohibited,
        UFD_INIT_FAILURE
    }

    /// <summary>
    /// The state of an optical recorder's disc. Available (READY) is a blank disc that can be written.
    /// </summary>
    public enum MediaState
    {
        Detecting,
        Available,
        Invalid,
        NotPresent,
        BLANK,
        STATE_UNKNOWN = Detecting,
        READY = Available,
        NO_MEDIA = NotPresent
    }

    public enum WriteAction
    {
        CREATE_IMAGE,
        WRITE_TO_MEDIA,
        VERIFY_MEDIA
    }

    public enum DiscStatus
    {
        COMPLETE,
        ERROR,
        CANCEL,
        CANCEL_ING,
        VERIFY_ERROR,
        ERROR_QAC,
        ERROR_QAC_LICENSE_PROHIBITION,
        ERROR_QAC_INVALID_PARAM,
        ERROR_QAC_CANNOT_FIND_FILE,
        ERROR_QAC_NO_DATA_FOR_SIGNATURE,
        ERROR_QAC_INCORRECT_DATA,
        ERROR_QAQ_INVALID_SIGNATURE,
        ERROR_QAQ_DECRYPT_ERROR,
        ERROR_QAC_CRYPTO_CORRUPTED_SIGNATURE,
        ERROR_QAC_NOT_ENOUGH_MEMORY,
        DiscStatusOK = COMPLETE
    }

    public enum VRCErrorCodes
    {
        AccessDenied = 1,
        BootPERecoveryFailed,
        CopyFailed,
        FailedToCreateFolder,
        IdfNotFound,
        InstallationFailed,
        InvalidArg,
        MissingOrCorruptedFiles,
        NoACPower,
        NoOpticalDrive,
        NoRecoveryPartition,
        OutOfMemory,
        ProcessingIdf,
        Subsystem,
        VRC_ERR_ACCESS_DENIED = AccessDenied,
        VRC_ERR_BOOT_FAILED = BootPERecoveryFailed,
        VRC_ERR_COPY_FAILED = CopyFailed,
        VRC_ERR_CREATE_FOLDER_FAILED = FailedToCreateFolder,
        VRC_ERR_IDF_FILE_NOT_FOUND = IdfNotFound,
        VRC_ERR_INSTALL_FAILED = InstallationFailed,
        VRC_ERR_INVALID_ARG = InvalidArg,
        VRC_ERR_MISSING_OR_CORRUPTED_FILE = MissingOrCorruptedFiles,
        VRC_ERR_NO_AC_POWER = NoACPower,
        VRC_ERR_NO_OPTICAL_DRIVE = NoOpticalDrive,
        VRC_ERR_NO_RECOVERY_PARTITION = NoRecoveryPartition,
        VRC_ERR_NOT_ENOUGH_MEMORY = OutOfMemory,
        VRC_ERR_PROCESSING_IDF_FILE = ProcessingIdf,
        VRC_ERR_SUBSYSTEM_FAILURE = Subsystem,
        VRC_ERROR_ACCESS_DENIED = AccessDenied,
        VRC_ERROR_BOOTPE_INSTALL_FAILED = BootPERecoveryFailed,
        VRC_ERROR_CUSTOM_COPY_SELECTIONRESTORE_ERROR = CopyFailed,
        VRC_ERROR_FAILED_TO_CREATE_FOLDER = FailedToCreateFolder,
        VRC_ERROR_IDF_NOT_FOUND = IdfNotFound,
        VRC_ERROR_IMAGE_RECOVERY = InstallationFailed,
        VRC_ERROR_INVALID_ARG = InvalidArg,
        VRC_ERROR_MISSING_OR_CORRUPTED_FILES = MissingOrCorruptedFiles,
        VRC_ERROR_NO_AC_POWER = NoACPower,
        VRC_ERROR_NO_CUSTOM_MEDIA = NoOpticalDrive,
        VRC_ERROR_NO_RECOVERY_PARTITION = NoRecoveryPartition,
        VRC_ERROR_OUTOFMEMORY = OutOfMemory,
        VRC_ERROR_PROCESS_IDF_FAILED = ProcessingIdf,
        VRC_ERROR_SUBSYSTEM = Subsystem
    }

    public enum LoggingLevel
    {
        None,
        Debug,
        Info,
        Warning,
        Error,
        eLOGGING_OFF = None,
        eLOGGING_DEBUG = Debug,
        eLOGGING_INFO = Info,
        eLOGGING_WARNING = Warning,
        eLOGGING_ERR = Error
    }

    public enum UFDStateEnum
    {
        Usable,
        Unusable
    }

    public enum UFDWriteAction
    {
        NONE,
        PREPARED,
        FORMAT_DISK,
        COPYING_FILE,
        VERIFY,
        NOTIFY_COMPLETED
    }

    public enum UFDFinishedStatus
    {
        COMPLETED,
        CANCEL,
        ERROR
    }

    /// <summary>
    /// The result of a USB drive creation; 0 is success (UFDFinishedEventArgs.ResultValueEnum.RESULTVALUE_SUCCESS).
    /// </summary>
    public enum UFDFinishedResultValue
    {
        CREATEUFDMEDIA_ERROR_UNKNOWN_ERROR = 1,
        CREATEUFDMEDIA_ERROR_FORMAT_DISK_FAILED,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_FAILURE,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_HASHCACHEVALUE_CAL_ERROR,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_INVALIDARGUMENT_ERROR,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_INVALIDDATA_ERROR,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_ITEM_NOTEXIST,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYFAILED,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYINVALIDDATA,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYNOTFINALIZED,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYNOTINITIALIZED,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYNOUPDATEDATA,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYSED_INCONSISTENT,
        CREATEUFDMEDIA_ERROR_REDDOT_VERIFYSED_NOUPDATEDATA
    }
}
