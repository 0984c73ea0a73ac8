/*
 * Code-behind for the EULA page. On resize it caps the scroll area's height relative to the window
 * height and shifts link margins for Chinese cultures. When the intro text binding updates, it
 * converts <B>...</B> markers into bold runs.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.ViewModels;

namespace PrivoDor.Views
{
    [MvxViewFor(typeof(EulaViewModel))]
    [MvxContentPresentation(WindowIdentifier = nameof(MainNavigationView),
     StackNavigation = false)]
    public partial class EulaView : MvxWpfView
    {
        public EulaView()
        {
            InitializeComponent();
        }

        private void MvxWpfView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A recorded height of 0 means no window height is known yet, so a fixed 450 cap is
            // used. Otherwise 120 is left for the surrounding content; for example, 700 gives 580.
            if (SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight == 0)
            {
                EulaScrollViewer.MaxHeight = 450;
            }
            else
            {
                EulaScrollViewer.MaxHeight = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight - 120;
            }
			try
			{
                var currentCulture = CultureInfo.CurrentCulture;
                // Matches any culture name containing "zh", such as zh-CN or zh-TW.
                if (currentCulture != null && currentCulture.Name.Contains("zh"))
                {
                    PrivacyPolicyHyperlink.Margin = new Thickness(-8, 0, 0, -5);
                    TermsOfServiceHyperlink.Margin = new Thickness(0, 0, -8, -4);
                    IntroText.Margin = new Thickness(0, 0, -6, 0);
                }
                else
                {
                    PrivacyPolicyHyperlink.Margin = new Thickness(0, 0, 0, -5);
                    TermsOfServiceHyperlink.Margin = new Thickness(0, 0, 0, -4);
                }
            }
			catch (Exception)
			{

			}
        }

		/// <summary>
		/// Each pass takes the text before the first &lt;B&gt; as a plain run and the text between
		/// the tags as bold, then keeps the remainder for the next pass. For "a
		/// &lt;B&gt;b&lt;/B&gt; c" it adds "a ", bold "b", then " c". The +3 and +4 offsets are the
		/// lengths of "&lt;B&gt;" and "&lt;/B&gt;".
		/// </summary>
		private void IntroText_TargetUpdated(object sender, DataTransferEventArgs e)
		{
            string boldText = IntroText.Text;
            if (boldText.Contains("<B>") && boldText.Contains("</B>"))
            {
                // The pass count is the number of opening tags; each one needs a matching closing
                // tag after it.
                int numberOfBoldTags = boldText.Split("<B>").Length - 1;
                // Setting Text clears the existing inlines before the runs are rebuilt.
                IntroText.Text = "";
                string splitString = "";
                for (int i = 0; i < numberOfBoldTags; i++)
                {
                    int startIndex = boldText.IndexOf("<B>");
                    int endIndex = boldText.IndexOf("</B>");
                    string normalText = boldText.Substring(0, startIndex);
                    string strongText = boldText.Substring(startIndex + 3, endIndex - (startIndex + 3));
                    splitString = boldText.Substring(endIndex + 4);
                    IntroText.Inlines.Add(new Run(normalText));
                    IntroText.Inlines.Add(new Bold(new Run(strongText)));
                    boldText = splitString;
                }
                IntroText.Inlines.Add(new Run(splitString));
            }
        }
    }
}
