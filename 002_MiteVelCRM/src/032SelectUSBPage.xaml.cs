using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.Windows.Navigation;

using Microsoft.WindowsAPICodePack.Dialogs;

using MiteVelToolkit;

using MiteVelToolkit.Metrics;


using PELVOVANRecoveryMedia;

namespace MiteVel.CRM
{
    /// <summary>
    /// Select USB drive page
    /// </summary>
    public partial class _032SelectUSBPage : Page
    {
        #region singleton
        /// <summary>
        /// singleton instance
        /// </summary>
        private static _032SelectUSBPage _instance = null;

        /// <summary>
        /// Guards lazy creation of the single USB page instance.
        /// </summary>
        private static readonly object singletonLock = new object();

        /// <summary>
        /// get instance
        /// </summary>
        /// <returns>page instance</returns>
        public static _032SelectUSBPage GetInstance()
        {
            // Check and create run under one lock so only one page is ever built.
            lock (singletonLock)
            {
                if (null == _instance)
                {
                    _instance = new _032SelectUSBPage();
                }
            }
            // Always the same instance, so the drive list binding set in the constructor is
            // reused.
            return _instance;
        }
        #endregion
        /// <summary>
        /// common functions instance
        /// </summary>
        private readonly MiteVel.Utilities.VCUtilities.VCCommonFunc _vcCommonFunc = App._VCComm;

        /// <summary>
        /// create recovery media api wrapper instance
        /// </summary>
        private CreateRecoveryMediaBL _crmBL = CreateRecoveryMediaBL.GetInstance();
        /// <summary>
        /// view model instance
        /// </summary>
        private MiteVel.CRM.ViewModel._032SelectUSBPageViewModel _viewModel = MiteVel.CRM.ViewModel._032SelectUSBPageViewModel.GetInstance();

        /// <summary>
        /// next page related window instance
        /// </summary>
        private _042StartCreateUFDPage _nextPage = _042StartCreateUFDPage.GetInstance();


        /// <summary>
        /// Constructor
        /// </summary>
        public _032SelectUSBPage()
        {
            // Required to initialize variables
            InitializeComponent();

            // Next label comes from resources; enabling it is left to EnableButtons.
            btnNext.Content = _vcCommonFunc.ReadResourceValue("PELVOVANButtonResource", "nextButton");
            Title = _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "SelectUSBPage");
            btnNext.Visibility = System.Windows.Visibility.Visible;
            // bind drive list
            lbUSBDrive.ItemsSource = _viewModel.USBCollectionDrive;
            // The list source is set directly; the other bindings use the shared view model.
            this.DataContext = _viewModel;
        }


        #region event

        /// <summary>
        /// Handles the Click event of the help button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            _crmBL.ClickHelp();
        }

        /// <summary>
        /// Handles the SelectionChanged event of the lbUSBDrive control.
        /// Stores the selected drive unless the drive list is being updated.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void lbUSBDrive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null when the selection is cleared or the item is not a USBDriveDataItem; then only
            // the button refresh runs.
            CreateRecoveryMediaBL.USBDriveDataItem selectedDriveItem = lbUSBDrive.SelectedItem as CreateRecoveryMediaBL.USBDriveDataItem;
            if (selectedDriveItem != null)
            {
                // While USBUpdatedist is set, the selection change comes from the list being
                // updated, so the stored drive is kept.
                if (!_crmBL.USBUpdatedist)
                {
                    // A real user pick clears any locked item before the new drive is stored.
                    _crmBL.USBLockedItem = null;

                    // set data context and CRMBL current drive
                    _viewModel.SelectedDriveItem = selectedDriveItem;
                    // The view model and the business logic must point at the same drive, since
                    // Page032ClickNext works from the business logic.
                    _crmBL.CurrentUSBItem = selectedDriveItem;
                }
                else
                {
                    // The flag is cleared after swallowing one selection change, so the next real
                    // pick is stored.
                    _crmBL.USBUpdatedist = false;
                }
            }
            // Refreshed for every selection change, including ignored or cleared ones.
            _crmBL.EnableButtons();
        }

        /// <summary>
        /// Handles the Click event of the btnNext control.
        /// Start Create USB process.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            //log metric for option selected
            MetricsController.LogItem("CreateRecoveryMedia", "Next", "Click", CreateRecoveryMediaBL.PageID.SelectUSBDrive.ToString());
            // Moves on only when the business logic accepts the chosen drive.
            if (_crmBL.Page032ClickNext())
            {
                NavigationService.GetNavigationService(this).Navigate(_nextPage);
            }
            // Runs whether or not navigation happened, so buttons match the current state.
            _crmBL.EnableButtons();
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //log metric for cancel pageID
            MetricsController.LogItem("CreateRecoveryMedia", "Cancel", "Click", CreateRecoveryMediaBL.PageID.SelectUSBDrive.ToString());
            // Shuts down the whole application after logging the cancel metric for this page.
            Application.Current.Shutdown();
        }
        #endregion
    }

}
