/*
 * Code-behind for a user control whose content and behavior live entirely in its XAML; the
 * constructor only loads that markup.
 */
using PrivoDor.Core.Models;
using System.Windows;
using System.Windows.Controls;
using ModernWpf;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for BorderControlDuringManageKey.xaml
    /// </summary>
    public partial class BorderControlDuringManageKey : UserControl
    {
        public BorderControlDuringManageKey()
        {
            this.InitializeComponent();
        }
    }
}
