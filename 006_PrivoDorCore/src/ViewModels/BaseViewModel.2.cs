/*
 * Generic base for view models that take a navigation parameter: it keeps the navigation service
 * and the MFA SecurID service passed to its constructor for subclasses to use.
 */
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using PrivoDor.Core.Services;
namespace PrivoDor.Core.ViewModels
{
    public abstract class BaseViewModel<TParameter, TResult> : MvxViewModel<TParameter>
    {
        protected IMvxNavigationService NavigationService { get; }
        protected IMfaSecurIDService MfaSecurIDService { get; }
        public BaseViewModel(IMvxNavigationService mvxNavigationService, IMfaSecurIDService mfaSecurIDService )  
        {
            this.NavigationService = mvxNavigationService;
            this.MfaSecurIDService = mfaSecurIDService;
        }
    }
}
