/*
 * Decides whether a WPF window should render in software and opens the compiled help file.
 * renderWithSoftware takes a cached true/false/null choice. On null it checks whether any
 * installed video controller's PNP device ID contains an ID listed in an encrypted XML file. It
 * switches the window to software rendering when the answer is true and returns that answer so
 * callers can cache it. ShowHelp opens the .chm file from the current language folder, jumping to
 * a topic only when the ID is in the fixed list of allowed topic IDs.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using MiteVelToolkit.Metrics;
using System.Windows;
using System.Collections.Generic;
using System.Management;
using MiteVel.Utilities;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml;
namespace VCREAD
{
    public class AccFunctions
    {
        /// <summary>
        /// Topic IDs that ShowHelp will navigate to directly; any other ID opens the help file at
        /// its default page. The lookup is a linear search, so order does not matter.
        /// </summary>
        readonly List<int> _helpIndex = new List<int>()
        {
            10000, 10100, 10101, 10102, 20000, 20100, 20200, 20300, 20400, 50000,
            50100, 50200, 50300, 60000, 60100, 60200, 60300, 60101, 60201, 60202,
            60203, 60204, 60205, 20201, 20202, 20203, 20204, 20206, 20207, 20208,
            20209, 20210, 20211, 20212, 20213, 20214, 20216, 20217, 20218, 20219,
            20220, 20301, 20302, 20303, 20304, 20305, 20401, 20402, 20403, 20404,
            20405, 20406, 20407, 20408, 20205, 50400, 60206, 30000, 30100, 30200,
            30300, 10201, 10202, 10203, 10204, 10205, 10206, 10209, 10200, 10210,
            10211, 10212, 70000, 60400, 60401, 60402, 60403, 20221, 20222, 20223,
            10213, 70100, 70200, 70300, 30400
        };

        #region DLLImport

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hPos, int x, int y, int cx, int cy, uint nflags);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        #endregion

        /// <summary>
        /// judgementValue is a previously cached result: null means not yet decided, false returns
        /// false at once, and true skips the device check and applies software rendering.
        /// </summary>
        public bool renderWithSoftware(object thisObj, object judgementValue)
        {
            bool renderWithSW = false;

            if (judgementValue != null)
            {
                if (!(bool)judgementValue)
                {
                    return renderWithSW;
                }
                else
                {
                    if ((bool)judgementValue)
                    {
                        renderWithSW = true;
                    }
                }
            }
            try
            {
                // Only reached with the flag still false when judgementValue was null, so the
                // device scan runs only while no cached answer exists.
                if (!renderWithSW)
                {
                    String graphUpdateXmlFile = VCPathManager.GraphicUpdateFilePath;
                    List<String> idList = new List<string>();
                    String sReadContent = String.Empty;
                    if (File.Exists(graphUpdateXmlFile))
                    {
                        sReadContent = Aes.GetDecryptedContent(graphUpdateXmlFile);
                    }
                    else
                    {
                        // With no ID file there is nothing to match, so hardware rendering stays
                        // in effect and false is returned.
                        return renderWithSW;
                    }
                    // An empty decrypted result leaves idList empty, so the loop below does
                    // nothing and the method returns false.
                    if (!String.IsNullOrEmpty(sReadContent))
                    {
                        XmlDocument doc = new XmlDocument();
                        // A null resolver stops the parser from fetching external DTDs or entities
                        // referenced by the decrypted XML.
                        doc.XmlResolver = null;
                        doc.LoadXml(sReadContent);
                        // Every id element at any depth is collected, regardless of its parent
                        // element.
                        XmlNodeList nodelist = doc.GetElementsByTagName("id");
                        foreach (XmlNode xn in nodelist)
                        {
                            idList.Add(xn.InnerText.ToString());
                        }
                    }

                    foreach (String id in idList)
                    {
                        System.Management.ManagementScope theScope = new ManagementScope(@"\\.\root\cimv2");

                        ObjectQuery theQuery = new ObjectQuery("select PNPDeviceID from win32_videocontroller");

                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(theScope, theQuery))
                        using (ManagementObjectCollection theCollection = searcher.Get())
                        {
                            foreach (ManagementObject mo in theCollection)
                            {
                                // Matching is a substring test. For example, an ID of "ABC"
                                // matches a device ID of "PCI\VEN_ABC&DEV_1", and a single match
                                // among all controllers and IDs is enough.
                                if (mo["PNPDeviceID"].ToString().Contains(id))
                                {
                                    renderWithSW = true;
                                }
                                mo.Dispose();
                            }
                        }
                    }
                }

                if (renderWithSW)
                {
                    // Software mode is set on the window's own HwndTarget, so it affects only the
                    // window passed as thisObj.
                    var vsource =  PresentationSource.FromVisual(thisObj as Visual) as HwndSource;
                    HwndTarget htarget = vsource.CompositionTarget;
                    htarget.RenderMode = RenderMode.SoftwareOnly;
                }
            }
            catch (System.Exception)
            {

            }
            // Any exception in the block above is swallowed, and the flag is returned as far as it
            // had been set when the exception occurred.
            return renderWithSW;
        }


        #region Help Function

        public bool ShowREADHelpByPressF1()
        {
            bool bRet = false;
            try
            {
                // Records the F1 press with the metrics service before the help window opens.
                MetricsController.LogItem("READ", "Help",
                    "KeyF1", null);
                // Opens a fixed topic that is in _helpIndex, so the help file navigates straight
                // to it.
                bRet = ShowHelp(60206);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
            return bRet;
        }

        #region Help
        /// <summary>
        /// Returns true only when the language folder and MiteVel.chm both exist. Passing -1 or an
        /// unlisted ID opens the file at its default page.
        /// </summary>
        public bool ShowHelp(int helpIndex)
        {
            bool retVal = false;
            // Depends on App._VCComm, which the App constructor creates before any window exists.
            string chmFolderPath = App._VCComm.LanguagePath;

            if (Directory.Exists(chmFolderPath))
            {
                String sFilename = Path.Combine(chmFolderPath, "MiteVel.chm");
                //Call Help chm file

                if (File.Exists(sFilename))
                {
                    // The -1 check short-circuits, so the list lookup runs only for other IDs.
                    if (-1 == helpIndex || !validHelpIndex(helpIndex))
                    {
                        System.Windows.Forms.Help.ShowHelp(null, sFilename);
                        retVal = true;
                    }
                    else
                    {
                        string strID = Convert.ToString(helpIndex);
                        // The topic ID is passed as its decimal string, for example 60206 becomes
                        // "60206".
                        System.Windows.Forms.Help.ShowHelp(null, sFilename, System.Windows.Forms.HelpNavigator.TopicId, strID);
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        private bool validHelpIndex(int index)
        {
            return _helpIndex.Exists(m => (m == index));
        }
        #endregion
        #endregion
    }
}
