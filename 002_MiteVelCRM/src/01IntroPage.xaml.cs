/*
 * Intro page of a recovery-media wizard: the constructor fills the title, button and texts from
 * resource entries and binds a shared view model. Next logs a metric, asks the shared
 * business-logic object which page follows, navigates to that page's shared instance, then calls
 * EnableButtons. Cancel logs and ends the application. The page itself is reached through a lazily
 * created, lock-guarded single instance.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using MiteVel.Utilities.VCUtilities;
using MiteVelToolkit.Metrics;



namespace MiteVel.CRM
{
    /// <summary>
    /// Interaction logic for _01IntroPage.xaml
    /// </summary>
    public partial class _01IntroPage : Page
    {

        /// <summary>
        /// Field initializers run before this body, so the view model, business logic and both
        /// follow-on page instances already exist when the controls are filled.
        /// </summary>
        public _01IntroPage(): base()
        {
            InitializeComponent();

            this.Title = _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "IntroPage");
            this.btnNext.Content = _vcCommonFunc.ReadResourceValue("PELVOVANButtonResource", "nextButton");
            this.tbACStatus.Text = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "ACPowerInfo");
            // The header joins two resource entries with one space between them.
            this.tbIntroHeader.Text = _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "CRDIntroHeader") + " " + App._VCComm.ReadResourceValue("PELVOVANTextResource", "CRDIntroHeader2");
            this.DataContext = this._viewModel;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            MetricsController.LogItem("CreateRecoveryMedia", "Next", "Click", CreateRecoveryMediaBL.PageID.Intro.ToString());
            
            CreateRecoveryMediaBL.PageID nextPage = this._crmBL.Page01ClickNext();

            // If the business logic returns any other page, no navigation happens, but
            // EnableButtons is still called below.
            if (CreateRecoveryMediaBL.PageID.SelectMedia == nextPage)
            {
                this.NavigationService.Navigate(_selectMediaPage);
            }
            else if (CreateRecoveryMediaBL.PageID.SelectOpticalDrive == nextPage)
            {
                this.NavigationService.Navigate(_selectDiscPage);
            }

            this._crmBL.EnableButtons(null);
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MetricsController.LogItem("CreateRecoveryMedia", "Cancel", "Click", CreateRecoveryMediaBL.PageID.Intro.ToString());
            // Shuts down the whole application, not just this page.
            Application.Current.Shutdown();
        }



        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            this._crmBL.ClickHelp();
        }


        #region "Singletone"

        private static _01IntroPage _instance = null;
        private static readonly object singletonLock = new object();

        public static _01IntroPage GetInstance()
        {
            // The lock stops two threads from each creating a page when both see a null instance
            // at the same time.
            lock (singletonLock)
            {
                if (null == _instance)
                {
                    _instance = new _01IntroPage();
                }
            }

            return _instance;
        }

        #endregion
        #region variables
        private readonly MiteVel.Utilities.VCUtilities.VCCommonFunc _vcCommonFunc = App._VCComm;
        private ViewModel._01IntroPageViewModel _viewModel = ViewModel._01IntroPageViewModel.GetInstance();

        private CreateRecoveryMediaBL _crmBL = CreateRecoveryMediaBL.GetInstance();

        private _02SelectMediaPage _selectMediaPage = _02SelectMediaPage.GetInstance();
        private _031SelectDiscPage _selectDiscPage = _031SelectDiscPage.GetInstance();

        #endregion


    }
}
