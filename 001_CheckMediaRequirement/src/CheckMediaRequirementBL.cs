/*
 * Works out the recovery media needs and stores them in a settings file. Construction starts an
 * asynchronous disc-component initialisation, and its completion handler collects a disc count per
 * media type when USB recovery is unsupported. The handler then starts the USB component, whose
 * completion computes the USB size in whole gigabytes and raises SUCCESS. _listMedia and
 * _requirementSize are filled by these callbacks and read by WriteDataToXML, so a write shows only
 * results gathered before it runs. All outcomes are reported through one event as SUCCESS, FAILED
 * or EXCEPTION.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PELVOVANRecoveryMedia;
using MiteVelRecovery.Utilities;
using MiteVelRecoveryToolkit.KnownPath;

namespace CheckMediaRequirement
{
    /// <summary>
    /// Outcome passed to OnCheckRequirementFinished. FAILED comes only from a failed USB recovery
    /// state, and EXCEPTION comes from any caught exception.
    /// </summary>
    public enum CheckRequirementFinshedArgs
    {
        SUCCESS,
        FAILED,
        EXCEPTION
    }

    internal class CheckMediaRequirementBL
    {
        #region Constants
        /// <summary>
        /// A decimal gigabyte of 10^9 bytes, not 2^30, used to round the USB recovery size.
        /// </summary>
        private const int GBYTES = 1000000000;
        private const string XMLNAME = "MediaRequirementInfo.xml";
        /// <summary>
        /// Element looked up directly under the loaded document; its children DVD, DVDDL, BD, BDDL,
        /// EnoughSpace and UsbSpace receive the values.
        /// </summary>
        private const string MEDIA_REQUIREMENT = "MediaRequirement";
        #endregion
        #region Variables
        public delegate void CheckRequirementFinshedHandler(CheckRequirementFinshedArgs e);
        /// <summary>
        /// Each trigger checks this for null first, so an outcome raised with no subscriber is
        /// dropped without error. Handlers run synchronously on the thread that raises the outcome.
        /// </summary>
        public event CheckRequirementFinshedHandler OnCheckRequirementFinished = null;

        private CreateRecoveryDiscs createRecoveryDiscs = null;
        private CCreateUFDMedia createUFDMedia = null;
        /// <summary>
        /// Guards only the lazy creation in Instance; _syncLock separately serialises
        /// OnInitializeFinished.
        /// </summary>
        private static object _syncRoot = new Object();
        private object _syncLock = new Object();
        /// <summary>
        /// A struct held in a field, so its members are assigned in place and keep their values
        /// between callbacks.
        /// </summary>
        private DiscState _discState;
        /// <summary>
        /// Filled only when USB recovery is unsupported and the init state passes
        /// VCIValidInitState; otherwise it stays empty and every disc count is written as 0.
        /// </summary>
        private readonly List<MediaId> _listMedia = new List<MediaId>();
        /// <summary>
        /// Rounded-up USB size in gigabytes, written as UsbSpace. It stays 0 until a positive size
        /// is computed.
        /// </summary>
        private int _requirementSize = 0;
        /// <summary>
        /// Volatile, so the unlocked first check in Instance sees a fully assigned reference.
        /// </summary>
        private static volatile CheckMediaRequirementBL _Instance;
        #endregion
        #region Properties
        /// <summary>
        /// Only these five states count as a usable disc initialisation; any other state, including
        /// FAIL_INIT_FILE_ERROR, leaves _listMedia untouched.
        /// </summary>
        private bool VCIValidInitState
        {
            get
            {
                return _discState.VCIInitState == InitState.STATE_RECOVERY_USB ||
                       _discState.VCIInitState == InitState.STATE_INIT_VCI ||
                       _discState.VCIInitState == InitState.STATE_INIT_WRITE_DEVICE ||
                       _discState.VCIInitState == InitState.STATE_SEARCH_STORAGES ||
                       _discState.VCIInitState == InitState.STATE_WINPE;
            }
        }

        #endregion

        /// <summary>
        /// Only an existing file that loads is changed; a missing file or failed load writes
        /// nothing and raises no event. With resetXML true, the disc counts become 0 and
        /// EnoughSpace becomes True, but UsbSpace still takes _requirementSize.
        /// </summary>
        public void WriteDataToXML(bool resetXML)
        {
            string fullPath = String.Empty;
            string xmlPath = XMLNAME;
            XMLWrapper fileXML = new XMLWrapper();
            try
            {
                KnownPathManager knownPathMana = new KnownPathManager();
                fullPath = knownPathMana.GetKnownPath(KnownPathManager.PathEnum.APP_DATA);
                // The file sits in a fixed subfolder of the application data folder.
                fullPath = fullPath + "\\Sony Corporation\\VAIO Care\\";
                fullPath += xmlPath;
            }
            catch (Exception)
            {
                TriggerExceptionEvent();
            }
            // && stops early, so LoadXmlFile runs only for an existing file.
            if (File.Exists(fullPath) && fileXML.LoadXmlFile(fullPath))
            {
                MediaRequirement mediaRequirementInfo = new MediaRequirement();
                // All values are computed before any node changes, so a failure here leaves the
                // file untouched.
                GetDVDPresentation(resetXML, ref mediaRequirementInfo);
                try
                {
                    // If this element is missing, no values change, but the document is still
                    // saved.
                    XMLWrapper mediaReqInfoXML = fileXML.FindChild(MEDIA_REQUIREMENT);
                    if (null != mediaReqInfoXML)
                    {
                          // Each call returns MediaRequirement again (a found child's parent), so
                          // the next lookup starts there; the chain depends on that return value.
                          mediaReqInfoXML = SetChildNodeValue(mediaReqInfoXML,
                                                                        "DVD",
                                                                        mediaRequirementInfo.numberOfDVDRom.ToString());

                        mediaReqInfoXML = SetChildNodeValue(mediaReqInfoXML,
                                                                        "DVDDL",
                                                                        mediaRequirementInfo.numberOfDVDRomDualLayer.ToString());

                        mediaReqInfoXML = SetChildNodeValue(mediaReqInfoXML,
                                                                        "BD",
                                                                        mediaRequirementInfo.numberOfBDRom.ToString());

                        mediaReqInfoXML = SetChildNodeValue(mediaReqInfoXML,
                                                                        "BDDL",
                                                                        mediaRequirementInfo.numberOfBDDualLayer.ToString());

                        mediaReqInfoXML = SetChildNodeValue(mediaReqInfoXML,
                                                                        "EnoughSpace",
                                                                        mediaRequirementInfo.isEnoughSpace.ToString());
                        mediaReqInfoXML = SetChildNodeValue(mediaReqInfoXML,
                                                                        "UsbSpace",
                                                                        _requirementSize.ToString());
                    }
                    fileXML.GetRoot2();
                    fileXML.SaveXml(fullPath);
                }
                catch (Exception)
                {
                    TriggerExceptionEvent();
                }
            }
        }

        /// <summary>
        /// The first read creates an instance under double-checked locking, which also starts
        /// initialisation through the constructor. The setter replaces it without taking the lock.
        /// </summary>
        public static CheckMediaRequirementBL Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new CheckMediaRequirementBL();
                        }
                    }
                }
                return _Instance;
            }
            set
            {
                _Instance = value;
            }
        }
        /// <summary>
        /// Construction starts the asynchronous initialisation; results arrive later through
        /// OnInitializeFinished and then createUFDMedia_InitializeFinishedEvent. If the disc
        /// component cannot be built or initialised, the exception is thrown to the caller.
        /// </summary>
        public CheckMediaRequirementBL()
        {
            try
            {
                createRecoveryDiscs = new CreateRecoveryDiscs();
            }
            catch (Exception)
            {
                // Nothing has subscribed yet, so the failure also goes to the caller.
                TriggerExceptionEvent();
                throw;
            }
            // Always true here, because a failed construction above rethrows before reaching this
            // line.
            if (null != createRecoveryDiscs)
            {
                InitCRM();
            }
        }

        private void InitCRM()
        {
            try
            {
                createRecoveryDiscs.Initialize();
                createRecoveryDiscs.InitializeFinishedEvent += new CreateRecoveryDiscs.InitializeFinishedEventHandler(OnInitializeFinished);
            }
            catch (Exception)
            {
                // Runs inside the constructor, before anything has subscribed.
                TriggerExceptionEvent();
                throw;
            }
        }
        /// <summary>
        /// Reached on every non-failed path through OnInitializeFinishedCallBack, so USB sizing
        /// runs whether or not USB recovery is supported. Failures raise EXCEPTION but are not
        /// rethrown.
        /// </summary>
        private void InitUFB()
        {
            try
            {
                createUFDMedia = new CCreateUFDMedia();
                createUFDMedia.Initialize();
                createUFDMedia.InitializeFinishedEvent += new CCreateUFDMedia.OnInitializeFinishedEventHandler(createUFDMedia_InitializeFinishedEvent);
            }
            catch (Exception)
            {
                TriggerExceptionEvent();
            }
        }

        /// <summary>
        /// The lock keeps concurrent completions from interleaving. When USB recovery is supported,
        /// no disc query is made and mediaDVDInfoRecords stays null.
        /// </summary>
        private void OnInitializeFinished(Object sender, InitEventArgs args)
        {
            lock (_syncLock)
            {
                bool usbIsSupported = CCreateUFDMedia.IsUFDRecoverySupported();
                MediaDVDInfo[] mediaDVDInfoRecords = null;
                ArrayList supportedMediaTypes = null;

                if (!usbIsSupported)
                {
                    try
                    {
                        supportedMediaTypes = createRecoveryDiscs.GetSupportedMediaTypes();
                        mediaDVDInfoRecords = new MediaDVDInfo[supportedMediaTypes.Count];

                        // Each slot gets an object first so the loop below can fill its fields in
                        // the list's enumeration order.
                        for (int i = 0; i < supportedMediaTypes.Count; i++)
                        {
                            mediaDVDInfoRecords[i] = new MediaDVDInfo();
                        }
                        int index = 0;
                        foreach (MediaType item in supportedMediaTypes)
                        {
                            mediaDVDInfoRecords[index].mediaType = item;
                            mediaDVDInfoRecords[index].nCount =
                                createRecoveryDiscs.GetRecoveryDiscsCount(item);
                            index++;
                        }
                    }
                    catch (Exception)
                    {
                        // Replacing args sets the state to FAIL_INIT_FILE_ERROR. That state is not
                        // FAIL_INIT_RECOVERY_USB, so the callback still runs, but
                        // VCIValidInitState is false and any partial records are ignored.
                        args = new InitEventArgs(InitState.FAIL_INIT_FILE_ERROR);
                        TriggerExceptionEvent();
                    }
                }
                // Only this state yields FAILED, and the return skips USB initialisation, so no
                // SUCCESS follows.
                if (args.State == InitState.FAIL_INIT_RECOVERY_USB)
                {

                    TriggerFailEvent();
                    return;
                }

                OnInitializeFinishedCallBack(args.State, usbIsSupported, mediaDVDInfoRecords);
            }
        }

        /// <summary>
        /// The disc state is recorded only when USB recovery is unsupported. When it is supported,
        /// mediaInfo is null and is never read.
        /// </summary>
        private void OnInitializeFinishedCallBack(InitState state, bool usbIsSupported,
                                                         MediaDVDInfo[] mediaInfo)
        {
            if (!usbIsSupported)
            {
                _discState.VCIInitialized = true;
                _discState.VCIInitState = state;
                if (VCIValidInitState)
                {
                    // mediaInfo is non-null here, because a failed query changes the state to one
                    // VCIValidInitState rejects.
                    foreach (MediaDVDInfo media in mediaInfo)
                    {
                        MediaId mediaId = new MediaId()
                        {
                            ID = media.mediaType,
                            DiscCount = media.nCount
                        };
                        _listMedia.Add(mediaId);
                    }
                }
            }
            InitUFB();
        }

        /// <summary>
        /// Turns the recovery size in bytes into whole gigabytes, rounded up, and then raises
        /// SUCCESS. A failed size query raises EXCEPTION instead.
        /// </summary>
        private void createUFDMedia_InitializeFinishedEvent(object sender, UFDInitFinishedEventArgs args)
        {
            ulong size = 0;
            try
            {
                createUFDMedia.GetRecoverySize(ref size);
            }
            catch (Exception)
            {
                TriggerExceptionEvent();
                return;
            }
            // Example: 4,500,000,000 bytes gives 4 with a remainder of 500,000,000, so the result
            // becomes 5. Exactly 8,000,000,000 bytes stays 8.
            int requirementGBSize = (int)(size /GBYTES);
            if (size % GBYTES > 0)
            {
                requirementGBSize++;
            }
            // A zero size, from an empty recovery image, leaves the previous value (0 by default)
            // in place.
            if (requirementGBSize > 0)
            {
                _requirementSize = requirementGBSize;
            }
            TriggerSuccessEvent();
        }

        /// <summary>
        /// Starts from zero counts and EnoughSpace true, which is the full result when isInitOnly
        /// is true. Entries with no discs are skipped and leave both their count and the space flag
        /// alone. A repeated type keeps the last count seen.
        /// </summary>
        private void GetDVDPresentation(bool isInitOnly, ref MediaRequirement mediaRequirement)
        {
            mediaRequirement.numberOfBDDualLayer = 0;
            mediaRequirement.numberOfBDRom = 0;
            mediaRequirement.numberOfDVDRom = 0;
            mediaRequirement.numberOfDVDRomDualLayer = 0;
            mediaRequirement.isEnoughSpace = true;
            double recSize = 0;
            if (!isInitOnly)
            {
                foreach (MediaId mediaId in _listMedia) 
                {
                    if(mediaId.DiscCount <= 0)
                        continue;
                    switch (mediaId.ID)
                    {
                        case MediaType.DVD_RECOVERY:
                            mediaRequirement.numberOfDVDRom = mediaId.DiscCount;
                            // This flag is true when space is insufficient; the
                            // negation below turns it into "enough". Any single type lacking space
                            // makes the overall result false.
                            bool isDVDSpaceInsufficient = HDDState.STATE_HDD_INSUFFICIENT_SPACE ==
                                                    createRecoveryDiscs.IsEnoughHDDSpaceForMediaType
                                                        (mediaId.ID, out recSize);
                            // Example: DVD space is enough and BD space is insufficient, so true
                            // && true stays true, then true && false gives false.
                            mediaRequirement.isEnoughSpace = mediaRequirement.isEnoughSpace &&
                                                             !isDVDSpaceInsufficient;
                            break;
                        case MediaType.DVD_RECOVERY_DUAL_LAYER:
                            mediaRequirement.numberOfDVDRomDualLayer = mediaId.DiscCount;
                            bool isDVDDlSpaceInsufficient = HDDState.STATE_HDD_INSUFFICIENT_SPACE ==
                                                      createRecoveryDiscs.
                                                          IsEnoughHDDSpaceForMediaType
                                                          (mediaId.ID, out recSize);
                            mediaRequirement.isEnoughSpace = mediaRequirement.isEnoughSpace &&
                                                             !isDVDDlSpaceInsufficient;
                            break;
                        case MediaType.BD_RECOVERY:
                            mediaRequirement.numberOfBDRom = mediaId.DiscCount;
                            bool isBDSpaceInsufficient = HDDState.STATE_HDD_INSUFFICIENT_SPACE ==
                                                   createRecoveryDiscs.IsEnoughHDDSpaceForMediaType
                                                       (mediaId.ID, out recSize);
                            mediaRequirement.isEnoughSpace = mediaRequirement.isEnoughSpace &&
                                                             !isBDSpaceInsufficient;
                            break;
                        case MediaType.BD_RECOVERY_DUAL_LAYER:
                            mediaRequirement.numberOfBDDualLayer = mediaId.DiscCount;
                            bool isBDDlSpaceInsufficient = HDDState.STATE_HDD_INSUFFICIENT_SPACE ==
                                                     createRecoveryDiscs.IsEnoughHDDSpaceForMediaType
                                                         (mediaId.ID, out recSize);
                            mediaRequirement.isEnoughSpace = mediaRequirement.isEnoughSpace &&
                                                             !isBDDlSpaceInsufficient;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the value attribute of the named child and returns the node it started from; an
        /// empty value leaves the attribute unchanged, and a missing child changes nothing.
        /// </summary>
        private XMLWrapper SetChildNodeValue(XMLWrapper xml, string node, string value)
        {
            // The null check comes first, so a null from an earlier step is passed along
            // unchanged.
            if (null != xml && xml.FindChild2(node))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    xml.UpdateAttribute("value", value);
                }
                xml = xml.GetParent();
            }
            return xml;
        }

        /// <summary>
        /// Used for every caught exception; when nothing is subscribed, as during construction, the
        /// outcome is dropped.
        /// </summary>
        private void TriggerExceptionEvent()
        {
            if (null != OnCheckRequirementFinished)
            {
                OnCheckRequirementFinished(CheckRequirementFinshedArgs.EXCEPTION);
            }
        }

        private void TriggerSuccessEvent()
        {
            if (null !=OnCheckRequirementFinished)
            {
                OnCheckRequirementFinished(CheckRequirementFinshedArgs.SUCCESS);
            }
        }

        private void TriggerFailEvent()
        {
            if (null != OnCheckRequirementFinished)
            {
                OnCheckRequirementFinished(CheckRequirementFinshedArgs.FAILED);
            }
        }
    }
}
