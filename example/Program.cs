using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using STCM.Core.Resources.Services;

namespace ExampleHost
{
    /// <summary>
    /// Does the host program's part: loads the plug-in and shows it in a window.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Creates the class marked [STCM_Plugin], initializes it and shows its control until the window closes.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            // The plug-in is created once the dispatcher runs, as in the host, so that its awaits come back to it.
            application.Startup += (_, _) =>
            {
                var pluginType = Assembly.Load("FileCopyExec_V2_Plugin").GetTypes()
                    .Single(type => type.GetCustomAttribute<STCM_PluginAttribute>() is not null);
                var plugin = (PluginBase)Activator.CreateInstance(pluginType)!;
                plugin.Initialize();

                var window = new Window
                {
                    Title = plugin.TabName,
                    Width = 900,
                    Height = 600,
                    Content = plugin.GetExtensionControl(),
                };
                window.Closed += (_, _) => plugin.Cleanup();
                window.Show();
            };
            application.Run();
        }
    }
}
