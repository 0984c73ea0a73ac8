// Stand-in for the MvvmCross package (not served here): only the members PrivoDor calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel : INotifyPropertyChanged
    {
        void Prepare();
        Task Initialize();
        void ViewAppearing();
        void ViewDisappearing();
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    /// <summary>
    /// Lifecycle: built by the IoC container, then Prepare, Prepare(parameter) and Initialize
    /// (run by the navigation service); the views raise ViewAppearing and ViewDisappearing.
    /// </summary>
    public abstract class MvxViewModel : IMvxViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            if (body is not MemberExpression member)
                throw new ArgumentException("The expression must name a property", nameof(property));
            return RaisePropertyChanged(member.Member.Name);
        }

        private Task RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return Task.CompletedTask;
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public virtual void Prepare()
        {
        }

        public virtual Task Initialize() => Task.CompletedTask;

        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewDisappearing()
        {
        }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        Task StartAsync(object hint = null);
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// The app start is built from the registered singletons.
        /// </summary>
        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
        {
            Mvx.IoCProvider.RegisterSingleton((IMvxAppStart)Mvx.IoCProvider.IoCConstruct(typeof(TMvxAppStart)));
        }
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        protected readonly IMvxNavigationService NavigationService;

        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        public Task StartAsync(object hint = null)
        {
            return NavigateToFirstViewModel(hint);
        }

        protected virtual Task NavigateToFirstViewModel(object hint = null)
        {
            return NavigationService.Navigate<TViewModel>();
        }
    }
}
