// Stand-in for the maker's toolkit class VCPathManager: the folders and files the programs read, under the
// program's own folder.
using System;

namespace MiteVel.Utilities
{
    public static class VCPathManager
    {
        /// <summary>
        /// The language folder, ending with a separator; the programs append the region folder (e.g. "en-US").
        /// </summary>
        public static string LangRegionFolderPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory + "Language\\"; }
        }

        /// <summary>
        /// The list of graphics adapters to draw in software for (kept encrypted, see Aes).
        /// </summary>
        public static string GraphicUpdateFilePath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory + "GraphicUpdate.dat"; }
        }
    }
}
