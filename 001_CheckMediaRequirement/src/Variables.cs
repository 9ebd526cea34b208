/*
 * Plain data holders. DiscState records the disc initialisation result, MediaRequirement carries
 * the counts and space flag written to the settings file, and MediaDVDInfo and MediaId each pair a
 * media type with its disc count.
 */
using PELVOVANRecoveryMedia;

namespace CheckMediaRequirement
{
    public struct DiscState
    {
        public bool VCIInitialized;

        public InitState VCIInitState;

        public bool ACPowerOn;

        /// <summary>
        /// Never read.
        /// </summary>
        public int SelectedMedia;
    }

    public struct MediaRequirement
    {
        public int numberOfDVDRom;

        public int numberOfDVDRomDualLayer;

        public int numberOfBDRom;

        public int numberOfBDDualLayer;

        public bool isEnoughSpace;
    }
    public class MediaDVDInfo
    {
        public MediaType mediaType;
        public int nCount;
    }

    public class MediaId
    {
        public MediaType ID;
        public string Media;
        public int DiscCount;
    }

}
