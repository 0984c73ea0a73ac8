// Stand-in for the MvvmCross.Platforms.Wpf package (not served here): only the members PrivoDor calls.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Platforms.Wpf.Presenters;
using MvvmCross.Presenters;

namespace MvvmCross.Platforms.Wpf.Core
{
    /// <summary>
    /// Registers the WPF dispatcher and view presenter; the rest of the setup is MvxSetup's.
    /// </summary>
    public abstract class MvxWpfSetup : MvxSetup
    {
        protected override void RegisterPlatformServices(IMvxIoCProvider iocProvider)
        {
            iocProvider.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(new MvxWpfMainThreadDispatcher(Application.Current.Dispatcher));
            iocProvider.RegisterSingleton<IMvxViewPresenter>(new MvxWpfViewPresenter());
        }
    }
}

namespace MvvmCross.Platforms.Wpf
{
    /// <summary>
    /// Runs inline on the UI thread, and through Dispatcher.Invoke from any other thread.
    /// </summary>
    internal class MvxWpfMainThreadDispatcher : IMvxMainThreadAsyncDispatcher
    {
        private readonly Dispatcher _dispatcher;

        public MvxWpfMainThreadDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public Task ExecuteOnMainThreadAsync(Action action)
        {
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke(action);
            return Task.CompletedTask;
        }

        public Task ExecuteOnMainThreadAsync(Func<Task> action)
        {
            if (_dispatcher.CheckAccess())
                return action();
            return _dispatcher.Invoke(action);
        }
    }
}
