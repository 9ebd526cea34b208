// Stand-in for the disc and USB recovery-media library (optical recorders, USB drives): the devices and the
// power line it sees. Here they come from environment variables: RECOVERY_MEDIA_RECORDERS and
// RECOVERY_MEDIA_USB_DRIVES list folders (separated by the path separator, ';' on Windows) that stand for
// the optical recorders and the USB drives, of which those that exist are attached; RECOVERY_MEDIA_AC_POWER
// ("0" or "false": on battery) tells whether the computer runs on AC power, which it does by default.
using System;
using System.Collections;
using System.IO;

namespace PELVOVANRecoveryMedia
{
    internal static class Devices
    {
        public static ArrayList Folders(string variable)
        {
            ArrayList folders = new ArrayList();
            string setting = Environment.GetEnvironmentVariable(variable) ?? string.Empty;
            foreach (string folder in setting.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Directory.Exists(folder))
                {
                    folders.Add(folder);
                }
            }
            return folders;
        }

        public static bool IsACPowerOn
        {
            get
            {
                string setting = Environment.GetEnvironmentVariable("RECOVERY_MEDIA_AC_POWER");
                return setting != "0" && !string.Equals(setting, "false", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static bool SameList(ArrayList a, ArrayList b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }
            for (int i = 0; i < a.Count; i++)
            {
                if (!Equals(a[i], b[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
