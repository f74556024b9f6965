// Stand-in for the host program's core library STCM.Core.Resources: the base class of a plug-in.
using System.Windows.Controls;

namespace STCM.Core.Resources.Services
{
    /// <summary>
    /// Base of the control that the host loads from a plug-in and shows in its own tab.
    /// </summary>
    public abstract class PluginBase : UserControl
    {
        /// <summary>
        /// Gets the plug-in's name.
        /// </summary>
        public new abstract string Name { get; }

        /// <summary>
        /// Gets the title of the host's tab that shows the plug-in.
        /// </summary>
        public abstract string TabName { get; }

        /// <summary>
        /// Gets the plug-in's author.
        /// </summary>
        public abstract string Author { get; }

        /// <summary>
        /// Gets what the plug-in does.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Gets the plug-in's version.
        /// </summary>
        public abstract string Version { get; }

        /// <summary>
        /// Gets the control that the host shows.
        /// </summary>
        public abstract UserControl GetExtensionControl();

        /// <summary>
        /// Called by the host once it has created the plug-in, before showing it.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Called by the host when the plug-in is closed.
        /// </summary>
        public virtual void Cleanup()
        {
        }
    }
}
