/*
 * Builds the page shown before recovery media is written to a USB drive, mirroring the disc page
 * with USB message texts and its own view model. The constructor loads the title, messages and
 * button label from resource tables, sets the region-based default on the view model and binds to
 * it. Help and Next go through the shared business object. Next and Cancel each log a metrics
 * click tagged StartCreateUSB, and Cancel then shuts the application down.
 */
using System.Windows;
using System.Windows.Controls;
using MiteVelToolkit.Metrics;

namespace MiteVel.CRM
{
    /// <summary>
    /// Interaction logic for StartCreateUFDPage.xaml
    /// </summary>
    public partial class _042StartCreateUFDPage : Page
    {
        private static _042StartCreateUFDPage _instance = null;
        private static readonly object singletonLock = new object();
        /// <summary>
        /// 単一インスタンス取得メソッド
        /// </summary>
        public static _042StartCreateUFDPage GetInstance()
        {
            lock (singletonLock)
            {
                // Checked under singletonLock so only one page is ever created through
                // GetInstance.
                if (null == _instance)
                {
                    _instance = new _042StartCreateUFDPage
                        ();
                }
                return _instance;
            }

        }
        readonly MiteVel.Utilities.VCUtilities.VCCommonFunc _vcCommonFunc = App._VCComm;

        private CreateRecoveryMediaBL _crmBL = CreateRecoveryMediaBL.GetInstance();
        /// <summary>
        /// Singleton view model, so VerifyChecked set here is seen by any other holder of it.
        /// </summary>
        private MiteVel.CRM.ViewModel._042StartCreateUSBPageViewModel _viewModel = MiteVel.CRM.ViewModel._042StartCreateUSBPageViewModel.GetInstance();

        /// <summary>
        /// constructor.
        /// </summary>
        public _042StartCreateUFDPage()
        {
            InitializeComponent();
            Title = _vcCommonFunc.ReadResourceValue("PELVOVANTextResource", "StartCreateUSBPage");
            // Verify Checkbox is default checked when buyside region is not North America,else, it will be unchecked
            _viewModel.VerifyChecked = (int)MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.GetRegionEnumValue() != (int)MiteVel.Utilities.VCUtilities.VCCommonFunc.VCCGeo.NorthAmerica;
            tbStartCRD1.Text = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "USBDriveCreateMsg1");
            tbStartCRD2.Text = _vcCommonFunc.ReadResourceValue("PELVOVANResource", "USBDriveCreateMsg2");
            // The label comes from the same button resource key the disc page uses.
            btnNext.Content = _vcCommonFunc.ReadResourceValue("PELVOVANButtonResource", "CreateDVDBtn");
            // The view model is bound only after VerifyChecked has been assigned above.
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
            MetricsController.LogItem("CreateRecoveryMedia", "Next", "Click", CreateRecoveryMediaBL.PageID.StartCreateUSB.ToString());
            // Burning is started by the shared business object once the click has been logged.
            _crmBL.StartBurningProcess();
        }

        /// <summary>
        /// Cancel button click
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //Log Metrics
            MetricsController.LogItem("CreateRecoveryMedia", "Cancel", "Click", CreateRecoveryMediaBL.PageID.StartCreateUSB.ToString());
            // Cancel closes the whole application, not just this page.
            Application.Current.Shutdown();
        }
    }
}
