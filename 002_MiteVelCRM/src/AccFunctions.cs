/*
 * Groups helpers used around recovery-media creation: culture selection, screensaver and standby
 * control, software rendering, and opening the help file. GetCurrentCulture reads the user's
 * registry Geo Nation value and uses "en-CA" when it equals "39", otherwise the current UI
 * culture. renderWithSoftware switches a window to software-only rendering when the server value
 * asks for it, or when no server value is given and a video controller matches an id from the
 * encrypted graphics update list. ShowHelp opens the language-specific CHM file, jumping to a
 * topic only for indexes in the fixed list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;//add reference System.Drawing, System.windows.forms
using System.Windows.Forms;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;
using System.Xml;

namespace MiteVel.CRM
{
    class AccFunctions
    {
        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern bool SystemParametersInfo(int uAction, bool uParam, int lpvParam, int fuWinIni);
        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern bool SystemParametersInfo(int uAction, int uParam, bool lpvParam, int fuWinIni);

        /// <summary>
        /// Win32 SystemParametersInfo action codes; only the set code is used, with uParam choosing
        /// whether the screensaver is active.
        /// </summary>
        const int SPI_SETSCREENSAVEACTIVE = 17;
        const int SPI_GETSCREENSAVEACTIVE = 16;
        
        public string GetCurrentCulture()
        {
            string geoId = GetGeoID();          
            string culture = CultureInfo.CurrentUICulture.ToString();
            // Example: Nation "39" gives "en-CA"; any other value, including the empty string
            // returned on failure, leaves the UI culture as is.
            if (geoId == "39")
            {
                culture = "en-CA";
            }
            return culture;
        }

        private string GetGeoID()
        {
            string strGeoId = string.Empty;

            try
            {
                // Opened read-only; any exception while reading is swallowed and the method
                // returns an empty string.
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo", false);
                if (regKey != null)
                {
                    strGeoId = (string)regKey.GetValue("Nation");
                }
                regKey.Close();
            }
            catch
            {
                
            }
            return strGeoId;
        }

        /// <summary>
        /// Disable or enable screensaver when burning progress.
        /// </summary>
        public void disableScreensaver(bool OnorOff)
        {
            // True turns the screensaver off and false turns it back on, so the argument means
            // "disable".
            if(OnorOff)
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, false, 0, 0);
            else
                SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, true, 0, 0);
        }

        /// <summary>
        /// Disable or enable Standby and Hibernation when burning progress.
        /// </summary>
        public void disableStandbyHibernate(bool OnorOff)
        {
            // Standby and hibernation handling is delegated to the utility object held in
            // _accFunc.
            _accFunc.disableStandbyHibernate(OnorOff);
        }

        /// <summary>
        /// Render current window with SoftwareOnly if the machine's graphic card is online update VGA.
        /// </summary>
        public bool renderWithSoftware(object thisObj,object judgementValue)
        {            
            // The return value is true when software rendering was asked for or a listed graphics
            // device was found, even if applying it then fails; a failure before that gives false.
            bool ret = false;

            //this function need to be control by server, if server give message to disable it,
            //skip this function.
            if (judgementValue!=null)
            {
                // A server value of false turns the feature off outright, with no device check and
                // no rendering change.
                if (!(bool)judgementValue)
                    return ret;

                // A server value of true forces software rendering and skips the graphics list
                // check below.
                if ((bool)judgementValue)
                    ret = true;
            }
            
            try
            {
                if (!ret)
                {
                    //function to check user machine's VGA
                    //before rendering with software, need to check user maschine's VGA first                
                    string graphicFilePath = VCPathManager.GraphicUpdateFilePath;
                    List<string> idList = new List<string>();
                    string fileContent = string.Empty;
                    //if there is no graphic update list, do not render with software.
                    if (!File.Exists(graphicFilePath))
                        return ret;
                    else
                    {
                        // The list file is stored encrypted; an empty result leaves idList empty,
                        // so no device can match.
                        fileContent = Aes.GetDecryptedContent(graphicFilePath);
                        if (!string.IsNullOrEmpty(fileContent))
                        {
                            XmlDocument graphicXml = new XmlDocument();
                            graphicXml.LoadXml(fileContent);

                            // Every id element anywhere in the document is collected, whatever its
                            // parent.
                            XmlNodeList graphicNodeList = graphicXml.GetElementsByTagName("id");
                            foreach (XmlNode graphicNode in graphicNodeList)
                            {
                                idList.Add(graphicNode.InnerText);
                            }
                        }

                        // The video controller query runs once per listed id, so its cost grows
                        // with the list length.
                        foreach (string id in idList)
                        {
                            System.Management.ManagementScope scope = new ManagementScope(@"\\.\root\cimv2");
                            ObjectQuery query = new ObjectQuery("select PNPDeviceID from win32_videocontroller");
                            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                            using (ManagementObjectCollection queryResults = searcher.Get())
                            {
                                foreach (ManagementObject record in queryResults)
                                {
                                    // Substring match: an id "1234" matches any PNPDeviceID that
                                    // contains "1234". A match sets ret but does not stop the
                                    // loops.
                                    if (record["PNPDeviceID"].ToString().Contains(id))
                                        ret = true;
                                    record.Dispose();
                                }
                            }
                        }
                    }
                }                

                if (ret)
                { 
                    // thisObj must be a Visual shown in a window. Any failure here is caught
                    // below, but ret stays true.
                    var hwndSource = PresentationSource.FromVisual((Visual)thisObj) as HwndSource;
                    var hwndTarget = hwndSource.CompositionTarget;

                    // Applies only to the HwndTarget of the window holding thisObj, not to other
                    // windows.
                    hwndTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }


        /// <summary>
        /// Show help with specified HelpIndex.
        /// </summary>
        public bool ShowHelp(int helpIndex)
        {
            bool showResult = false;           
            string strPath = App._VCComm.LanguagePath;
            // Returns false without showing anything when the language folder or MiteVel.chm is
            // missing.
            if (Directory.Exists(strPath))
            {
                string strChmFilePath = System.IO.Path.Combine(strPath, "MiteVel.chm");

                if (File.Exists(strChmFilePath))
                {
                    // Example: -1 or 12345 (not in _helpIndex) opens the help home page; 20100 is
                    // listed and opens topic "20100".
                    if (-1==helpIndex || !validHelpIndex(helpIndex))
                    {
                        //launch default help homepage
                        System.Windows.Forms.Help.ShowHelp(null, strChmFilePath);
                        showResult = true;
                    }
                    else
                    {//launch help sections
                        // The topic id is passed as the decimal string of the index.
                        string helpIndexString = Convert.ToString(helpIndex);
                        System.Windows.Forms.Help.ShowHelp(null, strChmFilePath, HelpNavigator.TopicId, helpIndexString);
                        showResult = true;
                    }
                }
            }

            return showResult;
        }

        private bool validHelpIndex(int index)
        {
            // Linear search over _helpIndex; an index is valid only if it appears exactly in the
            // list.
            return _helpIndex.Exists(m => m == index);
        }

        /// <summary>
        /// Created with each AccFunctions instance and used by disableStandbyHibernate.
        /// </summary>
        MiteVel.Utilities.VCUtilities.AccFunction _accFunc = new MiteVel.Utilities.VCUtilities.AccFunction();
        /// <summary>
        /// Topic ids accepted by ShowHelp. Order does not matter, since lookup checks every entry.
        /// </summary>
        private readonly List<int> _helpIndex = new List<int>(){10000,10100,10101,10102,20000,20100,20200,20300,20400,50000,
            50100,50200,50300,60000,60100,60200,60300,60101,60201,60202,60203,60204,60205,20201,20202,20203,20204,20206,20207,
            20208,20209,20210,20211,20212,20213,20214,20216,20217,20218,20219,20220,20301,20302,20303,20304,20305,20401,20402,
            20403,20404,20405,20406,20407,20408,20205,50400,60206,30000,30100,30200,30300,10201,10202,10203,10204,10205,10206,
            10209,10200,10210,10211,10212,70000,60400,60401,60402,60403,20221,20222,20223,10213,70100,70200,70300,30400};
    }
}
