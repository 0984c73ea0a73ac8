// Stand-in for the MvvmCross package (not served here): only the members PrivoDor calls.
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
    }

    /// <summary>
    /// Builds the view model from the registered singletons, prepares it, starts Initialize
    /// without waiting for it and hands the view model to the view presenter on the UI thread.
    /// </summary>
    internal class MvxNavigationService : IMvxNavigationService
    {
        public Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            var viewModel = (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare();
            return Show(viewModel);
        }

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare();
            viewModel.Prepare(param);
            return Show(viewModel);
        }

        private async Task<bool> Show(IMvxViewModel viewModel)
        {
            // Initialize runs on while the view is shown; its faults stay in the task.
            _ = viewModel.Initialize();

            IMvxViewPresenter presenter = Mvx.IoCProvider.Resolve<IMvxViewPresenter>();
            bool shown = false;
            await Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>()
                .ExecuteOnMainThreadAsync(async () => shown = await presenter.Show(viewModel));
            return shown;
        }
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>
    /// Shows the view of a view model; the platform (MvvmCross.Platforms.Wpf) implements it.
    /// </summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(IMvxViewModel viewModel);
    }
}
