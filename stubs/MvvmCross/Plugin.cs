// Stand-in for the MvvmCross package (not served here): only the members PrivoDor calls.
using System;
using System.Collections.Generic;

namespace MvvmCross.Plugin
{
    public interface IMvxPlugin
    {
        /// <summary>Registers the plugin's services in Mvx.IoCProvider.</summary>
        void Load();
    }

    public interface IMvxPluginManager
    {
        void EnsurePluginLoaded<TPlugin>() where TPlugin : IMvxPlugin, new();
    }

    /// <summary>
    /// Loads each plugin type once.
    /// </summary>
    internal class MvxPluginManager : IMvxPluginManager
    {
        private readonly HashSet<Type> _loaded = new HashSet<Type>();

        public void EnsurePluginLoaded<TPlugin>() where TPlugin : IMvxPlugin, new()
        {
            lock (_loaded)
            {
                if (!_loaded.Add(typeof(TPlugin)))
                    return;
            }
            new TPlugin().Load();
        }
    }
}
