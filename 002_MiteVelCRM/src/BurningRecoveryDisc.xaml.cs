/*
 * Drives a WPF window that writes recovery media: either a series of optical discs or one USB
 * flash drive. It shows progress, status and the final result. Each media kind has its own
 * constructor, which sets up state and subscribes to the agent's burn events; optical burning
 * starts on the first selected disc at once, while USB writing starts once the window's content
 * has rendered. The public callback methods arrive from other threads and hand each event to the
 * dispatcher, where handlers update the bound properties and switch between the burning, insert
 * and error panels. _burningState, _currentDisc and the media type and state fields are shared by
 * all of these: a completed disc advances _currentDisc, and the Next button's worker thread waits
 * on a named event, set by media-state callbacks, before burning the next selected disc. Registry
 * values record finished media, and closing, Alt+F4 and the system menu are restricted while
 * writing.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiteVel.Utilities;
using VCUtilities = MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;
using PELVOVANRecoveryMedia;
using static MiteVel.CRM.CreateRecoveryMediaBL;
using MiteVelToolkit.Styles;

namespace MiteVel.CRM
{
    /// <summary>
    /// BurningRecoveryDisc.xaml 的互動邏輯
    /// </summary>
    public partial class BurningRecoveryDisc : Window, INotifyPropertyChanged
    {
        #region priviate Data

        /// <summary>
        /// Maximum number of readiness checks the Next button's worker thread makes, with a wait of
        /// up to WAIT_FOR_MEDIA_AVAILABLE between them, so the wait for a usable disc lasts at most
        /// about 20 × 1000 ms before the insert-disc prompt.
        /// </summary>
        private const int WAIT_ATTEMPTS = 20;
        /// <summary>
        /// Timeout in milliseconds for each wait on _eventHandleDiskReady inside the Next worker
        /// loop.
        /// </summary>
        private const int WAIT_FOR_MEDIA_AVAILABLE = 1000;

        /// <summary>
        /// Auto-reset named event created signaled, so the first wait returns at once;
        /// UpdateDriveItemMediaState sets it when the watched drive reports READY or BLANK, and
        /// each Set releases a single wait. Because it is named, any process opening the same name
        /// shares the same kernel object.
        /// </summary>
        private EventWaitHandle _eventHandleDiskReady = new EventWaitHandle(true, EventResetMode.AutoReset, "MediaChange");

        /// <summary>
        /// True only for the optical-disc constructor; it gates btnNext_Click, the content-rendered
        /// USB start and the close confirmation in OnClosing.
        /// </summary>
        private readonly bool _opticalMedia;

        private readonly PELVOVANRecoveryMedia.CreateRecoveryDiscs _crd;
        /// <summary>
        /// Disc list from the caller. Entries with IsSelected are burned in index order, and Count,
        /// which includes unselected entries, is the total shown in headers and labels.
        /// </summary>
        private readonly ObservableCollection<DiscDataItem> _collectionDisc;

        private readonly PELVOVANRecoveryMedia.CCreateUFDMedia _ufd;
        
        /// <summary>
        /// Backing field for NextEnabled; starts true so Next is clickable until a wait begins.
        /// </summary>
        private bool _nextEnabled = true;

        /// <summary>
        /// Verify flag handed to the agent before each write (SetVerify for discs,
        /// JudgeDoUFDVerification for USB).
        /// </summary>
        private readonly bool _verifyDisc;
        /// <summary>
        /// Recorder or USB drive index used for drive selection, the space check and eject; media
        /// callbacks for any other index are ignored.
        /// </summary>
        private readonly int _driveIndex;

        private string _driveStatus = string.Empty;
        private string _elapsedTime = string.Empty;

        /// <summary>
        /// One-second timer for the elapsed-time label. Only the optical constructor creates it;
        /// BurnDisc enables it, and DiscFinishedComplete disables it for every status except
        /// CANCEL_ING.
        /// </summary>
        private readonly DispatcherTimer _timerElapsedTime;
        /// <summary>
        /// Seconds counted by the timer for the current disc; BurnDisc resets it to 0 before each
        /// disc.
        /// </summary>
        private int _elapsedCounter;
        private int _percent;

        private readonly PELVOVANRecoveryMedia.MediaType _burnMedia;
        /// <summary>
        /// Registry subkey name for the media kind. It stays empty for any MediaType that the
        /// optical constructor's switch does not match, and then SetMediaDiscRegistry writes
        /// nothing.
        /// </summary>
        private readonly string _mediaKey = string.Empty;
        private const string CAPTION = "PELVOVAN Care";

        private const int TICK_SECS = 1;

        /// <summary>
        /// Last media type reported for _driveIndex; IsDiscInDriveReadyToBurn compares it with
        /// _burnMedia.
        /// </summary>
        private PELVOVANRecoveryMedia.MediaType _currentMediaType;
        /// <summary>
        /// Last media state reported for _driveIndex; read by IsDiscInDriveReadyToBurn,
        /// MediaEntered and DisplayInsertDiscMsg.
        /// </summary>
        private PELVOVANRecoveryMedia.MediaState _currentMediaState;

        /// <summary>
        /// Base key under HKEY_LOCAL_MACHINE; SetRegistryValue appends the media subkey to it.
        /// </summary>
        private const string PELVOVAN_REG_PATH = @"SOFTWARE\Sony Corporation\PELVOVAN Care";
        /// <summary>
        /// Value name set to "1" by SetRegistryFullRDVDSet through the shared helper.
        /// </summary>
        private const string FULL_RDVD_SET = "FullRDVDSet";

        private const string DVD_SET = "DVDSet";
        private const string DVDDL_SET = "DVDDLSet";
        private const string USB_SET = "USBSet";
        private const string BD_SET = "BDSet";
        private const string BDDL_SET = "BDDLSet";
        /// <summary>
        /// Start of the OS label used in drive labels, which becomes for example "Windows 8 64"
        /// followed by the Bit resource text.
        /// </summary>
        private const string WINDOWS_8 = "Windows 8";

        /// <summary>
        /// Set true only by the USB constructor and cleared when the USB write finishes; while
        /// true, Window_KeyDown swallows Alt+F4.
        /// </summary>
        private bool _isBurning;
        /// <summary>
        /// Index into CollectionDisc of the disc being written, or the search start for the next
        /// one; DiscFinishedComplete increments it after a COMPLETE disc.
        /// </summary>
        private int _currentDisc;

        #region Window "X" button
        /// <summary>
        /// Window handle captured in Window_Loaded and used by the style changes, GetWindowRect and
        /// WndProc.
        /// </summary>
        private IntPtr _hwnd;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Index passed to GetWindowLong/SetWindowLong to read or replace the window style bits.
        /// </summary>
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Clearing this style bit removes the title-bar system menu, which takes the close button
        /// with it.
        /// </summary>
        private const int WS_SYSMENU = 0x00080000;
        /// <summary>
        /// Maximized-state style bit, cleared again in WndProc whenever a WM_GETMINMAXINFO arrives.
        /// </summary>
        private const int WS_MAXIMIZE = 0x01000000;
        #endregion

        /// <summary>
        /// Last captured window rectangle. WndProc reports it as the maximized size and position,
        /// so maximizing keeps the window where it already is.
        /// </summary>
        private MaxWindowStyleType.RECT _rect = new MaxWindowStyleType.RECT();

        #endregion


        #region private Enum
        /// <summary>
        /// Phase of the current optical write. BurnDisc resets it to PrepareMedia,
        /// OnWriteStatusChangedCallBack moves it forward, and it picks the DriveStatus text.
        /// </summary>
        private enum WriteStatus
        {
            PrepareMedia,
            WriteToMedia,
            VerifyMedia,
        }

        /// <summary>
        /// Phase of the whole process, read by OnClosing: BurningDisc blocks closing, LoadingDisc
        /// and DiscFinished ask for confirmation, and RecoveryFinal lets the window close.
        /// </summary>
        private enum BurningState
        {
            LoadingDisc,
            BurningDisc,
            DiscFinished,
            RecoveryFinal,
        }

        #endregion

        private BurningState _burningState = BurningState.LoadingDisc;
        private WriteStatus _writeStatus;

        //Avoid Sleep/Screensaver during burning
        private readonly AccFunctions _accFunctions = new AccFunctions();
		/// <summary>
		/// Shared helper from App, used here for resource strings, autoplay control and registry
		/// writes.
		/// </summary>
		private readonly VCUtilities.VCCommonFunc _vccCommonFunc = App._VCComm;

        /// <summary>
        /// Receives the previous autoplay setting when the USB constructor turns autoplay off;
        /// Window_Unloaded passes it back to restore that setting.
        /// </summary>
        private int _preValue;

        #region Constructor

        /// <summary>
        /// Builds only the UI and lets a left-button press anywhere drag the window, which has no
        /// usable system menu after Window_Loaded.
        /// </summary>
        private BurningRecoveryDisc()
        {
            InitializeComponent();

            this.MouseLeftButtonDown += delegate { this.DragMove(); };
        }

        /// <summary>
        /// Runs on the UI thread when the Next worker finds a ready disc. It reapplies screensaver
        /// and standby suppression, then burns the next selected disc without reselecting the
        /// recorder, since the first call already chose it.
        /// </summary>
        void BurningRecoveryDisc_SignalBurnDisk()
        {
            _accFunctions.disableScreensaver(true);
            _accFunctions.disableStandbyHibernate(true);
            BurnDisc(false);
        }

        /// <summary>
        /// Runs on the UI thread when the Next worker gave up waiting for a usable disc.
        /// </summary>
        void BurningRecoveryDisc_SignalInsertDisk()
        {
            DisplayInsertDiscMsg();
        }

        //burning native optical medias 
        public BurningRecoveryDisc(CreateRecoveryDiscs crd, ObservableCollection<DiscDataItem> oc, MediaType media, bool verify, int drive)
        {
            // Optical constructor: sets up suppression, callbacks, panels, the timer and the media
            // key, then starts the first selected disc straight away.
            InitializeComponent();

            _accFunctions.disableScreensaver(true);
            _accFunctions.disableStandbyHibernate(true);

            // Stores this window in the static CRMCallBack._curentBurningRecoveryDisc field,
            // replacing any window stored there earlier.
            CRMCallBack._curentBurningRecoveryDisc = this;

            _opticalMedia = true;

            // Both panels start hidden; BurnDisc shows the burning panel, or leaves them hidden if
            // no selected disc is found.
            grdBurning.Visibility = Visibility.Collapsed;
            grdInsert.Visibility = Visibility.Collapsed;
            tbHeader.Text = string.Empty;

            _crd = crd;
            _collectionDisc = oc;
            _burnMedia = media;

            _verifyDisc = verify;
            _driveIndex = drive;

            //Update progress ...
            VCAgentInstance.CRMAPIInstance.SubscribeToVCIEventsForBurn();

            // The timer is created here but only enabled by BurnDisc once the agent has accepted a
            // burn.
            _timerElapsedTime = new DispatcherTimer();
            _timerElapsedTime.Interval = new TimeSpan(0, 0, TICK_SECS);
            _timerElapsedTime.Tick += new EventHandler(OnElapsedTimeTimer_Tick);

            // Maps the burn media to its registry subkey; for example, MediaType.DVD_DL records
            // under DVDDL_SET.
            switch (_burnMedia)
            {
                case MediaType.DVD_ALL:
                    _mediaKey = DVD_SET;
                    break;
                case MediaType.DVD_DL:
                    _mediaKey = DVDDL_SET;
                    break;
                case MediaType.BluRay:
                    _mediaKey = BD_SET;
                    break;
                case MediaType.BluRay_DL:
                    _mediaKey = BDDL_SET;
                    break;
            }

            // Get the 1st selected disc
            for (int i = 0; i < CollectionDisc.Count; i++)
			{
                // Sets _currentDisc to the first selected index. If nothing is selected it stays
                // 0, BurnDisc's own search then finds nothing, and the end-of-discs error is
                // shown.
                DiscDataItem item = CollectionDisc[i];
                if (item.IsSelected)
                {
                    _currentDisc = i;
                    break;
                }
			}

            // The first burn passes true so the agent selects the recorder at _driveIndex; later
            // discs started from Next pass false.
            BurnDisc(true);
        }

        //burning USB flash drives
        public BurningRecoveryDisc(PELVOVANRecoveryMedia.CCreateUFDMedia ufd, bool verify, int drive)
        {
            // USB constructor: prepares the screen and subscriptions only; the write itself starts
            // later in ucBurningRecovery_ContentRendered.
            InitializeComponent();

            // Marks the write as in progress so Alt+F4 is ignored until
            // USBFlashDriveFinishedComplete clears the flag.
            _isBurning = true;

            _accFunctions.disableScreensaver(true);
            _accFunctions.disableStandbyHibernate(true);
            // Turns autoplay off and saves the previous value in _preValue for Window_Unloaded to
            // restore.
            _vccCommonFunc.DisableAutoplay(true, ref _preValue);

            CRMCallBack._curentBurningRecoveryDisc = this;

            _opticalMedia = false;

            grdBurning.Visibility = Visibility.Collapsed;
            grdInsert.Visibility = Visibility.Collapsed;
            tbHeader.Text = string.Empty;

            _ufd = ufd;

            _verifyDisc = verify;
            _driveIndex = drive;

            // USB results are always recorded under USB_SET, and _currentDisc stays 0, so the
            // value name written is "1".
            _mediaKey = USB_SET;

            //Update progress ...
            VCAgentInstance.CRMAPIInstance.SubscribeToUFDMediaEventsForBurn();

            // Only switches to the burning panel with 0 %; BurnUFD starts the write once the
            // window has rendered.
            InitUFDScreen();
        }


        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for WPF bindings when at least one handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region public Data for Binding

        /// <summary>
        /// Bound to the Next button's enabled state; cleared while the Next worker waits for media
        /// and set again when it finishes.
        /// </summary>
        public bool NextEnabled
        {
            get { return _nextEnabled; }
            set
            {
                _nextEnabled = value;
                NotifyPropertyChanged("NextEnabled");
            }
        }


        /// <summary>
        /// Status line under the progress bar, set by write-status callbacks and by the
        /// cancellation-in-progress message.
        /// </summary>
        public string DriveStatus
        {
            get { return _driveStatus; }
            set
            {
                _driveStatus = value;
                NotifyPropertyChanged("DriveStatus");
            }
        }

        /// <summary>
        /// Formatted elapsed-time label written by OnElapsedTimeTimer_Tick.
        /// </summary>
        public string ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                _elapsedTime = value;
                NotifyPropertyChanged("ElapsedTime");
            }
        }

        ObservableCollection<DiscDataItem> CollectionDisc
        {
            get { return _collectionDisc; }
        }

        /// <summary>
        /// Setting it also raises PercentText so the percentage label follows the bar.
        /// </summary>
        public int Percent
        {
            get { return _percent; }
            set
            {
                _percent = value;
                NotifyPropertyChanged("Percent");
                NotifyPropertyChanged("PercentText");
            }
        }

        /// <summary>
        /// Formats the progress as a label; for example, 42 becomes "42%".
        /// </summary>
        public string PercentText
        {
            get { return String.Format("{0}%", _percent); }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// For a VRCException, maps its ErrorCode to a short English text through the switch. Any
        /// other exception type, and any code without a case, leaves the text empty.
        /// </summary>
        private void LogException(Exception ex)
        {
            if (ex is PELVOVANRecoveryMedia.VRCException)
            {
                PELVOVANRecoveryMedia.VRCException vrcEx = ex as PELVOVANRecoveryMedia.VRCException;
                string errorMsg = string.Empty;

                switch (vrcEx.ErrorCode)
                {
                    case VRCErrorCodes.VRC_ERROR_ACCESS_DENIED:
                        errorMsg = "Access Denied";
                        break;

                    case VRCErrorCodes.VRC_ERROR_BOOTPE_INSTALL_FAILED:
                        errorMsg = "Boot PE Recovery Failed";
                        break;

                    case VRCErrorCodes.VRC_ERROR_CUSTOM_COPY_SELECTIONRESTORE_ERROR:
                        errorMsg = "Copy Failed";
                        break;

                    case VRCErrorCodes.VRC_ERROR_FAILED_TO_CREATE_FOLDER:
                        errorMsg = "Failed To Create Folder";
                        break;

                    case VRCErrorCodes.VRC_ERROR_IDF_NOT_FOUND:
                        errorMsg = "Idf Not Found";
                        break;

                    case VRCErrorCodes.VRC_ERROR_IMAGE_RECOVERY:
                        errorMsg = "Installation Failed";
                        break;

                    case VRCErrorCodes.VRC_ERROR_INVALID_ARG:
                        errorMsg = "Invalid Arg";
                        break;

                    case VRCErrorCodes.VRC_ERROR_MISSING_OR_CORRUPTED_FILES:
                        errorMsg = "Missing Or Corrupted Files";
                        break;

                    case VRCErrorCodes.VRC_ERROR_NO_AC_POWER:
                        errorMsg = "No AC Power";
                        break;

                    case VRCErrorCodes.VRC_ERROR_NO_CUSTOM_MEDIA:
                        errorMsg = "No Optical Drive";
                        break;

                    case VRCErrorCodes.VRC_ERROR_NO_RECOVERY_PARTITION:
                        errorMsg = "No Recovery Partition";
                        break;

                    case VRCErrorCodes.VRC_ERROR_OUTOFMEMORY:
                        errorMsg = "Out Of Memory";
                        break;

                    case VRCErrorCodes.VRC_ERROR_PROCESS_IDF_FAILED:
                        errorMsg = "Processing IDF";
                        break;

                    case VRCErrorCodes.VRC_ERROR_SUBSYSTEM:
                        errorMsg = "Subsystem";
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the full-set flag to "1" through the shared helper; any exception goes to
        /// LogException instead of reaching the caller.
        /// </summary>
        private void SetRegistryFullRDVDSet()
        {
            try
            {
                VCUtilities.VCCommonFunc.SetRegistryValue(FULL_RDVD_SET, "1");
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Opens the base key for writing, adding "\" and path when path is non-empty, or creates
        /// it if it is absent, then sets item to val. For example, path "DVDSet" and item "2" write
        /// value "2" under the base key's DVDSet subkey. Any exception, such as missing write
        /// access, is swallowed, so failure is silent.
        /// </summary>
        private void SetRegistryValue(string path, string item, string val)
        {
            string fullpath = PELVOVAN_REG_PATH;
            if (!string.IsNullOrEmpty(path))
                fullpath += @"\" + path;

            try
            {
                RegistryKey keyPath = Registry.LocalMachine.OpenSubKey(fullpath, true);
                if (keyPath != null)
                    keyPath.SetValue(item, val);
                else
                {
                    keyPath = Registry.LocalMachine.CreateSubKey(fullpath);
                    keyPath.SetValue(item, val);
                }
                keyPath.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Records when the current disc finished: the value name is the one-based disc number and
        /// the data is the local time in the current culture's format, so after disc index 0 value
        /// "1" gets the time. Nothing is written while _mediaKey is empty. It must run before
        /// _currentDisc is incremented so the number matches the finished disc.
        /// </summary>
        private void SetMediaDiscRegistry()
        {
            try
            {
                if (_mediaKey != string.Empty)
                {
                    try
                    {
                        SetRegistryValue(_mediaKey, (_currentDisc + 1).ToString(System.Globalization.CultureInfo.InvariantCulture), DateTime.Now.ToString(CultureInfo.CurrentCulture));
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds the next selected entry from _currentDisc onward. If one exists, it switches to
        /// the burning panel, hides both buttons, sets the header, sets the verify flag, optionally
        /// selects the recorder, asks the agent to burn and resets the status, timer and
        /// percentage. If none exists, it only shows the end-of-discs error and leaves the window
        /// state unchanged.
        /// </summary>
        private void BurnDisc(bool selectDrive)
        {
            bool found = false;
            // Example: with entries 0 to 3 and only 1 and 3 selected, the constructor sets
            // _currentDisc to 1; after that disc completes, _currentDisc becomes 2 and this search
            // stops at 3.
            for (int i = _currentDisc; i < CollectionDisc.Count; i++)
            {
                DiscDataItem item = CollectionDisc[i];
                if (item.IsSelected)
                {
                    _currentDisc = i;
                    found = true;
                    break;
                }
            }

            if (found)
            {
                grdInsert.Visibility = Visibility.Collapsed;
                grdBurning.Visibility = Visibility.Visible;
                grdError.Visibility = Visibility.Collapsed;

                btnNext.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;

                // The header shows a one-based index against the total count including unselected
                // entries; index 3 of four entries appears as 4 and 4.
                tbHeader.Text = string.Format(_vccCommonFunc.ReadResourceValue("PELVOVANResource", "BurningRecoveryDisc"), _currentDisc + 1, CollectionDisc.Count);

                try
                {
                    // The state is set before calling the agent, so OnClosing cancels any close
                    // request for the whole write.
                    _burningState = BurningState.BurningDisc;
                    _writeStatus = WriteStatus.PrepareMedia;

                    VCAgentInstance.CRMAPIInstance.SetVerify(_verifyDisc);

                    if (selectDrive)
                    {
                        VCAgentInstance.CRMAPIInstance.SelectedRecorderForDVD(_driveIndex);
                    }

                    // If starting the burn throws VRCException, the resets below are skipped and
                    // the catch reports the error.
                    VCAgentInstance.CRMAPIInstance.BurnDisc(_currentDisc);

                    DriveStatus = string.Empty;

                    _elapsedCounter = 0;
                    ElapsedTime = string.Empty;
                    _timerElapsedTime.IsEnabled = true;

                    Percent = 0;
                }
                catch (PELVOVANRecoveryMedia.VRCException ex)
                {
                    LogException(ex);

                    // Startup failures go through the same handler as a finished callback with
                    // ERROR status: it shows the generic error dialog and closes the window, which
                    // OnClosing allows once UpdateBurnDiscError has set RecoveryFinal.
                    DiscFinishedComplete(new PELVOVANRecoveryMedia.DiscFinishedEventArgs(PELVOVANRecoveryMedia.DiscStatus.ERROR, ex));
                }
            }
            else
            {
                TaskDialogWrapper.Show(this, CAPTION, _vccCommonFunc.ReadResourceValue("PELVOVANResource", "ErrorEndOfDiscs"), string.Empty, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Error);
            }
        }

        /// <summary>
        /// Puts the USB screen in its writing layout: burning panel visible, buttons hidden, the
        /// USB header and empty status at 0 %.
        /// </summary>
        private void InitUFDScreen()
        {
            grdInsert.Visibility = Visibility.Collapsed;
            grdBurning.Visibility = Visibility.Visible;
            grdError.Visibility = Visibility.Collapsed;

            btnNext.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Collapsed;

            tbHeader.Text = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "BurningRecoveryUFD");

            DriveStatus = string.Empty;
            Percent = 0;

        }

        /// <summary>
        /// Marks the write as running, tells the agent whether to verify, then starts creation on
        /// _driveIndex. Any exception becomes a synthetic ERROR result with the unknown-error
        /// value, so the user sees the generic USB error and the window closes.
        /// </summary>
        private void BurnUFD()
        {
            try
            {
                _burningState = BurningState.BurningDisc;
                _writeStatus = WriteStatus.PrepareMedia;

                VCAgentInstance.CRMAPIInstance.JudgeDoUFDVerification(_verifyDisc);

                VCAgentInstance.CRMAPIInstance.CreateForUFD(_driveIndex);
            }
            catch (Exception ex)
            {
                LogException(ex);

                // Throw UFDFinishedEvent to put out error message
                USBFlashDriveFinishedComplete(new PELVOVANRecoveryMedia.UFDFinishedEventArgs(PELVOVANRecoveryMedia.UFDFinishedStatus.ERROR, PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_UNKNOWN_ERROR), 1);
            }
        }

        /// <summary>
        /// Fills header and errMsg from the USB result: format failure has its own texts; the
        /// listed verification codes share the verify-error texts with the numeric code appended;
        /// any other value gets the generic USB texts.
        /// </summary>
        private void UpdateBurnUFDErrorText(PELVOVANRecoveryMedia.UFDFinishedResultValue result, ref string header, ref string errMsg)
        {
            switch (result)
            {
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_FORMAT_DISK_FAILED:
                    header = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "CannotFormatDrive");
                    errMsg = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "CannotFormatDriveMsg");
                    break;


                // Red Dot related errors
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_FAILURE:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_HASHCACHEVALUE_CAL_ERROR:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_INVALIDARGUMENT_ERROR:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_INVALIDDATA_ERROR:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_ITEM_NOTEXIST:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYFAILED:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYINVALIDDATA:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYNOTFINALIZED:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYNOTINITIALIZED:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYFINISHED_VERIFYNOUPDATEDATA:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYSED_INCONSISTENT:
                case PELVOVANRecoveryMedia.UFDFinishedResultValue.CREATEUFDMEDIA_ERROR_REDDOT_VERIFYSED_NOUPDATEDATA:
                    header = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "VerifyError");
                    errMsg = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "VerifyErrorMsg");

                    // insert the error code into the error message
                    int errorCode = (int)result;
                    // The enum value is appended in decimal after a blank line, for example the
                    // ErrorCode resource text followed by the integer.
                    errMsg += "\r\n\r\n" + (_vccCommonFunc.ReadResourceValue("PELVOVANTextResource", "ErrorCode") + errorCode.ToString());
                    break;

                default:
                    header = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "UfdGenericError");
                    errMsg = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "UfdGenericErrorMsg");
                    break;
            }

        }

        /// <summary>
        /// Chooses texts by status: CANCEL gives the canceled texts, ERROR defers to
        /// UpdateBurnUFDErrorText, and any other status leaves both empty. It then shows the dialog
        /// and closes the window; OnClosing never blocks this for USB media.
        /// </summary>
        private void UpdateBurnUFDError(PELVOVANRecoveryMedia.UFDFinishedStatus errStatus, PELVOVANRecoveryMedia.UFDFinishedResultValue result)
        {
            string header = string.Empty;
            string errMsg = string.Empty;

            switch (errStatus)
            {
                case PELVOVANRecoveryMedia.UFDFinishedStatus.CANCEL:
                    header = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "RecoveryMediaCanceled");
                    errMsg = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "RecoveryMediaCanceledMsg");
                    break;

                case PELVOVANRecoveryMedia.UFDFinishedStatus.ERROR:
                    UpdateBurnUFDErrorText(result, ref header, ref errMsg);
                    break;

            }

            TaskDialogWrapper.Show(this, CAPTION, errMsg, header, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Error);
            Close();
        }

        /// <summary>
        /// Switches to the insert panel after a USB write. ejectWarning is true when eject failed,
        /// which picks the drive-in-use header and message; false picks the completed header and
        /// drive label. Only the Cancel button, relabelled OK, stays visible.
        /// </summary>
        private void UpdateBurnUFDState(bool ejectWarning)
        {
            grdBurning.Visibility = Visibility.Collapsed;
            grdInsert.Visibility = Visibility.Visible;
            grdError.Visibility = Visibility.Collapsed;

            tbInsertStatus2.Visibility = Visibility.Collapsed;
            grdInsert2.Visibility = Visibility.Visible;

            tbHeader.Text = _vccCommonFunc.ReadResourceValue("PELVOVANResource", ejectWarning ? "USBDriveInUse" : "RecoveryMediaCompleted");

            #region insert drive status
            string model = string.Empty;
            SystemInformationWrapper.Instance.GetModelName(ref model);
            // Bitness comes from whether the syswow64 folder exists on drive C: 64 when present,
            // otherwise 32.
            int bitness = Directory.Exists("C:\\Windows\\syswow64") ? 64 : 32;
            string windows8 = WINDOWS_8 + ' ' + bitness.ToString(System.Globalization.CultureInfo.InvariantCulture) + _vccCommonFunc.ReadResourceValue("PELVOVANTextResource", "Bit");
            StringBuilder status = new StringBuilder();
            // The chosen resource format receives the model name as {0} and the OS label as {1}.
            status.Append(String.Format(_vccCommonFunc.ReadResourceValue("PELVOVANResource", ejectWarning ? "USBDriveInUseMsg" : "LabelUSBFlashDrive"), model, windows8));
            tbInsertStatus.Text = status.ToString();
            #endregion

            btnNext.Visibility = Visibility.Hidden;
            btnCancel.Visibility = Visibility.Visible;
            btnCancel.Content = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "OK");
        }

        /// <summary>
        /// Runs on the UI thread when the USB write ends, and clears _isBurning first. COMPLETED
        /// tries to eject, and only records the registry values and shows completion if the eject
        /// succeeded. CANCEL and ERROR show the error and close. Any other status only enables the
        /// button and sets RecoveryFinal.
        /// </summary>
        private void USBFlashDriveFinishedComplete(object arg, int success)
        {
            // Both callers pass UFDFinishedEventArgs, so the cast yields that object.
            PELVOVANRecoveryMedia.UFDFinishedEventArgs ufdArgs = arg as PELVOVANRecoveryMedia.UFDFinishedEventArgs;
            _isBurning = false;

            switch (ufdArgs.Status)
            {
                case PELVOVANRecoveryMedia.UFDFinishedStatus.COMPLETED:
                    //Auto Eject a usb device.
                    //After a while retry if it is failed
                    int nResult = 2;
                    // nResult starts non-zero, so the drive counts as not ejected unless a call
                    // returns 0. The loop makes up to five tries and sleeps 2 s on the UI thread
                    // after each failure, the fifth included, for about 10 s in the worst case.
                    for (int i = 0; i < 5; i++)
                    {
                        nResult = VCAgentInstance.CRMAPIInstance.EjectofUFDMedia(_driveIndex);
                        if (0 == nResult)
                        {
                            break;
                        }
                        Thread.Sleep(2000);
                    }

                    if (0 == nResult)
                    {
                        // Registry values are written only after a successful eject; a failed
                        // eject shows the in-use warning and records nothing.
                        SetMediaDiscRegistry();
                        SetRegistryFullRDVDSet();

                        UpdateBurnUFDState(false);
                    }
                    else
                    {
                        UpdateBurnUFDState(true);
                    }
                    break;

                case PELVOVANRecoveryMedia.UFDFinishedStatus.CANCEL:
                case PELVOVANRecoveryMedia.UFDFinishedStatus.ERROR:
                    UpdateBurnUFDError(ufdArgs.Status, ufdArgs.ResultValue);
                    break;
            }

            // The Cancel button, now labelled OK on success, becomes the way to dismiss the
            // window.
            btnCancel.IsEnabled = true;

            // Marks the process finished so later close handling treats it as done.
            _burningState = BurningState.RecoveryFinal;
        }

        //Create UFD
        public void createUFDMedia_UpdateProgressEvent(int iprogress)
        {
            // Agent progress for USB. BeginInvoke queues the update at Send priority without
            // making the caller wait; the value passes through the event-args object into Percent.
            Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                   new Action(delegate()
                                   {
                                      PELVOVANRecoveryMedia.UpdateProgressEventArgs uvra = new PELVOVANRecoveryMedia.UpdateProgressEventArgs(iprogress);
                                      Percent = uvra.iProgress;
                                   }));
        }

        public void createUFDMedia_UFDWriteStatusEvent(PELVOVANRecoveryMedia.UFDWriteAction action)
        {
            // Invoke is synchronous, so the agent thread waits until DriveStatus is set. Each USB
            // write action maps to a resource text, and NONE clears the status.
            Dispatcher.Invoke(DispatcherPriority.Send,
                              new Action(delegate()
                              {
                                  PELVOVANRecoveryMedia.UFDWriteStatusEventArgs uvrsa = new PELVOVANRecoveryMedia.UFDWriteStatusEventArgs(action);
                                  switch (uvrsa.Action)
                                  {
                                      case PELVOVANRecoveryMedia.UFDWriteAction.COPYING_FILE:
                                          DriveStatus = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "CopyingFiles");
                                          break;

                                      case PELVOVANRecoveryMedia.UFDWriteAction.NOTIFY_COMPLETED:
                                          DriveStatus = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "Completed");
                                          break;

                                      case PELVOVANRecoveryMedia.UFDWriteAction.PREPARED:
                                          DriveStatus = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "Creating");
                                          break;

                                      case PELVOVANRecoveryMedia.UFDWriteAction.FORMAT_DISK:
                                          DriveStatus = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "Formatting");
                                          break;

                                      case PELVOVANRecoveryMedia.UFDWriteAction.NONE:
                                          DriveStatus = string.Empty;
                                          break;

                                      case PELVOVANRecoveryMedia.UFDWriteAction.VERIFY:
                                          DriveStatus = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "VerifyData");
                                          break;

                                  }
                              }));
        }

        /// <summary>
        /// Wraps status and result, then runs USBFlashDriveFinishedComplete synchronously on the UI
        /// thread, so the caller waits through the eject retries and any error dialog.
        /// </summary>
        public void createUFDMedia_UFDFinishedEvent(PELVOVANRecoveryMedia.UFDFinishedResultValue resultValue, PELVOVANRecoveryMedia.UFDFinishedStatus status, int success)
        {
            PELVOVANRecoveryMedia.UFDFinishedEventArgs ufdArgs = new PELVOVANRecoveryMedia.UFDFinishedEventArgs(status, resultValue);
            Dispatcher.Invoke(DispatcherPriority.Send, new BurnDiscDelegateEject(USBFlashDriveFinishedComplete), ufdArgs, success);
        }


        /// <summary>
        /// Warns only when AC power is reported as off; restoring power shows nothing.
        /// </summary>
        private void USBFlashDriveACPowerOn(object arg)
        {
            PELVOVANRecoveryMedia.PowerChangedEventArgs pargs = arg as PELVOVANRecoveryMedia.PowerChangedEventArgs;

            if (!pargs.bIsACPowerOn)
            {
                TaskDialogWrapper.Show(this, CAPTION, string.Empty, _vccCommonFunc.ReadResourceValue("PELVOVANResource", "ACPowerDisconnected"), (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning);
            }
        }

        /// <summary>
        /// Power changes during a USB write are queued asynchronously to USBFlashDriveACPowerOn.
        /// </summary>
        public void createUFDMedia_PowerChangedEvent(bool bIsACPowerOn)
        {
            PELVOVANRecoveryMedia.PowerChangedEventArgs pargs = new PELVOVANRecoveryMedia.PowerChangedEventArgs(bIsACPowerOn);
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new BurnDiscDelegate(USBFlashDriveACPowerOn), pargs);
        }

        /// <summary>
        /// Returns true when no entry after _currentDisc is selected. Example: with only 0 and 2
        /// selected, index 0 gives false and index 2 gives true.
        /// </summary>
        private bool IsCurrentDiscLast()
        {
            bool result = true;
            for (int i = _currentDisc + 1; i < CollectionDisc.Count; i++)
            {
                DiscDataItem item = CollectionDisc[i];
                if (item.IsSelected)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        private void UpdateFullRDVDRegKey()
        {
            // The flag is written only if every entry is disabled or selected, so a set with a disc
            // left out is not recorded as full.
            bool all = CollectionDisc.All(d => !d.IsEnabled || d.IsSelected);

            // An empty collection also counts as complete, since All returns true when there are
            // no elements.
            if (all)
                SetRegistryFullRDVDSet();
        }

        /// <summary>
        /// A disc counts as ready only when the reported type equals _burnMedia and the state is
        /// READY; BLANK wakes the waiter but does not pass this check. For the first disc the agent
        /// is also asked whether the hard disk has enough space, and NO_ENOUGH_SPACE makes the
        /// result false. Exceptions from that query are swallowed, leaving the type-and-state
        /// result.
        /// </summary>
        private bool IsDiscInDriveReadyToBurn()
        {
            bool result = (_currentMediaType == _burnMedia) && (_currentMediaState == PELVOVANRecoveryMedia.MediaState.READY);

            try
            {
                //Check first disk is blank 
                if (result && _currentDisc == 0)
                {
                    double requiredSizeToFinish;
                    PELVOVANRecoveryMedia.HDDState state = VCAgentInstance.CRMAPIInstance.JundgeIsEnoughHDDSpace(_driveIndex, out requiredSizeToFinish);
                    if (state == PELVOVANRecoveryMedia.HDDState.NO_ENOUGH_SPACE)
                    {
                        result = false;
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Asks the agent for the power state and warns when it is off; any exception from the
        /// query is swallowed and nothing is shown.
        /// </summary>
        private void DisplayACPowerError()
        {
            try
            {
                // Make sure AC is plugged in
                if (!VCAgentInstance.CRMAPIInstance.JudgeIsACPowerOn())
                {
                    TaskDialogWrapper.Show(this, CAPTION, string.Empty, _vccCommonFunc.ReadResourceValue("PELVOVANResource", "ACPowerDisconnected"), (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same warning as the other overload, but uses a power flag the caller already has instead
        /// of querying the agent.
        /// </summary>
        private void DisplayACPowerError(bool bIsACPowerOn)
        {
            // Make sure AC is plugged in
            if (!bIsACPowerOn)
            {
                TaskDialogWrapper.Show(this, CAPTION, string.Empty, _vccCommonFunc.ReadResourceValue("PELVOVANResource", "ACPowerDisconnected"), (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning);
            }
        }

        /// <summary>
        /// Property names from the agent are compared against these constants ignoring case.
        /// </summary>
        private const string IS_AC_POWER_ON = "IsACPowerOn";
        private const string PROGRESS = "Progress";

        /// <summary>
        /// Runs on the UI thread for non-progress property callbacks. A null, empty or IsACPowerOn
        /// name with the flag false shows the power warning; every other name is ignored.
        /// </summary>
        private void VerifyRecoverySystem(object arg, bool bIsACPowerOn)
        {
            string propertyname = arg as string;

            try
            {
                // Property could be empty (AC power change) or "IsACPowerOn" (when creating Full R/DVD set)
                if (String.IsNullOrEmpty(propertyname) || String.Compare(propertyname, IS_AC_POWER_ON, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    DisplayACPowerError(bIsACPowerOn);
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Switches to the insert panel after a disc completes. The last disc gets the completed
        /// header and the finish hint, hides Next and relabels Cancel as OK. Otherwise it shows the
        /// change-disc header and the insert-next hint, and makes Next visible.
        /// </summary>
        private void UpdateBurnDiscState(bool lastDisc)
        {
            grdBurning.Visibility = Visibility.Collapsed;
            grdInsert.Visibility = Visibility.Visible;
            grdError.Visibility = Visibility.Collapsed;

            tbHeader.Text = _vccCommonFunc.ReadResourceValue("PELVOVANResource", lastDisc ? "RecoveryMediaCompleted" : "ChangeDisc");
            // Uses _currentDisc before DiscFinishedComplete increments it, so the completed count
            // matches the disc just written, for example 1 and 3 after the first of three entries.
            tbInsertStatus.Text = String.Format(_vccCommonFunc.ReadResourceValue("PELVOVANResource", "DiscNumCompleted"), (_currentDisc + 1), CollectionDisc.Count);

            #region insert drive status
            string model = string.Empty;
            SystemInformationWrapper.Instance.GetModelName(ref model);
            int bitness = Directory.Exists("C:\\Windows\\syswow64") ? 64 : 32;
            string windows8 = WINDOWS_8 + ' ' + bitness.ToString(System.Globalization.CultureInfo.InvariantCulture) + _vccCommonFunc.ReadResourceValue("PELVOVANTextResource", "Bit");
            StringBuilder status = new StringBuilder();
            // Placeholders: {0} is the model, {1} is the OS label, {2} is the one-based disc
            // number and {3} is the total entry count.
            status.Append(String.Format(_vccCommonFunc.ReadResourceValue("PELVOVANResource", "LabelRecoveryDisc"), model, windows8, (_currentDisc + 1), CollectionDisc.Count));
            status.Append(" ");
            status.Append(_vccCommonFunc.ReadResourceValue("PELVOVANResource", lastDisc ? "ClickOKToFinish" : "InsertBlankNext"));
            tbInsertStatus2.Text = status.ToString();
            #endregion

            btnCancel.Visibility = Visibility.Visible;

            if (lastDisc)
            {
                btnNext.Visibility = Visibility.Hidden;
                btnCancel.Content = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "OK");
            }
            else
            {
                btnNext.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Picks the dialog texts by status. VERIFY_ERROR appends the code in decimal; the two QAC
        /// statuses append "0x" and eight hex digits, so 255 becomes 0x000000FF; CANCEL and the
        /// default add no code. It sets RecoveryFinal before the dialog so the Close that follows
        /// in DiscFinishedComplete passes OnClosing, then pauses the UI thread for 500 ms after the
        /// dialog.
        /// </summary>
        private void UpdateBurnDiscError(PELVOVANRecoveryMedia.DiscStatus status, uint errorCode = 0)
        {
            string msgBoxTitle, msgBoxMessage;

            switch (status)
            {
                case PELVOVANRecoveryMedia.DiscStatus.CANCEL:
                    msgBoxTitle = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "RecoveryMediaCanceled");
                    msgBoxMessage = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "RecoveryMediaCanceledMsg");
                    break;

                case PELVOVANRecoveryMedia.DiscStatus.VERIFY_ERROR:
                    msgBoxTitle = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "DiscVerifyError");
                    msgBoxMessage = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "DiscVerifyErrorMsg");

                    // insert the error code into the error message
                    msgBoxMessage += "\r\n\r\n" + _vccCommonFunc.ReadResourceValue("PELVOVANTextResource", "ErrorCode") + errorCode.ToString();
                    break;

                case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC:
                case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC_LICENSE_PROHIBITION:
                    msgBoxTitle = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "GenericError");
                    msgBoxMessage = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "GenericErrorMsg");

                    // insert the error code into the error message
                    msgBoxMessage += "\r\n\r\n" + _vccCommonFunc.ReadResourceValue("PELVOVANTextResource", "ErrorCode") + "0x" + errorCode.ToString("X8");

                    break;

                default:
                    msgBoxTitle = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "GenericError");
                    msgBoxMessage = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "GenericErrorMsg");
                    break;
            }

            _burningState = BurningState.RecoveryFinal;

            TaskDialogWrapper.Show(this, CAPTION, msgBoxMessage, msgBoxTitle, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.None);
            Thread.Sleep(500);
        }

        /// <summary>
        /// Handles a disc-finished event on the UI thread. CANCEL_ING only shows the cancelling
        /// message and leaves the timer and state running until a final status arrives. Every other
        /// status stops the timer, is handled by the switch, and then either advances to the next
        /// disc or closes the window.
        /// </summary>
        private void DiscFinishedComplete(object arg)
        {
            PELVOVANRecoveryMedia.DiscFinishedEventArgs dargs = arg as PELVOVANRecoveryMedia.DiscFinishedEventArgs;

            // The code is taken from the exception carried in the args, which both
            // OnDiscFinishedCallBack and BurnDisc's catch supply.
            uint errorCode = (uint)dargs.Error.ErrorCode;

            // Wait for cancellation to complete
            if (dargs.Status == PELVOVANRecoveryMedia.DiscStatus.CANCEL_ING)
            {
                DriveStatus = string.Format(_vccCommonFunc.ReadResourceValue("PELVOVANResource", "CancellationInProgress"), (_currentDisc + 1));
            }
            else
            {
                // Stop elapsed timer
                _timerElapsedTime.IsEnabled = false;

                switch (dargs.Status)
                {
                    case PELVOVANRecoveryMedia.DiscStatus.COMPLETE:
                        // Written before the last-disc check and the increment, so the value name
                        // is this disc's one-based number.
                        SetMediaDiscRegistry();

                        // The last-disc result decides both the panel text and whether the process
                        // ends or waits for Next.
                        bool last = IsCurrentDiscLast();
                        UpdateBurnDiscState(last);
                        if (last)
                        {
                            _burningState = BurningState.RecoveryFinal;
                            // Only after the last disc is the full-set flag considered, and it is
                            // set only if no enabled entry was left unselected.
                            UpdateFullRDVDRegKey();
                        }
                        else
                        {
                            _burningState = BurningState.DiscFinished;
                        }
                        break;

                    // QAC errors carry the code, which UpdateBurnDiscError shows in hex.
                    case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC:
                        UpdateBurnDiscError(PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC, errorCode);
                        break;

                    case PELVOVANRecoveryMedia.DiscStatus.ERROR:
                        UpdateBurnDiscError(PELVOVANRecoveryMedia.DiscStatus.ERROR);
                        break;

                    case PELVOVANRecoveryMedia.DiscStatus.CANCEL:
                        UpdateBurnDiscError(PELVOVANRecoveryMedia.DiscStatus.CANCEL);
                        break;

                    // Each detailed verification or signature failure is shown with the disc
                    // verify-error texts and its decimal code.
                    case PELVOVANRecoveryMedia.DiscStatus.VERIFY_ERROR:
                    case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC_INVALID_PARAM:
                    case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC_CANNOT_FIND_FILE:
                    case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC_NO_DATA_FOR_SIGNATURE:
                    case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC_INCORRECT_DATA:
                    case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAQ_INVALID_SIGNATURE:
                    case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAQ_DECRYPT_ERROR:
                    case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC_CRYPTO_CORRUPTED_SIGNATURE:
                    case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC_NOT_ENOUGH_MEMORY:
                        UpdateBurnDiscError(PELVOVANRecoveryMedia.DiscStatus.VERIFY_ERROR, errorCode);
                        break;

                    case PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC_LICENSE_PROHIBITION:
                        UpdateBurnDiscError(PELVOVANRecoveryMedia.DiscStatus.ERROR_QAC_LICENSE_PROHIBITION, errorCode);
                        break;

                }

                // The button is enabled for every final status. Completion advances the search
                // start for the next BurnDisc; every other status closes the window.
                btnCancel.IsEnabled = true;
                if (dargs.Status == PELVOVANRecoveryMedia.DiscStatus.COMPLETE)
                    _currentDisc++;
                else   //Close app
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. It stores the flag in the application properties, finds a
        /// top-level window whose title equals CAPTION, and registers the shutdown-block reason
        /// text for it.
        /// </summary>
        private void BurningRecoveryDisc_ShutdownBlock(bool bShutdownBlock)
        {
            Application.Current.Properties["ShutdownBlock"] = bShutdownBlock;

            int hWnd = FindWindow(null, CAPTION);
            if (hWnd != -1)
                ShutdownBlockReasonCreate(hWnd, _vccCommonFunc.ReadResourceValue("PELVOVANResource", "RecoveryWindowsShutdown"));
        }

        /// <summary>
        /// The agent's shutdown-block request is applied synchronously on the UI thread.
        /// </summary>
        public void OnShutdownBlockCallBack(bool bShutdownBlock)
        {
            Dispatcher.Invoke(DispatcherPriority.Send, new ShutdownDelegate(BurningRecoveryDisc_ShutdownBlock), bShutdownBlock);
        }

        public delegate void ShutdownDelegate(bool shutdown);

        /// <summary>
        /// Win32 lookup of a top-level window by class name and title; a null class name matches
        /// any class.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Win32 call that attaches a reason string to a window, shown while it blocks a system
        /// shutdown.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonCreate(int hWnd,
                                               [MarshalAs(UnmanagedType.LPWStr)] string pwszReason);


        /// <summary>
        /// Records the new media type only for events from _driveIndex; events from other recorders
        /// are dropped.
        /// </summary>
        private void UpdateDriveItemMediaType(object arg)
        {
            PELVOVANRecoveryMedia.MediaTypeChangeEventArgs args = arg as PELVOVANRecoveryMedia.MediaTypeChangeEventArgs;

            if (args.Recorder == _driveIndex)
            {
                _currentMediaType = args.NewType;
            }
        }

        /// <summary>
        /// Media-type changes are applied synchronously on the UI thread, so the agent waits for
        /// the field update.
        /// </summary>
        public void OnMediaTypeChangeCallBack(PELVOVANRecoveryMedia.MediaType newtype, int recorder)
        {
            PELVOVANRecoveryMedia.MediaTypeChangeEventArgs mcea = new PELVOVANRecoveryMedia.MediaTypeChangeEventArgs(newtype, recorder);
            Dispatcher.Invoke(DispatcherPriority.Send, new BurnDiscDelegate(UpdateDriveItemMediaType), mcea);
        }

        /// <summary>
        /// True for READY or BLANK, the two states that wake the Next worker.
        /// </summary>
        private bool MediaEntered()
        {
            return (_currentMediaState == PELVOVANRecoveryMedia.MediaState.READY) || (_currentMediaState == PELVOVANRecoveryMedia.MediaState.BLANK);
        }

        /// <summary>
        /// For _driveIndex, records the new state and, if it is READY or BLANK, sets the event so
        /// the Next worker checks again before its one-second timeout.
        /// </summary>
        private void UpdateDriveItemMediaState(object arg)
        {
            PELVOVANRecoveryMedia.MediaStateChangeEventArgs args = arg as PELVOVANRecoveryMedia.MediaStateChangeEventArgs;

            if (args.Recorder == _driveIndex)
            {
                _currentMediaState = args.NewState;

                if (MediaEntered())
                {
                    _eventHandleDiskReady.Set();
                }
            }
        }

        /// <summary>
        /// Media-state changes are applied synchronously on the UI thread before the agent
        /// continues.
        /// </summary>
        public void OnMediaStateChangeCallBack(PELVOVANRecoveryMedia.MediaState newstate, int recorder)
        {
            PELVOVANRecoveryMedia.MediaStateChangeEventArgs mcea = new PELVOVANRecoveryMedia.MediaStateChangeEventArgs(newstate, recorder);
            Dispatcher.Invoke(DispatcherPriority.Send, new BurnDiscDelegate(UpdateDriveItemMediaState), mcea);
        }

        /// <summary>
        /// Delegate shapes used with Dispatcher.Invoke and BeginInvoke to pass one event-args
        /// object, plus a power flag or a success value where needed.
        /// </summary>
        private delegate void BurnDiscDelegate(object arg);
        private delegate void BurnDiscDelegateACPower(object arg, bool bIsACPowerOn);
        private delegate void BurnDiscDelegateEject(object arg, int success);

        /// <summary>
        /// For the Progress property, queues an asynchronous update of Percent. Every other name is
        /// queued to VerifyRecoverySystem along with the power flag.
        /// </summary>
        public void OnPropertyChangedCallBack(string propertyname, double percent, bool bIsPowerOn)
        {
            // The args object only carries the name for the comparison and the forwarding below.
            System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs =
                new System.ComponentModel.PropertyChangedEventArgs(propertyname);

            if (string.Compare(propertyChangedEventArgs.PropertyName, PROGRESS, StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                        new System.Action(
                                            delegate
                                            {
                                                // Progress is ignored when _currentDisc is out of
                                                // range, for example after the final entry completed
                                                // and the index was advanced to Count.
                                                if ((_currentDisc >= 0) && (_currentDisc < CollectionDisc.Count))
                                                {
                                                    // Rounds half away from zero, so 12.5 becomes 13 and
                                                    // 0.4 becomes 0; a zero result is skipped, which
                                                    // keeps the previous percentage.
                                                    int iProgress = (int)Math.Round(percent, MidpointRounding.AwayFromZero);

                                                    if (iProgress != 0)
                                                    {
                                                        Percent = iProgress;
                                                    }
                                                }
                                            }));
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Send, new BurnDiscDelegateACPower(VerifyRecoverySystem), propertyChangedEventArgs.PropertyName, bIsPowerOn);
            }

        }
		

        /// <summary>
        /// Applied synchronously on the UI thread. WRITE_TO_MEDIA and VERIFY_MEDIA move the phase
        /// forward; CREATE_IMAGE shows its own text; any other action shows the current phase's
        /// text, so before writing starts the text is copying files.
        /// </summary>
        public void OnWriteStatusChangedCallBack(PELVOVANRecoveryMedia.WriteAction wa)
        {
            PELVOVANRecoveryMedia.WriteStatusEventArgs wse = new PELVOVANRecoveryMedia.WriteStatusEventArgs(wa);

            Dispatcher.Invoke(DispatcherPriority.Send,
                              new Action(delegate()
                              {
                                  if (wse.Action == PELVOVANRecoveryMedia.WriteAction.WRITE_TO_MEDIA)
                                  {
                                      _writeStatus = WriteStatus.WriteToMedia;
                                  }
                                  else if (wse.Action == PELVOVANRecoveryMedia.WriteAction.VERIFY_MEDIA)
                                  {
                                      _writeStatus = WriteStatus.VerifyMedia;
                                  }
                                  if (wse.Action == PELVOVANRecoveryMedia.WriteAction.CREATE_IMAGE)
                                  {
                                      DriveStatus = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "CreatingImage");
                                  }
                                  else
                                  {
                                      switch (_writeStatus)
                                      {
                                          case WriteStatus.PrepareMedia:
                                              DriveStatus = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "CopyingFiles");
                                              break;

                                          case WriteStatus.WriteToMedia:
                                              DriveStatus = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "Creating");
                                              break;

                                          case WriteStatus.VerifyMedia:
                                              DriveStatus = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "VerifyData");
                                              break;
                                      }
                                  }
                              }));
        }

        /// <summary>
        /// Wraps the agent's code in a VRCException so DiscFinishedComplete reads it the same way
        /// as a startup failure, then queues the handler asynchronously.
        /// </summary>
        public void OnDiscFinishedCallBack(PELVOVANRecoveryMedia.VRCErrorCodes errorCode, PELVOVANRecoveryMedia.DiscStatus status)
        {
            PELVOVANRecoveryMedia.VRCException ex = new PELVOVANRecoveryMedia.VRCException(errorCode);
            PELVOVANRecoveryMedia.DiscFinishedEventArgs dargs = new PELVOVANRecoveryMedia.DiscFinishedEventArgs(status, ex);
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new BurnDiscDelegate(DiscFinishedComplete), dargs);
        }

        #region Timer

        /// <summary>
        /// Turns the tick count into a time span. For example, 3725 ticks show as 1:02:05, while
        /// 125 ticks, under an hour, show as 2:05, each after the ElapsedTime resource text.
        /// </summary>
        private void OnElapsedTimeTimer_Tick(object sender, EventArgs e)
        {
            _elapsedCounter++;

            TimeSpan span = new TimeSpan(0, 0, _elapsedCounter);
            if (span.Hours > 0)
                ElapsedTime = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "ElapsedTime") + String.Format(" {0}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
            else
                ElapsedTime = _vccCommonFunc.ReadResourceValue("PELVOVANResource", "ElapsedTime") + String.Format(" {0}:{1:D2}", span.Minutes, span.Seconds);
        }

        #endregion

        #endregion

        #region Window overrided methods

        /// <summary>
        /// Only optical media are guarded here. During BurningDisc the close is cancelled without a
        /// prompt; in LoadingDisc or DiscFinished a Yes/No warning appears and No cancels;
        /// RecoveryFinal closes freely. USB windows are never held here.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Halt procedures if window is closing before burning is complete

            if (_opticalMedia)
            {
                if (_burningState != BurningState.RecoveryFinal)
                {
                    if (_burningState == BurningState.BurningDisc)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        TaskDialogResult result = TaskDialogWrapper.Show(this, CAPTION, _vccCommonFunc.ReadResourceValue("PELVOVANResource", "CRDExitWarning"), _vccCommonFunc.ReadResourceValue("PELVOVANResource", "WantCancel"), (int)(TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No), TaskDialogStandardIcon.Warning);
                        if (result == TaskDialogResult.No)
                            e.Cancel = true;
                    }
                }
            }

            // The base call raises the Closing event with the possibly cancelled args.
            base.OnClosing(e);
        }

        #endregion

        #region Display Prompt

        /// <summary>
        /// Chooses the prompt from the last media state: NO_MEDIA asks for a blank disc, and any
        /// other state, such as wrong type, not ready or too little space on the first disc, asks
        /// the user to confirm the disc change.
        /// </summary>
        private void DisplayInsertDiscMsg()
        {
            string header, message;
            switch (_currentMediaState)
            {
                case PELVOVANRecoveryMedia.MediaState.NO_MEDIA:
                    header = "InsertBlankDisc";
                    message = "InsertBlankDiscMsg";
                    break;

                default:
                    header = "ConfirmDiscChange";
                    message = "ConfirmDiscChangeMsg";
                    break;
            }
            TaskDialogWrapper.Show(this, CAPTION, _vccCommonFunc.ReadResourceValue("PELVOVANResource", message), _vccCommonFunc.ReadResourceValue("PELVOVANResource", header), (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning);
        }

        #endregion

        #region User Interface actions

        /// <summary>
        /// Only for optical media. With AC power off it shows the warning, which queries the power
        /// state again, and does nothing else. Otherwise it disables Next and starts a worker that
        /// polls for a ready disc before burning or prompting.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (!_opticalMedia)
                return;

            if (!VCAgentInstance.CRMAPIInstance.JudgeIsACPowerOn())
            {
                DisplayACPowerError();
            }
            else
            {
                // Start thread to wait for DVD drive to be ready
                NextEnabled = false;

                // A background thread keeps the UI responsive during the wait and does not keep
                // the process alive if the application exits.
                new Thread(
                    delegate()
                    {
                        for (int i = 0; i < WAIT_ATTEMPTS; i++)
                        {
                            if (IsDiscInDriveReadyToBurn())
                                break;

                            _eventHandleDiskReady.WaitOne(WAIT_FOR_MEDIA_AVAILABLE);
                        }

                        NextEnabled = true;

                        // Checked once more because the loop can end after its last wait without a
                        // final check; the result picks which UI-thread action to run
                        // synchronously.
                        if (IsDiscInDriveReadyToBurn())
                        {
                            btnNext.Dispatcher.Invoke(new SignalBurnDiskDelegate(BurningRecoveryDisc_SignalBurnDisk), DispatcherPriority.Send, null);
                        }
                        else
                        {
                            btnNext.Dispatcher.Invoke(new SignalInsertDiskDelegate(BurningRecoveryDisc_SignalInsertDisk), DispatcherPriority.Send, null);
                        }
                    })
                { IsBackground = true }.Start();
            }
        }

        private delegate void SignalBurnDiskDelegate();
        private delegate void SignalInsertDiskDelegate();

        /// <summary>
        /// Opens help through AccFunctions.ShowHelp with the fixed topic id this window uses.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            AccFunctions accFunction = new AccFunctions();
            accFunction.ShowHelp(60204);
        }

        /// <summary>
        /// USB writing starts only after the window content has rendered, so the burning panel is
        /// visible before progress arrives; optical media already started in the constructor.
        /// </summary>
        private void ucBurningRecovery_ContentRendered(object sender, EventArgs e)
        {
            if (_opticalMedia)
                return;

            BurnUFD();
        }

        /// <summary>
        /// Reverses the constructor side effects: screensaver and standby suppression off, autoplay
        /// restored from _preValue, and both event subscriptions dropped. Exceptions from the
        /// restore and unsubscribe calls are swallowed.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            _accFunctions.disableScreensaver(false);
            _accFunctions.disableStandbyHibernate(false);

            try
            {
                _vccCommonFunc.DisableAutoplay(false, ref _preValue);

                VCAgentInstance.CRMAPIInstance.UnsubscribeFromVCIEventsForBurn();
                VCAgentInstance.CRMAPIInstance.UnsubscribeFromUFDMediaEventsForBurn();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the verify text with an inline MoreInformation link to Hyperlink_Click; if that
        /// fails, it shows the plain text without a link.
        /// </summary>
        private void ucBurningRecovery_Initialized(object sender, EventArgs e)
        {
			try
			{			
				TextBlockHelper.CreateInlineLink(tbVerifyVCRescue, _vccCommonFunc.ReadResourceValue("PELVOVANTextResource", "VerifyMiteVelRescue"), 
					_vccCommonFunc.ReadResourceValue("PELVOVANTextResource", "MoreInformation"), new RoutedEventHandler(Hyperlink_Click));
            }
            catch (Exception)
            {
                tbVerifyVCRescue.Text = _vccCommonFunc.ReadResourceValue("PELVOVANTextResource", "VerifyMiteVelRescue");
            }

        }

        #endregion

        #region Disable "X" button
        /// <summary>
        /// Removes WS_SYSMENU so no close button or system menu remains, hooks WndProc and captures
        /// the starting rectangle for maximize handling. The software-rendering option is applied
        /// last, with any failure ignored.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _hwnd = new WindowInteropHelper(this).Handle;

            // Remove X button ( it also removes Icon and minimize/maximize buttons )
            int iStyle = GetWindowLong(_hwnd, GWL_STYLE);
            SetWindowLong(_hwnd, GWL_STYLE, (iStyle & ~WS_SYSMENU));

            HwndSource.FromHwnd(_hwnd).AddHook(this.WndProc);
            MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);

            try
            {
                AccFunctions accFunction = new AccFunctions();
                // Passes the current application-wide render option in and stores whatever
                // AccFunctions returns back into it.
                Application.Current.Properties["renderSWOption"] = accFunction.renderWithSoftware(this, Application.Current.Properties["renderSWOption"]);
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Alt+F4 arrives as SystemKey F4; marking it handled while _isBurning is set prevents the
        /// close request during a USB write.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.SystemKey == Key.F4)
            {
                if (_isBurning)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Keeps _rect current as the window moves, so WndProc's maximize bounds follow the
        /// window's latest position.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Get window rect only if its left border is not off-screen and the
            // window does not minimize.
            if (((Window)sender).Left >= 0)
            {
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
        }

        /// <summary>
        /// On WM_GETMINMAXINFO it rewrites the maximized size and position to the current
        /// rectangle, clears WS_MAXIMIZE and marks the message handled. Every other message passes
        /// through untouched.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam,
           IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == (int)MsgProp.WM_GETMINMAXINFO)
                {
                    MaxWindowStyleType.MINMAXINFO mmi = (MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MaxWindowStyleType.MINMAXINFO));

                    // Example: a rectangle with left 100 and right 900 gives a maximized width of
                    // 800 at x = 100, so a maximize request leaves the window in place.
                    mmi.ptMaxSize.x = _rect.right - _rect.left;
                    mmi.ptMaxSize.y = _rect.bottom - _rect.top;
                    mmi.ptMaxPosition.x = _rect.left;
                    mmi.ptMaxPosition.y = _rect.top;

                    // Copies the changed structure back into the buffer the system reads when the
                    // handler returns.
                    Marshal.StructureToPtr(mmi, lParam, true);

                    // The style is only rewritten when it could be read; a zero result leaves it
                    // unchanged.
                    int nStyle = MaxWindowStyleType.GetWindowLong(_hwnd, GWL_STYLE);

                    if (nStyle != 0)
                    {
                        MaxWindowStyleType.SetWindowLong(_hwnd, GWL_STYLE, (nStyle & ~WS_MAXIMIZE));
                    }

                    handled = true;
                }
            }
            catch (Exception)
            {
            }

            // Zero is the result value for every message; handled alone tells WPF whether this
            // hook consumed the message.
            return IntPtr.Zero;
        }
    }
}
