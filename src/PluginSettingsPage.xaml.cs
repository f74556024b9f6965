using System.Windows.Controls;

namespace FileCopyExec_V2_Plugin
{
    public partial class PluginSettingsPage : UserControl
    {
        public PluginSettingsPage()
        {
            InitializeComponent();
        }
    }
}
