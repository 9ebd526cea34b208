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
        BD_RECOVERY_DUAL_LAYER = BluRayDualLayer
    }

    public enum HDDState
    {
        SpaceEnough,
        SpaceNotEnough,
        STATE_HDD_INSUFFICIENT_SPACE = SpaceNotEnough
    }

    public enum UFDInitStateEnum
    {
        Success,
        Prohibited,
        UFD_INIT_FAILURE
    }
}
