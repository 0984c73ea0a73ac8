/*
 * Code-behind for a XAML user control; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace PrivoDor.CustomControls
{
    public partial class DialogWithNoHeaderForAddCredView : UserControl
    {
        public DialogWithNoHeaderForAddCredView()
        {
            InitializeComponent();
        }
    }
}
