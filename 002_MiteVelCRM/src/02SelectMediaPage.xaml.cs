using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

using MiteVelToolkit;

using MiteVelToolkit.Metrics;

namespace MiteVel.CRM
{
    /// <summary>
    /// select media page class
    /// </summary>
    public partial class _02SelectMediaPage : Page
    {
        #region singleton
        /// <summary>
        /// singleton instance
        /// </summary>
        private static _02SelectMediaPage _instance = null;

        /// <summary>
        /// Guards lazy creation in GetInstance so pages reached from more than one place share a
        /// single instance.
        /// </summary>
        private static readonly object singletonLock = new object();

        /// <summary>
        /// get instance
        /// </summary>
        /// <returns>page instance</returns>
        public static _02SelectMediaPage GetInstance()
        {
            // The check and the assignment sit under one lock, so two callers can never both see
            // null and build two pages.
            lock (singletonLock)
            {
                if (null == _instance)
                {
                    _instance = new _02SelectMediaPage();
                }
            }
            // Returned outside the lock; once set, _instance is never reset here, so every caller
            // gets the same page.
            return _instance;
        }
        #endregion
        /// <summary>
        /// common functions instance
        /// </summary>
        private readonly MiteVel.Utilities.VCUtilities.VCCommonFunc _vcCommonFunc = App._VCComm;

        /// <summary>
        /// create recovery media business logic class instance
        /// </summary>
        private CreateRecoveryMediaBL _crmBL = CreateRecoveryMediaBL.GetInstance();

        /// <summary>
        /// view model instance
        /// </summary>
        private ViewModel._02SelectMediaPageViewModel _viewModel = MiteVel.CRM.ViewModel._02SelectMediaPageViewModel.GetInstance();

        /// <summary>
        /// next page related window instance
        /// </summary>
        private _031SelectDiscPage _selectDiscPage = _031SelectDiscPage.GetInstance();

        /// <summary>
        /// Both next pages are fetched when this page is built, so their constructors run before
        /// either media button is clicked.
        /// </summary>
        private _032SelectUSBPage _selectUSBPage = _032SelectUSBPage.GetInstance();


        /// <summary>
        /// Constructor
        /// </summary>
        public _02SelectMediaPage()
        {
            // Required to initialize variables
            InitializeComponent();

            // Page title comes from the resource file rather than XAML, so it follows the resource
            // language.
            Title = _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "SelectMediaPage");

            // Bindings in the XAML resolve against the shared view model, which outlives any
            // single visit to this page.
            this.DataContext = _viewModel;

        }
        #region event handler
        /// <summary>
        /// Handles the Click event of the btnOptical control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOptical_Click(object sender, RoutedEventArgs e)
        {
            // log click
            MetricsController.LogItem("CreateRecoveryMedia", "Optical", "Click");

            // Only the NoExistDisc state blocks the disc path; any other init state lets the user
            // go on to drive selection.
            if (_crmBL._discState.VCIInitState != PELVOVANRecoveryMedia.InitState.NoExistDisc)
            {
                // Navigate to the recovery creation page to drive selection if writer(s) exist
                _crmBL.SelectOpticalRecoveryOption();
                // Button state is refreshed before navigating so the disc page opens with the
                // buttons the selection allows.
                _crmBL.EnableButtons();
                NavigationService.GetNavigationService(this).Navigate(_selectDiscPage);
            }
            else
            {
                //Log Metrics data for normal user select No Optical Recorder Found
                MetricsController.LogItem("CreateRecoveryMedia", "Optical", "No Recorders");
                // Shown instead of navigating, so the user stays on this page and can still pick
                // USB.
                _crmBL.ShowDialog(_vcCommonFunc.ReadResourceValue("PELVOVANResource", "NoRecordersPresentMsg"), _vcCommonFunc.ReadResourceValue("PELVOVANResource", "NoOpticalDriveFound"),
                        (int)Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Ok,
                        Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.Warning);
            }
        }


        /// <summary>
        /// Handles the Click event of the btnUSB control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnUSB_Click(object sender, RoutedEventArgs e)
        {
            // log click
            MetricsController.LogItem("CreateRecoveryMedia", "USB", "Click");
            // Navigation happens only when the business logic accepts the USB option; on false the
            // page stays put and buttons are left as they were.
            if(_crmBL.SelectUSBFlashOption())
            {
                // Navigate to the recovery creation page to drive selection            
                _crmBL.EnableButtons();
                NavigationService.GetNavigationService(this).Navigate(_selectUSBPage);
            }
        }

        /// <summary>
        /// Handles the Click event of the help button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Help handling is shared through the business logic, so every page opens help the
            // same way.
            _crmBL.ClickHelp();
        }

        /// <summary>
        /// Cancel quits the whole application, not just the wizard step; the metric is logged first
        /// so it is recorded before shutdown.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //log metric for cancel pageID
            MetricsController.LogItem("CreateRecoveryMedia", "Cancel", "Click", CreateRecoveryMediaBL.PageID.SelectMedia.ToString());
            Application.Current.Shutdown();
        }
        #endregion

    }
}
