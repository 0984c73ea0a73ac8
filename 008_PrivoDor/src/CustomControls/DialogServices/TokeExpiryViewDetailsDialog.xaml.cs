/*
 * Code-behind for a WPF dialog that sets the text alignment of its expiry description each time
 * that text becomes visible. The alignment is chosen from the current culture: left-aligned for
 * German-named cultures, centered for all others.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PrivoDor.CustomControls.DialogServices
{
    /// <summary>
    /// Interaction logic for TokeExpiryViewDetailsDialog.xaml
    /// </summary>
    public partial class TokeExpiryViewDetailsDialog : UserControl
    {
        public TokeExpiryViewDetailsDialog()
        {
            InitializeComponent();
        }

        private void TokenExpirationDescription_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;

            if (isVisible == true)
            {
                // Any exception is caught and ignored, which leaves the alignment as it was.
                try
                {
                    var tempCultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                    // This is a substring test on the culture name, so names such as de-DE or
                    // de-AT select left alignment.
                    if (tempCultureInfo != null && tempCultureInfo.Name.Contains("de"))
                    {
                        TokenExpirationDescription.TextAlignment = System.Windows.TextAlignment.Left;
                    }
                    else
                    {
                        TokenExpirationDescription.TextAlignment = System.Windows.TextAlignment.Center;
                    }
                }
                catch (Exception e1)
                {
                }
            }
        }
    }
}
