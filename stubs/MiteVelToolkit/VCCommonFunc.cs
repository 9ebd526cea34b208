// Stand-in for the maker's toolkit class VCCommonFunc: reads the program's texts from its language folder
// (<language folder>\<resource file>.txt, UTF-8, one key=value a line), keeps the program's settings in a
// small registry store, tells the region of the language folder and switches Windows autoplay off and back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace MiteVel.Utilities.VCUtilities
{
    public class VCCommonFunc
    {
        private const string SETTINGS_KEY = @"Software\MiteVel\Utilities";
        private const string AUTOPLAY_KEY = @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers";
        private const string AUTOPLAY_VALUE = "DisableAutoplay";

        private readonly Dictionary<string, Dictionary<string, string>> _resources = new Dictionary<string, Dictionary<string, string>>();

        public enum VCCGeo
        {
            Other,
            NorthAmerica
        }

        /// <summary>
        /// The flag the callers pass (always false) changes nothing here.
        /// </summary>
        public VCCommonFunc(string languagePath, bool flag)
        {
            LanguagePath = languagePath;
            Instance = this;
        }

        public static VCCommonFunc Instance { get; private set; }

        public string LanguagePath { get; private set; }

        /// <summary>
        /// The value of key in the resource file; empty when the file or the key is missing.
        /// </summary>
        public string ReadResourceValue(string resourceFile, string key)
        {
            lock (_resources)
            {
                Dictionary<string, string> values;
                if (!_resources.TryGetValue(resourceFile, out values))
                {
                    values = new Dictionary<string, string>();
                    string path = LanguagePath + "\\" + resourceFile + ".txt";
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                        {
                            int split = line.IndexOf('=');
                            if (split > 0)
                            {
                                values[line.Substring(0, split)] = line.Substring(split + 1);
                            }
                        }
                    }
                    _resources[resourceFile] = values;
                }
                string value;
                return values.TryGetValue(key, out value) ? value : string.Empty;
            }
        }

        /// <summary>
        /// North America when the language folder (e.g. "en-US") names the United States or Canada;
        /// a folder that names no region falls back to the system's region.
        /// </summary>
        public VCCGeo GetRegionEnumValue()
        {
            string folder = LanguagePath.TrimEnd('\\', '/');
            folder = folder.Substring(folder.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            RegionInfo region;
            try
            {
                region = new RegionInfo(folder);
            }
            catch (ArgumentException)
            {
                region = RegionInfo.CurrentRegion;
            }
            return region.TwoLetterISORegionName == "US" || region.TwoLetterISORegionName == "CA" ? VCCGeo.NorthAmerica : VCCGeo.Other;
        }

        /// <summary>
        /// disable true: keeps the current autoplay setting in previousValue (-1 when none is set) and switches
        /// autoplay off; false: puts previousValue back.
        /// </summary>
        public void DisableAutoplay(bool disable, ref int previousValue)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AUTOPLAY_KEY))
            {
                if (disable)
                {
                    previousValue = (int)key.GetValue(AUTOPLAY_VALUE, -1);
                    key.SetValue(AUTOPLAY_VALUE, 1, RegistryValueKind.DWord);
                }
                else if (previousValue == -1)
                {
                    key.DeleteValue(AUTOPLAY_VALUE, false);
                }
                else
                {
                    key.SetValue(AUTOPLAY_VALUE, previousValue, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// A setting of the programs; empty when it is not set.
        /// </summary>
        public static string GetRegistryValue(string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SETTINGS_KEY))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value == null ? string.Empty : value.ToString();
            }
        }

        public static bool SetRegistryValue(string valueName, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS_KEY))
            {
                key.SetValue(valueName, value);
            }
            return true;
        }
    }
}
