// Stand-in for the maker's shared style loader LoadResources. The maker's style and picture dictionaries
// (normal and high contrast) are not part of this project, so there is nothing to merge: the programs'
// own XAML carries the few resources their pages look up. The mode asked for is written to the trace.
using System.Diagnostics;

namespace MiteVel.Common.Framework
{
    public static class LoadResources
    {
        public enum Mode
        {
            NormalContrast,
            Color
        }

        public static void LoadNormalOrHighContrastResources(Mode mode)
        {
            Trace.WriteLine("LoadResources: " + mode);
        }
    }
}
