/*
 * Configures MvvmCross for the WPF host. It loads the Messenger plugin before the default plugin
 * loading and resolves IMvxMessenger once right after. It creates the core application object.
 * Both logging hooks return null, so MvvmCross is given no logger factory or provider.
 */
using MvvmCross.IoC;
using MvvmCross.Platforms.Wpf.Core;
using MvvmCross.ViewModels;
using PrivoDor.Core;
using MvvmCross;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin;
using MvvmCross.Plugin.Messenger;

namespace PrivoDor
{
    public class Setup : MvxWpfSetup
    {
        public Setup()
        {
        }
        public override void LoadPlugins(IMvxPluginManager pluginManager)
        {
            //manually injecting plugins and avoid plugin registry  
            pluginManager.EnsurePluginLoaded<MvvmCross.Plugin.Messenger.Plugin>();
            base.LoadPlugins(pluginManager);
            Mvx.IoCProvider.Resolve<IMvxMessenger>();
        }
        protected override IMvxApplication CreateApp(IMvxIoCProvider iocProvider)
        {
            // Returns the application class from PrivoDor.Core, not the WPF App class of the same
            // name.
            return new PrivoDor.Core.App();
        }
        protected override ILoggerFactory CreateLogFactory()
        {
            return null;
        }
        protected override ILoggerProvider CreateLogProvider()
        {
            return null;
        }
    }
}
