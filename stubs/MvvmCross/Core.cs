// Stand-in for the MvvmCross package (not served here): only the members PrivoDor calls.
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin;
using MvvmCross.ViewModels;

namespace MvvmCross.Core
{
    /// <summary>
    /// The setup of the process: one instance of the type given to RegisterSetupType. It fills
    /// Mvx.IoCProvider (loggers, platform services, navigation, plugins, the app) and starts the
    /// app's IMvxAppStart.
    /// </summary>
    public abstract class MvxSetup
    {
        private static readonly object _lock = new object();
        private static Func<MvxSetup> _setupFactory;
        private static MvxSetup _instance;
        private bool _isInitialized;

        public static void RegisterSetupType<TMvxSetup>() where TMvxSetup : MvxSetup, new()
        {
            lock (_lock)
            {
                _setupFactory = () => new TMvxSetup();
                _instance = null;
            }
        }

        /// <summary>
        /// The setup built from the registered type, created on first use.
        /// </summary>
        public static MvxSetup Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        if (_setupFactory == null)
                            throw new InvalidOperationException("No setup type registered; call RegisterSetupType first");
                        _instance = _setupFactory();
                    }
                    return _instance;
                }
            }
        }

        public void EnsureInitialized()
        {
            lock (_lock)
            {
                if (_isInitialized)
                    return;
                _isInitialized = true;
            }
            Initialize();
        }

        private void Initialize()
        {
            IMvxIoCProvider iocProvider = Mvx.IoCProvider;

            ILoggerFactory logFactory = CreateLogFactory();
            if (logFactory != null)
                iocProvider.RegisterSingleton(logFactory);
            ILoggerProvider logProvider = CreateLogProvider();
            if (logProvider != null)
                iocProvider.RegisterSingleton(logProvider);

            RegisterPlatformServices(iocProvider);
            iocProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());

            IMvxPluginManager pluginManager = new MvxPluginManager();
            iocProvider.RegisterSingleton(pluginManager);
            LoadPlugins(pluginManager);

            IMvxApplication app = CreateApp(iocProvider);
            iocProvider.RegisterSingleton(app);
            app.Initialize();
        }

        /// <summary>
        /// Starts the app start that the app registered in its Initialize.
        /// </summary>
        public Task StartAppAsync(object hint)
        {
            return Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(hint);
        }

        /// <summary>
        /// Registers the platform's main-thread dispatcher and view presenter.
        /// </summary>
        protected abstract void RegisterPlatformServices(IMvxIoCProvider iocProvider);

        public virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
        }

        protected abstract IMvxApplication CreateApp(IMvxIoCProvider iocProvider);

        protected abstract ILoggerFactory CreateLogFactory();

        protected abstract ILoggerProvider CreateLogProvider();
    }

    public static class MvxSetupExtensions
    {
        public static void RegisterSetupType<TMvxSetup>(this object platformApplication) where TMvxSetup : MvxSetup, new()
        {
            MvxSetup.RegisterSetupType<TMvxSetup>();
        }
    }
}
