/*
 * Builds the page shown before recovery media is written to an optical disc. The constructor fills
 * the title, two message blocks and the Next label from resource tables, then binds to a shared
 * view model. Help and Next are handed to the shared recovery-media business object. Next and
 * Cancel each log a metrics click tagged with the StartCreateDisc page ID before acting, and
 * Cancel ends the whole application.
 */
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.Metrics;

namespace MiteVel.CRM
{
    /// <summary>
    /// Interaction logic for StartCreateDiscPage.xaml
    /// </summary>
    public partial class _041StartCreateDiscPage : Page
    {
        /// <summary>
        /// Cached page handed out by GetInstance; it is created on the first call and kept for the
        /// rest of the process.
        /// </summary>
        private static _041StartCreateDiscPage _instance = null;
        private static readonly object singletonLock = new object();
        /// <summary>
        /// 単一インスタンス取得メソッド
        /// </summary>
        public static _041StartCreateDiscPage GetInstance()
        {
            lock (singletonLock)
            {
                // The null check runs inside the lock, so two threads calling GetInstance at the
                // same moment still get one page.
                if (null == _instance)
                {
                    _instance = new _041StartCreateDiscPage
                        ();
                }
                return _instance;
            }

        }
        readonly MiteVel.Utilities.VCUtilities.VCCommonFunc _vcCommonFunc = App._VCComm;

        /// <summary>
        /// Both objects come from their own GetInstance calls, so this page shares them rather than
        /// owning them.
        /// </summary>
        private CreateRecoveryMediaBL _crmBL = CreateRecoveryMediaBL.GetInstance();
        private MiteVel.CRM.ViewModel._041StartCreateDiscPageViewModel _viewModel = MiteVel.CRM.ViewModel._041StartCreateDiscPageViewModel.GetInstance();

        /// <summary>
        /// constructor.
        /// </summary>
        public _041StartCreateDiscPage()
        {
            InitializeComponent();
            this.Title = _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "StartCreateDiscPage");
            // Verify Checkbox is default checked when buyside region is not North America,else, it will be unchecked
            _viewModel.VerifyChecked = (int)MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.GetRegionEnumValue() != (int)MiteVel.Utilities.VCUtilities.VCCommonFunc.VCCGeo.NorthAmerica;
            tbStartCRD1.Text = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "OpticalDriveCreateMsg1");
            tbStartCRD2.Text = _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "PrepareMediaWarning");
            btnNext.Content = _vcCommonFunc.ReadResourceValue("PELVOVANButtonResource", "CreateDVDBtn");
            // Each construction overwrites VerifyChecked on the shared view model before the page
            // binds to it.
            DataContext = _viewModel;
        }


        void btnHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _crmBL.ClickHelp();
        }        

        /// <summary>
        /// btnNext Button Event
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            //Log Metrics
            MetricsController.LogItem("CreateRecoveryMedia", "Next", "Click", CreateRecoveryMediaBL.PageID.StartCreateDisc.ToString());
            // The metrics entry is written first, so the click is recorded even if
            // StartBurningProcess throws.
            _crmBL.StartBurningProcess();
        }       

        /// <summary>
        /// Cancel button click
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //Log Metrics
            MetricsController.LogItem("CreateRecoveryMedia", "Cancel", "Click", CreateRecoveryMediaBL.PageID.StartCreateDisc.ToString());
            Application.Current.Shutdown();
        }	
    }
}
