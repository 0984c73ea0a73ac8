/*
 * Initializes its XAML content and then closes itself straight away in its own constructor.
 */
using MvvmCross.Platforms.Wpf.Views;
using System.Windows;

namespace PrivoDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MvxWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            this.Close();
        }
    }
}
