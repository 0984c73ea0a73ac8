using System.Threading.Tasks;

using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

using PrivoDor.Core.ViewModels;

namespace PrivoDor
{
    /// <summary>
    /// Starts the app on MainNavigationViewModel no matter which TViewModel is given, passing the
    /// start hint through as a string parameter.
    /// </summary>
    public class AppStart<TViewModel> : MvxAppStart<TViewModel> where TViewModel : IMvxViewModel
    {
        public AppStart(IMvxApplication app, IMvxNavigationService mvxNavigationService) : base(app, mvxNavigationService)
        {
        }

        /// <summary>
        /// When started without a hint, a null string is passed as the parameter.
        /// </summary>
        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            await NavigationService
                .Navigate<MainNavigationViewModel, string>(hint?.ToString())
                .ConfigureAwait(false);
        }
    }
}
