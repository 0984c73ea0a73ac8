/*
 * Code-behind for a WPF user control whose content and behavior are defined in its XAML; the
 * constructor only calls InitializeComponent to build it.
 */
using ModernWpf.Controls;
using PrivoDor.Core;
using PrivoDor.Core.Singleton_Instances;
using System.Windows;
using System.Windows.Controls;

namespace PrivoDor.CustomControls.DialogServices
{
    /// <summary>
    /// Interaction logic for AllowOnlySoftTokenWarningInMain.xaml
    /// </summary>
    public partial class AllowOnlySoftTokenWarningInMain : UserControl
    {
        public AllowOnlySoftTokenWarningInMain()
        {
            InitializeComponent();
        }
    }
}
