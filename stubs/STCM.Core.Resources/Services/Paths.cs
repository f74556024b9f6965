// Stand-in for the host program's core library STCM.Core.Resources: the host's folders.
using System;

namespace STCM.Core.Resources.Services
{
    /// <summary>
    /// Folders of the host program.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// Gets the folder the host program runs from.
        /// </summary>
        public static string AppDir => AppContext.BaseDirectory;
    }
}
