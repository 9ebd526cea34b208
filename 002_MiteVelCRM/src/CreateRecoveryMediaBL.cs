/*
 * Coordinates creating recovery media on optical discs or USB flash drives, standing between an
 * agent reached through VCAgentInstance.CRMAPIInstance and the view models of the wizard pages.
 * Init loads resources, saves the autoplay setting and creates the agent's disc and flash-drive
 * instances. The agent then reports back through the callback methods, which update the shared
 * _discState, _usbState, _listMedia and drive collections, mostly by marshalling onto
 * UIDispatcher. EnableButtons recomputes every page's Next button from that state. The
 * PageNClickNext and Select methods move the wizard forward, and StartBurningProcess hands the
 * chosen media to the burn events. UIDispatcher must be set before any agent callback arrives, and
 * MainWindowExit undoes what Init changed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections;
using Microsoft.Win32;
using System.Windows.Resources;
using MiteVelToolkit.Metrics;
using PELVOVANRecoveryMedia;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Common.Framework;
using MiteVel.CRM.ViewModel;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Globalization;

namespace MiteVel.CRM
{
    /// <summary>
    /// Business logic class for Create Recovery Media
    /// </summary>
    public class CreateRecoveryMediaBL
    {
        /// <summary>
        /// Private, so the only way to get an instance is GetInstance, which creates one instance
        /// and then reuses it.
        /// </summary>
        private CreateRecoveryMediaBL()
        {
        }

        #region CALLBACK FUNCTIONS

        /// <summary>
        /// Delegate for VCI callbacks to UI
        /// </summary>
        /// <param name="sender"></param>
        public delegate void InitFinshedHandler(Object sender);

        /// <summary>
        /// Callback for PageTask.cs to indicate the burning process has complete
        /// </summary>
        /// <param name="sender"></param>
        public event InitFinshedHandler OnInitFinished;

        /// <summary>
        /// Delegate for task dialog to be executed on the dispatcher
        /// </summary>
        /// <param name="content"></param>
        /// <param name="instruction"></param>
        /// <param name="buttonSet"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public delegate TaskDialogResult TaskDialogHandler(
                String content, String instruction, int buttonSet, TaskDialogStandardIcon icon);

        /// <summary>
        /// Callback for VCCreatRecoveryMedia.cs to popup Task Dialog
        /// </summary>
        /// <param name="sender"></param>
        public event TaskDialogHandler OnPopupTaskDialog;

        /// <summary>
        /// Delegate for burning opticial media
        /// </summary>
        /// <param name="oc">Observable Collection Result</param>
        /// <param name="media">Media Id</param>
        /// <param name="verify">Whether to verify</param>
        /// <param name="drive">Drive index</param>
        public delegate void StartBurningDiscHanlder(ObservableCollection<DiscDataItem> oc, PELVOVANRecoveryMedia.MediaType media, bool verify, int drive);

        /// <summary>
        /// Callback for CreateRecoveryDiscsInstance
        /// </summary>
        /// <param name="fileNameWithPath"></param>
        public event StartBurningDiscHanlder OnStartBurningDisc;

        /// <summary>
        /// Delegate for starting the media burning process
        /// </summary>
        /// <param name="verify"></param>
        /// <param name="index"></param>
        public delegate void StartBurningUSBHanlder(bool verify, int index);

        /// <summary>
        /// Callback for CreateRecoveryUFDInstance
        /// </summary>
        /// <param name="fileNameWithPath"></param>
        /// <param name="valume"></param>
        /// <param name="fsType"></param>
        public event StartBurningUSBHanlder OnStartBurningUSB;

        /// <summary>
        /// Callback for PageTask.cs to indicat to set DVD img
        /// </summary>
        /// <param name="sender"></param>
        public event FindDVDImgHandler OnSetDVDImg;

        /// <summary>
        /// Callback for PageTask.cs to indicat to set DVD img
        /// </summary>
        /// <param name="sender"></param>
        public event FindDVDDLImgHandler OnSetDVDDLImg;

        /// <summary>
        /// Callback for PageTask.cs to indicat to set Bluray DVD img
        /// </summary>
        /// <param name="sender"></param>
        public event FindBDImgHandler OnSetBDImg;
        
        /// <summary>
        /// Callback for PageTask.cs to indicat to set Bluray DVD img DL
        /// </summary>
        /// <param name="sender"></param>
        public event FindBDDLImgHandler OnSetBDDLImg;

        /// <summary>
        /// Callback for PageTask.cs to indicat to set ClosewindowHanlder
        /// </summary>
        /// <param name="sender"></param>
        public event CloseMainWindowHanlder OnCloseMainWindow;

        #endregion CALLBACK FUNCTIONS

        #region LOCAL VARIABLES
        /// <summary>
        /// Name of the registry value holding the log level. The four level strings below are
        /// matched with a case-sensitive switch, so "debug" maps to no level.
        /// </summary>
        private const string LOGGING_LEVEL = "LoggingLevel";
        private const string LOGGING_DEBUG = "Debug";
        private const string LOGGING_WARNING = "Warning";
        private const string LOGGING_INFO = "Info";
        private const string LOGGING_ERROR = "Error";
        /// <summary>
        /// These set names are registry subkeys under the settings key. GetMediaAndDriveSelection
        /// and GetVC50RegistryMediaSet read burn records from them, and IsUSBFlashCreated reads
        /// USBSet.
        /// </summary>
        private const string DVD_SET = "DVDSet";
        private const string DVDDL_SET = "DVDDLSet";
        private const string BD_SET = "BDSet";
        private const string CD_SET = "CDSet";
        private const string USB_SET = "USBSet";
        private const string BDDL_SET = "BDDLSet";
        /// <summary>
        /// OnPropertyChangedCallBack compares this name ignoring case.
        /// </summary>
        private const string IS_AC_POWER_ON = "IsACPowerOn";
        /// <summary>
        /// Filled by SetUSBItemContent with a drive letter and a volume name, for example "(E:)
        /// BACKUP".
        /// </summary>
        private const string DRIVE_NAME_FORMAT = "({0}) {1}";
        /// <summary>
        /// Decimal gigabyte of 10^9 bytes. It turns byte counts into the GB figures shown on the
        /// USB page, for example 16,000,000,000 bytes gives 16.0.
        /// </summary>
        private const int GBYTES = 1000000000;
        private const string CAPTION = "PELVOVAN Care";

        /// <summary>
        /// One entry per optical media type the agent supports. Media is the localized type text,
        /// and DiscCount is how many discs a full recovery set of that type needs.
        /// </summary>
        private class MediaId
        {
            public PELVOVANRecoveryMedia.MediaType ID;
            public String Media;
            public int DiscCount;
        }

        /// <summary>
        /// The init callbacks append to this list, and OnDiscListChangeEventCallBack clears and
        /// rebuilds it. _discState.SelectedMedia is an index into it.
        /// </summary>
        private readonly List<MediaId> _listMedia = new List<MediaId>();
        private readonly AccFunctions _acc = new AccFunctions();
        /// <summary>
        /// Read once, when the singleton is constructed, and used for localized resource strings
        /// and autoplay handling.
        /// </summary>
        private readonly VCCommonFunc _vcCommonFunc = App._VCComm;
        /// <summary>
        /// Serializes the two init-finished callbacks, which may arrive on agent threads in either
        /// order and both write _recoveryFinished, _discState and _usbState.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Burn dates found in the registry for the selected media type. A non-empty list makes
        /// Page031ClickNext ask before recreating a single-disc set.
        /// </summary>
        private readonly List<String> _listBurnDates = new List<String>();

        /// <summary>
        /// These view model singletons are fetched by field initializers, that is, during the first
        /// GetInstance call.
        /// </summary>
        private MiteVel.CRM.ViewModel._01IntroPageViewModel _introductionViewModel = MiteVel.CRM.ViewModel._01IntroPageViewModel.GetInstance();
        private MiteVel.CRM.ViewModel._02SelectMediaPageViewModel _selectMediaViewModel = MiteVel.CRM.ViewModel._02SelectMediaPageViewModel.GetInstance();
        private MiteVel.CRM.ViewModel._031SelectDiscPageViewModel _selectDiscViewModel = MiteVel.CRM.ViewModel._031SelectDiscPageViewModel.GetInstance();
        private MiteVel.CRM.ViewModel._032SelectUSBPageViewModel _selectUSBViewModel = MiteVel.CRM.ViewModel._032SelectUSBPageViewModel.GetInstance();
        private MiteVel.CRM.ViewModel._041StartCreateDiscPageViewModel _startCreateDiscViewModel = MiteVel.CRM.ViewModel._041StartCreateDiscPageViewModel.GetInstance();
        private MiteVel.CRM.ViewModel._042StartCreateUSBPageViewModel _startCreateUSBViewModel = MiteVel.CRM.ViewModel._042StartCreateUSBPageViewModel.GetInstance();

        /// <summary>
        /// Each init callback ORs in its own bit, so after both have run Flag is VCI | UFD (value
        /// 3), whatever order they arrived in.
        /// </summary>
        [Flags]
        private enum RecoveryFinished
        {
            VCI = 1,
            UFD = 2
        }

        /// <summary>
        /// Holds each init callback's status. The UFD callback copies VCIStatus into _discState, so
        /// it sees whatever the VCI callback stored, or the enum's default if that callback has not
        /// run yet.
        /// </summary>
        private class RecoveryFinishedState
        {
            public RecoveryFinished Flag;
            public UFDInitStateEnum UFDStatus;
            public InitState VCIStatus;
        }
        private readonly RecoveryFinishedState _recoveryFinished = new RecoveryFinishedState();

        /// <summary>
        /// Page01ClickNext returns one of these values to tell the caller which wizard page to show
        /// next.
        /// </summary>
        public enum PageID
        {
            Intro = 0,
            SelectMedia = 1,
            SelectOpticalDrive = 2,
            SelectUSBDrive = 3,
            StartCreateDisc = 4,
            StartCreateUSB = 5
        }

        #endregion LOCAL VARIABLES

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Every agent callback that touches view models calls Invoke on this dispatcher, so it
        /// must be assigned before the agent starts reporting. A null value makes those calls
        /// throw.
        /// </summary>
        public Dispatcher UIDispatcher
        {
            get;
            set;
        }

        /// <summary>
        /// The write-protected drive remembered by VerifyUSBSelectedItem between its prompts.
        /// </summary>
        public USBDriveDataItem USBLockedItem
        {
            get
            {
                return _usbLockedItem;
            }
            set
            {
                _usbLockedItem = value;
            }
        }

        /// <summary>
        /// UpdateUSBDriveList uses this drive to find and reselect the matching entry after the USB
        /// list changes.
        /// </summary>
        public USBDriveDataItem CurrentUSBItem
        {
            get
            {
                return _currentUSBItem;
            }
            set
            {
                _currentUSBItem = value;
            }
        }

        /// <summary>
        /// Set to true by SetUSBListSelectedItem when it reselects a drive. Nothing in this class
        /// sets it back to false.
        /// </summary>
        public bool USBUpdatedist
        {
            get
            {
                return _bUSBUpdatedist;
            }
            set
            {
                _bUSBUpdatedist = value;
            }
        }


        /// <summary>
        /// Getter for USB Initialize state
        /// </summary>
        public USBState UsbState
        {
            get
            {
                // USBState is a struct, so this getter returns a copy and callers cannot change
                // _usbState through it.
                return _usbState;
            }
        }

        public DiscState DiscsState
        {
            get
            {
                // Returns a copy of the struct. The public _discState field itself can still be
                // changed directly.
                return _discState;
            }
        }

        /// <summary>
        /// Observable collection to store 
        /// </summary>
        public ObservableCollection<DiscDataItem> CollectionDisc
        {
            get
            {
                // Stays null until CreateFullCRDSet first runs from Page031ClickNext.
                return _collectionDisc;
            }
        }

        #endregion PUBLIC_PROPERTIES
        #region PROPERTIES_STATE
        public bool VCIValidInitState
        {
            get
            {
                // By De Morgan this is true when the state is Success,
                // P1FromSinkBladhNotFoundSuccess, VolumeSerialMismatchMinorApply,
                // VolumeSerialMismatchMinorCorrupt or SupportVCIv1. Any other state, for example
                // Exception, gives false.
                return !(_discState.VCIInitState != InitState.Success &&
                         _discState.VCIInitState != InitState.P1FromSinkBladhNotFoundSuccess &&
                         _discState.VCIInitState != InitState.VolumeSerialMismatchMinorApply &&
                         _discState.VCIInitState != InitState.VolumeSerialMismatchMinorCorrupt) ||
                    (_discState.VCIInitState == InitState.SupportVCIv1);
            }
        }

        public bool VCIEnabled
        {
            get
            {
                // _bIsExistforDVDInstance comes from the agent in Init. VCIInitialized is set only
                // by an init-finished callback, so this stays false until one of them has run.
                if (!_bIsExistforDVDInstance) return false;
                return _discState.VCIInitialized && VCIValidInitState;
            }
        }

        public bool UFDEnabled
        {
            get
            {
                // All three parts must hold: the flash-drive instance exists, the UFD callback
                // reported Success, and the VCI callback said USB is supported.
                if (!_bIsExistforUFDInstance) return false;
                return _usbState.USBInitialized &&
                       _usbState.USBInitState == UFDInitStateEnum.Success &&
                       _usbState.UFDSupported;
            }
        }

        public bool RecoveryEnabled
        {
            get
            {
                // True when at least one media path can be used. EnableButtons uses it to gate the
                // intro page's Next button.
                return VCIEnabled || UFDEnabled;
            }
        }
        #endregion PROPERTIES_STATE
        #region CALLBACKS

        [DllImport("User32.dll")]
        public static extern int FindWindow(String lpClassName, String lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonCreate(int hWnd,
                 [MarshalAs(UnmanagedType.LPWStr)] String pwszReason);

        //Deletes the stored reason.
        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonDestroy(int hWnd);

        // Change the App ID of PELVOVAN Care 
        // as the application ID for the App Launcher
        [DllImport("Shell32.dll")]
        private static extern IntPtr SetCurrentProcessExplicitAppUserModelID(
        [MarshalAs(UnmanagedType.LPWStr)] string appID);

        //to allow this process to be shut down last selecting the option below 
        // (processes with a higher level shut down later).
        //Lower the level to allow the process to shut down sooner when the system is shutting down.
        [DllImport("Kernel32.dll")]
        public static extern bool SetProcessShutdownParameters(int level, int flag);
        #endregion CALLBACKS

        #region ADDITIONAL_PROPERTIES
        public delegate void ShutdownDelegate(bool shutdown);
        #endregion ADDITIONAL_PROPERTIES
        /// <summary>
        /// Singleton instance that holds
        /// instance of current class
        /// </summary>
        private static CreateRecoveryMediaBL _instance = null;

        /// <summary>
        /// Single lock used for allocation
        /// </summary>
        private static readonly object singletonLock = new object();

        #region VCI_ADDITIONAL
        /// <summary>
        /// Set in Init from the agent's GetDriverDiscExist and GetDriverUFDExist, right after each
        /// instance is created. VCIEnabled and UFDEnabled return false early when these are false.
        /// </summary>
        private bool _bIsExistforDVDInstance = false;
        private bool _bIsExistforUFDInstance = false;
        #endregion VCI_ADDITIONAL

        #region USB_ADDITIONAL
        private bool _bUSBUpdatedist;
        #endregion USB_ADDITIONAL
        /// <summary>
        /// The media entry whose DiscCount sized the last set built by CreateFullCRDSet.
        /// </summary>
        MediaId _currentMediaId;
        bool _disposed = false;
        /// <summary>
        /// SelectedMedia is an index into _listMedia, set by GetMediaAndDriveSelection and read by
        /// CreateFullCRDSet.
        /// </summary>
        public struct DiscState
        {
            public bool VCIInitialized;
            public InitState VCIInitState;
            public bool ACPowerOn;
            public int SelectedMedia;
        }
        /// <summary>
        /// Public and mutable. Callbacks on agent threads and UI-thread methods write its fields in
        /// place.
        /// </summary>
        public DiscState _discState;
        public struct USBState
        {
            public bool USBInitialized;
            public UFDInitStateEnum USBInitState;
            public bool ACPowerOn;
            public bool UFDSupported;
        }
        /// <summary>
        /// Passed by ref to _vcCommonFunc.DisableAutoplay when the optical path is chosen. It is
        /// separate from _bAutoPlay, which DisableAutoplayRevert manages.
        /// </summary>
        int _preValue = 0;
        /// <summary>
        /// Holds the DisableAutoplay value saved by Init, or -1 when it was absent. MainWindowExit
        /// writes it back, or deletes the value when it is -1.
        /// </summary>
        int _bAutoPlay = 0;
        ObservableCollection<DiscDataItem> _collectionDisc = null;
        /// <summary>
        /// Picks the branch in StartBurningProcess. SelectOpticalRecoveryOption sets it to true and
        /// SelectUSBFlashOption sets it to false.
        /// </summary>
        bool _opticalMedia = false;
        /// <summary>
        /// Recovery image size in bytes as reported by the agent. SetUSBDriveList fills it, and
        /// each drive's usability check uses it.
        /// </summary>
        ulong _recoverySize = 0;
        USBDriveDataItem _usbLockedItem;
        USBDriveDataItem _currentUSBItem;
        WaitWindow _waitWindow = null;
        USBState _usbState;
        public delegate void FindDVDImgHandler(object resourceKey);
        public delegate void FindDVDDLImgHandler(object resourceKey);
        public delegate void FindBDImgHandler(object resourceKey);
        public delegate void FindBDDLImgHandler(object resourceKey);
        public delegate void CloseMainWindowHanlder();
        /// <summary>
        /// These typed delegates let Dispatcher.Invoke pass the callback arguments through to the
        /// UI-thread handlers.
        /// </summary>
        private delegate void BurnDiscDelegate(object arg);
        private delegate void BurnDiscDelegateForState(object arg, bool[] showResult, bool bComPareResult);
        private delegate void BurnDiscDelegateForType(object arg, bool[] showArray, bool bCompareResult);

        #region DISPOSE
        public void Dispose()
        {
            // Standard dispose pattern. The finalizer is suppressed once the UserPreferenceChanged
            // handler has been removed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The handler is removed only on the first call, whether it comes from Dispose or the
            // finalizer. For example, Dispose(true) twice leaves the second call doing nothing,
            // because both !_disposed and !disposing are false.
            if (!_disposed || !disposing)
            {
                if (!_disposed)
                {
                    SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
                }
                _disposed = true;
            }
        }

        ~CreateRecoveryMediaBL()
        {
            // Still unhooks SystemEvents if Dispose was never called, because the static event
            // would otherwise keep the handler registered.
            Dispose(false);
        }
        #endregion DISPOSE

        #region DEBUG_OUTPUT
        /// <summary>
        /// Marked Conditional, so calls to it are removed from non-DEBUG builds. Its body is empty
        /// here in any build.
        /// </summary>
        [Conditional("DEBUG")]
        public static void OutputDebugLine(string msg)
        {
        }

        [Conditional("DEBUG")]
        public static void OutputDebugUSBDriveList(ArrayList listDrive)
        {
            // Each element is cast to string by foreach, so a non-string element throws
            // InvalidCastException.
            foreach (string drive in listDrive)
            {
                OutputDebugLine(drive);
            }
        }
        #endregion DEBUG_OUTPUT

        /// <summary>
        /// Returns the single instance of this class
        /// </summary>
        /// <returns></returns>
        public static CreateRecoveryMediaBL GetInstance()
        {
            // The lock stops two threads that call together from each creating an instance. The
            // first caller creates it and all later callers get the same object.
            lock (singletonLock)
            {
                if (null == _instance)
                {
                    _instance = new CreateRecoveryMediaBL();
                }
                return _instance;
            }
        }

        #region PUBLIC_METHODS - Common

        public void ClickHelp()
        {
            // Records the help click as a metric, then asks AccFunctions to open the help topic
            // with that numeric id.
            MetricsController.LogItem("CreateRecoveryMedia", "Help", "Click", null, new string[0]);
            AccFunctions acc = new AccFunctions();
            acc.ShowHelp(60204);
        }

        /// <summary>
        /// Method to initialize VCI
        /// and set all properties. Also calls the initialization finished
        /// event with indicates that this initialization has finished.
        /// </summary>
        /// <param name="mode"></param>
        public void Init()
        {
            // Loads the colour resources for the current contrast mode. The handler subscribed
            // next reloads them whenever the user's preferences change.
            LoadResources.LoadNormalOrHighContrastResources(LoadResources.Mode.Color);

            //monitor the contrast mode change
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);

            // Stores this instance in a static field of CRMCallBack before any agent instance is
            // created below.
            CRMCallBack._curentCreateRecoveryMedia = this;

            // With true this only reads the current DisableAutoplay value into _bAutoPlay, or -1
            // if it is missing. The registry is not changed here.
            DisableAutoplayRevert(true, ref _bAutoPlay);

            #region SET DEBUG LOG

            string loggingLevel = VCCommonFunc.GetRegistryValue(LOGGING_LEVEL);
            // The raw registry string is forwarded to the agent unchanged.
            VCAgentInstance.CRMAPIInstance.VCIEnableLog(loggingLevel);

            #endregion SET DEBUG LOG

            // Order matters here: the agent is initialized, then the disc instance is created with
            // the localized shutdown-reason text, then the flash-drive instance. Each existence
            // flag is read right after its own instance is created.
            VCAgentInstance.CRMAPIInstance.InitialCRMAgnet();
            
            // Initialize for DVD
            VCAgentInstance.CRMAPIInstance.CreateRecoveryDiscsInstance(_vcCommonFunc.ReadResourceValue("PELVOVANResource", "RecoveryWindowsShutdown"));
            _bIsExistforDVDInstance=VCAgentInstance.CRMAPIInstance.GetDriverDiscExist();

            // Initialize for USB
            VCAgentInstance.CRMAPIInstance.CreateRecoverUFDInstance();
            _bIsExistforUFDInstance = VCAgentInstance.CRMAPIInstance.GetDriverUFDExist();
        }

        public void MainWindowExit()
        {
            // Calls the AccFunctions toggles with false, restores the autoplay value saved by
            // Init, then uninitializes both agent instances in the reverse of how Init set them
            // up.
            _acc.disableScreensaver(false);
            _acc.disableStandbyHibernate(false);
            //revert autoplay
            DisableAutoplayRevert(false, ref _bAutoPlay);
            VCAgentInstance.CRMAPIInstance.UnInitializeForDVD();
            VCAgentInstance.CRMAPIInstance.UnInitializeForUFD();
        }

        //引用Microsoft.Win32类的SystemEvents 监听主题的改变。

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            //指定从哪个资源文件加载资源
            LoadResources.LoadNormalOrHighContrastResources(LoadResources.Mode.Color);
        }

        /// <summary>
        /// Method to show task dialogs in the program.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="instruction"></param>
        /// <param name="buttonSet"></param>
        /// <param name="icon"></param>
        public void ShowDialog(String content,
                               String instruction,
                               int buttonSet,
                               TaskDialogStandardIcon icon)
        {
            // The dialog result is discarded, so this is used only for notices that need no
            // answer.
            if (null != OnPopupTaskDialog)
            {
                OnPopupTaskDialog(content, instruction, buttonSet, icon);
            }
        }

        /// <summary>
        /// This method disables auto play in Windows 7 and reverts to the original setting.
        /// </summary>
        /// <param name="getInitialSet"></param>
        /// <param name="autoplayToReset"></param>
        static void DisableAutoplayRevert(bool getInitialSet, ref int autoplayToReset)
        {
            // With getInitialSet true it reads DisableAutoplay from the current user's
            // AutoplayHandlers key into the ref value, using -1 when absent. With false it writes
            // that value back, or deletes the value when it is -1. Every exception is swallowed,
            // so for example a value of a non-integer type leaves autoplayToReset as it was.
            try
            {
                // Opened writable because the revert branch writes to the key or deletes from it.
                RegistryKey autoplayKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers", true);
                if (autoplayKey != null)
                {
                    if (getInitialSet == true)
                    {
                        // If the value exists as DWORD 1, autoplayToReset becomes 1. If it is
                        // missing, it becomes -1.
                        autoplayToReset = (int)autoplayKey.GetValue("DisableAutoplay", -1);
                    }
                    else
                    {
                        if (autoplayToReset != -1)
                        {
                            autoplayKey.SetValue("DisableAutoplay", autoplayToReset, RegistryValueKind.DWord);
                        }
                        else
                        {
                            // DeleteValue throws when the value is already absent. The catch below
                            // absorbs that.
                            autoplayKey.DeleteValue("DisableAutoplay");
                        }
                    }
                    //Release the subkey
                    autoplayKey.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills the static texts that DriveDataItem.MediaStateDescr and
        /// USBDriveDataItem.DiskSpaceDescr return. Until this runs those texts are null, so it must
        /// run before the lists are shown.
        /// </summary>
        public static void InitDataItemStateStrings()
        {
            VCCommonFunc vcCommonFunc = App._VCComm;
            DriveDataItem.Blank = vcCommonFunc.ReadResourceValue("PELVOVANResource", "InsertedBlankDisc");
            DriveDataItem.DetectingMedia = vcCommonFunc.ReadResourceValue("PELVOVANResource", "DetectingMediaChange");
            DriveDataItem.Invalid = vcCommonFunc.ReadResourceValue("PELVOVANResource", "InvalidDiscInserted");
            DriveDataItem.NotPresent = vcCommonFunc.ReadResourceValue("PELVOVANResource", "NoDiscInserted");
            DriveDataItem.DVDRom = vcCommonFunc.ReadResourceValue("PELVOVANResource", "DVDRom");
            DriveDataItem.DVDDualRom = vcCommonFunc.ReadResourceValue("PELVOVANResource", "DVDRomDualLayer");
            DriveDataItem.BdRom = vcCommonFunc.ReadResourceValue("PELVOVANResource", "BDRom");
            DriveDataItem.BdDualRom = vcCommonFunc.ReadResourceValue("PELVOVANResource", "BDRomDualLayer");

            USBDriveDataItem.InsufficientDiskSpace = vcCommonFunc.ReadResourceValue("PELVOVANResource", "InsufficientDiskSpace");
            USBDriveDataItem.ReadyToUse = vcCommonFunc.ReadResourceValue("PELVOVANResource", "ReadyToUse");
        }

        /// <summary>
        /// Enables the recovery media library log according to the configured logging level
        /// </summary>
        private void VCIEnableLog()
        {
            // Maps the registry string to a level, for example "Warning" to LoggingLevel.Warning.
            // An empty value or any unmatched string leaves None, and then logging is not enabled
            // at all.
            LoggingLevel level = LoggingLevel.None;
            string loggingLevel = VCCommonFunc.GetRegistryValue(LOGGING_LEVEL);
            if (!string.IsNullOrEmpty(loggingLevel))
            {
                switch (loggingLevel)
                {
                    case LOGGING_DEBUG:
                        level = LoggingLevel.Debug;
                        break;
                    case LOGGING_INFO:
                        level = LoggingLevel.Info;
                        break;
                    case LOGGING_WARNING:
                        level = LoggingLevel.Warning;
                        break;
                    case LOGGING_ERROR:
                        level = LoggingLevel.Error;
                        break;
                }
            }

            if (level != LoggingLevel.None)
            {
                PELVOVANRecoveryMedia.Utility.EnableLog(level);
            }
        }

        /// <summary>
        /// Writes a description of a recovery media exception to the debug output
        /// </summary>
        /// <param name="ex"></param>
        public static void LogException(Exception ex)
        {
            // Only VRCException gets a message. Other exception types produce no output, and codes
            // without a case print an empty line. In non-DEBUG builds the OutputDebugLine call
            // disappears entirely.
            VRCException vrcException = ex as VRCException;
            if (vrcException != null)
            {
                string errorMessage = string.Empty;
                switch (vrcException.ErrorCode)
                {
                    case VRCErrorCodes.AccessDenied:
                        errorMessage = "Access Denied";
                        break;
                    case VRCErrorCodes.BootPERecoveryFailed:
                        errorMessage = "Boot PE Recovery Failed";
                        break;
                    case VRCErrorCodes.CopyFailed:
                        errorMessage = "Copy Failed";
                        break;
                    case VRCErrorCodes.FailedToCreateFolder:
                        errorMessage = "Failed To Create Folder";
                        break;
                    case VRCErrorCodes.IdfNotFound:
                        errorMessage = "Idf Not Found";
                        break;
                    case VRCErrorCodes.InstallationFailed:
                        errorMessage = "Installation Failed";
                        break;
                    case VRCErrorCodes.InvalidArg:
                        errorMessage = "Invalid Arg";
                        break;
                    case VRCErrorCodes.MissingOrCorruptedFiles:
                        errorMessage = "Missing Or Corrupted Files";
                        break;
                    case VRCErrorCodes.NoACPower:
                        errorMessage = "No AC Power";
                        break;
                    case VRCErrorCodes.NoOpticalDrive:
                        errorMessage = "No Optical Drive";
                        break;
                    case VRCErrorCodes.NoRecoveryPartition:
                        errorMessage = "No Recovery Partition";
                        break;
                    case VRCErrorCodes.OutOfMemory:
                        errorMessage = "Out Of Memory";
                        break;
                    case VRCErrorCodes.ProcessingIdf:
                        errorMessage = "Processing IDF";
                        break;
                    case VRCErrorCodes.Subsystem:
                        errorMessage = "Subsystem";
                        break;
                }
                OutputDebugLine(errorMessage);
            }
        }

        /// <summary>
        /// Method to invoke when UFD initialization has finished.
        /// This sets the recovery media information in the viewmodel
        /// for SelectMediaType page.
        /// </summary>
        /// <param name="status"></param>
        public void CreateUFDMediaInitializeFinishedEvent(
                                PELVOVANRecoveryMedia.UFDInitStateEnum status,
                                bool bACPowerForDVD,
                                bool bacPowerForUFD,
                                MediaDVDInfo[] mdInfo)
        {
            // Takes the lock shared with OnInitializeFinishedCallBack because both callbacks write
            // the same state from agent threads.
            lock (_syncRoot)
            {
                // Make sure that this function is called atleast once
                _recoveryFinished.Flag |= RecoveryFinished.UFD;
                _recoveryFinished.UFDStatus = status;
                _usbState.USBInitialized = true;
                _usbState.USBInitState = _recoveryFinished.UFDStatus;

                 // AC power for USB is taken only on Success. Otherwise _usbState.ACPowerOn keeps
                 // its earlier value, which is false by default.
                 if (_usbState.USBInitState == UFDInitStateEnum.Success)
                 {
                     _usbState.ACPowerOn = bacPowerForUFD;
                 }

                // When USB is supported, OnInitializeFinishedCallBack only records VCIStatus, so
                // this is where the disc state is finalized. It uses whatever VCIStatus holds at
                // this moment.
                _discState.VCIInitialized = true;
                _discState.VCIInitState = _recoveryFinished.VCIStatus;

                 if (VCIValidInitState)
                     {
                         // mdInfo is iterated only when the disc state is valid. Each entry
                         // becomes a MediaId with its localized description, and a null array here
                         // would throw.
                         foreach (MediaDVDInfo item in mdInfo)
                         {
                             MediaId media = new MediaId
                             {
                                 ID = item.mediaType,
                                 Media = GetMediaTypeDescr(item.mediaType),
                                 DiscCount = item.nCount
                             };
                             // Entries are appended to what the list already holds. Only
                             // OnDiscListChangeEventCallBack clears it.
                             _listMedia.Add(media);
                         }

                        _discState.ACPowerOn = bACPowerForDVD;
                     }
                 // Refresh Enabled    
                    if (null != OnInitFinished)
                    {
                        OnInitFinished(this);
                    }

                    // UFDSupported was set by OnInitializeFinishedCallBack and is false until that
                    // callback has run. The error dialog appears only when neither media path can
                    // be used.
                    if (!_usbState.UFDSupported && !VCIValidInitState)
                    {
                        // If this inittialize is UFD initialise but VCI has error state. Please refer to VA01W-1920.
                        DisplayInitializedFinishedError(_discState.VCIInitState);
                    }
                
                    // Passing null makes EnableButtons ask the agent about free disk space for the
                    // selected drive. The synchronous Invoke runs on the UI thread while this
                    // thread still holds _syncRoot.
                    EnableButtons(null);
                
            }
        }

        private void UFDStateChanged(object arg)
        {
            // Runs on the UI thread through Dispatcher.Invoke. A wrong argument type or an index
            // outside the current list is ignored.
            UFDStateChangedEventArgs argsCasted = arg as UFDStateChangedEventArgs;
            if (argsCasted == null) return;

            if (argsCasted.Index < 0 || argsCasted.Index >= _selectUSBViewModel.USBCollectionDrive.Count) return;

            USBDriveDataItem item = _selectUSBViewModel.USBCollectionDrive[argsCasted.Index];
            if (item != null)
            {
                // Setting Usable also raises DiskSpaceDescr, so the status text in the list
                // updates with it.
                item.Usable = argsCasted.Status == UFDStateEnum.Usable;
            }
        }

        public void CreateUFDMediaUFDStateChangedEvent(int index, UFDStateEnum status)
        {
            UFDStateChangedEventArgs args = new UFDStateChangedEventArgs(index, status);
            // Invoke at Send priority is synchronous, so the agent's calling thread waits until
            // the UI thread has updated the item.
            UIDispatcher.Invoke(DispatcherPriority.Send, new BurnDiscDelegate(UFDStateChanged), args);
        }

        private void UFDListChanged(object sender)
        {
                // Restores the previous selection, if any, in the rebuilt list.
                UpdateUSBDriveList();
        }

        /// <summary>
        /// Method to handle USB device list changing
        /// </summary>
        public void CreateUFDMediaUFDListChangedEvent(MiteVel.CRM.USBDriveDataItem[] usbDriveInfo)
        {
            UIDispatcher.Invoke(
                DispatcherPriority.Send, new Action(() =>
                {
                    // The items come from the agent's MiteVel.CRM.USBDriveDataItem type and are
                    // copied into the nested USBDriveDataItem that the page binds to.
                    _selectUSBViewModel.USBCollectionDrive.Clear();
                    // A null array leaves the list empty. Clearing also drops the list's current
                    // selection, which UFDListChanged restores afterwards.
                    if (usbDriveInfo != null)
                    {
                        foreach (MiteVel.CRM.USBDriveDataItem item in usbDriveInfo)
                        {
                            // DiskSpace is the agent's diskSpace text with the localized gigabyte
                            // suffix appended directly.
                            USBDriveDataItem blItem = new USBDriveDataItem()
                            {
                                DeviceName = item.deviceName,
                                DriveName = item.driveName,
                                Usable = item.usable,
                                DiskSpace = item.diskSpace + _vcCommonFunc.ReadResourceValue("PELVOVANResource", "GigaByte")
                            };
                            _selectUSBViewModel.USBCollectionDrive.Add(blItem);
                        }
                    }
                })
            );

            // Do this after handling the notification of the list change is complete
            UIDispatcher.Invoke(DispatcherPriority.Send, new BurnDiscDelegate(UFDListChanged), null);
        }

        /// <summary>
        /// Written directly from the calling thread, without the dispatcher or _syncRoot.
        /// BurnUSBFlash is gated on this value in StartBurningProcess.
        /// </summary>
        public void CreateUFDMediaPowerChangedEvent(bool bIsPowerOn)
        {
            _usbState.ACPowerOn = bIsPowerOn;
        }

        public static bool IsMediaTypeAllowed(PELVOVANRecoveryMedia.MediaType type)
        {
            // Only DVD, dual-layer DVD, Blu-ray and dual-layer Blu-ray can be burned. Cd and
            // Unknown return false.
            bool supportedMedia =
                type == PELVOVANRecoveryMedia.MediaType.Dvd ||
                type == PELVOVANRecoveryMedia.MediaType.DvdDualLayer ||
                type == PELVOVANRecoveryMedia.MediaType.BluRay ||
                type == PELVOVANRecoveryMedia.MediaType.BluRayDualLayer;
            return supportedMedia;
        }

        private void UpdateDriveItemMediaType(object arg, bool[] showResult, bool bCompareResult)
        {
            // Runs on the UI thread. An out-of-range recorder index skips the item update, but the
            // space visibility and the button refresh below still run.
            MediaTypeChangeEventArgs args = arg as MediaTypeChangeEventArgs;
            if (args != null)
            {
                int index = args.Recorder;
                if (index >= 0 && index < _selectDiscViewModel.CollectionDrive.Count)
                {
                    DriveDataItem item = _selectDiscViewModel.CollectionDrive[index];
                    item.MediaType = args.NewType;
                }
            }

            if (_selectDiscViewModel.SelectDiscIndex != -1)
            {
                // showResult must have an entry at SelectDiscIndex, or IndexOutOfRangeException is
                // thrown. Here the check runs even when the recorder index was out of range.
                _selectDiscViewModel.HdSpaceVisible = showResult[_selectDiscViewModel.SelectDiscIndex] ? Visibility.Visible : Visibility.Collapsed;
            }

            // This calls Dispatcher.Invoke again from the UI thread. WPF runs a same-thread Invoke
            // inline, so it does not deadlock.
            EnableButtons(bCompareResult);
        }

        private void UpdateDriveItemMediaState(object arg, bool[] showResult, bool bCompareResult)
        {
            MediaStateChangeEventArgs args = arg as MediaStateChangeEventArgs;
            if (args != null)
            {
                // The visibility is refreshed only when the recorder index is valid, unlike the
                // media-type handler, which refreshes it whenever something is selected.
                int index = args.Recorder;
                if (index >= 0 && index < _selectDiscViewModel.CollectionDrive.Count)
                {
                    DriveDataItem item = _selectDiscViewModel.CollectionDrive[index];
                    item.MediaStateId = args.NewState;

                    if (_selectDiscViewModel.SelectDiscIndex != -1)
                    {
                        _selectDiscViewModel.HdSpaceVisible = showResult[_selectDiscViewModel.SelectDiscIndex] ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }

            EnableButtons(bCompareResult);
        }


        public bool CompareResult(bool? compareResult)
        {
            // Example: the agent passes false, meaning space is sufficient, and this returns true.
            // EnableButtons calls this twice, so with null the agent is queried twice per refresh.
            bool bEnoughHDDSpace;
            // The agent's callback sends true when space is NOT enough, so its value is negated.
            // With null, the agent is asked about the selected drive at the current SelectDiscIndex.
            if (compareResult.HasValue)
            {
                bEnoughHDDSpace = !compareResult.Value;
            }
            else
            {
                double needToClear;
                bEnoughHDDSpace = VCAgentInstance.CRMAPIInstance.JundgeIsEnoughHDDSpace(_selectDiscViewModel.SelectDiscIndex, out needToClear)
                    == HDDState.SpaceEnough;
            }
            return bEnoughHDDSpace;
        }

        private void CreateFullCRDSet()
        {
            // The existing collection is cleared rather than replaced, so anything bound to
            // CollectionDisc keeps the same instance.
            if (_collectionDisc == null)
            {
                _collectionDisc = new ObservableCollection<DiscDataItem>();
            }
            else
            {
                _collectionDisc.Clear();
            }

            // SelectedMedia must be a valid index into _listMedia, or this throws
            // ArgumentOutOfRangeException. For a DiscCount of 3, three items are added, each
            // selected and enabled.
            _currentMediaId = _listMedia[_discState.SelectedMedia];
            for (int i = 0; i < _currentMediaId.DiscCount; i++)
            {
                DiscDataItem item = new DiscDataItem();
                item.IsSelected = true; // New CRD's are all enabled
                item.IsEnabled = true;
                _collectionDisc.Add(item);
            }
        }

        private MediaId CurrentMedia
        {
            get
            {
                DriveDataItem selectedItem = _selectDiscViewModel.SelectedDriveItem;
                // SingleOrDefault also throws InvalidOperationException if _listMedia holds more
                // than one entry for the drive's media type.
                MediaId currentMedia = selectedItem == null ? null : _listMedia.SingleOrDefault(m => m.ID == selectedItem.MediaType);
                if (currentMedia == null)
                {
                    throw new InvalidOperationException("CurrentMedia should never be null");
                }
                return currentMedia;
            }
        }

        #endregion PUBLIC METHODS

        #region PRIVATE_METHODS - Common

        bool SetSelectOpticalDrive()
        {
            bool bResult = true;
            // The || short-circuits: when SetDVDPresentation returns false, SetOpticalDriveList is
            // not called and the drive list is not refreshed before the warning appears.
            if (SetDVDPresentation() == false || SetOpticalDriveList() == false)
            {
                if (null != OnPopupTaskDialog)
                {
                    OnPopupTaskDialog(_vcCommonFunc.ReadResourceValue("PELVOVANResource", "NoRecordersPresentMsg"),
                        _vcCommonFunc.ReadResourceValue("PELVOVANResource", "NoOpticalDriveFound"),
                        (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning);
                }
                bResult = false;
            }
            return bResult;
        }

        bool SetDVDPresentation()
        {
            // All four media panels are hidden first, so a type missing from _listMedia or with a
            // zero disc count stays hidden.
            _selectDiscViewModel.DVDVisible = Visibility.Hidden;
            _selectDiscViewModel.DVDDLVisible = Visibility.Hidden;
            _selectDiscViewModel.BDVisible = Visibility.Hidden;
            _selectDiscViewModel.BDDLVisible = Visibility.Hidden;
            double needToClear = 0.0;
            foreach (MediaId item in _listMedia)
            {
                if (item.DiscCount > 0)
                {
                    // The image key counts discs up to ten: 3 gives "imgDisc3", and 12 gives
                    // "imgDisc10".
                    object resourceKey = "imgDisc" + ((item.DiscCount < 10) ? item.DiscCount.ToString(CultureInfo.InvariantCulture) : "10");
                    switch (item.ID)
                    {
                        case PELVOVANRecoveryMedia.MediaType.Dvd:
                            _selectDiscViewModel.DVDVisible = Visibility.Visible;
                            // A count of 1 shows the single-disc text. A count of 2 formats
                            // "DiscsNumRequired" with "2" as its {0} argument.
                            _selectDiscViewModel.DvdCountReq = item.DiscCount > 1
                                    ? String.Format(_vcCommonFunc.ReadResourceValue("PELVOVANResource", "DiscsNumRequired"), item.DiscCount.ToString(CultureInfo.InvariantCulture))
                                    : _vcCommonFunc.ReadResourceValue("PELVOVANResource", "SingleDiscRequired");
                            OnSetDVDImg(resourceKey);
                            // The agent's out needToClear value is not used. Only the
                            // SpaceNotEnough result decides whether the warning appears.
                            _selectDiscViewModel.DVDWaringVisible = (HDDState.SpaceNotEnough == VCAgentInstance.CRMAPIInstance.JudgeIsEnoughHDDSpaceByMediaType(item.ID, out needToClear))
                                                                    ? Visibility.Visible
                                                                    : Visibility.Collapsed;
                            break;
                        case PELVOVANRecoveryMedia.MediaType.DvdDualLayer:
                            _selectDiscViewModel.DVDDLVisible = Visibility.Visible;
                            _selectDiscViewModel.DvddlCountReq = item.DiscCount > 1
                                    ? String.Format(_vcCommonFunc.ReadResourceValue("PELVOVANResource", "DiscsNumRequired"), item.DiscCount.ToString(CultureInfo.InvariantCulture))
                                    : _vcCommonFunc.ReadResourceValue("PELVOVANResource", "SingleDiscRequired");
                            OnSetDVDDLImg(resourceKey);
                            _selectDiscViewModel.DVDDLWaringVisible = (HDDState.SpaceNotEnough == VCAgentInstance.CRMAPIInstance.JudgeIsEnoughHDDSpaceByMediaType(item.ID, out needToClear))
                                                                    ? Visibility.Visible
                                                                    : Visibility.Collapsed;
                            break;
                        case PELVOVANRecoveryMedia.MediaType.BluRay:
                            _selectDiscViewModel.BDVisible = Visibility.Visible;
                            _selectDiscViewModel.BdCountReq = item.DiscCount > 1
                                     ? String.Format(_vcCommonFunc.ReadResourceValue("PELVOVANResource", "DiscsNumRequired"), item.DiscCount.ToString(CultureInfo.InvariantCulture))
                                     : _vcCommonFunc.ReadResourceValue("PELVOVANResource", "SingleDiscRequired");
                            OnSetBDImg(resourceKey);
                            _selectDiscViewModel.BDWaringVisible = (HDDState.SpaceNotEnough == VCAgentInstance.CRMAPIInstance.JudgeIsEnoughHDDSpaceByMediaType(item.ID, out needToClear))
                                                                    ? Visibility.Visible
                                                                    : Visibility.Collapsed;
                            break;
                        case PELVOVANRecoveryMedia.MediaType.BluRayDualLayer:
                            _selectDiscViewModel.BDDLVisible = Visibility.Visible;
                            _selectDiscViewModel.BddlCountReq = item.DiscCount > 1
                                    ? String.Format(_vcCommonFunc.ReadResourceValue("PELVOVANResource", "DiscsNumRequired"), item.DiscCount.ToString(CultureInfo.InvariantCulture))
                                    : _vcCommonFunc.ReadResourceValue("PELVOVANResource", "SingleDiscRequired");
                            OnSetBDDLImg(resourceKey);
                            _selectDiscViewModel.BDDLWaringVisible = (HDDState.SpaceNotEnough == VCAgentInstance.CRMAPIInstance.JudgeIsEnoughHDDSpaceByMediaType(item.ID, out needToClear))
                                                                    ? Visibility.Visible
                                                                    : Visibility.Collapsed;
                            break;
                    }
                }
            }

            // True whenever any media type is listed, even if every disc count was zero.
            return _listMedia.Count > 0;

        }

        bool SetOpticalDriveList()
        {
            // The selection is read before Clear, because clearing the bound collection can reset
            // SelectDiscIndex.
            int selectIndex = _selectDiscViewModel.SelectDiscIndex;
            _selectDiscViewModel.CollectionDrive.Clear();
            ArrayList recorderList = new ArrayList();
            ArrayList drivers = VCAgentInstance.CRMAPIInstance.JudgeRecordersList();

            foreach (object driver in drivers)
            {
                recorderList.Add(driver);
            }

            if (recorderList.Count > 0)
            {
                for (int i = 0; i < recorderList.Count; i++)
                {
                    DriveDataItem item = new DriveDataItem()
                    {
                        DriveName = (string)recorderList[i],
                        MediaStateId = VCAgentInstance.CRMAPIInstance.GetMediaStateForDVD(i),
                        MediaType = VCAgentInstance.CRMAPIInstance.GetMediaTypeForDVD(i),
                    };
                    _selectDiscViewModel.CollectionDrive.Add(item);
                }

                // With no earlier selection (-1) the first recorder is selected. Otherwise the
                // previous index is put back as it was.
                if (_selectDiscViewModel.CollectionDrive.Count > 0 && selectIndex == -1)
                {
                    _selectDiscViewModel.SelectDiscIndex = 0;
                }
                else
                {
                    if (_selectDiscViewModel.CollectionDrive.Count > 0)
                    {
                        _selectDiscViewModel.SelectDiscIndex = selectIndex;
                    }
                    else
                    {
                        _selectDiscViewModel.SelectDiscIndex = -1;
                    }
                }
            }
            // When the agent lists no recorders, the collection stays empty, SelectDiscIndex is
            // left alone and this returns false.
            return recorderList.Count > 0;
        }

        void SetUSBItemContent(ref USBDriveDataItem item, int usbIndex, string driveLetter, UInt64 recoverySize)
        {
            string volumeName = string.Empty;
            // The agent's return codes are read but do not change the flow. A failed query leaves
            // that field at its default: an empty name, capacity 0, or not usable.
            int result = VCAgentInstance.CRMAPIInstance.GetUFDVolumeNameForUFD(usbIndex, ref volumeName);
            if (result != 0)
            {
                ;//UDF failed to VolumeName
            }

            // A trailing backslash is removed, so "E:\" becomes "E:" and the name reads "(E:)
            // VOLUME". A null or empty driveLetter throws here.
            if (driveLetter[driveLetter.Length - 1] == '\\')
            {
                driveLetter = driveLetter.Remove(driveLetter.Length - 1);
            }
            item.DriveName = String.Format(DRIVE_NAME_FORMAT, driveLetter, volumeName);

            string deviceName = string.Empty;
            result = VCAgentInstance.CRMAPIInstance.GetUFDDeviceNameForUFD(usbIndex, ref deviceName);
            if (result != 0)
            {
                ;//UDF failed to DeviceName
            }
            item.DeviceName = deviceName;

            UInt64 capacity = 0;
            result = VCAgentInstance.CRMAPIInstance.GetUFDCapacityForUFD(usbIndex, ref capacity);
            if (result != 0)
            {
                ;//UDF failed to GetUFDCapacity
            }

            bool isUsable = false;
            // The agent compares the drive's capacity with the recovery size in bytes to decide
            // whether the drive can hold the image.
            result = VCAgentInstance.CRMAPIInstance.IsUFDUsableForUFD(capacity, recoverySize, ref isUsable);
            if (result != 0)
            {
                ;// UDF failed to Get Usable;
            }
            item.Usable = isUsable;
            // For example, 15,500,000,000 bytes gives "15.5 " plus the gigabyte text. The decimal
            // separator follows the current culture.
            item.DiskSpace = String.Format("{0:0.0} ", ((double)capacity / GBYTES)) + _vcCommonFunc.ReadResourceValue("PELVOVANResource", "GigaByte");
        }

        void SetUSBListSelectedItem()
        {
            int index = 0;
            foreach (USBDriveDataItem item in _selectUSBViewModel.USBCollectionDrive)
            {
                // CompareTo matches ordinally by DriveName, then DeviceName. The first match
                // becomes the selection. With no match, the selection and _bUSBUpdatedist stay as
                // they were.
                if (item.CompareTo(_currentUSBItem) == 0)
                {
                    _bUSBUpdatedist = true;
                    _selectUSBViewModel.SelectedDriveItem = item;
                    _selectUSBViewModel.SelectUSBIndex = index;
                    break;
                }
                index++;
            }
        }

        void SetUSBDriveList()
        {
            // Rebuilds the USB page from the agent: the drive list, the required-space text, and
            // one item per drive.
            _selectUSBViewModel.USBCollectionDrive.Clear();
            ArrayList drivelist = new ArrayList();
            ArrayList VCdriveList = VCAgentInstance.CRMAPIInstance.GetUFDList();
            foreach (object drive in VCdriveList)
            {
                drivelist.Add(drive);
            }

            _recoverySize = 0;
            bool result = VCAgentInstance.CRMAPIInstance.GetRecoverySizeForUFD(ref _recoverySize);
            // To show in GB
            int recoverySizeInGB = (int)((double)_recoverySize / GBYTES);
            if ((_recoverySize % GBYTES) != 0)
            {
                ++recoverySizeInGB;
            }

            // The required-space text is set even when the size query failed, in which case it
            // reads 0.
            _selectUSBViewModel.DiskSpaceReq = String.Format(_vcCommonFunc.ReadResourceValue("PELVOVANResource", "NecessaryDiskSpace"), recoverySizeInGB);

            // Drives are listed only when the recovery size is known. The selection is then reset
            // to nothing selected.
            if (result)
            {
                if (drivelist.Count > 0)
                {
                    for (int i = 0; i < drivelist.Count; i++)
                    {
                        USBDriveDataItem item = new USBDriveDataItem();
                        // The element is cast with as, so a non-string entry reaches
                        // SetUSBItemContent as null.
                        SetUSBItemContent(ref item, i, drivelist[i] as string, _recoverySize);
                        _selectUSBViewModel.USBCollectionDrive.Add(item);
                    }
                }
                _selectUSBViewModel.SelectUSBIndex = -1;
            }
        }
        void UpdateUSBDriveList()
        {
            // Without a remembered drive there is nothing to reselect after a list change.
            if (null != _currentUSBItem)
            {
                SetUSBListSelectedItem();
            }
        }

        public string GetRegistryValue(string path, string value)
        {
            // Reads a string value from a fixed key under HKEY_LOCAL_MACHINE, with path appended
            // as a subkey when given. It returns empty when the key is missing or anything throws,
            // and null when the value is missing or is not a string.
            string runKeyValue = string.Empty;
            string registryPath = @"SOFTWARE\Sony Corporation\PELVOVAN Care";            
            if (!string.IsNullOrEmpty(path))
            {
                registryPath = registryPath + @"\" + path;            
            }
            try
            {
                RegistryKey currentConfigKey = Registry.LocalMachine.OpenSubKey(registryPath, false);
                if (currentConfigKey != null)
                {
                    runKeyValue = currentConfigKey.GetValue(value) as string;
                    currentConfigKey.Close();
                }
            }
            catch (Exception)
            {
            }
            return runKeyValue;
        }

        static ushort GetVC50RegistryMediaSet(PELVOVANRecoveryMedia.MediaType type)
        {
            // Maps a media type to its set subkey and parses that value as a ushort bitmask. Other
            // types, an empty value or an unparsable value all give 0.
            ushort result = 0;
            // Get bitmask for Media Set from PELVOVAN Care 5.0 registry
            string subKeyName = string.Empty;
            switch (type)
            {
                case PELVOVANRecoveryMedia.MediaType.BluRayDualLayer:
                    subKeyName = BDDL_SET;
                    break;
                case PELVOVANRecoveryMedia.MediaType.BluRay:
                    subKeyName = BD_SET;
                    break;
                case PELVOVANRecoveryMedia.MediaType.Cd:
                    subKeyName = CD_SET;
                    break;
                case PELVOVANRecoveryMedia.MediaType.Dvd:
                    subKeyName = DVD_SET;
                    break;
                case PELVOVANRecoveryMedia.MediaType.DvdDualLayer:
                    subKeyName = DVDDL_SET;
                    break;
                default:
                    break;
            }

            if (String.IsNullOrEmpty(subKeyName))
                return result;

            string str = VCCommonFunc.GetRegistryValue(subKeyName);
            if (!String.IsNullOrEmpty(str))
            {
                try
                {
                    // For example, "5" sets bits 0 and 2. A value above 65535 or a non-number
                    // throws and is logged by LogException.
                    result = ushort.Parse(str);
                }
                catch (Exception ex)
                {
                    LogException(ex);
                }
            }
            return result;
        }

        bool IsUSBFlashCreated()
        {
            bool bResult = false;
            // Looks up the value named "1" under the USBSet subkey.
            string sResult = GetRegistryValue(USB_SET, "1");
            try
            {
                // Check that VCM has created media on USB Flash
                DateTime.Parse(sResult, CultureInfo.CurrentCulture);
                bResult = true;
            }
            catch (System.Exception) { /* Gracefully continue if there are problems */ }

            return bResult;
        }

        void GetMediaAndDriveSelection()
        {
            // Nothing is done without a selected drive, so _listBurnDates then keeps its earlier
            // contents.
            if (_selectDiscViewModel.SelectDiscIndex >= 0)
            {
                int discCount = 0;
                // Start with a clean slate
                DriveDataItem item = _selectDiscViewModel.SelectedDriveItem;
                // Without a matching media entry, SelectedMedia keeps its old value and discCount
                // stays 0, so the fallback below adds nothing.
                MediaId currentMedia = _listMedia.SingleOrDefault(m => m.ID == item.MediaType);
                if (currentMedia != null)
                {
                    _discState.SelectedMedia = _listMedia.IndexOf(currentMedia);
                    discCount = currentMedia.DiscCount;
                }

                string subKeyName;
                switch (item.MediaType)
                {
                    case PELVOVANRecoveryMedia.MediaType.BluRayDualLayer:
                        subKeyName = BDDL_SET;
                        break;
                    case PELVOVANRecoveryMedia.MediaType.BluRay:
                        subKeyName = BD_SET;
                        break;
                    case PELVOVANRecoveryMedia.MediaType.Dvd:
                        subKeyName = DVD_SET;
                        break;
                    case PELVOVANRecoveryMedia.MediaType.DvdDualLayer:
                        subKeyName = DVDDL_SET;
                        break;
                    default:
                        subKeyName = string.Empty;
                        break;
                }

                _listBurnDates.Clear();

                if (subKeyName != string.Empty)
                {
                    int index = 1;
                    String sResult;
                    // Reads values "1", "2", … in turn until one is missing or empty. Every value
                    // that parses as a date in the current culture is kept. The final empty read
                    // also fails to parse and is ignored.
                    do
                    {
                        // For example, index 1 reads the value named "1" under the media type's
                        // set subkey.
                        sResult = GetRegistryValue(subKeyName, index.ToString(CultureInfo.InvariantCulture));
                        try
                        {
                            // Check that VCM has created media on DVD
                            DateTime.Parse(sResult, CultureInfo.CurrentCulture);
                            _listBurnDates.Add(sResult);
                        }
                        catch (System.Exception)
                        {/* Gracefully continue if there are problems */}
                        ++index;
                    } while (!String.IsNullOrEmpty(sResult));
                }

                if (_listBurnDates.Count == 0)
                {
                    // Fallback: continue to Burn Media Set if no QuickRec burn dates were found, or to work samely as PELVOVAN Care 5.0.
                    ushort set = GetVC50RegistryMediaSet(item.MediaType);
                    // Each disc position whose bit is set adds one entry. With discCount 3 and a
                    // mask of 5, discs one and three add two entries.
                    for (int i = 0; i < discCount; i++)
                    {
                        if (((1 << i) & set) != 0)
                        {
                            // The entry is the current time in the culture from AccFunctions.
                            // Page031ClickNext reads only whether the list is non-empty.
                            _listBurnDates.Add(DateTime.Now.ToString(new CultureInfo(_acc.GetCurrentCulture())));
                        }
                    }
                }
            }
        }

        string GetMediaTypeDescr(PELVOVANRecoveryMedia.MediaType id)
        {
            string discMedia = string.Empty;
            // Any other media type gives an empty description.
            switch (id)
            {
                case PELVOVANRecoveryMedia.MediaType.BluRay:
                    discMedia = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "BDRom");
                    break;
                case PELVOVANRecoveryMedia.MediaType.Cd:
                    discMedia = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "CDRom");
                    break;
                case PELVOVANRecoveryMedia.MediaType.Unknown:
                    discMedia = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "Unknown");
                    break;
                case PELVOVANRecoveryMedia.MediaType.Dvd:
                    discMedia = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "DVDRom");
                    break;
                case PELVOVANRecoveryMedia.MediaType.DvdDualLayer:
                    discMedia = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "DVDRomDualLayer");
                    break;
                case PELVOVANRecoveryMedia.MediaType.BluRayDualLayer:
                    discMedia = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "BDRomDualLayer");
                    break;
            }
            return discMedia;
        }

        public void DisplayInitializedFinishedError(InitState state)
        {
            // Only Success returns early. The callers call this only when VCIValidInitState is
            // false, so the other accepted states do not reach the UnspecifiedError branch.
            if (InitState.Success == state)
                return;

            string header = string.Empty;
            string msgId;
            switch (state)
            {
                case InitState.SupportNothing:
                    msgId = "NoP1Error";
                    break;
                case InitState.P1FromSinkBladhCorrupt:
                    msgId = "SnyHDRcvCorrupted";
                    break;
                case InitState.Exception:
                    msgId = "UnknownException";
                    break;
                case InitState.ApplyMVFailed:
                    msgId = "IniFailError";
                    break;
                case InitState.FreeSpaceNotEnough:
                    msgId = "IniFailErrorNoSpace";
                    break;
                default:
                    msgId = "UnspecifiedError";
                    break;
            }

            // Shown synchronously on the UI thread with an empty instruction, because the init
            // callbacks calling this run on other threads.
            UIDispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
            {
                if (null != OnPopupTaskDialog)
                {
                    OnPopupTaskDialog(_vcCommonFunc.ReadResourceValue("PELVOVANResource", msgId), header,
                            (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Error);
                }
            }));
        }

        void CloseWaitWindow()
        {
            // Clears the reference after closing, so a second call does nothing.
            if (null != _waitWindow)
            {
                _waitWindow.Close();
                _waitWindow = null;
            }
        }

        bool VerifyUSBSelectedItem()
        {
            // Returns true when the selected drive is not write-protected. A protected drive is
            // remembered in _usbLockedItem and the user is prompted. On Ok the method calls itself
            // again until the check passes or the user cancels.
            bool bResult = false;
            bool bIsWriteProtected;
            // 1. If we don't have any item that is stored, check the selected
            if (null == _usbLockedItem)
            {

                // With nothing selected and no drive remembered, this returns false without a
                // prompt.
                if (_selectUSBViewModel.SelectUSBIndex != -1)
                {
                    bIsWriteProtected = false;
                    // Only the out flag is used. If the agent call fails, the drive counts as not
                    // protected.
                    VCAgentInstance.CRMAPIInstance.JudgeIsUFDWriteProtected(_selectUSBViewModel.SelectUSBIndex, ref bIsWriteProtected);
                    // If the selected item is locked, store it and prompt to remove it.
                    if (bIsWriteProtected)
                    {
                        // Store in cache
                        _usbLockedItem = _selectUSBViewModel.SelectedDriveItem;

                        try
                        {
                            // Defaults to No, so with no dialog handler attached this acts as
                            // Cancel and clears the remembered drive.
                            TaskDialogResult result = TaskDialogResult.No;
                            if (null != OnPopupTaskDialog)
                            {
                                result = OnPopupTaskDialog(
                                                _vcCommonFunc.ReadResourceValue("PELVOVANResource", "UnlockWriteProtectionMessage"),
                                                _vcCommonFunc.ReadResourceValue("PELVOVANResource", "UnlockWriteProtection"),
                                                (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel),
                                                TaskDialogStandardIcon.Warning);
                            }

                            if (result == TaskDialogResult.Ok)
                            {
                                // You never know, selected item may not have been locked - check again
                                bResult = VerifyUSBSelectedItem();
                            }
                            else
                            {
                                _usbLockedItem = null;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception from the dialog or from the repeated check forgets the
                            // drive and returns false.
                            _usbLockedItem = null;
                        }
                    }
                    else
                    {
                        // After success _usbLockedItem is not cleared here, so later calls go
                        // through the comparison branch.
                        bResult = true;
                    }
                }
            }
            else // Locked usb item exist, check againts selected item
            {
                bool bSelectedItemIncorrect = false;
                if (_selectUSBViewModel.SelectUSBIndex != -1)
                {
                    // Drives are matched by DriveName and DeviceName through CompareTo, not by
                    // object reference.
                    if (_usbLockedItem.CompareTo(_selectUSBViewModel.SelectedDriveItem) == 0)
                    {
                        bIsWriteProtected = false;
                        VCAgentInstance.CRMAPIInstance.JudgeIsUFDWriteProtected(_selectUSBViewModel.SelectUSBIndex, ref bIsWriteProtected);
                        // Same as locked item, check whether it is still write protected
                        if (bIsWriteProtected)
                        {
                            TaskDialogResult result = TaskDialogResult.No;
                            if (null != OnPopupTaskDialog)
                            {
                                result = OnPopupTaskDialog(
                                                _vcCommonFunc.ReadResourceValue("PELVOVANResource", "UnlockWriteProtectionMessage"),
                                                _vcCommonFunc.ReadResourceValue("PELVOVANResource", "UnlockWriteProtection"),
                                                (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel),
                                                TaskDialogStandardIcon.Warning);
                            }
                            if (result == TaskDialogResult.Ok)
                            {
                                bResult = VerifyUSBSelectedItem();
                            }
                            else
                            {
                                _usbLockedItem = null;
                            }
                        }
                        else
                        {
                            bResult = true;
                        }
                    }
                    else // Different item selected than the one locked
                    {
                        bSelectedItemIncorrect = true;
                    }
                }
                else // Nothing selected 
                {
                    bSelectedItemIncorrect = true;
                }

                // When another drive or no drive is selected, the user is asked to insert an
                // unlocked drive. Ok checks again, and Cancel forgets the remembered drive.
                if (bSelectedItemIncorrect) // Invalid or no item selected
                {
                    TaskDialogResult result = TaskDialogResult.No;
                    if (null != OnPopupTaskDialog)
                    {
                        result = OnPopupTaskDialog(
                                        _vcCommonFunc.ReadResourceValue("PELVOVANResource", "InsertUnlockedUSBFlashDriveMessage"),
                                        _vcCommonFunc.ReadResourceValue("PELVOVANResource", "InsertUnlockedUSBFlashDrive"),
                                        (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel),
                                        TaskDialogStandardIcon.Warning);
                    }

                    if (result == TaskDialogResult.Ok)
                    {
                        // You never know, selected item may not have been locked - check again
                        bResult = VerifyUSBSelectedItem();
                    }
                    else
                    {
                        _usbLockedItem = null;
                    }

                }
            }
            return bResult;
        }

        void DiscListChanged(object sender)
        {
            try
            {
                // SelectedDriveItem still refers to the item from before the list was rebuilt. Its
                // DriveName is used to find the new item with the same name and select it.
                if (_selectDiscViewModel.SelectedDriveItem != null)
                {
                    int index = 0;
                    foreach (DriveDataItem item in _selectDiscViewModel.CollectionDrive)
                    {
                        if (item.DriveName == _selectDiscViewModel.SelectedDriveItem.DriveName)
                        {
                            _selectDiscViewModel.SelectedDriveItem = item;
                            _selectDiscViewModel.SelectDiscIndex = index;
                            break;
                        }
                        index++;
                    }
                }
                // Refreshes the media panels from the _listMedia just rebuilt. Every exception in
                // this handler is swallowed.
                SetDVDPresentation();
            }
            catch
            {
            }
        }



        #endregion PRIVATE_METHODS - Common

        #region PUBLIC_METHODS - Callbacks

        /// <summary>
        /// This method is called when the callback indicates a change in the media type (on an optical drive)
        /// Refer to OnMediaTypeChangeCallBack in MiteVel.CRM.dll
        /// </summary>
        /// <param name="newtype"></param>
        /// <param name="recorder"></param>
        public void OnMediaTypeChangeCallBack(PELVOVANRecoveryMedia.MediaType newtype, int recorder, bool[] showResult, bool bCompareResult)
        {
            MediaTypeChangeEventArgs args = new MediaTypeChangeEventArgs(newtype, recorder);
            // Runs synchronously on the UI thread. showResult is indexed by the selected drive
            // index, and bCompareResult is the agent's not-enough-space flag.
            UIDispatcher.Invoke(DispatcherPriority.Send, new BurnDiscDelegateForType(UpdateDriveItemMediaType), args, showResult, bCompareResult);
        }

        /// <summary>
        /// This method is called when the callback indicates a change in the media state (on an optical drive)
        /// Refer to OnMediaStateChangeCallBack in MiteVel.CRM.dll
        /// </summary>
        /// <param name="newstate"></param>
        /// <param name="recorder"></param>
        public void OnMediaStateChangeCallBack(PELVOVANRecoveryMedia.MediaState newstate, int recorder, bool[] showResult, bool bCompareResult)
        {
            MediaStateChangeEventArgs args = new MediaStateChangeEventArgs(newstate, recorder);
            // Same marshalling as the media-type callback, but for a change of the media state.
            UIDispatcher.Invoke(DispatcherPriority.Send, new BurnDiscDelegateForState(UpdateDriveItemMediaState), args, showResult, bCompareResult);
        }

        /// <summary>
        /// This method is called when the callback indicates a property change
        /// Refer to OnPropertyChangedCallBack in MiteVel.CRM.dll
        /// </summary>
        /// <param name="propertyname"></param>
        public void OnPropertyChangedCallBack(string propertyname, bool bIsACpowerOn)
        {
            // An empty or null property name is treated as an AC power change too. For example,
            // "isacpoweron" matches, and any other name is ignored.
            if (string.IsNullOrEmpty(propertyname) || (string.Compare(propertyname, IS_AC_POWER_ON, StringComparison.OrdinalIgnoreCase) == 0))
            {
                _discState.ACPowerOn = bIsACpowerOn;
            }
        }

        /// <summary>
        /// This method is called when the callback indicates a change in the optical drive list
        /// </summary>
        /// <param name="propertyname"></param>
        public void OnDiscListChangeEventCallBack(MiteVel.CRM.DriveDataItem[] discDriveInfo)
        {
            try
            {
            // The drive list and _listMedia are rebuilt synchronously on the UI thread, so the UI
            // never reads _listMedia half built. The selection fix-up is queued with BeginInvoke
            // afterwards, so it sees both the new drives and the new _listMedia.
            UIDispatcher.Invoke(
                DispatcherPriority.Send, new Action(() =>
                {
                    _selectDiscViewModel.CollectionDrive.Clear();
                    // A null array leaves the drive list empty. The media rebuild below still
                    // runs.
                    if (discDriveInfo != null)
                    {
                        foreach (MiteVel.CRM.DriveDataItem item in discDriveInfo)
                        {
                            DriveDataItem blItem = new DriveDataItem()
                            {
                                DriveName = item.driveName,
                                MediaStateId = item.mediaStateId,
                                MediaType = item.mediaType
                            };
                            _selectDiscViewModel.CollectionDrive.Add(blItem);
                        }
                    }

                    try
                    {
                        // If a query fails, the list is left partly filled and the error is
                        // swallowed.
                        _listMedia.Clear();
                        // This replaces every entry the init callbacks appended, taking the types
                        // and their disc counts fresh from the agent.
                        ArrayList arrayTypes = MiteVel.CRM.VCAgentInstance.CRMAPIInstance.GetSupportedMediaTypesForDVD();
                        foreach (PELVOVANRecoveryMedia.MediaType type in arrayTypes)
                        {
                            MediaId media = new MediaId
                            {
                                ID = type,
                                Media = GetMediaTypeDescr(type),
                                DiscCount = MiteVel.CRM.VCAgentInstance.CRMAPIInstance.GetRecoveryDiscsCountForDVD(type)
                            };
                            _listMedia.Add(media);
                        }
                    }
                    catch
                    {
                    }
                })
            );

            // Do this after handling the notification of the list change is complete
            UIDispatcher.BeginInvoke(DispatcherPriority.Send, new BurnDiscDelegate(DiscListChanged), null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// This method is called after "Create recovery drive" module (REBL.exe) finishes 
        /// with the intialize process.
        /// </summary>
        /// <param name="state"></param>
        public void OnInitializeFinishedCallBack(PELVOVANRecoveryMedia.InitState state, bool usbIsSupported, bool bACPowerForUFD, bool bACPowerForDVD, MediaDVDInfo[] mediaInfo)
        {
            lock (_syncRoot)
            {
                // Make sure that this function is called atleast once
                // Flag is OR-ed, so after both callbacks it holds VCI | UFD, whatever their order.
                _recoveryFinished.Flag |= RecoveryFinished.VCI;
                _recoveryFinished.VCIStatus = state;
                _usbState.UFDSupported = usbIsSupported;

                // If USB is not supported then don't wait for UFD initialize to finish. 
                // VA01W-1918
                if (!usbIsSupported)
                {
                    // Prohibited is not Success, so UFDEnabled stays false and only the disc path
                    // can be used.
                    _recoveryFinished.UFDStatus = UFDInitStateEnum.Prohibited;
                    _usbState.USBInitialized = true;
                    _usbState.USBInitState = _recoveryFinished.UFDStatus;

                    _discState.VCIInitialized = true;
                    _discState.VCIInitState = _recoveryFinished.VCIStatus;

                    // The same finalization as in CreateUFDMediaInitializeFinishedEvent, run here
                    // because no UFD callback is awaited when USB is unsupported.
                    if (VCIValidInitState)
                    {
                        foreach (MediaDVDInfo item in mediaInfo)
                        {
                            MediaId media = new MediaId
                            {
                                ID = item.mediaType,
                                Media = GetMediaTypeDescr(item.mediaType),
                                DiscCount = item.nCount
                            };
                            // Add for SL01A-2239
                            _listMedia.Add(media);
                        }

                        _discState.ACPowerOn = bACPowerForDVD;
                    }

                        // Refresh Enabled    
                        OnInitFinished(this);

                        if (!_usbState.UFDSupported && !VCIValidInitState)
                        {
                            // If this inittialize is UFD initialise but VCI has error state. Please refer to VA01W-1920.
                            DisplayInitializedFinishedError(_discState.VCIInitState);
                        }
                        // With no argument, the space check asks the agent about the selected
                        // drive.
                        EnableButtons();
                }

            }
        }

        #endregion PUBLIC_METHODS - Callbacks

        #region PUBLIC METHODS - Page Callbacks

        public bool IsAuditingMode()
        {
            // In audit mode a notice is shown and the caller gets true, which makes
            // Page01ClickNext stay on the intro page.
            bool isInAudit = AuditMode.InAudit();
            if (isInAudit)
            {
                if (null != OnPopupTaskDialog)
                {
                    OnPopupTaskDialog(_vcCommonFunc.ReadResourceValue("PELVOVANResource", "FeatureNotSupportedInAuditMessage"), string.Empty,
                        (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.None);
                }
            }
            return isInAudit;
        }


        #region PRIVATE METHODS - For SETUP 2

        void BurnOpticalDisc()
        {
            DriveDataItem item = _selectDiscViewModel.SelectedDriveItem;
            // A drive whose media type cannot be burned, or whose disc is not Available, makes
            // this return quietly without burning.
            if (IsMediaTypeAllowed(item.MediaType) 
                && item.MediaStateId == MediaState.Available)
            {
                bool verify = false;
                if (_startCreateDiscViewModel.VerifyChecked.HasValue)
                {
                    verify = _startCreateDiscViewModel.VerifyChecked.Value;
                }

                // The agent's callbacks for both media are dropped before the burn is handed off,
                // so drive-change events no longer update these lists.
                VCAgentInstance.CRMAPIInstance.UnsubscribeFromVCIEventsForCreate();
                VCAgentInstance.CRMAPIInstance.UnsubscribeFromUFDMediaEventsForCreate();

                OnStartBurningDisc(_collectionDisc, item.MediaType, verify, _selectDiscViewModel.SelectDiscIndex);
            }
        }

        void BurnUSBFlash()
        {
            bool verify = false;
            if (_startCreateUSBViewModel.VerifyChecked.HasValue)
            {
                verify = _startCreateUSBViewModel.VerifyChecked.Value;
            }

            VCAgentInstance.CRMAPIInstance.UnsubscribeFromVCIEventsForCreate();
            VCAgentInstance.CRMAPIInstance.UnsubscribeFromUFDMediaEventsForCreate();

            // Before writing, set the selected drive index
            VCAgentInstance.CRMAPIInstance.SetDriveIndex(_selectUSBViewModel.SelectUSBIndex);

            if (null != OnStartBurningUSB)
            {
                OnStartBurningUSB(verify, _selectUSBViewModel.SelectUSBIndex);
            }
        }

        public void StartBurningProcess()
        {
            // Check that AC Power is indeed connected
            _discState.ACPowerOn = VCAgentInstance.CRMAPIInstance.JudgeIsACPowerOn();

            // Begin burning process
            if (_opticalMedia && _discState.ACPowerOn)
            {
                BurnOpticalDisc();
            }
            else if (!_opticalMedia && _usbState.ACPowerOn)
            {
                BurnUSBFlash();
            }
            else
            {
                // Let user know power is needed for this action
                if (null != OnPopupTaskDialog)
                {
                    // The warning has empty content and the power message as its instruction. For
                    // example, choosing optical media with AC off leads here.
                    OnPopupTaskDialog(
                         string.Empty,
                         _vcCommonFunc.ReadResourceValue("PELVOVANResource", "ACPowerDisconnected"),
                        (int)TaskDialogStandardButtons.Ok,
                        TaskDialogStandardIcon.Warning);
                }
            }
        }
        #endregion PRIVATE METHODS - For SETUP 2

        #region PAGE01INTRODUCTION

        /// <summary>
        /// Get Button Status on Page01IntroductionPage
        /// </summary>
        public void EnableButtons(bool? bCompareResult = null)
        {
            // Every page's buttons are recomputed in one synchronous pass on the UI thread.
            // Callers pass the agent's not-enough-space flag, or null to query it.
            UIDispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
            {
                // ApplyMVFailed and FreeSpaceNotEnough are not valid states, so VCIEnabled is
                // already false for them. The extra check also blocks Next when only the USB path
                // is enabled.
                _introductionViewModel.NextButtonEnable = RecoveryEnabled && _discState.VCIInitState != InitState.ApplyMVFailed && _discState.VCIInitState != InitState.FreeSpaceNotEnough;

                _selectMediaViewModel.DiscButtonEnable = VCIEnabled;
                _selectMediaViewModel.UsbButtonEnable = UFDEnabled;

                DriveDataItem opticalItem = _selectDiscViewModel.SelectedDriveItem;
                // Next needs listed media types, a selected drive with Available media of a
                // burnable type, and enough disk space.
                _selectDiscViewModel.NextButtonEnable = _listMedia.Count > 0 && _selectDiscViewModel.SelectedDriveItem != null
                                                        && opticalItem != null && opticalItem.MediaStateId == MediaState.Available
                                                        && IsMediaTypeAllowed(opticalItem.MediaType)
                                                        && CompareResult(bCompareResult);

                USBDriveDataItem usbItem = _selectUSBViewModel.SelectedDriveItem;
                // The USB pages enable Next only for a selected drive big enough for the recovery
                // image.
                _selectUSBViewModel.NextButtonEnable = usbItem != null && usbItem.Usable;

                _startCreateDiscViewModel.NextButtonEnable = opticalItem != null && opticalItem.MediaStateId == MediaState.Available
                                                        && IsMediaTypeAllowed(opticalItem.MediaType) 
                                                        && CompareResult(bCompareResult);

                _startCreateUSBViewModel.NextButtonEnable = usbItem != null && usbItem.Usable;
            }));
        }

        public PageID Page01ClickNext()
        {
            // Stays Intro in audit mode or when neither media path is enabled.
            PageID result = PageID.Intro;

            if (IsAuditingMode() == false)
            {
                //Developer can change the setting from Preference Control Panel.
                if (VCIEnabled == true)
                {
                    // With only discs available, the media choice page is skipped. The drive page
                    // is prepared here, and that can close the main window if no drive is found.
                    if (UFDEnabled == false)
                    {
                        SelectOpticalRecoveryOption();
                        result = PageID.SelectOpticalDrive;
                    }
                    else
                    {
                        result = PageID.SelectMedia;
                    }
                }
                else // VCIEnabled == false
                {
                    if (UFDEnabled == true)
                    {
                        result = PageID.SelectMedia;
                    }
                    else
                    {
                        if (OnPopupTaskDialog != null)
                        {
                            OnPopupTaskDialog(_vcCommonFunc.ReadResourceValue("PELVOVANResource", "NoRecordersPresentMsg"),
                                _vcCommonFunc.ReadResourceValue("PELVOVANResource", "NoOpticalDriveFound"),
                                (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning);
                        }
                    }
                }
            }
            return result;
        }

        #endregion  PAGE01INTRODUCTION

        #region PAGE031SELECTDISC

        public bool Page031ClickNext()
        {
            bool bResult = false;
            // Runs first so that _listBurnDates and SelectedMedia match the drive selected now.
            GetMediaAndDriveSelection();

            // The confirmation appears only for single-disc sets that were burned before.
            // CurrentMedia throws if the selected drive's type has no media entry.
            if (_listBurnDates.Count > 0 && CurrentMedia.DiscCount == 1)
            {
                TaskDialogResult result = OnPopupTaskDialog(
                _vcCommonFunc.ReadResourceValue("PELVOVANResource", "ClickOKToCreateRecoveryMedia"),
                _vcCommonFunc.ReadResourceValue("PELVOVANResource", "RecoveryMediaAlreadyCreated"),
                (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel),
                TaskDialogStandardIcon.Warning);
                if (result == TaskDialogResult.Ok)
                {
                    // Only Ok builds the disc set and advances. Cancel returns false and the page
                    // stays.
                    CreateFullCRDSet();
                    bResult = true;
                }
            }
            else
            {
                CreateFullCRDSet();
                bResult = true;
            }

            return bResult;
        }

        #endregion PAGE031SELECTDISC

        #region PAGE032SELECTUSB

        public bool Page032ClickNext()
        {
            // Proceeds only when the selected flash drive is not write-protected, or the user
            // cleared the protection after being prompted.
            return VerifyUSBSelectedItem();
        }
        #endregion PAGE032SELECTUSB

        #endregion PUBLIC METHODS - Page Callbacks

        #region page02SelectMedia
        public void SelectOpticalRecoveryOption()
        {
            // Set before the drive page is prepared, so StartBurningProcess later takes the
            // optical branch.
            _opticalMedia = true;
            if (SetSelectOpticalDrive() == true)
            {
                // On success the current autoplay value is saved into _preValue by ref. On failure
                // the main window is closed through OnCloseMainWindow.
                _vcCommonFunc.DisableAutoplay(true, ref _preValue);
            }
            else
            {
                OnCloseMainWindow();
            }
        }

        public bool SelectUSBFlashOption()
        {
            // Check that Media does not exist on USB
            if (IsUSBFlashCreated())
            {
                TaskDialogResult result = OnPopupTaskDialog(
                _vcCommonFunc.ReadResourceValue("PELVOVANResource", "ClickOKToCreateRecoveryMedia"),
                _vcCommonFunc.ReadResourceValue("PELVOVANResource", "RecoveryMediaAlreadyCreated"),
                (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel),
                TaskDialogStandardIcon.Warning);
                // Only Cancel stays on the media page. Ok, or any other result, carries on to the
                // USB list.
                if (result == TaskDialogResult.Cancel)
                {
                    // Abandon the page change - returns to Select Media Type Page
                    return false;
                }
            }
            _opticalMedia = false;
            // Fills the USB page with the agent's drives and the required-space text.
            SetUSBDriveList();
            // Because we already checked for non-zero for USB button when we arrived at this page,
            // we are guaranteed to have good data here

            return true;
        }
        #endregion page02SelectMedia

        #region DATA ITEMS

        /// <summary>
        /// Optical drive shown in the drive list
        /// </summary>
        public class DriveDataItem : INotifyPropertyChanged
        {
            /// <summary>
            /// Setting MediaType or MediaStateId raises a change for MediaStateDescr, the text
            /// derived from them. DriveName raises its own name.
            /// </summary>
            private string _driveName;
            private MediaState _mediaStateId;
            private PELVOVANRecoveryMedia.MediaType _mediaType;

            /// <summary>
            /// Shared by all items, filled by InitDataItemStateStrings, and null until then.
            /// </summary>
            public static string Blank;
            public static string DetectingMedia;
            public static string Invalid;
            public static string NotPresent;
            public static string DVDRom;
            public static string DVDDualRom;
            public static string BdRom;
            public static string BdDualRom;

            public event PropertyChangedEventHandler PropertyChanged;

            private string GetMediaType()
            {
                string mediaType = string.Empty;
                // Cd and Unknown map to an empty string, which MediaStateDescr then shows as the
                // invalid text.
                switch (_mediaType)
                {
                    case PELVOVANRecoveryMedia.MediaType.Dvd:
                        mediaType = DVDRom;
                        break;
                    case PELVOVANRecoveryMedia.MediaType.DvdDualLayer:
                        mediaType = DVDDualRom;
                        break;
                    case PELVOVANRecoveryMedia.MediaType.BluRay:
                        mediaType = BdRom;
                        break;
                    case PELVOVANRecoveryMedia.MediaType.BluRayDualLayer:
                        mediaType = BdDualRom;
                        break;
                }
                return mediaType;
            }

            private void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public string DriveName
            {
                get
                {
                    return _driveName;
                }
                set
                {
                    _driveName = value;
                    NotifyPropertyChanged("DriveName");
                }
            }

            public PELVOVANRecoveryMedia.MediaType MediaType
            {
                get
                {
                    return _mediaType;
                }
                set
                {
                    _mediaType = value;
                    NotifyPropertyChanged("MediaStateDescr");
                }
            }

            public MediaState MediaStateId
            {
                get
                {
                    return _mediaStateId;
                }
                set
                {
                    _mediaStateId = value;
                    NotifyPropertyChanged("MediaStateDescr");
                }
            }

            public string MediaStateDescr
            {
                get
                {
                    string descr = string.Empty;
                    switch (_mediaStateId)
                    {
                        // Blank is used as a composite format string with the media-type text as
                        // {0}. An Available disc of a type that cannot be burned shows the Invalid
                        // text instead.
                        case MediaState.Available:
                            string mediaType = GetMediaType();
                            descr = string.IsNullOrEmpty(mediaType) ? Invalid : string.Format(Blank, mediaType);
                            break;
                        case MediaState.Detecting:
                            descr = DetectingMedia;
                            break;
                        case MediaState.Invalid:
                            descr = Invalid;
                            break;
                        case MediaState.NotPresent:
                            descr = NotPresent;
                            break;
                    }
                    // A state without a case gives an empty description.
                    return descr;
                }
            }
        }

        /// <summary>
        /// Disc of the recovery media set
        /// </summary>
        public class DiscDataItem : INotifyPropertyChanged
        {
            /// <summary>
            /// Only IsSelected raises PropertyChanged. Description and IsEnabled do not notify
            /// bindings when they change.
            /// </summary>
            private bool _selected;

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public bool IsSelected
            {
                get
                {
                    return _selected;
                }
                set
                {
                    _selected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }

            public string Description
            {
                get;
                set;
            }

            public bool IsEnabled
            {
                get;
                set;
            }
        }

        /// <summary>
        /// USB flash drive shown in the drive list
        /// </summary>
        public class USBDriveDataItem : INotifyPropertyChanged, IComparable
        {
            private string _driveName;
            private string _deviceName;
            private bool _usable;
            private string _diskSpace;

            /// <summary>
            /// Filled by InitDataItemStateStrings and returned by DiskSpaceDescr depending on
            /// Usable.
            /// </summary>
            public static string ReadyToUse;
            public static string InsufficientDiskSpace;

            public event PropertyChangedEventHandler PropertyChanged;

            public int CompareTo(object obj)
            {
                // Throws for null or for any type other than USBDriveDataItem, so callers must not
                // compare against a missing item.
                USBDriveDataItem other = obj as USBDriveDataItem;
                if (other == null)
                {
                    throw new Exception("Item cannot be null");
                }

                // Ordinal comparison on DriveName, then DeviceName. "(E:) A" and "(F:) A" differ
                // at the drive letter and give a negative result.
                int result = string.CompareOrdinal(DriveName, other.DriveName);
                if (result == 0)
                {
                    result = string.CompareOrdinal(DeviceName, other.DeviceName);
                }
                return result;
            }

            private void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public string DriveName
            {
                get
                {
                    return _driveName;
                }
                set
                {
                    _driveName = value;
                    NotifyPropertyChanged("DriveName");
                }
            }

            public string DeviceName
            {
                get
                {
                    return _deviceName;
                }
                set
                {
                    _deviceName = value;
                    NotifyPropertyChanged("DeviceName");
                }
            }

            public bool Usable
            {
                get
                {
                    return _usable;
                }
                set
                {
                    _usable = value;
                    NotifyPropertyChanged("Usable");
                    // DiskSpaceDescr is derived from Usable, so its change is raised here too.
                    NotifyPropertyChanged("DiskSpaceDescr");
                }
            }

            public string DiskSpaceDescr
            {
                get
                {
                    return Usable ? ReadyToUse : InsufficientDiskSpace;
                }
            }

            public string DiskSpace
            {
                get
                {
                    return _diskSpace;
                }
                set
                {
                    _diskSpace = value;
                    NotifyPropertyChanged("DiskSpace");
                }
            }
        }

        #endregion DATA ITEMS
    }
}
