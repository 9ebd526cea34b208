// Stand-in for the maker's toolkit class SystemInformationWrapper: the computer's model name, as the
// firmware reports it to Windows (HKLM\HARDWARE\DESCRIPTION\System\BIOS\SystemProductName).
using Microsoft.Win32;

namespace MiteVel.Utilities.KeyUtilities
{
    public class SystemInformationWrapper
    {
        private static readonly SystemInformationWrapper _instance = new SystemInformationWrapper();

        public static SystemInformationWrapper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// false, leaving modelName as it was, when the model name is not known.
        /// </summary>
        public bool GetModelName(ref string modelName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
            {
                string model = key == null ? null : key.GetValue("SystemProductName") as string;
                if (string.IsNullOrEmpty(model))
                {
                    return false;
                }
                modelName = model;
                return true;
            }
        }
    }
}
