// Stand-in for the host program's core library STCM.Core.Resources: the mark of a plug-in class.
using System;

namespace STCM.Core.Resources.Services
{
    /// <summary>
    /// Marks the class that the host creates from a plug-in's assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class STCM_PluginAttribute : Attribute
    {
    }
}
