// Stand-in for the disc and USB recovery-media library (optical recorders, USB drives): the recovery image
// that the library reads. Here it is the folder named by the environment variable RECOVERY_MEDIA_IMAGE, and
// the recovery size is the total size of its files.
using System;
using System.IO;

namespace PELVOVANRecoveryMedia
{
    internal static class RecoveryImage
    {
        public static string Folder
        {
            get { return Environment.GetEnvironmentVariable("RECOVERY_MEDIA_IMAGE") ?? string.Empty; }
        }

        public static bool GetSize(out ulong size)
        {
            size = 0;
            if (!Directory.Exists(Folder))
            {
                return false;
            }
            foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                size += (ulong)new FileInfo(file).Length;
            }
            return true;
        }
    }
}
