using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using VAIOREAD;
using MiteVel.Utilities.VCUtilities;
using System.ComponentModel;
using MiteVelToolkit.App;
using System.Management;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using Microsoft.WindowsAPICodePack.Dialogs;
using MiteVelRecoveryToolkit;
using MiteVelToolkit.Metrics;
using MiteVelToolkit.Styles;
using System.ComponentModel.Composition;
using System.Windows.Threading;

namespace VCREAD
{
    /// <summary>
    /// Interaction logic for ReinstallApp.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ReinstallApp : Window
    {
        // Reponsible for SystemShutdown warning (system call)
        [DllImport("Shell32.dll")]
        private static extern int SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern int FindWindow(String lpClassName, String lpWindowName);
        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonCreate(int hWnd, [MarshalAs(UnmanagedType.LPWStr)] string pwszReason);

        private VAIOREAD.AppsDriversRecovery appsDriversRecovery;
        private AccFunctions acc = new AccFunctions();

        private const string CAPTION = "VAIO Care";

        private enum StepId : int
        {
            Intro = 0,
            Select,
            Start
        }

        private IntPtr _hwnd = default(IntPtr);
        private StepId stepId;
        private GridViewColumnHeader lastAppHeaderClicked = null;
        private SortAdorner curAppAdorner = null;
        private ListSortDirection lastAppDirection;
        BaseBootstrapper baseBootstrapper;
        private VCCommonFunc VCComm = VCCommonFunc.Instance;
        private MaxWindowStyleType.RECT _rect = new MaxWindowStyleType.RECT();
        private ArrayList listWrapperModView = new ArrayList();

        // Registry value
        private const string LOGGING_LEVEL = "LoggingLevel";      // "Logging Level" value under MiteVelRecovery key for VAIOREAD.dll
        private const string LOGGING_DEBUG = "Debug";
        private const string LOGGING_WARNING = "Warning";
        private const string LOGGING_INFO = "Info";
        private const string LOGGING_ERROR = "Error";

        /// <summary>
        /// Constructor
        /// </summary>     
        public ReinstallApp()
        {
            // Set App ID - needed for restart and shutdown which pops up this window
            SetCurrentProcessExplicitAppUserModelID("Sony.MiteVel");
   
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // The count includes the current process, so a value above 1 means another copy
                // with the same executable name is already running. The check comes before
                // InitializeComponent, so that second copy exits before any window is built.
                int processCount = System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length;
                if (processCount > 1)
                {
                    exit_application();
                }

                InitializeComponent();
                baseBootstrapper = new BaseBootstrapper();
                grdIntro.Visibility = Visibility.Visible;
                grdSelect.Visibility = Visibility.Collapsed;
                grdStart.Visibility = Visibility.Collapsed;

                // Enable diagnostic log
                VCIEnableLog();

                // Initialize an instance of the AppsDriversRecovery class
                appsDriversRecovery = new VAIOREAD.AppsDriversRecovery(VCComm.ReadResourceValue("VAIOResource", "ReinstallAppWindowsShutdown"));

                // These handlers must be attached before ContentRendered calls GetAppDriverList.
                // Media and mismatch prompts raised during retrieval would otherwise go
                // unanswered. ShutdownBlockEvent stays attached until OnClosed.
                appsDriversRecovery.RecoveryMediaRequiredEvent += new VAIOREAD.AppsDriversRecovery.RecoveryMediaRequiredEventHandler(OnRecoveryMediaRequired); 
                appsDriversRecovery.MismatchEvent += new VAIOREAD.AppsDriversRecovery.MismatchEventHandler(OnMismatch);
                appsDriversRecovery.ShutdownBlockEvent += new VAIOREAD.AppsDriversRecovery.ShutdownBlockEventHandler(OnShutdownBlock);

                // stepId is never assigned before this point, so it holds its default of Intro and
                // Back always starts disabled.
                if (stepId == StepId.Intro)
                {
                    btnBack.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception in ReinstallApp: " + ex.Message);
                throw ex;
            }
            finally
            {
                // The cursor is reset even when construction throws.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Terminate the process
        /// </summary>
        private void exit_application()
        {
            try
            {
                // Exit ends the process and nothing after it runs. If Exit throws, for example
                // when the caller lacks permission, the exception is swallowed and construction
                // carries on.
                Environment.Exit(0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Launch the window
        /// </summary>
        public void Run()
        {
            if (baseBootstrapper != null)
                baseBootstrapper.Run(this);
        }

        /// <summary>
        /// Completes the retrieval of the application and driver list according to its status
        /// </summary>
        /// <param name="status"></param>
        private void AppDriverFinalized(ListStatus status)
        {
            if (status == ListStatus.SUCCESS)
            {
              // Once the list is complete, the media and mismatch prompts are no longer handled
              // here. Removing a freshly created delegate works because delegate equality compares
              // the target and the method.
              appsDriversRecovery.RecoveryMediaRequiredEvent -= new VAIOREAD.AppsDriversRecovery.RecoveryMediaRequiredEventHandler(OnRecoveryMediaRequired); 
              appsDriversRecovery.MismatchEvent -= new VAIOREAD.AppsDriversRecovery.MismatchEventHandler(OnMismatch);
              btnNext.IsEnabled = true;
            }
            else if (status == ListStatus.CANCELLED)
            {
                // A cancelled retrieval closes the window without any message.
                Close();
            }
            else
            {
                string text = string.Empty;
                switch (status)
                {
                    // NO_ASSEMBLY gets its own message, while NO_XPAIR and EXCEPTION share the
                    // generic one. Every failure closes the window after the dialog.
                    case ListStatus.NO_ASSEMBLY: // drive tpye
                        text = VCComm.ReadResourceValue("VAIOResource", "NoDriveInSystemREAD");
                        break;

                    case ListStatus.NO_XPAIR:
                    case ListStatus.EXCEPTION:
                        text = VCComm.ReadResourceValue("VAIOResource", "ErrorGettingAppDriver");
                        break;

                    default:
                        // Debug.Assert fires only in debug builds. Release builds fall through to
                        // the generic error text.
                        System.Diagnostics.Debug.Assert(false);   // Default to unhandled message
                        text = VCComm.ReadResourceValue("VAIOResource", "ErrorGettingAppDriver");
                        break;
                }
                TaskDialogWrapper.Show(this, CAPTION, text, string.Empty, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Error);
                Close();
            }
        }

        /// <summary>
        /// Handle the AppDriverListReady event from VAIOREAD.AppsDriversRecovery class.
        /// </summary>
        /// <param name="listStatus"></param>
        private void AppDriver_AppDriverListReady(ListStatus listStatus)
        {
            GotAppDriverList ret = GotAppDriverList.NOT_OK;

            if (listStatus == ListStatus.SUCCESS)
            {
                try
                {
                    ret = appsDriversRecovery.GetAppDriverList();
                }
                catch (Exception ex)
                {
                    DisplayGetAppDriverListError(ex);
                }
                finally
                {
                    // Any result other than OK leaves ret at NOT_OK, including NOT_READY and an
                    // exception, and is reported as NO_XPAIR. That closes the window. After an
                    // exception, DisplayGetAppDriverListError's dialog appears first, then
                    // AppDriverFinalized's.
                    AppDriverFinalized((ret == GotAppDriverList.OK) ? ListStatus.SUCCESS : ListStatus.NO_XPAIR);
                }
            }
            else
            {
                this.AppDriverFinalized(listStatus);
            }
            // This clears the wait cursor set on the NOT_READY path, whatever the outcome.
            Mouse.OverrideCursor = null;
        }

        private delegate bool MismatchDelegate(object sender, MismatchType type);

        private bool AppDriver_Mismatch(object sender, MismatchType type)
        {
            // NONE needs no prompt and counts as consent to continue.
            if (type != MismatchType.NONE)
            {
                Mouse.OverrideCursor = null;

                string message = String.Empty;
                string objName = VCComm.ReadResourceValue("VAIOResource", "CreatedRecoveryPartition");
                int bitness;

                switch (type)
                {
                    case MismatchType.BITNESS:
                        bitness = Directory.Exists(@"C:\Windows\syswow64") ? 32 : 64;
                        message = String.Format(VCComm.ReadResourceValue("VAIOResource", "PartitionBitnessDifference"), objName, bitness);
                        break;

                    case MismatchType.OS:
                        message = String.Format(VCComm.ReadResourceValue("VAIOResource", "PartitionOSDifference"), objName);
                        break;

                    case MismatchType.BOTH:
                        bitness = Directory.Exists(@"C:\Windows\syswow64") ? 32 : 64;
                        message = String.Format(VCComm.ReadResourceValue("VAIOResource", "PartitionBitAndOSDifference"), objName, bitness);
                        break;

                    // An unknown type leaves message empty, so the dialog shows no text, but Ok
                    // still returns true.
                    default:
                        System.Diagnostics.Debug.Assert(false);        // Unhandled case
                        break;
                }

                TaskDialogResult result = TaskDialogWrapper.Show(this, CAPTION, message, string.Empty, (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel), TaskDialogStandardIcon.Information);
                // Only Ok lets recovery proceed. Cancel or dismissing the dialog returns false.
                return (result == TaskDialogResult.Ok);
            }
            return true;
        }

        /// <summary>
        /// Handles the Mismatch event from the VAIOREAD.AppsDriversRecovery class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool OnMismatch(object sender, MismatchType type)
        {
            // Dispatcher.Invoke blocks the raising thread until the dialog closes, so
            // AppsDriversRecovery receives the user's answer directly. Send priority puts the call
            // ahead of other queued UI work.
            return (bool)this.Dispatcher.Invoke(DispatcherPriority.Send, new MismatchDelegate(AppDriver_Mismatch), sender, type);
        }
        private delegate bool MediaRequiredDelegate(int discIndex);

        /// <summary>
        /// Routed function to display a message box requesting the user to insert a recovery disc.
        /// </summary>
        /// <param name="discIndex"></param>
        /// <returns></returns>
        private bool AppDriver_MediaRequired(int discIndex)
        {
            // The wait cursor is cleared so the prompt shows a normal pointer. It is restored
            // afterwards whatever the answer, because work resumes once this returns.
            Mouse.OverrideCursor = null;

            string message = VCComm.ReadResourceValue("VAIOResource", "InsertRecoveryMedia");
            TaskDialogResult result = TaskDialogWrapper.Show(this, CAPTION, message, string.Empty, (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel), TaskDialogStandardIcon.Information);

            Mouse.OverrideCursor = Cursors.Wait;
            return (result == TaskDialogResult.Ok);
        }

        /// <summary>
        /// Handles the event to when a recovery media is required.  This function calls into the
        /// routed AppDriver_MediaRequired() function on the UI thread, and returns the user's response.
        /// </summary>
        /// <param name="discIndex"></param>
        /// <returns></returns>
        private bool OnRecoveryMediaRequired(int discIndex)
        {
            return (bool)this.Dispatcher.Invoke(DispatcherPriority.Send, new MediaRequiredDelegate(AppDriver_MediaRequired), discIndex);
        }
        private delegate void GetAppDriverDelegate(ListStatus listStatus);

        /// <summary>
        /// Handler that the AppsDriversRecovery calls when the XPair list is ready.  Calls into the
        /// routed AppDriver_AppDriverListReady() function on the UI thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="listStatus"></param>
        void OnAppDriverListReady(object sender, ListStatus listStatus)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new GetAppDriverDelegate(AppDriver_AppDriverListReady), listStatus);
        }

        /// <summary>
        /// Process the event that AppsDriversRecovery calls when it is ready to notify the caller of the shutdown state.
        /// </summary>
        /// <param name="shutdown"></param>
        public delegate void ShutdownDelegate(bool shutdown);

        /// <summary>
        /// Routed function to process the event that AppsDriversRecovery calls when it is ready to notify the caller of the shutdown state.
        /// </summary>
        /// <param name="bShutdownBlock"></param>
        private void AppDriver_ShutdownBlock(bool bShutdownBlock)
        {
            // The latest block state is kept in the application-wide properties under
            // "ShutdownBlock".
            Application.Current.Properties["ShutdownBlock"] = bShutdownBlock;

            // FindWindow matches the first top-level window titled CAPTION and returns 0 when
            // there is none. In that case no reason is registered.
            int hWnd = FindWindow(null, CAPTION);
            if (hWnd != 0)
            {
                ShutdownBlockReasonCreate(hWnd, VCComm.ReadResourceValue("VAIOResource", "ReinstallAppWindowsShutdown"));
            }
        }

        /// <summary>
        /// Handles the shutdown event called by VAIOREAD.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="bShutdownBlock"></param>
        void OnShutdownBlock(object sender, bool bShutdownBlock)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ShutdownDelegate(AppDriver_ShutdownBlock), bShutdownBlock);
        }

        /// <summary>
        /// Unsubscribe from VAIOREAD events.  This is called from the Window's onClosed() event.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // This runs on every close path: Cancel, a failed or cancelled list, and the end of
            // the reinstall. After this, appsDriversRecovery is disposed and must not be used.
            UnsubscribeFromVCIEvents();
            base.OnClosed(e);
        }

        /// <summary>
        /// If F1 key is pressed during this windows, execute ShowREADHelpByPressF1().
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                if (acc != null)
                {
                    acc.ShowREADHelpByPressF1();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handle the ContentRendered event to initialize the application, driver list and state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ucAppsDrivers_ContentRendered(object sender, EventArgs e)
        {
            // This runs once the content is first rendered, before the list is requested.
            SetWindowsPos();

            GotAppDriverList ret = GotAppDriverList.NOT_OK;

            try
            {
                // An exception leaves ret at NOT_OK. The error dialog is shown first, and the
                // NO_XPAIR path then shows its own before closing.
                ret = appsDriversRecovery.GetAppDriverList();
            }
            catch (Exception ex)
            {
                DisplayGetAppDriverListError(ex);
            }

            switch (ret)
            {
                case GotAppDriverList.OK:
                    AppDriverFinalized(ListStatus.SUCCESS);
                    break;
                
                // The list is still loading, so the wait cursor stays until OnAppDriverListReady
                // reports back on the UI thread.
                case GotAppDriverList.NOT_READY:
                    Mouse.OverrideCursor = Cursors.Wait;
                    appsDriversRecovery.AppDriverListReadyEvent += new VAIOREAD.AppsDriversRecovery.AppDriverListReadyEventHandler(OnAppDriverListReady);
                    break;

                case GotAppDriverList.NOT_OK:
                    AppDriverFinalized(ListStatus.NO_XPAIR);
                    break;

            }
        }

        /// <summary>
        /// Handle the help button action by displaying help for the current page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            MetricsController.LogItem("ReinstallApp", "Help", "Click");

            AccFunctions acc = new AccFunctions();
            acc.ShowHelp(60206);
        }

        /// <summary>
        /// Handle the "Back" button, moving the wizard backwards one page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            MetricsController.LogItem("ReinstallApp", "Back", "Click", this.stepId.ToString());
            // Intro has no case because Back is disabled there.
            switch (stepId)
            {
                case StepId.Select:
                    {
                        grdIntro.Visibility = Visibility.Visible;
                        grdSelect.Visibility = Visibility.Collapsed;
                        grdStart.Visibility = Visibility.Collapsed;
                        stepId = StepId.Intro;
                        btnBack.IsEnabled = false;
                        // Next is enabled here regardless of selection; the selection check runs
                        // again when the Select page is re-entered.
                        btnNext.IsEnabled = true;
                        break;
                    }
                case StepId.Start:
                    {
                        grdIntro.Visibility = Visibility.Collapsed;
                        grdSelect.Visibility = Visibility.Visible;
                        grdStart.Visibility = Visibility.Collapsed;
                        stepId = StepId.Select;
                        // This restores the Next label that was replaced when moving to Start.
                        btnNext.Content = VCComm.ReadResourceValue("VAIOResource", "Next");
                        break;
                    }
            }
        }

        private bool IsAuditingMode()
        {
            bool rc = AuditMode.InAudit();
            if (rc)
            {
                TaskDialogWrapper.Show(this, CAPTION,
                  VCComm.ReadResourceValue("VAIOResource", "FeatureNotSupportedInAuditMessage"),
                  string.Empty, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.None);
            }
            return rc;
        }


        /// <summary>
        /// Handles the "Next" button, moving the wizard forward one page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            MetricsController.LogItem("ReinstallApp", "Next", "Click", this.stepId.ToString());
            switch (stepId)
            {
                // Moving onto step 2
                case StepId.Intro:
                    // In audit mode a message is shown and the wizard stays on the intro page.
                    if (IsAuditingMode())
                    {
                        return;
                    }

                    grdIntro.Visibility = Visibility.Collapsed;
                    grdSelect.Visibility = Visibility.Visible;
                    grdStart.Visibility = Visibility.Collapsed;

                    // The list is built only on the first visit. Later visits keep the user's
                    // check boxes and only re-evaluate the Next button.
                    if (listWrapperModView.Count <= 0)
                    {
                        PrepareSelectList();
                    }
                    else
                    {
                        UpdateSelectUI();
                    }

                    // Setting the width to its current ActualWidth and then back to NaN makes the
                    // Type column size itself to its content again. The layout pass that follows
                    // gives the ActualWidth used below.
                    gvAppDriver.Columns[1].Width = gvAppDriver.Columns[1].ActualWidth;
                    gvAppDriver.Columns[1].Width = Double.NaN;

                    this.lvAppDriver.InvalidateMeasure();
                    this.lvAppDriver.InvalidateArrange();
                    this.lvAppDriver.UpdateLayout();

                    // The Name column takes the remaining width less 50. For example, a 600-wide
                    // list with a 120-wide Type column gives 430. A result of zero or less leaves
                    // the Name column as it was.
                    double nWidth = lvAppDriver.ActualWidth - gvAppDriver.Columns[1].ActualWidth - 50;
                    if (nWidth > 0)
                    {
                        gvAppDriver.Columns[0].Width = nWidth;
                    }

                    stepId = StepId.Select;
                    btnBack.IsEnabled = true;
                    break;

                // Moving onto step 3
                case StepId.Select:
                    grdIntro.Visibility = Visibility.Collapsed;
                    grdSelect.Visibility = Visibility.Collapsed;
                    grdStart.Visibility = Visibility.Visible;
                    stepId = StepId.Start;
                    btnNext.Content = VCComm.ReadResourceValue("VAIOButtonResource", "startReinstallButton ");
                    break;

                case StepId.Start:
                    {
                        // Start reinstalling
                        GotoReinstallUI();
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the click event for the "Name" column header by launching the sort routine.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gvchAppDriverName_Click(object sender, RoutedEventArgs e)
        {
            MetricsController.LogItem("ReinstallApp", "SortListByName", "Click");
            // OriginalSource is null when it is not a header, and SortListByColumnHeader ignores
            // null.
            SortListByColumnHeader(e.OriginalSource as GridViewColumnHeader, "ModView.Name");
        }

        /// <summary>
        /// Handles the click event for the "Type" column header by launching the sort routine.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gvchAppDriverType_Click(object sender, RoutedEventArgs e)
        {
            MetricsController.LogItem("ReinstallApp", "SortListByType", "Click");
            SortListByColumnHeader(e.OriginalSource as GridViewColumnHeader, "Type");
        }

        /// <summary>
        /// Handles the click event for the "Description" column header by launching the sort routine.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gvchAppDriverDescr_Click(object sender, RoutedEventArgs e)
        {
            MetricsController.LogItem("ReinstallApp", "SortListByDesc", "Click");
            SortListByColumnHeader(e.OriginalSource as GridViewColumnHeader, "ModView.Description");
        }

        /// <summary>
        /// Updates the UI whenever the check box for an application is selected/deselected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSelectUI();
        }

        /// <summary>
        /// Retrieve the Registry to determine the Log level before enabling the VAIOREAD DLL.
        /// </summary>
        private void VCIEnableLog()
        {
            LoggingLevel logLevel = LoggingLevel.NOLOGGING;

            // Get value from Registry
            string level = VCCommonFunc.GetRegistryValue(LOGGING_LEVEL);
            // A missing, empty or unrecognized value leaves logging off. The names must match
            // exactly, including case.
            if (!string.IsNullOrEmpty(level))
            {
                switch (level)
                {
                    case LOGGING_ERROR: logLevel = LoggingLevel.ERROR_LOGGING;    break;
                    case LOGGING_WARNING: logLevel = LoggingLevel.WARNING_LOGGING; break;
                    case LOGGING_INFO: logLevel = LoggingLevel.INFO_LOGGING;    break;
                    case LOGGING_DEBUG: logLevel = LoggingLevel.DEBUG_LOGGING;   break;
                }
            }

            // Configure log only when logging level has been detected		
            if (logLevel != LoggingLevel.NOLOGGING)
            {
                Utility.EnableLog(logLevel);
            }
        }

        /// <summary>
        /// Show Message box and handle done
        /// </summary>
        /// <param name="ex"></param>
        private void DisplayGetAppDriverListError(Exception ex)
        {
            Trace.WriteLine(String.Format("appsDriversRecovery.GetAppDriverList exception: msg={0}",
                ex.Message));

            string message = VCComm.ReadResourceValue("VAIOResource", "ErrorGettingAppDriver");
            TaskDialogWrapper.Show(this, CAPTION, message, string.Empty, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Error);
        }

        /// <summary>
        /// Unsubscribes from all the VAIOREAD events.
        /// </summary>
        private void UnsubscribeFromVCIEvents()
        {
            appsDriversRecovery.RecoveryMediaRequiredEvent -= new VAIOREAD.AppsDriversRecovery.RecoveryMediaRequiredEventHandler(OnRecoveryMediaRequired);
            appsDriversRecovery.MismatchEvent -= new VAIOREAD.AppsDriversRecovery.MismatchEventHandler(OnMismatch);
            appsDriversRecovery.ShutdownBlockEvent -= new VAIOREAD.AppsDriversRecovery.ShutdownBlockEventHandler(OnShutdownBlock);

            appsDriversRecovery.Dispose();
        }

        /// <summary>
        /// Transition to the reinstall UI screen.
        /// </summary>
        private void GotoReinstallUI()
        {
            // The list is cleared before installing; the window closes afterwards, so it is not
            // shown again.
            listWrapperModView.Clear();

            InstallingSoftware dlgInstallApp = new InstallingSoftware(appsDriversRecovery);
            dlgInstallApp.Owner = this;
            // ShowDialog blocks until the install window closes. Only then does Close run
            // OnClosed, which disposes appsDriversRecovery. The dialog therefore finishes with
            // that object before it is disposed.
            dlgInstallApp.ShowDialog();	
            
            Close();
        }

        /// <summary>
        /// Arrange the list of available applications that need comparison by application type name.
        /// </summary>
        private void PrepareSelectList()
        {
            int index = 0;

            // Applications
            string appType = VCComm.ReadResourceValue("VAIOResource", "Application");
            foreach (ModuleView appView in appsDriversRecovery.Applications)
            {
                // Add to app list except this vcr app
                if (appView.Name != CAPTION)
                {
                    WrapperModuleView view = new WrapperModuleView();
                    view.modView = appView;
                    view.appType = appType;
                    listWrapperModView.Add(view);
                    index++;
                }
            }

            // Drivers
            appType = VCComm.ReadResourceValue("VAIOResource", "Driver");
            foreach (ModuleView appView in appsDriversRecovery.Drivers)
            {
                WrapperModuleView view = new WrapperModuleView();
                view.modView = appView;
                view.appType = appType;
                listWrapperModView.Add(view);
                index++;
            }

            lvAppDriver.ItemsSource = listWrapperModView;
            // Next stays disabled until a check box changes and UpdateSelectUI finds a selected
            // item.
            btnNext.IsEnabled = false;
            lvAppDriver.SelectedIndex = -1;

            // Sorting by Name
            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = ButtonBase.ClickEvent;
            args.Source = gvchAppDriverName;
            // Raising Click on the Name header runs gvchAppDriverName_Click. That logs a metrics
            // click, sorts by name and draws the arrow. On the first build lastAppHeaderClicked is
            // null, so the sort is ascending.
            gvchAppDriverName.RaiseEvent(args);
        }

        private void Sort(string sortBy, System.Windows.Controls.ListView lv, ListSortDirection direction)
        {
            if (lv.ItemsSource == null)
                return;

            SortDescription sd = new SortDescription(sortBy, direction);
            // The default view belongs to listWrapperModView, so the sort survives leaving and
            // re-entering the Select page. Clearing first keeps exactly one sort key.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(lv.ItemsSource);
            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        /// <summary>
        /// Sort the list
        /// </summary>
        /// <param name="headerClicked"></param>
        /// <param name="sortBy"></param>
        private void SortListByColumnHeader(GridViewColumnHeader headerClicked, string sortBy)
        {
            // Column Header not padding
            if ((headerClicked == null) || (headerClicked.Role == GridViewColumnHeaderRole.Padding))
            {
                return;
            }

            // Reverse sorting direction
            ListSortDirection direction;
            if (headerClicked != lastAppHeaderClicked)
            {
                direction = ListSortDirection.Ascending;
            }
            else
            {
                if (lastAppDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }
            }

            Sort(sortBy, lvAppDriver, direction);

            if (lastAppHeaderClicked != null)
            {
                AdornerLayer.GetAdornerLayer(lastAppHeaderClicked).Remove(curAppAdorner);
            }

            curAppAdorner = new SortAdorner(headerClicked, direction);

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(headerClicked);
            // The layer is null when the header has no adorner layer above it. The sort is still
            // applied, only without an arrow.
            if (layer != null)
            {
                layer.Add(curAppAdorner);
            }

            lastAppHeaderClicked = headerClicked;
            lastAppDirection = direction;
        }

        /// <summary>
        /// Class to wrap application name
        /// </summary>
        public class WrapperModuleView
        {
            public ModuleView modView;
            public string appType;

            /// <summary>
            /// The XAML bindings and the sort paths "ModView.Name" and "Type" resolve through these
            /// properties. WPF bindings and SortDescription paths do not read public fields.
            /// </summary>
            public ModuleView ModView
            {
                get
                {
                    return modView;
                }
                set
                {
                    modView = value;
                }
            }

            public string Type
            {
                get
                {
                    return appType;
                }
            }

            public Visibility DescriptionAvailable
            {
                get
                {
                    // A null or empty description collapses the description line. A null modView
                    // would throw here.
                    if (String.IsNullOrEmpty(this.modView.Description))
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Update UI if one app is selected
        /// </summary>
        private void UpdateSelectUI()
        {
            // Next is enabled while at least one item is selected. An empty list keeps it
            // disabled.
            if (listWrapperModView.Count > 0)
            {
                foreach (WrapperModuleView view in listWrapperModView)
                {
                    if (view.ModView.IsSelected)
                    {
                        btnNext.IsEnabled = true;
                        return;
                    }
                }
            }
            btnNext.IsEnabled = false;
        }

        private void ucAppsDrivers_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hardware and software acceleration
                AccFunctions acc = new AccFunctions();
                Application.Current.Properties["renderSWOption"] = acc.renderWithSoftware(this, Application.Current.Properties["renderSWOption"]);

                // Hook the window procedure
                _hwnd = new WindowInteropHelper(this).Handle;
                HwndSource source = HwndSource.FromHwnd(_hwnd);
                source.AddHook(WndProc);

                // Keep the window rectangle that WndProc gives as the maximized bounds
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);

            }
            catch { }
        }        
        private void ucAppsDrivers_SourceInitialized(object sender, EventArgs e)
        {
            SetWindowsPos();
        }

        /// <summary>
        ///  Bring the window up on top of all other windows
        /// </summary>        
        private void SetWindowsPos()
        {
            Int32 hwnd = new WindowInteropHelper(this).Handle.ToInt32();
            IntPtr HWND_TOP = new IntPtr(0);
            uint SWP_NOMOVE = 0x0001;
            uint SWP_NOSIZE = 0x0002;

            // Bring window on top of others.
            AccFunctions.SetWindowPos(new WindowInteropHelper(this).Handle, HWND_TOP, 0, 0, 0, 0, (SWP_NOMOVE | SWP_NOSIZE));

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #region Private_Functions

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // The saved rectangle is refreshed only while the left edge is at zero or more.
            // Positions further left keep the last saved rectangle.
            if (((Window)sender).Left >= 0)
            {
                MaxWindowStyleType.GetWindowRect(_hwnd, ref _rect);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // lParam points to a MINMAXINFO structure here. Its maximum size and position are
                // overwritten with the rectangle saved in _rect, so maximizing leaves the window
                // the same size and in the same place. If anything throws, handled stays false and
                // the message gets default processing.
                if (msg == (int)MsgProp.WM_GETMINMAXINFO)
                {
                    // Size Lock
                    MaxWindowStyleType.MINMAXINFO minMaxInfo = (MaxWindowStyleType.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MaxWindowStyleType.MINMAXINFO));
                    minMaxInfo.ptMaxSize.x = _rect.right - _rect.left;
                    minMaxInfo.ptMaxSize.y = _rect.bottom - _rect.top;
                    minMaxInfo.ptMaxPosition.x = _rect.left;
                    minMaxInfo.ptMaxPosition.y = _rect.top;
                    Marshal.StructureToPtr(minMaxInfo, lParam, true);

                    // Clear the maximized style
                    System.Int32 style = MaxWindowStyleType.GetWindowLong(_hwnd, MaxWindowStyleType.GWL_STYLE);
                    if (style != 0)
                    {
                        // Only the single bit 0x01000000 is cleared and every other style bit is
                        // kept. The write is skipped when GetWindowLong returns 0.
                        MaxWindowStyleType.SetWindowLong(_hwnd, MaxWindowStyleType.GWL_STYLE, style & ~0x01000000);
                    }

                    // Marking the message handled and returning zero keeps WPF from applying its
                    // own limits over the ones written above.
                    handled = true;
                }
            }
            catch (Exception)
            {
            }

            return IntPtr.Zero;
        }

        #endregion
    } // End of Class Reinstallapp
} // End of namespace VCREAD
