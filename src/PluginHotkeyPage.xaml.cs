using System.Windows.Controls;

namespace FileCopyExec_V2_Plugin
{
    public partial class PluginHotkeyPage : UserControl
    {
        public PluginHotkeyPage()
        {
            InitializeComponent();
        }
    }
}
