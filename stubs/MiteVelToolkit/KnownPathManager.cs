// Stand-in for the maker's toolkit class KnownPathManager: the system folders it is asked for.
using System;

namespace MiteVelRecoveryToolkit.KnownPath
{
    public class KnownPathManager
    {
        public enum PathEnum
        {
            APP_DATA,
            ProgramFilesX86
        }

        public string GetKnownPath(PathEnum path)
        {
            return Environment.GetFolderPath(path == PathEnum.APP_DATA
                ? Environment.SpecialFolder.ApplicationData
                : Environment.SpecialFolder.ProgramFilesX86);
        }
    }
}
