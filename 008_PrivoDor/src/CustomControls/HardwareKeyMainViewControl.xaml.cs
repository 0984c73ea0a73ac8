/*
 * Code-behind for the hardware key main view that adjusts layout for the current culture whenever
 * its bound text block becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ModernWpf;
using System.Windows.Controls.Primitives;
using PrivoDor.Core.Models;
using ModernWpf.Controls;
using System.Windows.Markup;
using System.Globalization;

namespace PrivoDor.CustomControls
{
    /// <summary>
    /// Interaction logic for HardwareKeyMainViewControl.xaml
    /// </summary>
    public partial class HardwareKeyMainViewControl : UserControl
    {
        public HardwareKeyMainViewControl()
        {
            InitializeComponent();
        }

        private void CustomTextBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Acts only when visibility turns true; any exception raised in the handler is
                // caught and ignored.
                if (e.NewValue != null)
                {
                    if ((bool)e.NewValue)
                    {
                        CultureInfo culture = CultureInfo.CurrentCulture;
                        // Only the exact culture name fr-FR gets a label width of 200 and a
                        // 20-unit top margin on the OTP credential content; others, fr-CA
                        // included, get width 100 and keep their margin.
                        if (culture != null && culture.Name.Equals("fr-FR"))
                        {
                            this.FidoPinStatusLabel.MaxWidth = 200;
                            this.OtpCredentialStatusContent.Margin = new Thickness(0, 20, 0, 0);
                        }
                        else
                        {
                            this.FidoPinStatusLabel.MaxWidth = 100;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
            }
        }
    }
}
