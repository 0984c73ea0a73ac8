/*
 * Code-behind for a WPF dialog that, each time it becomes visible, sizes the maximum height of its
 * scroll area from a window height stored on a shared singleton. The constructor subscribes the
 * handler, so the height is recomputed on every show.
 */
using System.Windows;
using System.Windows.Controls;
using PrivoDor.Core.Singleton_Instances;

namespace PrivoDor.CustomControls.DialogServices
{
    /// <summary>
    /// Interaction logic for MaxCredentialsReachedDuringMigrationDialogControl.xaml
    /// </summary>
    public partial class MaxCredentialsReachedDuringMigrationDialogControl : UserControl
    {
        public MaxCredentialsReachedDuringMigrationDialogControl()
        {
            InitializeComponent();
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.MaxCredentialsReachedDuringMigrationDialogControl_IsVisibleChanged);
        }

        private void MaxCredentialsReachedDuringMigrationDialogControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;

            if (isVisible == true)
            {
                // A stored height of zero gets a fixed 80-pixel limit.
                if(SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight == 0)
                {
                    ScrollBarView.MaxHeight = 80;
                } else
                {
                    // Whatever exceeds 560 is added to a 60-pixel base: a height of 700 gives 140
                    // + 60 = 200, while 500 gives -60 and falls back to 60.
                    var tempHeightToSet = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight - 560;
                    if(tempHeightToSet <= 0)
                    {
                        ScrollBarView.MaxHeight = 60;

                    } else
                    {
                        ScrollBarView.MaxHeight = tempHeightToSet + 60;
                    }
                }

            }
        }
    }
}
