/*
 * Shows progress while the AppsDriversRecovery object reinstalls applications and drivers, then
 * switches to a completion screen that offers a restart. The constructor subscribes to the
 * recovery object's events before it calls Install, so no progress, status, media or failure
 * notice is missed. The progress and status handlers update the bound PercentText and
 * InstallationStatus properties. The finish, setup-failure and media-request handlers pass their
 * work to the window's Dispatcher and wait for it to finish there. On load the window removes its
 * system menu and installs a message hook that limits maximizing to the window rectangle recorded
 * at load and on each move.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.ComponentModel;
using Microsoft.WindowsAPICodePack.Dialogs;

using VAIOREAD;

namespace VCREAD
{
    public partial class InstallingSoftware : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// appsDriversRecovery
        /// </summary>
        AppsDriversRecovery appsDriversRecovery;

        /// <summary>
        /// Signatures for the work that the event handlers pass to Dispatcher.Invoke.
        /// RecoveryDelegate carries the event arguments as a plain object, and
        /// MediaRequiredDelegate returns the user's answer to the caller.
        /// </summary>
        public delegate void RecoveryDelegate(object arg);
        public delegate bool MediaRequiredDelegate(int discIndex);
        private enum StatusId { Complete, Canceled, Error };
        private enum PartitionId { HardDrive, Optical, USBFlash};

        private const string PROGRESS = "Progress";
        private const string CAPTION = "VAIO Care";

        /// <summary>
        /// Backing fields for the two bound properties. Both start empty, so nothing is shown until
        /// the first status or progress event arrives.
        /// </summary>
        private string installationStatus = string.Empty;
        private string percentText = string.Empty;

        AccFunctions acc = new AccFunctions();
        /// <summary>
        /// Screen rectangle of the window, shared by Window_Loaded, Window_LocationChanged and
        /// WndProc; WndProc uses it as the maximize bounds.
        /// </summary>
        private MiteVelToolkit.Styles.MaxWindowStyleType.RECT _rect = new MiteVelToolkit.Styles.MaxWindowStyleType.RECT();
        private IntPtr _hwnd;

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        MiteVel.Utilities.VCUtilities.VCCommonFunc VCComm = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance;

        /// <summary>
        /// completion status
        /// </summary>
        private StatusId statusId;

        /// <summary>
        /// Stays at its default HardDrive unless the media dialog has been shown; ShutdownSystem
        /// reads it to decide whether to tell the user to remove a disc.
        /// </summary>
        private PartitionId partitionId;

        public event PropertyChangedEventHandler PropertyChanged;

        public InstallingSoftware(AppsDriversRecovery adr)
        {
            // The recovery object must be stored before SubscribeToVCIEvents runs, because that
            // method attaches handlers to it.
            appsDriversRecovery = adr;

            SubscribeToVCIEvents();
            InitializeComponent();

            // Starts on the progress grid with Cancel hidden and disabled; SetReinstallCompleteUI
            // later swaps to the completion grid.
            grdInstall.Visibility = Visibility.Visible;
            grdComplete.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Collapsed;
            btnCancel.IsEnabled = false;

            try
            {
                // If Install throws, the catch builds a Failed result itself and sends it to the
                // same completion path that OnInstallFinished uses, so the user still reaches the
                // completion screen. The VRCException cast yields null for any other exception
                // type.
                appsDriversRecovery.Install(InstallFilter.AppsDrivers);
            }
            catch (Exception ex)
            {
                LogException(ex);
                CompleteAppDriversRecovery(new InstallFinishedEventArgs(InstallStatus.Failed,(ex as VRCException)));
            }
        }

        #region accessors
        public AppsDriversRecovery VRCAppsDriversRecovery
        {
            get { return this.appsDriversRecovery; }
        }

        public string InstallationStatus
        {
            get
            {
                return this.installationStatus;
            }

            set
            {
                this.installationStatus = value;
                this.NotifyPropertyChanged("InstallationStatus");
            }
        }

        public string PercentText
        {
            get
            {
                return this.percentText;
            }

            set
            {
                this.percentText = value;
                this.NotifyPropertyChanged("PercentText");
            }
        }
        #endregion accessors

        /// <summary>
        /// Detaches the same five handlers that SubscribeToVCIEvents attaches. Removal works with
        /// new delegate instances because delegates with the same target and method compare equal.
        /// </summary>
        private void UnsubscribeFromVCIEvents()
        {
            appsDriversRecovery.PropertyChanged -= new PropertyChangedEventHandler(this.OnPropertyChanged);
            appsDriversRecovery.InstallStatusEvent -= new AppsDriversRecovery.InstallStatusEventHandler(OnInstallStatus);
            appsDriversRecovery.InstallFinishedEvent -= new AppsDriversRecovery.InstallFinishedEventHandler(this.OnInstallFinished);
            appsDriversRecovery.RecoveryMediaRequiredEvent -= new AppsDriversRecovery.RecoveryMediaRequiredEventHandler(this.OnRecoveryMediaRequired);
            appsDriversRecovery.SetupFailedEvent -= new AppsDriversRecovery.SetupFailedEventHandler(OnSetupFailed);
        }

        private void SubscribeToVCIEvents()
        {
            appsDriversRecovery.PropertyChanged += new PropertyChangedEventHandler(this.OnPropertyChanged);
            appsDriversRecovery.InstallStatusEvent += new AppsDriversRecovery.InstallStatusEventHandler(OnInstallStatus);
            appsDriversRecovery.InstallFinishedEvent += new AppsDriversRecovery.InstallFinishedEventHandler(this.OnInstallFinished);
            appsDriversRecovery.RecoveryMediaRequiredEvent += new AppsDriversRecovery.RecoveryMediaRequiredEventHandler(this.OnRecoveryMediaRequired);
            appsDriversRecovery.SetupFailedEvent += new AppsDriversRecovery.SetupFailedEventHandler(this.OnSetupFailed);
        }



        private void LogException(Exception ex)
        {
            // Turns each listed VRCErrorCodes value into readable text for the trace. A code with
            // no case leaves errorCode empty, and the message is still written.
            if (ex is VRCException)
            {
                VRCException vrcex = ex as VRCException;
                string errorCode = String.Empty;

                switch (vrcex.ErrorCode)
                {
                    case VRCErrorCodes.AccessDenied:
                        errorCode = "Access Denied";
                        break;
                    case VRCErrorCodes.BootPERecoveryFailed:
                        errorCode = "Boot PE Recovery Failed";
                        break;
                    case VRCErrorCodes.CopyFailed:
                        errorCode = "Copy Failed";
                        break;
                    case VRCErrorCodes.FailedToCreateFolder:
                        errorCode = "Failed To Create Folder";
                        break;
                    case VRCErrorCodes.IDFNotFound:
                        errorCode = "Idf Not Found";
                        break;
                    case VRCErrorCodes.InstallationFailed:
                        errorCode = "Installation Failed";
                        break;
                    case VRCErrorCodes.InvalidArg:
                        errorCode = "Invalid Arg";
                        break;
                    case VRCErrorCodes.MissingOrCorruptedFiles:
                        errorCode = "Missing Or Corrupted Files";
                        break;
                    case VRCErrorCodes.NoACPower:
                        errorCode = "No AC Power";
                        break;
                    case VRCErrorCodes.NoOpticalDrive:
                        errorCode = "No Optical Drive";
                        break;
                    case VRCErrorCodes.NoRecoveryPartition:
                        errorCode = "No Recovery Partition";
                        break;
                    case VRCErrorCodes.OutOfMemory:
                        errorCode = "Out Of Memory";
                        break;
                    case VRCErrorCodes.ProcessingIDF:
                        errorCode = "Processing IDF";
                        break;
                    case VRCErrorCodes.Subsystem:
                        errorCode = "Subsystem";
                        break;
                }

                Trace.WriteLine(String.Format("Create Recovery VCI exception: error code ={0}, msg={1}", errorCode, ex.Message));
            }
            else
            {
                Trace.WriteLine("Create Recovery exception: " + ex.Message);
            }
        }

 
        /// <summary>
        /// Sets up the UI for the completion screen.
        /// </summary>
        /// <param name="id">status id</param>
        /// <param name="message">message</param>
        private void SetReinstallCompleteUI(StatusId id, string message)
        {
            grdInstall.Visibility = Visibility.Collapsed;
            grdComplete.Visibility = Visibility.Visible;
            statusId = id;

            switch (statusId)
            {
                case StatusId.Error:
                    tbHeader.Text = VCComm.ReadResourceValue("VAIOTextResource", "InstallationErrorHeader");
                    break; 

                case StatusId.Canceled:
                    tbHeader.Text = VCComm.ReadResourceValue("VAIOResource", "InstallationCanceled");
                    break;
            }

            if (!string.IsNullOrEmpty(message))
            {
                tbMessage.Text = message;
                tbMessage2.Visibility = Visibility.Collapsed;
            }
        }

        private void ErrorAppDriversRecovery(Object arg)
        {
            SetupFailedEventArgs sfe = arg as SetupFailedEventArgs;

            // The resource string is used as a format pattern, with the failing module's name put
            // into its {0} placeholder.
            String message = String.Format(VCComm.ReadResourceValue("VAIOResource", "InstallationFailed"), sfe.ModuleName);

            SetReinstallCompleteUI(StatusId.Error, message);
        }


        /// <summary>
        /// Maps the finish status to a completion screen. Failed and Canceled show a message from
        /// resources, and any other status, including Successful, shows the screen with no message.
        /// </summary>
        private void CompleteAppDriversRecovery(Object arg)
        {   
            InstallFinishedEventArgs ife = arg as InstallFinishedEventArgs;

            if (ife.Status == InstallStatus.Failed)
            {
                string message = VCComm.ReadResourceValue("VAIOResource", "FailedInstallStatus");
                SetReinstallCompleteUI(StatusId.Error, message);
            }
            else if (ife.Status == InstallStatus.Canceled)
            {
                string message = VCComm.ReadResourceValue("VAIOResource", "InstallationCanceled");
                SetReinstallCompleteUI(StatusId.Canceled, message);
            }
            else
            {
                SetReinstallCompleteUI(StatusId.Complete, string.Empty);
            }
        }

        private void ShutdownSystem()
        {
            // Create message and initiate shut down

            StringBuilder sb = new StringBuilder();

            // The base warning is always shown. The disc-removal sentence is added only if a media
            // dialog was shown during this run, since that is the only place partitionId becomes
            // Optical.
            sb.Append(VCComm.ReadResourceValue("VAIOResource", "RestartWindowsWarning"));

            switch (partitionId)
            {
                case PartitionId.Optical:
                    sb.Append(" ");
                    sb.Append(VCComm.ReadResourceValue("VAIOResource", "RemoveDiscFromDrive"));
                    break;

                default:
                    break;
            }

            TaskDialogResult result = TaskDialogWrapper.Show(this,
                                                             InstallingSoftware.CAPTION,
                                                             sb.ToString(),
                                                             string.Empty,
                                                             (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel),
                                                             TaskDialogStandardIcon.Information);

            // Cancel or closing the dialog skips the shutdown, but btnNow_Click still closes the
            // window afterwards.
            if (result == TaskDialogResult.Ok)
            {
                System.Management.ManagementClass win32Os = new System.Management.ManagementClass("Win32_OperatingSystem");
                win32Os.Get();
                // Win32Shutdown needs the shutdown privilege, so privileges must be enabled on the
                // scope before the method is invoked.
                win32Os.Scope.Options.EnablePrivileges = true;
                System.Management.ManagementBaseObject mboShutdownParams = win32Os.GetMethodParameters("Win32Shutdown");
                mboShutdownParams["Flags"] = "6"; //1, 5, 6
                mboShutdownParams["Reserved"] = "0";
                // The method is invoked on every instance that Win32_OperatingSystem returns, all
                // with the same parameter object.
                foreach (System.Management.ManagementObject manObj in win32Os.GetInstances())
                {
                    manObj.InvokeMethod("Win32Shutdown", mboShutdownParams, null);
                }
            }
        }
  
 
        /// <summary>
        /// Notify property changed event
        /// </summary>
        /// <param name="propertyName">property name</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
 
        /// <summary>
        /// Displays the media required dialog
        /// </summary>
        /// <param name="discIndex">disc index</param>
        /// <returns>false, user selected cancel; true, user selected OK </returns>
        private bool DisplayMediaRequiredDialog(int discIndex)
        {
            this.partitionId = PartitionId.Optical;

            InserMedia im = new InserMedia(discIndex);
            im.Owner = this;
            bool? bRet = im.ShowDialog();
            return (bRet.HasValue && bRet.Value == true) ? true : false;
        }

        #region event handlers
        /// <summary>
        /// Only reacts to a change named Progress, compared without regard to case, and only when
        /// the sender is an AppsDriversRecovery. Rounding goes away from zero at the midpoint: 49.5
        /// shows as "50%" and 12.4 as "12%".
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AppsDriversRecovery recovery = sender as AppsDriversRecovery;
            if (recovery != null && String.Compare(e.PropertyName, PROGRESS, true) == 0)
            {
                int percentage = (int)Math.Round(recovery.Progress, MidpointRounding.AwayFromZero);

                this.PercentText = String.Format("{0}%", percentage);
            }
        }

        private void OnInstallStatus(object sender, InstallStatusEventArgs ise)
        {
            // Actions other than Copying, Installing and Finished leave the current status text
            // unchanged. Installing puts the module name into the resource pattern.
            switch (ise.Action)
            {
                
                case InstallAction.Copying:
                    this.InstallationStatus = VCComm.ReadResourceValue("VAIOResource", "CopyingFiles");
                    break;

                case InstallAction.Installing:
                    this.InstallationStatus = String.Format(VCComm.ReadResourceValue("VAIOResource", "InstallingProgram"), ise.ModuleName);
                    break;

                case InstallAction.Finished:
                    this.InstallationStatus = VCComm.ReadResourceValue("VAIOResource", "Completed");
                    break;
            }
        }

        private void OnInstallFinished(object sender, InstallFinishedEventArgs ife)
        {
            switch (ife.Status)
            {
                // On success, every selected entry in Applications and then in Drivers is logged
                // to metrics under the same category and key, using its Name.
                case InstallStatus.Successful:
                    InstallationStatus = VCComm.ReadResourceValue("VAIOResource", "SucceededInstallStatus");
                    foreach (ModuleView mv in appsDriversRecovery.Applications)
                    {
                        if (mv.IsSelected)
                        {
                            MiteVelToolkit.Metrics.MetricsController.LogItem("RecoveryRestore", "AppDriverInstalled", mv.Name);
                        }
                    }
                    foreach (ModuleView mv in appsDriversRecovery.Drivers)
                    {
                        if (mv.IsSelected)
                        {
                            MiteVelToolkit.Metrics.MetricsController.LogItem("RecoveryRestore", "AppDriverInstalled", mv.Name);
                        }
                    }
                    break;
                case InstallStatus.Failed:
                    InstallationStatus = VCComm.ReadResourceValue("VAIOResource", "FailedInstallStatus");
                    break;
                case InstallStatus.Canceled:
                    InstallationStatus = VCComm.ReadResourceValue("VAIOResource", "CanceledInstallStatus");
                    break;
            } 
            
            // Invoke at Send priority runs CompleteAppDriversRecovery on the UI thread and blocks
            // the caller until the completion screen is set up.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new RecoveryDelegate(this.CompleteAppDriversRecovery), ife);
        }

        /// <summary>
        /// Only tells the user which module was not installed; the dialog result is not used, and
        /// the window stays on its current grid.
        /// </summary>
        private void AppSetupFailed(Object arg)
        {
            SetupFailedEventArgs sfe = arg as SetupFailedEventArgs;

            String message = String.Format(VCComm.ReadResourceValue("VAIOResource", "ProgramNotInstalledInfo"), sfe.ModuleName);

            TaskDialogResult result = TaskDialogWrapper.Show(this,
                                                             InstallingSoftware.CAPTION,
                                                             message,
                                                             string.Empty,
                                                             (int)TaskDialogStandardButtons.Ok,
                                                             TaskDialogStandardIcon.Error);
            
        }

        private void OnSetupFailed(object sender, SetupFailedEventArgs sfe)
        {
            // Runs AppSetupFailed on the UI thread, so the recovery object's caller waits until
            // the user dismisses the error dialog.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new RecoveryDelegate(this.AppSetupFailed), sfe);
        }

        private bool OnRecoveryMediaRequired(int nDiscIndex)
        {
            // The thread that raises the event blocks until the user closes the media dialog. The
            // boxed result of Invoke is cast back to bool and returned to the recovery object as
            // the continue-or-cancel answer.
            return (bool) this.Dispatcher.Invoke(DispatcherPriority.Send, new MediaRequiredDelegate(this.DisplayMediaRequiredDialog), nDiscIndex);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // hide system menu
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Reads the current style and clears only the WS_SYSMENU bit, which removes the system
            // menu and its caption buttons while keeping every other style bit.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            try
            {
                AccFunctions objAcc = new AccFunctions();
                // The software-rendering setting goes through AccFunctions and is stored back in
                // the application properties, so later windows read the updated value.
                Application.Current.Properties["renderSWOption"] = objAcc.renderWithSoftware(this, Application.Current.Properties["renderSWOption"]);


                _hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                // The hook and the first rectangle are set inside the try. If anything here
                // throws, the empty catch lets loading go on, but WM_GETMINMAXINFO is then not
                // handled.
                HwndSource.FromHwnd(_hwnd).AddHook(new HwndSourceHook(WndProc));
                MiteVelToolkit.Styles.MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
            catch
            {
            }
        }

        #endregion event handlers

        #region control handlers
        

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching here means the recovery object stops calling into this window once it
            // unloads.
            UnsubscribeFromVCIEvents();
        }

        private void btnNow_Click(object sender, RoutedEventArgs e)
        {
            // ShutdownSystem shows its own confirmation dialog; the window closes whether or not
            // the user confirms.
            ShutdownSystem();
            this.Close();
        }

        private void btnLater_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CurrentWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 is marked handled even when acc is null, so the key press never reaches other
            // handlers.
            if (e.Key == Key.F1)
            {
                if (acc != null)
                {
                    acc.ShowREADHelpByPressF1();
                }
                e.Handled = true;
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // The rectangle is refreshed only while the left edge is on or to the right of the
            // screen origin. A window dragged to Left = -50 keeps the last rectangle taken at a
            // non-negative position.
            if (((Window)sender).Left >= 0)
            {
                MiteVelToolkit.Styles.MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
        }

        /// <summary>
        /// Handles only WM_GETMINMAXINFO, and always returns zero. Any exception during marshaling
        /// or style changes is swallowed so the message loop keeps running.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                switch (msg)
                {
                    case (int)MiteVelToolkit.Styles.MsgProp.WM_GETMINMAXINFO:
                        MiteVelToolkit.Styles.MaxWindowStyleType.MINMAXINFO minmax = (MiteVelToolkit.Styles.MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MiteVelToolkit.Styles.MaxWindowStyleType.MINMAXINFO));
                        // The maximized size and position are copied from _rect, so maximizing
                        // keeps the window where it is. For example, left 100, top 50, right 900,
                        // bottom 650 gives an 800 by 600 window at (100, 50).
                        minmax.ptMaxSize.x = _rect.right - _rect.left;
                        minmax.ptMaxSize.y = _rect.bottom - _rect.top;
                        minmax.ptMaxPosition.x = _rect.left;
                        minmax.ptMaxPosition.y = _rect.top;
                        // The changed structure must be written back into lParam, because Windows
                        // reads the limits from that memory and not from the managed copy.
                        Marshal.StructureToPtr(minmax, lParam, true);

                        // clear the maximized style
                        int style = MiteVelToolkit.Styles.MaxWindowStyleType.GetWindowLong(_hwnd, GWL_STYLE);
                        // A style of zero is treated as a failed read, and the style is then left
                        // alone.
                        if (style != 0)
                        {
                            MiteVelToolkit.Styles.MaxWindowStyleType.SetWindowLong(_hwnd, GWL_STYLE, style & (~0x1000000));
                        }

                        // Marks the message as handled so default processing does not overwrite
                        // the limits set above.
                        handled = true;
                        break;
                }
            }
            catch (Exception){}

            return IntPtr.Zero;
        }
        #endregion control handlers
    }
}
