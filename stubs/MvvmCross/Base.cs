// Stand-in for the MvvmCross package (not served here): only the members PrivoDor calls.
using System;
using System.Threading.Tasks;

namespace MvvmCross.Base
{
    /// <summary>
    /// Runs work on the UI thread; the platform (MvvmCross.Platforms.Wpf) implements it.
    /// </summary>
    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action);
        Task ExecuteOnMainThreadAsync(Func<Task> action);
    }

    public static class MvxObjectExtensions
    {
        public static void DisposeIfDisposable(this object thing)
        {
            if (thing is IDisposable disposable)
                disposable.Dispose();
        }
    }
}
