using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

using Microsoft.WindowsAPICodePack.Dialogs;

using MiteVelToolkit;

using MiteVelToolkit.Metrics;


using PELVOVANRecoveryMedia;

namespace MiteVel.CRM
{
    /// <summary>
    /// Select drive page class
    /// </summary>
    public partial class _031SelectDiscPage : Page
    {
        #region singleton
        /// <summary>
        /// singleton instance
        /// </summary>
        private static _031SelectDiscPage _instance = null;

        /// <summary>
        /// Guards lazy creation of the single disc page instance.
        /// </summary>
        private static readonly object singletonLock = new object();

        /// <summary>
        /// get instance
        /// </summary>
        /// <returns>page instance</returns>
        public static _031SelectDiscPage GetInstance()
        {
            // Check and create run under the lock so concurrent callers cannot build two pages.
            lock (singletonLock)
            {
                if (null == _instance)
                {
                    _instance = new _031SelectDiscPage();
                }
            }
            // The same instance is returned on every call, so state such as grdHDSpace visibility
            // persists between visits.
            return _instance;
        }
        #endregion

        /// <summary>
        /// common functions instance
        /// </summary>
        private readonly MiteVel.Utilities.VCUtilities.VCCommonFunc _vcCommonFunc = App._VCComm;

        /// <summary>
        /// view model instance
        /// </summary>
        private MiteVel.CRM.ViewModel._031SelectDiscPageViewModel _viewModel = MiteVel.CRM.ViewModel._031SelectDiscPageViewModel.GetInstance();

        /// <summary>
        /// next page related window instance
        /// </summary>
        private _041StartCreateDiscPage _nextPage = _041StartCreateDiscPage.GetInstance();

        /// <summary>
        /// create recovery media api wrapper instance
        /// </summary>
        private CreateRecoveryMediaBL _crmBL = CreateRecoveryMediaBL.GetInstance();


        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public _031SelectDiscPage()
        {
            // Must run first; the named controls used below are null until the XAML is loaded.
            InitializeComponent();

            btnNext.Content = _vcCommonFunc.ReadResourceValue("PELVOVANButtonResource", "nextButton");
            Title = _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "SelectDrivePage");
            // Next is forced visible here; whether it is enabled is left to EnableButtons.
            btnNext.Visibility = System.Windows.Visibility.Visible;
            // If the inline link cannot be built, the warning still shows as plain text without
            // the link.
            try
            {
                //US89987 set RoutedEventHandler
                TextBlockHelper.CreateInlineLink(
                        tbNotEnoughFreeSpace,
                        _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "NotEnoughFreeSpace"),
                        _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "MoreInformation"),
                        Hyperlink_Click);
            }
            catch (Exception)
            {
                // Fallback keeps the free space warning readable even when no hyperlink is
                // available.
                tbNotEnoughFreeSpace.Text = _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "NotEnoughFreeSpace");
            }

            // bind drive list
            lbOpticalDrive.ItemsSource = _viewModel.CollectionDrive;

            // The drive list gets its ItemsSource directly; other bindings resolve through this
            // DataContext.
            this.DataContext = _viewModel;


            // Subscribed on the shared business logic from a single page instance; each new page
            // built would add another subscription.
            _crmBL.OnSetBDDLImg += new CreateRecoveryMediaBL.FindBDDLImgHandler(this.SetBDDLImg);
            _crmBL.OnSetBDImg += new CreateRecoveryMediaBL.FindBDImgHandler(this.SetBDImg);
            _crmBL.OnSetDVDDLImg += new CreateRecoveryMediaBL.FindDVDDLImgHandler(this.SetDVDDLImg);
            _crmBL.OnSetDVDImg += new CreateRecoveryMediaBL.FindDVDImgHandler(this.SetDVDImg);
        }
        #endregion

        #region method
        /// <summary>
        /// Handles the Click event of the more information link and opens the help page
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private static void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // US67971 Open the PELVOVAN User Guide help page by input ResourceId
            AccFunctions accFunc = new AccFunctions();
            // Opens the help topic for this number through AccFunctions, separate from the help
            // button path.
            accFunc.ShowHelp(60204);
        }
        #endregion

        #region event handler

        /// <summary>
        /// Handles the Click event of the help button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Same shared help action as the other wizard pages.
            _crmBL.ClickHelp();
        }

        /// <summary>
        /// Handles the SelectionChanged event of the lbOpticalDrive control.
        /// Stores the selected drive and shows a warning when the local disk space is not enough.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void lbOpticalDrive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Read before the index check; it is null when nothing is selected, which the index
            // check below covers.
            var selectedDriveItem = lbOpticalDrive.SelectedItem as CreateRecoveryMediaBL.DriveDataItem;

            // valid selection must be found
            if (lbOpticalDrive.SelectedIndex != -1)
            {
                // The drive index goes to the API before the free space check, which takes the
                // same index.
                VCAgentInstance.CRMAPIInstance.SetDiscDriverIndex(lbOpticalDrive.SelectedIndex);
                // Kept on the view model so btnNext can read the media type of this drive.
                _viewModel.SelectedDriveItem = selectedDriveItem;
                // Filled by the API call but not used on this page; only the returned state
                // decides the warning.
                double freeSpace;
                // Only HDDState.Error shows the low disk space row; every other state hides it.
                var state = VCAgentInstance.CRMAPIInstance.JundgeIsEnoughHDDSpace(lbOpticalDrive.SelectedIndex, out freeSpace);
                // When the local disk space is not enough
                if (state == HDDState.Error)
                {
                    // Shows the warning row that is collapsed by default in XAML.
                    grdHDSpace.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Hides the row again when a later selection has enough space, since the page
                    // instance is reused.
                    grdHDSpace.Visibility = System.Windows.Visibility.Collapsed;
                }

            }

            // Runs even when the selection is cleared (index -1) so buttons follow the current
            // selection.
            _crmBL.EnableButtons();

        }
        /// <summary>
        /// Handles the Click event of the btnNext control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Assumes a drive has been selected; SelectedDriveItem is only set by the selection
            // handler.
            string mediatype = _viewModel.SelectedDriveItem.MediaType.ToString();
            //log metric for option selected
            MetricsController.LogItem("CreateRecoveryMedia", "Next", "Click_with_" + mediatype, CreateRecoveryMediaBL.PageID.SelectOpticalDrive.ToString());
            // Navigates only when the business logic accepts the step; buttons are refreshed
            // either way.
            if (_crmBL.Page031ClickNext())
            {
                NavigationService.GetNavigationService(this).Navigate(_nextPage);
            }
            // Runs after navigation too, so button state is also updated for the page just opened.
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
            MetricsController.LogItem("CreateRecoveryMedia", "Cancel", "Click", CreateRecoveryMediaBL.PageID.SelectOpticalDrive.ToString());
            // Metric is logged before shutdown so the cancel on this page is recorded.
            Application.Current.Shutdown();
        }



        /// <summary>
        /// Called through OnSetDVDImg; resourceKey must name an ImageSource resource reachable from
        /// this page, or FindResource throws.
        /// </summary>
        public void SetDVDImg(object resourceKey)
        {
            imgDVD.Source = (ImageSource)this.FindResource(resourceKey);
        }

        /// <summary>
        /// Called through OnSetDVDDLImg with the same resource key rule.
        /// </summary>
        public void SetDVDDLImg(object resourceKey)
        {
            imgDVDDL.Source = (ImageSource)this.FindResource(resourceKey);
        }

        /// <summary>
        /// Called through OnSetBDImg with the same resource key rule.
        /// </summary>
        public void SetBDImg(object resourceKey)
        {
            imgBD.Source = (ImageSource)this.FindResource(resourceKey);
        }

        /// <summary>
        /// Called through OnSetBDDLImg with the same resource key rule.
        /// </summary>
        public void SetBDDLImg(object resourceKey)
        {
            imgBDDL.Source = (ImageSource)this.FindResource(resourceKey);
        }
        #endregion

    }

}
