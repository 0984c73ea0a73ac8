using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using System.Threading.Tasks;

namespace PrivoDor
{
    /// <summary>
    /// Implemented the AppStart to custimize the behaviour of appstart
    /// </summary>
    /// <typeparam name="TViewModel"></typeparam>
    public class AppStart<TViewModel> : MvxAppStart<TViewModel>
        where TViewModel : IMvxViewModel
    {
        public AppStart(IMvxApplication app, IMvxNavigationService mvxNavigationService) : base(app, mvxNavigationService)
        {
        }

        /// <summary>
        /// The start hint is ignored and navigation always goes to TViewModel.
        /// </summary>
        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            await NavigationService.Navigate<TViewModel>();
        }
    }
}
